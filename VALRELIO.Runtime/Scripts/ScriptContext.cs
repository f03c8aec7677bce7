/*
 * Stores script parameters by case-sensitive name; setting a name again replaces its value, and
 * Parameters exposes the live dictionary itself.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.Scripts
{
    internal class ScriptContext : IScriptContext
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void SetParameter(string name, object value)
        {
            _parameters[name] = value;
        }

        public Dictionary<string, object> Parameters
        {
            get { return _parameters; }
        }
    }
}
