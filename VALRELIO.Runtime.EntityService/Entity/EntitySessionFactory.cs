/*
 * Hands out one entity session factory per data source name, cached in a static concurrent
 * dictionary. GetSessionFactory resolves the name's database provider, then on a cache miss wraps
 * the NHibernate session factory for that name. Every GetSession call builds and initializes a
 * fresh EntitySession on the wrapped factory. ClearSessionFactories empties the cache so that
 * later lookups build new factories.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.EntityService.Common;
using NHibernate.Cfg;

using NH = NHibernate;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.EntityService.Query;





namespace VALRELIO.Runtime.EntityService.Entity
{
    public class EntitySessionFactory : DASSessionFactory, IEntitySessionFactory
    {
        #region 静态属性

        /// <summary>
        /// Keyed by data source name and created in the static constructor. It also serves as the
        /// lock object for both creation and clearing.
        /// </summary>
        private static ConcurrentDictionary<string, IEntitySessionFactory> entitySessionFactories;

        private static readonly IGTPLog logger;

        #endregion

        private NH.ISessionFactory _sessionFactory;

        public NH.ISessionFactory SessionFactory
        {
            get { return _sessionFactory; }
        }

        internal EntitySessionFactory(NH.ISessionFactory sessionFactory, IGTPDbProvider provider)
            : base(provider)
        {
            _sessionFactory = sessionFactory;
        }

        #region IEntitySessionFactory 成员

        /// <summary>
        /// Hides the base method to return the typed session. The cast throws if the base result is
        /// not an IEntitySession.
        /// </summary>
        public new IEntitySession GetSession()
        {
            return (IEntitySession)base.GetSession();
        }

        /// <summary>
        /// 取得Entity数据访问的Session
        /// </summary>
        /// <param name="batchUpdate">是否批量更新(将实体的初始化视称二次操作，使之可以进行批量更新实体的操作)</param>
        /// <returns>Entity访问Session</returns>
        public new IEntitySession GetSession(bool batchUpdate)
        {
            return (IEntitySession)base.GetSession(batchUpdate);
        }

        #endregion

        static EntitySessionFactory()
        {
            logger = VALRELIOLogManager.GetLogger<DASSession>();
			entitySessionFactories = new ConcurrentDictionary<string, IEntitySessionFactory>();
        }

        protected override IDASSession InnerGetSession(bool batchUpdate)
        {
            // Base session requests always pass allowCreate as true; only the batch-update flag
            // comes from the caller.
            return GetSession(true, batchUpdate);
        }

        public IEntitySession GetSession(bool allowCreate, bool batchUpdate)
        {
            // A new session is built on every call, with nothing cached per factory, and
            // Initialize runs before the caller receives it.
            EntitySession entityDAS = new EntitySession(_sessionFactory, allowCreate, batchUpdate, Provider);
            entityDAS.Initialize();

            return entityDAS;
        }

        /// <summary>
        /// 会话工厂重建后清除缓存，之后取得的实体会话工厂使用新的会话工厂
        /// </summary>
        internal static void ClearSessionFactories()
        {
            // Locking the same dictionary that GetSessionFactory locks keeps a clear from landing
            // between that method's second lookup and its add.
            lock (entitySessionFactories)
            {
                entitySessionFactories.Clear();
            }
        }

        public static IEntitySessionFactory GetSessionFactory(string dsName, bool throwOnNotExist)
        {
            IGTPDbProvider dbProvider = VALRELIODbProviderFactory.GetDbProvider(dsName);

            // The provider is checked before the cache, so a name with no provider never creates a
            // cache entry.
            if (dbProvider == null)
            {
                if (throwOnNotExist)
                {
                    logger.WriteTraceLog(LogLevel.Warn, "没有找到数据源实例");
                    throw new VALRELIODasException("000034$CAN_NOT_FOUND_DB_PROVIDER", dsName);
                }
                return null;
            }

            IEntitySessionFactory entitySessionFactory;

			// The read is lock-free first. Only on a miss is the lock taken and the lookup
			// repeated, so two threads racing on one name build a single factory.
			if (!entitySessionFactories.TryGetValue(dsName, out entitySessionFactory))
            {
				lock (entitySessionFactories)
				{
					if (!entitySessionFactories.TryGetValue(dsName, out entitySessionFactory))
					{
						NH.ISessionFactory sessionFactory = SessionFactoryFactory.GetSessionFactory(dsName, throwOnNotExist);
						entitySessionFactory = new EntitySessionFactory(sessionFactory, dbProvider);
						entitySessionFactories.TryAdd(dsName, entitySessionFactory);
					}
				}
            }
            return entitySessionFactory;
        }
    }
}
