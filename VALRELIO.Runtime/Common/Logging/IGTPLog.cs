/*
 * Logging contract with plain and callback-formatted trace and system writes and exception writes.
 * It also has a Begin/End pair in which Begin returns an id that the caller passes back to End, so
 * the two entries can be matched.
 */
using System;

namespace VALRELIO.Runtime.Common.Logging
{
    public delegate string FormatMessageHandler(string format, params object[] args);

    public interface IGTPLog
    {
        void WriteTraceLog(LogLevel level, string message);

        void WriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        void WriteSystemLog(LogLevel level, string message);

        void WriteSystemLog(LogLevel level, Action<FormatMessageHandler> formatMessageCallback);

        void WriteExceptionLog(Exception ex, string message);

        long BeginWriteTraceLog(LogLevel level, string message);

        void EndWriteTraceLog(long traceId, LogLevel level, string message);
    }
}
