/*
 * Runs data-access work inside a transaction and leaves the store side to concrete subclasses. A
 * factory builds a subclass and calls Initialize, which asks the subclass for its transaction
 * manager; ExecuteWithTransaction needs that manager to be set. Each transactional call opens a
 * scope, runs the work with property events disabled and timed by a counter that every session
 * shares, flushes for non-select work, clears, and then completes the scope. Any failure is logged
 * and rethrown in the form the subclass converts it to. Sequence numbers go to GSqlDataAccess, and
 * disposing through IDisposable calls Close.
 */
using System;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.Diagnostics;
using Spring.Data.Support;
using Spring.Transaction;

namespace VALRELIO.Runtime.EntityService.Common
{
    internal abstract class DASSession : IDASSession, IDisposable
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DASSession>();
        /// <summary>
        /// Static, so every session instance feeds the same timing counter.
        /// </summary>
        private static MethodCallPerformanceCounters _counters = new MethodCallPerformanceCounters("ExecWithTx#DASSession");
        private IPlatformTransactionManager _transactionManager;
        private readonly IGTPDbProvider _provider;
        private readonly bool _batchUpdate;
        public IGTPDbProvider Provider { get { return _provider; } }


        protected abstract IAdoExceptionTranslator AdoExceptionTranslator { get; }

        protected DASSession(bool batchUpdate, IGTPDbProvider provider)
        {
            _batchUpdate = batchUpdate;
            _provider = provider;
        }

        /// <summary>
        /// Maps any exception caught in ExecuteWithTransaction to the exception that is rethrown to
        /// the caller.
        /// </summary>
        protected abstract Exception ConvertException(Exception ex);

        public IPlatformTransactionManager TransactionManager
        {
            get { return _transactionManager; }
        }

        /// <summary>
        /// Must run before ExecuteWithTransaction, since TransactionManager stays null until then;
        /// DASSessionFactory.GetSession calls it on every new session. Calling it again replaces
        /// the manager with a new one.
        /// </summary>
        public void Initialize()
        {
            _transactionManager = CreateTransactionManager();
        }

        protected abstract IPlatformTransactionManager CreateTransactionManager();

        public abstract void Close();

        public virtual void Clear()
        {
        }

        public virtual void Flush()
        {
        }

        protected void ExecuteWithTransaction(Action action, bool isSelect, PropagationOption options = PropagationOption.Required, string transactionName = null)
        {
            // Wraps the action as a function that returns null, so both overloads share one
            // transactional path.
            ExecuteWithTransaction<Object>(() =>
            {
                action();
                return null;
            }, isSelect, options, transactionName);
        }

        /// <summary>
        /// Returns whatever the function returns, but only after flush (for non-select work), clear
        /// and scope completion have all succeeded; if any of those steps throws, the result is
        /// dropped and the converted exception is thrown instead.
        /// </summary>
        protected TResult ExecuteWithTransaction<TResult>(Func<TResult> function, bool isSelect, PropagationOption options = PropagationOption.Required, string transactionName = null)
        {
            DefaultTransactionScope scope = null;
            try
            {
                // Created inside the try block, so a failing constructor is also logged and
                // converted; scope then stays null and the finally block skips Dispose.
                scope = new DefaultTransactionScope(TransactionManager, options, transactionName);
                var result = default(TResult);
                // Property events stay disabled only while the function runs; the using ends
                // before Flush and Clear.
                using (new DisablePropertyEventScope())
                {
                    result = _counters.InvokeAndModifyPerformanceCount(() =>
                    {
                        return function();
                    });
                }
                // Writes are flushed before Clear runs and before the scope completes; select work
                // skips the flush. Both Flush and Clear are no-ops here unless a subclass
                // overrides them.
                if (!isSelect)
                {
                    Flush();
                }
                Clear();
                // Reached only when the work, flush and clear have all succeeded; on any exception
                // the scope is disposed in the finally block without Complete.
                scope.Complete();
                return result;
            }
            catch (Exception ex)
            {
                logger.WriteTraceLog(LogLevel.Error, ex.Message);
                throw ConvertException(ex);
            }
            finally
            {
                if (scope != null)
                {
                    scope.Dispose();
                }
            }
        }

        /// <summary>
        /// Only the sequence name is passed; this session's provider and transaction manager play
        /// no part in the call.
        /// </summary>
        public long GetNextSequence(string sequenceName)
        {
            return GSqlDataAccess.GetNextSequence(sequenceName);
        }

        public long GetNextSequence(string sequenceName, int count)
        {
            return GSqlDataAccess.GetNextSequence(sequenceName, count);
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, so Dispose is reachable only through an IDisposable reference;
        /// suppressing finalization skips the finalizer once Close has run.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        /// <summary>
        /// The finalizer passes false, so Close is not called from the finalizer thread.
        /// </summary>
        ~DASSession()
        {
            Dispose(false);
        }
        #endregion
    }
}
