/*
 * Event arguments passed to runtime listeners; they carry no data.
 */
using System;

namespace VALRELIO.Runtime.Core
{
    public class RuntimeEventArgs : EventArgs
    {
    }
}
