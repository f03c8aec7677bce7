/*
 * Each overload runs its delegate once on the caller's thread and returns its result, letting
 * exceptions pass unchanged; the constructor's name is discarded.
 */
using System;

namespace VALRELIO.Runtime.Diagnostics
{
    /// <summary>
    /// 方法调用的性能计数：调用者经它执行方法（本程序不读计数，故不计）
    /// </summary>
    public class MethodCallPerformanceCounters
    {
        public MethodCallPerformanceCounters(string name)
        {
        }

        public void InvokeAndModifyPerformanceCount(Action action)
        {
            action();
        }

        public T InvokeAndModifyPerformanceCount<T>(Func<T> function)
        {
            return function();
        }
    }
}
