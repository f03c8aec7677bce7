using System;
using System.Diagnostics;
using System.Threading;

namespace VALRELIO.Runtime.Diagnostics
{
    /// <summary>
    /// 方法调用的性能计数：调用次数、正在执行的次数和累计耗时
    /// </summary>
    public class MethodCallPerformanceCounters
    {
        private readonly string _name;
        private long _calls;
        private long _running;
        private long _elapsedTicks;

        public MethodCallPerformanceCounters(string name)
        {
            _name = name;
        }

        public long Calls
        {
            get { return Interlocked.Read(ref _calls); }
        }

        public TimeSpan Elapsed
        {
            get { return TimeSpan.FromTicks(Interlocked.Read(ref _elapsedTicks)); }
        }

        public void InvokeAndModifyPerformanceCount(Action action)
        {
            InvokeAndModifyPerformanceCount<object>(() =>
            {
                action();
                return null;
            });
        }

        public T InvokeAndModifyPerformanceCount<T>(Func<T> function)
        {
            Interlocked.Increment(ref _calls);
            Interlocked.Increment(ref _running);
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                return function();
            }
            finally
            {
                Interlocked.Add(ref _elapsedTicks, watch.Elapsed.Ticks);
                Interlocked.Decrement(ref _running);
            }
        }
    }
}
