/*
 * Instantiates the listener types named in the listeners section and calls their OnStart in
 * document order, logging each call. Refresh later calls OnRefresh on the same instances.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core
{
    /// <summary>
    /// 运行时：启动时按 listeners 节依次调用各侦听器的 OnStart，刷新时调用 OnRefresh
    /// </summary>
    public static class VALRELIORuntime
    {
        static readonly IGTPLog logger = VALRELIOLogManager.GetLogger(typeof(VALRELIORuntime));
        static List<AbstractRuntimeListener> _listeners;

        public static void Start()
        {
            // Start replaces the list, so calling it again creates new listener instances rather
            // than adding to the old ones.
            _listeners = new List<AbstractRuntimeListener>();
            XmlElement section = (XmlElement)VALRELIOConfigurationManager.GetSection("listeners");
            if (section != null)
            {
                foreach (XmlNode node in section.ChildNodes)
                {
                    XmlElement listener = node as XmlElement;
                    if (listener == null)
                    {
                        continue;
                    }
                    // Each type must resolve and have a public parameterless constructor. A
                    // missing type throws TypeLoadException and stops Start, and because all
                    // instances are built first, no OnStart runs in that case.
                    Type type = RuntimeResolver.ResolveRuntimeType(listener.GetAttribute("type"), true);
                    _listeners.Add((AbstractRuntimeListener)Activator.CreateInstance(type));
                }
            }
            foreach (AbstractRuntimeListener listener in _listeners)
            {
                logger.WriteSystemLog(LogLevel.Info, "OnStart: " + listener.GetType().FullName);
                listener.OnStart(new RuntimeEventArgs());
            }
        }

        public static void Refresh()
        {
            // Refresh needs Start to have run first; before that the list is null.
            foreach (AbstractRuntimeListener listener in _listeners)
            {
                logger.WriteSystemLog(LogLevel.Info, "OnRefresh: " + listener.GetType().FullName);
                listener.OnRefresh(new RuntimeEventArgs());
            }
        }
    }
}
