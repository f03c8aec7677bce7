/*
 * Maps handler keys to type names from configuration and creates a new handler instance for a key
 * on each request.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Common;

namespace VALRELIO.AppFrame.Common
{
    public class ImportHandlerFactory
    {
        static Dictionary<string, string> _handlers;

        public static void Init(ImportHandlerConfigSection config)
        {
            _handlers = new Dictionary<string, string>();
            for (int i = 0; i < config.Handlers.Length; i++)
            {
                var key = config.Handlers[i].Key;
                // When keys repeat, the first entry in configuration order wins and later
                // duplicates are ignored.
                if (!_handlers.ContainsKey(key))
                {
                    _handlers.Add(key, config.Handlers[i].TypeName);
                }
            }
        }

        public static IImportHandler CreateImportHandler(string key)
        {
            // Before Init runs, or for an unknown key, this throws rather than returning null.
            if (_handlers != null && _handlers.ContainsKey(key))
            {
                Type handlerType = RuntimeResolver.ResolveRuntimeType(_handlers[key], true);
                return Activator.CreateInstance(handlerType) as IImportHandler;
            }
            else
            {
                throw new Exception("没有找到相关处理器！");
            }
        }
    }
}
