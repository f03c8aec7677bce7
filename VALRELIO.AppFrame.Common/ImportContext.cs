/*
 * A Hashtable subclass carrying arbitrary keyed values into each handler.
 */
namespace VALRELIO.AppFrame.Common
{
    public class ImportContext : System.Collections.Hashtable { }
}
