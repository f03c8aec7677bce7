// Stand-in for Spring.NET's transaction abstraction (Spring.Transaction, Spring.Transaction.Support): only the members
// VALRELIO's DefaultTransactionScope and the entity service's connection provider call. SynchronizationTransactionManager
// keeps the transaction on the thread: Required opens one when none is active, resources (e.g. a database connection with
// its transaction) register as synchronizations and are committed or rolled back when the outermost scope ends; as in
// Spring.NET, a resource bound to the thread stays bound until its own code unbinds it.
using System;
using System.Collections.Generic;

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
        }

        public TransactionPropagation PropagationBehavior { get; private set; }
    }

    public enum TransactionSynchronizationStatus
    {
        Committed,
        Rolledback
    }

    public interface ITransactionSynchronization
    {
        void AfterCompletion(TransactionSynchronizationStatus status);
    }

    public abstract class TransactionSynchronizationAdapter : ITransactionSynchronization
    {
        public virtual void AfterCompletion(TransactionSynchronizationStatus status)
        {
        }
    }

    public static class TransactionSynchronizationManager
    {
        [ThreadStatic]
        private static List<ITransactionSynchronization> _synchronizations;

        [ThreadStatic]
        private static Dictionary<object, object> _resources;

        public static bool SynchronizationActive
        {
            get { return _synchronizations != null; }
        }

        public static void RegisterSynchronization(ITransactionSynchronization synchronization)
        {
            // No synchronization is active when the list is null, so this stub throws a
            // NullReferenceException here, unlike Spring.NET, which throws an
            // InvalidOperationException saying that transaction synchronization is not active.
            _synchronizations.Add(synchronization);
        }

        public static object GetResource(object key)
        {
            object value;
            return _resources != null && _resources.TryGetValue(key, out value) ? value : null;
        }

        public static void BindResource(object key, object value)
        {
            if (_resources == null)
            {
                _resources = new Dictionary<object, object>();
            }
            _resources.Add(key, value);
        }

        public static object UnbindResource(object key)
        {
            // A key that was never bound throws KeyNotFoundException here, or
            // NullReferenceException before the first bind on the thread; Spring.NET throws an
            // InvalidOperationException naming the key that has no value.
            object value = _resources[key];
            _resources.Remove(key);
            return value;
        }

        internal static void InitSynchronization()
        {
            _synchronizations = new List<ITransactionSynchronization>();
        }

        internal static List<ITransactionSynchronization> ClearSynchronization()
        {
            List<ITransactionSynchronization> synchronizations = _synchronizations;
            _synchronizations = null;
            return synchronizations;
        }
    }

    public class SynchronizationTransactionManager : IPlatformTransactionManager
    {
        [ThreadStatic]
        private static bool _rollbackOnly;

        public ITransactionStatus GetTransaction(ITransactionDefinition definition)
        {
            bool isNew = definition.PropagationBehavior == TransactionPropagation.Required && !TransactionSynchronizationManager.SynchronizationActive;
            if (isNew)
            {
                TransactionSynchronizationManager.InitSynchronization();
                _rollbackOnly = false;
            }
            return new Status(isNew);
        }

        /// <summary>
        /// Commits the outermost transaction; one whose inner scope rolled back is rolled back and reported.
        /// </summary>
        public void Commit(ITransactionStatus status)
        {
            if (status.IsNewTransaction)
            {
                bool committed = !_rollbackOnly;
                Complete(committed);
                if (!committed)
                {
                    // Spring.NET reports this case with an UnexpectedRollbackException, a subclass
                    // of TransactionException, rather than with the plain TransactionException
                    // thrown here.
                    throw new TransactionException("Transaction rolled back because an inner scope was rolled back");
                }
            }
        }

        public void Rollback(ITransactionStatus status)
        {
            if (status.IsNewTransaction)
            {
                Complete(false);
            }
            else if (TransactionSynchronizationManager.SynchronizationActive)
            {
                _rollbackOnly = true;
            }
        }

        private static void Complete(bool committed)
        {
            foreach (ITransactionSynchronization synchronization in TransactionSynchronizationManager.ClearSynchronization())
            {
                synchronization.AfterCompletion(committed ? TransactionSynchronizationStatus.Committed : TransactionSynchronizationStatus.Rolledback);
            }
        }

        private class Status : ITransactionStatus
        {
            public Status(bool isNew)
            {
                IsNewTransaction = isNew;
            }

            public bool IsNewTransaction { get; private set; }
        }
    }

    [Serializable]
    public class TransactionException : Exception
    {
        public TransactionException(string message) : base(message) { }
    }
}
