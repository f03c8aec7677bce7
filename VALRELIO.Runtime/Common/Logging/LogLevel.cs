/*
 * Levels in ascending order; DEBUG and ERROR are aliases sharing the values of Debug and Error.
 */
namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// 日志级别（各处代码使用的大小写写法都在此声明）
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        DEBUG = Debug,
        Info,
        Warn,
        Error,
        ERROR = Error,
        EXCEPTION,
        Critical
    }
}
