/*
 * Builds and caches one NHibernate session factory per data source name, each from a new
 * Configuration. That configuration combines the shared hibernate properties, the data source's
 * connection string, a dialect, the GDO proxy factory, the transaction-aware connection provider,
 * the GDO interceptor and the entity mappings. Reload swaps in new properties and rebuilds every
 * cached factory plus the default one, under the same lock that guards lookups. Sessions are
 * opened and closed per call. While a Spring transaction is active, the connection provider lets
 * sessions share one connection per connection string and commits or rolls back its database
 * transaction when the Spring transaction completes.
 */
using System.Collections.Generic;
using System.Data.Common;
using NHibernate;
using NHibernate.Connection;
using NHibernate.Cfg;
using NHibernate.Dialect.Resolver;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Entity.Interceptor;
using VALRELIO.Runtime.EntityService.NHibernate.ByteCode;
using Spring.Transaction.Support;

namespace VALRELIO.Runtime.EntityService.Entity
{
    /// <summary>
    /// 每个数据源一个 NHibernate 配置和会话工厂：hibernate 节的配置项、数据源的连接、方言（配置中没有时由连接解析），
    /// 元数据生成的映射，GDOInterceptor 和 GDO 代理工厂
    /// </summary>
    internal static class SessionFactoryFactory
    {
        /// <summary>
        /// Keyed by data source name; every read and write of it happens inside a lock on this
        /// dictionary.
        /// </summary>
        private static readonly Dictionary<string, ISessionFactory> _sessionFactories = new Dictionary<string, ISessionFactory>();
        /// <summary>
        /// Replaced as a whole by Reload; each new Configuration gets its own copy of it.
        /// </summary>
        private static IDictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// 以新的配置项重建已有的（至少是缺省数据源的）会话工厂
        /// </summary>
        public static void Reload(IDictionary<string, string> hibernateProperties)
        {
            lock (_sessionFactories)
            {
                _properties = hibernateProperties;
                // The keys are copied before Clear so the same data sources can be rebuilt, and
                // "default" is added so it is always rebuilt. For example, a cache holding only
                // "a" is rebuilt as "a" and "default".
                List<string> dataSources = new List<string>(_sessionFactories.Keys);
                if (!dataSources.Contains("default"))
                {
                    dataSources.Add("default");
                }
                _sessionFactories.Clear();
                EntitySessionFactory.ClearSessionFactories();
                foreach (string dsName in dataSources)
                {
                    // throwOnNotExist is false, so a data source that no longer has a provider
                    // simply drops out of the cache instead of failing the reload.
                    GetSessionFactory(dsName, false);
                }
            }
        }

        public static ISessionFactory GetSessionFactory(string dsName, bool throwOnNotExist)
        {
            lock (_sessionFactories)
            {
                ISessionFactory sessionFactory;
                if (!_sessionFactories.TryGetValue(dsName, out sessionFactory))
                {
                    // Building happens under the lock, so concurrent first calls for one name
                    // build only one factory. A null configuration is not cached, so a later call
                    // tries again.
                    Configuration config = GetConfiguration(dsName, throwOnNotExist);
                    if (config == null)
                    {
                        return null;
                    }
                    sessionFactory = config.BuildSessionFactory();
                    _sessionFactories.Add(dsName, sessionFactory);
                }
                return sessionFactory;
            }
        }

        public static Configuration GetConfiguration(string dsName)
        {
            return GetConfiguration(dsName, true);
        }

        private static Configuration GetConfiguration(string dsName, bool throwOnNotExist)
        {
            IGTPDbProvider provider = VALRELIODbProviderFactory.GetDbProvider(dsName);
            if (provider == null)
            {
                if (throwOnNotExist)
                {
                    throw new VALRELIODasException(DasErrorCode.CAN_NOT_FOUND_DB_PROVIDER, dsName);
                }
                return null;
            }
            Configuration config = new Configuration();
            // The copy is set first, and the connection-specific settings below then overwrite
            // their entries in it.
            config.SetProperties(new Dictionary<string, string>(_properties));
            config.SetProperty(Environment.ConnectionString, provider.ConnectionString);
            // The dialect is built from the properties and the provider, and only its
            // assembly-qualified type name is stored in the configuration.
            config.SetProperty(Environment.Dialect, DialectFactory.BuildDialect(_properties, provider).GetType().AssemblyQualifiedName);
            config.SetProperty(Environment.ProxyFactoryFactoryClass, typeof(ProxyFactoryFactory).AssemblyQualifiedName);
            config.SetProperty(Environment.ConnectionProvider, typeof(TransactionAwareConnectionProvider).AssemblyQualifiedName);
            config.SetInterceptor(GDOInterceptor.INSTANCE);
            MetaBinder.BindEntities(config);
            return config;
        }
    }

