/*
 * Each GetLogger call returns a new FileLog tagged with the type's full name, and every logger
 * appends text lines to the same valrelio.log in the application base directory. One static lock
 * serializes appends across all loggers. One static counter supplies trace ids that are unique
 * across them.
 */
using System;
using System.IO;
using System.Threading;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志管理器：日志以纯文本行写入应用目录下的 valrelio.log
    /// </summary>
    public static class VALRELIOLogManager
    {
        /// <summary>
        /// Shared by every FileLog, so concurrent appends from different loggers don't interleave
        /// inside the file.
        /// </summary>
        static readonly object _lock = new object();
        /// <summary>
        /// Incremented atomically by BeginWriteTraceLog; ids start at 1 and are shared by all
        /// loggers.
        /// </summary>
        static long _traceId;

        public static string LogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valrelio.log"); }
        }

        public static IGTPLog GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }

        public static IGTPLog GetLogger(Type type)
        {
            return new FileLog(type.FullName);
        }

        class FileLog : IGTPLog
        {
            readonly string _name;

            public FileLog(string name)
            {
                _name = name;
            }

            void _write(LogLevel level, string message)
            {
                // Each line holds a timestamp to milliseconds, the level in brackets, the logger
                // name, " - ", the message and a newline.
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} - {3}{4}",
                    DateTime.Now, level, _name, message, Environment.NewLine);
                lock (_lock)
                {
                    File.AppendAllText(LogFile, line);
                }
            }

            public void WriteTraceLog(LogLevel level, string message)
            {
                _write(level, message);
            }

            public void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback)
            {
                // Goes through WriteSystemLog, so trace and system callback writes produce
                // identical lines.
                WriteSystemLog(level, formatMessageCallback);
            }

            public void WriteSystemLog(LogLevel level, string message)
            {
                _write(level, message);
            }

            public void WriteSystemLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback)
            {
                // The callback decides whether anything is logged: nothing is written unless it
                // invokes the formatter, and each invocation writes one line.
                formatMessageCallback((format, args) =>
                {
                    string message = string.Format(format, args);
                    _write(level, message);
                    return message;
                });
            }

            public void WriteExceptionLog(Exception ex, string message)
            {
                _write(LogLevel.EXCEPTION, message + ": " + ex);
            }

            public long BeginWriteTraceLog(LogLevel level, string message)
            {
                // Begin and End lines carry the same bracketed id, e.g. [7] for the seventh Begin
                // across all loggers since the process started.
                long id = Interlocked.Increment(ref _traceId);
                _write(level, "[" + id + "] " + message);
                return id;
            }

            public void EndWriteTraceLog(long traceId, LogLevel level, string message)
            {
                _write(level, "[" + traceId + "] " + message);
            }
        }
    }
}
