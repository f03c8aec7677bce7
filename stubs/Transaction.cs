// Stand-in for Spring.NET's transaction abstraction (Spring.Transaction, Spring.Data.Core.TxScopeTransactionManager):
// only the members VALRELIO's DefaultTransactionScope calls. TxScopeTransactionManager runs on System.Transactions.
using System.Transactions;

namespace Spring.Transaction
{
    public enum TransactionPropagation
    {
        Required,
        Supports
    }

    public interface ITransactionDefinition
    {
        TransactionPropagation PropagationBehavior { get; }

        string Name { get; }
    }

    public interface ITransactionStatus
    {
        bool IsNewTransaction { get; }
    }

    public interface IPlatformTransactionManager
    {
        ITransactionStatus GetTransaction(ITransactionDefinition definition);

        void Commit(ITransactionStatus status);

        void Rollback(ITransactionStatus status);
    }
}

namespace Spring.Transaction.Support
{
    public class DefaultTransactionDefinition : ITransactionDefinition
    {
        public DefaultTransactionDefinition(TransactionPropagation propagationBehavior, string name)
        {
            PropagationBehavior = propagationBehavior;
            Name = name;
        }

        public TransactionPropagation PropagationBehavior { get; private set; }

        public string Name { get; private set; }
    }
}

namespace Spring.Data.Core
{
    using Spring.Transaction;

    /// <summary>
    /// Required joins or opens an ambient System.Transactions transaction; Supports runs in the ambient one, if any.
    /// </summary>
    public class TxScopeTransactionManager : IPlatformTransactionManager
    {
        public ITransactionStatus GetTransaction(ITransactionDefinition definition)
        {
            bool isNew = definition.PropagationBehavior == TransactionPropagation.Required && System.Transactions.Transaction.Current == null;
            TransactionScope scope = definition.PropagationBehavior == TransactionPropagation.Required
                ? new TransactionScope(TransactionScopeOption.Required) : null;
            return new ScopeStatus(scope, isNew);
        }

        public void Commit(ITransactionStatus status)
        {
            TransactionScope scope = ((ScopeStatus)status).Scope;
            if (scope != null)
            {
                scope.Complete();
                scope.Dispose();
            }
        }

        public void Rollback(ITransactionStatus status)
        {
            TransactionScope scope = ((ScopeStatus)status).Scope;
            if (scope != null)
            {
                scope.Dispose();
            }
        }

        private class ScopeStatus : ITransactionStatus
        {
            public ScopeStatus(TransactionScope scope, bool isNew)
            {
                Scope = scope;
                IsNewTransaction = isNew;
            }

            public TransactionScope Scope { get; private set; }

            public bool IsNewTransaction { get; private set; }
        }
    }
}
