/*
 * One process-wide manager caches a script engine per name and hands out a new parameter context
 * on each call.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.Scripts
{
    /// <summary>
    /// 脚本引擎管理器：每个名称一个引擎
    /// </summary>
    public class ScriptEngineManager
    {
        private static readonly ScriptEngineManager _manager = new ScriptEngineManager();

        private readonly Dictionary<string, IScriptEngine> _engines = new Dictionary<string, IScriptEngine>();

        public static ScriptEngineManager Manager
        {
            get { return _manager; }
        }

        public IScriptEngine GetScriptEngine(string name, bool create)
        {
            lock (_engines)
            {
                IScriptEngine engine;
                // An absent name with create false returns null; with create true, the lookup and
                // the add run under one lock, so concurrent callers share the first new
                // JintScriptEngine.
                if (!_engines.TryGetValue(name, out engine) && create)
                {
                    engine = new JintScriptEngine();
                    _engines.Add(name, engine);
                }
                return engine;
            }
        }

        public IScriptContext CreateContext()
        {
            return new ScriptContext();
        }
    }
}
