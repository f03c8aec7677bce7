/*
 * Creates query sessions for a named data source and caches one factory per data source name.
 * GetSessionFactory looks up the provider first, then returns the cached factory or builds one
 * from the data source's named SQL mapping factory. Every session the factory hands out is a new
 * QuerySession over that mapping factory and provider.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.NamedSql.Ibatis;

namespace VALRELIO.Runtime.EntityService.Sql
{
    public class QuerySessionFactory : DASSessionFactory, IQuerySessionFactory
    {
        #region staitc fields
        /// <summary>
        /// 缓存已经实例化的IqlSessionFactory类
        /// </summary>
        private static ConcurrentDictionary<string, IQuerySessionFactory> namedSqlSessionFactories = new ConcurrentDictionary<string, IQuerySessionFactory>();
        #endregion

        #region member fields

        private INamedSqlMappingFactory _mappingFactory;
        #endregion


        #region constructor
        private QuerySessionFactory(INamedSqlMappingFactory mappingFactory, IGTPDbProvider provider)
            : base(provider)
        {
            _mappingFactory = mappingFactory;
        }
        #endregion

        #region Implementation of IQuerySessionFactory

        public new IQuerySession GetSession()
        {
            return (IQuerySession)base.GetSession();
        }

        /// <param name="batchUpdate"></param>
        public new IQuerySession GetSession(bool batchUpdate)
        {
            return (IQuerySession)base.GetSession(batchUpdate);
        }

        /// <param name="batchUpdate"></param>
        protected override IDASSession InnerGetSession(bool batchUpdate)
        {
            // Base GetSession calls end here with allowCreate set to true.
            return GetSession(true, batchUpdate);
        }

        public global::Ibatis.DataMapper.Session.ISessionFactory SessionFactory
        {
            get { return this._mappingFactory.SessionFactory; }
        }

        #endregion

        #region implementation
        /// <param name="allowCreate"></param>
        /// <param name="batchUpdate"></param>
        public IQuerySession GetSession(bool allowCreate, bool batchUpdate)
        {
            // A new session is made on each call; nothing is pooled at this level.
            IQuerySession session = new QuerySession(_mappingFactory, allowCreate, batchUpdate, Provider);
            return session;
        }
        #endregion

        public static IQuerySessionFactory GetSessionFactory(string dsName, bool throwOnNotExist)
        {
            // The provider is looked up on every call, even when a factory is cached. A missing
            // provider therefore returns null or throws before the cache is read.
            IGTPDbProvider dbProvider = Core.Databases.VALRELIODbProviderFactory.GetDbProvider(dsName);
            if (dbProvider == null)
            {
                if (throwOnNotExist)
                {
                    throw new VALRELIODasException("000034$CAN_NOT_FOUND_DB_PROVIDER", dsName);
                }
                return null;
            }
            IQuerySessionFactory factory;
            // Double-checked lookup: because the lock and the second lookup guard the only place
            // entries are added, at most one factory is built per name.
            if (!namedSqlSessionFactories.TryGetValue(dsName, out factory))
            {
                lock (namedSqlSessionFactories)
                {
                    if (!namedSqlSessionFactories.TryGetValue(dsName, out factory))
                    {
                        INamedSqlMappingFactory mappingFactory = NamedSqlMappingFactoryFactory.GetNamedSqlFactory(dsName, throwOnNotExist);
                        factory = new QuerySessionFactory(mappingFactory, dbProvider);
                        namedSqlSessionFactories.TryAdd(dsName, factory);
                    }
                }
            }

            return factory;
        }
    }
}
