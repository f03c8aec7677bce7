using System;
using Spring.Data.Core;
using Spring.Transaction;
using Spring.Transaction.Support;

namespace VALRELIO.Runtime.Core.Transactions
{
    public enum PropagationOption
    {
        Required,
        Supports
    }

    public static class VALRELIOTransactionManager
    {
        /// <summary>
        /// 缺省的事务管理器：System.Transactions 的环境事务
        /// </summary>
        public static IPlatformTransactionManager CreateDefaultTxTransactionManager()
        {
            return new TxScopeTransactionManager();
        }
    }

    /// <summary>
    /// 事务作用域：构造时按传播方式开始或加入事务，Complete 后 Dispose 时提交，否则回滚
    /// </summary>
    public sealed class DefaultTransactionScope : IDisposable
    {
        private readonly IPlatformTransactionManager _transactionManager;
        private readonly ITransactionStatus _status;
        private bool _completed;
        private bool _disposed;

        public DefaultTransactionScope(IPlatformTransactionManager transactionManager, PropagationOption option, string transactionName)
        {
            _transactionManager = transactionManager;
            TransactionPropagation propagation = option == PropagationOption.Required ? TransactionPropagation.Required : TransactionPropagation.Supports;
            _status = transactionManager.GetTransaction(new DefaultTransactionDefinition(propagation, transactionName));
        }

        public void Complete()
        {
            _completed = true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_completed)
            {
                _transactionManager.Commit(_status);
            }
            else
            {
                _transactionManager.Rollback(_status);
            }
        }
    }
}
