/*
 * Runs named GSQL statements through an iBATIS data mapper session obtained for a database
 * provider. Each query method turns the query into an argument dictionary, adds the optional join
 * snippet, and looks up an executor by the query's named id, adding a "_Paged" or "_Count" suffix
 * where needed. The shared session is attached to the executor only for that call and detached in
 * a finally block. All calls run inside the base class's ExecuteWithTransaction, while the
 * overrides supply the transaction manager and the conversion of iBATIS exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.NamedSql;
using VALRELIO.Runtime.NamedSql.Ibatis;

using Ibatis.DataMapper.Exceptions;

using Spring.Data.Ibatis;
using Spring.Data.Support;
using Spring.Transaction;

namespace VALRELIO.Runtime.EntityService.Sql
{
    /// <summary>
    /// NamedSql具体实现
    /// </summary>
    internal class QuerySession : DASSession, IQuerySession
    {
        #region fileds
        /// <summary>
        /// One session for this object's whole lifetime, shared by every executor call. Executors
        /// only attach to it for the duration of a call.
        /// </summary>
        private global::Ibatis.DataMapper.Session.ISession _session;
        //记录是否已经关闭了
        private bool _closed = false;
        /// <summary>
        /// Kept so Close can release the session to the factory it came from, and so the exception
        /// translator can be built from it.
        /// </summary>
        private global::Ibatis.DataMapper.Session.ISessionFactory _factory;
        private INamedSqlMappingFactory _mappingFactory;
        private IAdoExceptionTranslator _adoExceptionTranslator;

        #endregion
        #region constructor
        internal QuerySession(INamedSqlMappingFactory mappingFactory, bool allowCreate, bool batchUpdate, IGTPDbProvider provider)
            : base(batchUpdate, provider)
        {
            // allowCreate is passed through, so NamedSqlSessionUtils decides whether a new session
            // may be created.
            _session = NamedSqlSessionUtils.GetSession(mappingFactory.SessionFactory, provider, allowCreate);
            _mappingFactory = mappingFactory;
            this._factory = mappingFactory.SessionFactory;
        }
        #endregion


        #region override 父类方法

        /// <summary>
        /// 获得AdoExceptionTranslator，覆盖父类的
        /// </summary>
        protected override IAdoExceptionTranslator AdoExceptionTranslator
        {
            get
            {
                // Built on first use and then reused.
                if (this._adoExceptionTranslator == null)
                {
                    this._adoExceptionTranslator = SessionFactoryUtils.NewAdoExceptionTranslator(this._factory);
                }
                return _adoExceptionTranslator;
            }
        }

        /// <summary>
        /// 将IQL和Ibatis异常转化为Spring异常
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        protected override Exception ConvertException(Exception ex)
        {
            // Data mapper exceptions go through the ADO translator and other iBATIS exceptions
            // through the iBATIS converter. Any other exception is returned unchanged.
            if (ex is DataMapperException)
            {
                DataMapperException tmpEx = (DataMapperException)ex;
                ex = SessionFactoryUtils.ConvertAdoAccessException(this.AdoExceptionTranslator, tmpEx);
            }
            else if (ex is global::Ibatis.Common.Exceptions.IbatisException)
            {
                ex = SessionFactoryUtils.ConvertIbatisAccessException((global::Ibatis.Common.Exceptions.IbatisException)ex);
            }

            return ex;
        }

        protected override IPlatformTransactionManager CreateTransactionManager()
        {
            return VALRELIOTransactionManager.CreateDefaultTxTransactionManager();
        }

        #endregion

        #region ISession implementation
        public global::Ibatis.DataMapper.Session.ISession InnerSession
        {
            get { return _session; }
        }

        public override void Close()
        {

            // _closed is set in finally, so repeated calls do nothing and a failed release is not
            // retried by a later Close.
            if (!_closed)
            {
                try
                {
                    NamedSqlSessionUtils.ReleaseSession(_session, _factory, this.Provider);
                }
                finally
                {
                    _closed = true;
                }
            }
        }
        #endregion
        #region Implementation of IQuerySession

        /// <summary>
        /// Runs the query's "_Paged" statement and trims rows in memory: the statement returns at
        /// most offset + limit rows, and the first offset rows are removed here.
        /// </summary>
        public IList<T> SelectList<T>(IPlainQuery query, int offset, int limit) where T : IEntity
        {
            return ExecuteWithTransaction<IList<T>>(() =>
            {
                ArgumentCollection args = query.CreateArguments();

                // BuildParameter fills the arguments the query created, and the dictionary made
                // from them becomes the statement's parameter object.
                query.BuildParameter(args);
                string gSqlId = query.NamedGSqlId;
                IDictionary parameters = args.ToDictionary();
                InitializeExtendParameters(query, parameters);
                // 处理分页SQL语句参数
                string pagedString = QuerySession.GetPagedString(offset, limit);
                // With a limit of 0 or less the paged string is empty. No __Paged__ key is added,
                // the statement returns all rows, and the first offset rows are still removed.
                if (!string.IsNullOrEmpty(pagedString))
                {
                    parameters.Add("__Paged__", pagedString);
                }
                ISqlStatementExecutor executor = this._mappingFactory.GetExecutor(gSqlId + "_Paged");
                try
                {
                    // Attach and detach bracket every call so the executor uses this session only
                    // while it runs. Detaching in finally also covers a failing query.
                    executor.AttachSession(_session);
                    IList<T> list = executor.QueryForList<T>(parameters);
                    // For offset 20 and limit 10 the clause is " top 30 ": up to 30 rows come back
                    // and the first 20 are removed, leaving at most 10. The Count check stops
                    // early when fewer than offset rows came back, which leaves an empty list.
                    for (int i = 0; i < offset && list.Count > 0; i++)
                    {
                        list.RemoveAt(0);
                    }
                    return list;
                }
                finally
                {
                    executor.DetachSession();
                }
            });
        }

        private void InitializeExtendParameters(IPlainQuery query, IDictionary parameters)
        {
            // Adds the join snippet only when the query implements IQueryEntityExtendInitializer
            // and its snippet is not null. The key matches the __PMI_QueryJoin__ fragment in the
            // generated statements.
            var queryExtendInitializer = query as IQueryEntityExtendInitializer;
            if (queryExtendInitializer != null && queryExtendInitializer.QueryJoinSnippet != null)
            {
                parameters.Add("__PMI_QueryJoin__", queryExtendInitializer.QueryJoinSnippet);
            }
        }

        public IList<T> SelectList<T>(IPlainQuery query) where T : IEntity
        {
            return ExecuteWithTransaction<IList<T>>(() =>
            {
                ArgumentCollection args = query.CreateArguments();
                query.BuildParameter(args);
                string gSqlId = query.NamedGSqlId;
                IDictionary parameters = args.ToDictionary();
                InitializeExtendParameters(query, parameters);
                ISqlStatementExecutor executor = this._mappingFactory.GetExecutor(gSqlId);
                try
                {
                    executor.AttachSession(_session);
                    return executor.QueryForList<T>(parameters);
                }
                finally
                {
                    executor.DetachSession();
                }
            });
        }

        /// <summary>
        /// Uses the plain statement id and returns one mapped object.
        /// </summary>
        public T SelectOne<T>(IPlainQuery query) where T : IEntity
        {
            return ExecuteWithTransaction<T>(() =>
            {
                ArgumentCollection args = query.CreateArguments();
                query.BuildParameter(args);
                string gSqlId = query.NamedGSqlId;
                IDictionary parameters = args.ToDictionary();
                InitializeExtendParameters(query, parameters);
                ISqlStatementExecutor executor = this._mappingFactory.GetExecutor(gSqlId);
                try
                {
                    executor.AttachSession(_session);
                    return executor.QueryForObject<T>(parameters);
                }
                finally
                {
                    executor.DetachSession();
                }
            });
        }


        /// <summary>
        /// Non-generic counterpart of the generic paged SelectList, with the same paging and
        /// trimming.
        /// </summary>
        public IList SelectList(IPlainQuery query, int offset, int limit)
        {
            return ExecuteWithTransaction<IList>(() =>
            {
                ArgumentCollection args = query.CreateArguments();

                query.BuildParameter(args);
                string gSqlId = query.NamedGSqlId;
                IDictionary parameters = args.ToDictionary();
                InitializeExtendParameters(query, parameters);
                // 处理分页SQL语句参数
                string pagedString = QuerySession.GetPagedString(offset, limit);
                if (!string.IsNullOrEmpty(pagedString))
                {
                    parameters.Add("__Paged__", pagedString);
                }
                ISqlStatementExecutor executor = this._mappingFactory.GetExecutor(gSqlId + "_Paged");
                try
                {
                    executor.AttachSession(_session);
                    IList list = executor.QueryForList(parameters);
                    for (int i = 0; i < offset && list.Count > 0; i++)
                    {
                        list.RemoveAt(0);
                    }
                    return list;
                }
                finally
                {
                    executor.DetachSession();
                }
            });
        }

        /// <summary>
        /// Builds the top clause passed as __Paged__. Because top has no start row, it asks for
        /// offset + limit rows. Offset 0 with limit 10 gives " top 10 ", offset 5 with limit 10
        /// gives " top 15 ", and limit 0 gives an empty string.
        /// </summary>
        private static string GetPagedString(int offset, int limit)
        {
            StringBuilder mPagedString = new StringBuilder(20);
            //sqlserver2008 top使用方式：top 没有起始行，取前 offset + limit 行，由调用方略去前 offset 行
            if (limit > 0)
            {
                mPagedString.Append(" top ").Append(offset > 0 ? offset + limit : limit);
                mPagedString.Append(" ");
            }

            return mPagedString.ToString();
        }

        public IList SelectList(IPlainQuery query)
        {
            return ExecuteWithTransaction<IList>(() =>
            {
                ArgumentCollection args = query.CreateArguments();
                query.BuildParameter(args);
                string gSqlId = query.NamedGSqlId;
                IDictionary parameters = args.ToDictionary();
                InitializeExtendParameters(query, parameters);
                ISqlStatementExecutor executor = this._mappingFactory.GetExecutor(gSqlId);
                try
                {
                    executor.AttachSession(_session);
                    return executor.QueryForList(parameters);
                }
                finally
                {
                    executor.DetachSession();
                }
            });
        }

        public IEntity SelectOne(IPlainQuery query)
        {
            return ExecuteWithTransaction<IEntity>(() =>
            {
                ArgumentCollection args = query.CreateArguments();
                query.BuildParameter(args);
                string gSqlId = query.NamedGSqlId;
                IDictionary parameters = args.ToDictionary();
                InitializeExtendParameters(query, parameters);
                ISqlStatementExecutor executor = this._mappingFactory.GetExecutor(gSqlId);
                try
                {
                    executor.AttachSession(_session);
                    return (IEntity)executor.QueryForObject(parameters);
                }
                finally
                {
                    executor.DetachSession();
                }
            });
        }

        /// <summary>
        /// Runs the "_Count" statement. The result is unboxed straight to int, so the statement
        /// must return an Int32.
        /// </summary>
        public int Count(IPlainQuery query)
        {
            return this.ExecuteWithTransaction<int>(() =>
                {
                    ArgumentCollection args = query.CreateArguments();
                    query.BuildParameter(args);
                    string gSqlId = query.NamedGSqlId;
                    IDictionary parameters = args.ToDictionary();
                    InitializeExtendParameters(query, parameters);
                    ISqlStatementExecutor executor = this._mappingFactory.GetExecutor(gSqlId + "_Count");
                    try
                    {
                        executor.AttachSession(_session);
                        return (int)executor.QueryForObject(parameters);
                    }
                    finally
                    {
                        executor.DetachSession();
                    }
                });
        }
        #endregion
    }
}