    /// <summary>
    /// 实体会话使用的 NHibernate 会话：每个实体会话打开自己的会话，关闭时释放
    /// </summary>
    internal static class EntitySessionUtils
    {
        public static ISession GetSession(ISessionFactory sessionFactory, IGTPDbProvider provider, bool allowCreate)
        {
            // Every call opens a new session, which the caller hands back to ReleaseSession.
            return sessionFactory.OpenSession();
        }

        public static void ReleaseSession(ISession session, ISessionFactory sessionFactory, IGTPDbProvider provider)
        {
            if (session != null)
            {
                // Closing the session releases its connection through the connection provider,
                // which keeps a connection open while a transaction's holder owns it.
                session.Close();
            }
        }
    }
}

namespace VALRELIO.Runtime.EntityService.Entity
{
    /// <summary>
    /// 连接提供器：线程上有事务时，同一连接串的会话共用一个连接，连接上开始的数据库事务随事务提交或回滚
    /// </summary>
    public class TransactionAwareConnectionProvider : DriverConnectionProvider
    {
        public override DbConnection GetConnection(string connectionString)
        {
            // With no active synchronization, each call gets its own plain connection.
            if (!TransactionSynchronizationManager.SynchronizationActive)
            {
                return base.GetConnection(connectionString);
            }
            // Resources are keyed by connection string, so all sessions in one transaction that
            // use the same connection string share one holder and one connection.
            ConnectionHolder holder = (ConnectionHolder)TransactionSynchronizationManager.GetResource(connectionString);
            if (holder == null)
            {
                // The first request in a transaction opens the connection, starts a database
                // transaction on it, binds the holder, and registers it to be called when the
                // transaction completes.
                holder = new ConnectionHolder(connectionString, base.GetConnection(connectionString));
                TransactionSynchronizationManager.BindResource(connectionString, holder);
                TransactionSynchronizationManager.RegisterSynchronization(holder);
            }
            return holder.Connection;
        }

        public override void CloseConnection(DbConnection conn)
        {
            // A connection owned by the bound holder is left open here, because the holder
            // disposes of it after completion. Any other connection, or any connection when no
            // holder is bound, is closed normally.
            ConnectionHolder holder = (ConnectionHolder)TransactionSynchronizationManager.GetResource(ConnectionString);
            if (holder == null || holder.Connection != conn)
            {
                base.CloseConnection(conn);
            }
        }

        private class ConnectionHolder : TransactionSynchronizationAdapter
        {
            private readonly DbTransaction _transaction;
            private readonly string _connectionString;

            public ConnectionHolder(string connectionString, DbConnection connection)
            {
                _connectionString = connectionString;
                Connection = connection;
                // The database transaction begins as soon as the connection is first handed out
                // within the Spring transaction.
                _transaction = connection.BeginTransaction();
            }

            public DbConnection Connection { get; private set; }

            /// <summary>
            /// Commits only on Committed; any other status rolls back. Unbinding and disposal run
            /// in finally, so a failed commit or rollback still frees the resource key and the
            /// connection for the next transaction.
            /// </summary>
            public override void AfterCompletion(TransactionSynchronizationStatus status)
            {
                try
                {
                    if (status == TransactionSynchronizationStatus.Committed)
                    {
                        _transaction.Commit();
                    }
                    else
                    {
                        _transaction.Rollback();
                    }
                }
                finally
                {
                    TransactionSynchronizationManager.UnbindResource(_connectionString);
                    Connection.Dispose();
                }
            }
        }
    }
}
