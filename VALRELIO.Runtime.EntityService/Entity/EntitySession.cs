/*
 * Implements entity persistence on NHibernate: checking existence, counting, selecting with
 * optional column projections and relation loading, inserting, updating and deleting whole object
 * graphs, and building raw ADO commands from entity queries. Entity queries are rendered to HQL
 * with arguments, run on the wrapped session, and, when a projection is set, turned back into
 * entities by AliasToGDOResultTransformer. Write paths cascade through composed relations by
 * recursion, and references to non-composed entities are swapped for session-loaded instances
 * while the work runs, then restored afterwards. Public operations wrap their work in the
 * inherited ExecuteWithTransaction, and database errors go through ConvertException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.Core.Transactions;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject.Entity.Collections;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.NHibernate.Transform;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.GSql.Client;
using VALRELIO.Runtime.GSql.Client.Translator;
using VALRELIO.Runtime.GSql.Dialect;
using VALRELIO.Runtime.Metadata.MetadataCach;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using global::NHibernate;
using global::NHibernate.AdoNet;
using global::NHibernate.AdoNet.Util;
using global::NHibernate.Engine;
using global::NHibernate.Engine.Query;
using global::NHibernate.Engine.Query.Sql;
using global::NHibernate.Hql.Ast.ANTLR;
using global::NHibernate.Impl;
using global::NHibernate.Loader.Custom;
using global::NHibernate.Persister.Entity;
using Spring.Dao;
using Spring.Data.NHibernate;
using Spring.Data.Support;
using Spring.Transaction;
using IQuery = global::NHibernate.IQuery;

namespace VALRELIO.Runtime.EntityService.Entity
{
    /// <summary>
    ///     Provides the concrete entity session accessor by using the NHibernate as database access layer.
    /// </summary>
    internal class EntitySession : DASSession, INativeQuery, IEntitySession
    {
        #region private member variables
        /// <summary>
        /// The NHibernate session every query and write in this class runs on; it is obtained in
        /// the constructor and handed back to EntitySessionUtils by Close.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Factory the session came from; Close uses it to release the session, and the exception
        /// translator is built from it.
        /// </summary>
        private readonly ISessionFactory _factory;
        /// <summary>
        /// Set by Close so that a second Close does nothing.
        /// </summary>
        private bool _closed;
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DASSession>();
        /// <summary>
        /// Shared metadata lookup used to resolve entity, key and link information by entity name
        /// or instance.
        /// </summary>
        private static IMetadataHelper helper = MetadataHelper.Instance;
        /// <summary>
        /// Created on first use by the AdoExceptionTranslator property and cached for the life of
        /// the session.
        /// </summary>
        private IAdoExceptionTranslator _adoExceptionTranslator;

        #endregion private member variables

        #region interface IEntitySession implements

        #region Exist(...)

        /// <summary>
        /// Runs the query with its projection removed, so the HQL selects whole entities, limits it
        /// to one row, and reports whether that row exists. The caller's projection is put back in
        /// the finally block, so the query object is unchanged afterwards even if the query throws.
        /// </summary>
        public bool Exist(IEntityQuery entityQuery)
        {
            string methodName = "Exist(IEntityQuery)";
            return ExecuteWithTransaction(delegate
                {
                    VALRELIO.Runtime.EntityService.Projections.Projection oldProjection = entityQuery.Projection;
                    try
                    {
                        entityQuery.Projection = null;
                        ArgumentCollection args = entityQuery.CreateArguments();
                        // SetMaxResults(1) keeps UniqueResult from failing when several rows
                        // match, because at most one row comes back.
                        IQuery query = _session.CreateQuery(entityQuery.ToHQLString(args)).SetMaxResults(1).SetParameters(args);
                        return query.UniqueResult() != null;
                    }
                    finally
                    {
                        entityQuery.Projection = oldProjection;
                    }
                }, true, PropagationOption.Supports, methodName);
        }

        /// <summary>
        /// Builds a fresh query on the named entity in this provider's data source, adds the
        /// condition, and delegates to Exist(IEntityQuery).
        /// </summary>
        public bool Exist(string entityName, Condition condition)
        {
            IEntityQuery query = (IEntityQuery)Query.QueryFactory.Create(entityName,Provider.DataSourceName);
            query.AddCondition(condition);
            return Exist(query);
        }

        /// <summary>
        /// Turns the key into an equality condition on the entity's key property; GetKeyCondition
        /// throws if the key or its metadata is missing.
        /// </summary>
        public bool Exist(IEntityKey key)
        {
            Condition condition = GetKeyCondition(key);
            return Exist(key.EntityName, condition);
        }

        #endregion Exist(...)

        #region Native Query

        /// <summary>
        /// Text placed between SQL statements when several queries are sent as one command; it is a
        /// fixed ";".
        /// </summary>
        public string MultipleQueriesSeparator
        {
            get
            {
                // NHibernate 5 的驱动不再给出分隔符，各驱动原先都是 ";"
                return ";";
            }
        }

        /// <summary>
        /// Asks the connection driver behind the session factory whether it can run several
        /// statements in one command; CreateBatcherSqlCommands uses this to choose between one
        /// combined command and one command per query.
        /// </summary>
        public bool SupportsMultipleQueries
        {
            get
            {
                SessionFactoryImpl factory = (SessionFactoryImpl) _session.SessionFactory;
                return
                    factory.ConnectionProvider.Driver.
                        SupportsMultipleQueries;
            }
        }

        /// <summary>
        /// Public entry point that uses this session's own SessionImpl for the private overload
        /// below.
        /// </summary>
        public void ExecuteReader(IDbCommand cmd, Action<IDataReader> callback)
        {
            SessionImpl s = (SessionImpl) _session;
            ExecuteReader(cmd, s, callback);
        }

        /// <summary>
        /// Logs the command, runs it through the session's batcher, and passes the open reader to
        /// the callback. Any exception is logged and rethrown after ConvertException, and the
        /// finally block always closes the command in the batcher and disposes the reader. The
        /// reader is still null there when execution itself failed.
        /// </summary>
        private void ExecuteReader(IDbCommand cmd, SessionImpl s, Action<IDataReader> callback)
        {
            IDataReader reader = null;
            try
            {
                s.Factory.Settings.SqlStatementLogger.LogCommand((System.Data.Common.DbCommand)cmd, FormatStyle.Basic);

                reader = s.Batcher.ExecuteReader((System.Data.Common.DbCommand)cmd);

                callback(reader);
            }
            catch (Exception ex)
            {
                logger.WriteTraceLog(LogLevel.Debug,ex.Message);
                throw ConvertException(ex);
            }
            finally
            {
                s.Batcher.CloseCommand((System.Data.Common.DbCommand)cmd, (System.Data.Common.DbDataReader)reader);
                if (reader != null) reader.Dispose();
            }
        }

        /// <summary>
        /// Turns an entity query into a ready-to-run ADO command without executing it. The HQL is
        /// parsed once as an IQuery to collect the bound parameter values, and the same HQL string
        /// is looked up in the factory's query plan cache to reach the translator's loader. The
        /// loader then builds the SQL command, and PrepareQueryCommand binds the values to it.
        /// </summary>
        public IDbCommand CreateBatcherSqlCommand(IEntityQuery entityQuery)
        {
            SessionImpl s = (SessionImpl) _session;
            ArgumentCollection args = entityQuery.CreateArguments();
            string hql = entityQuery.ToHQLString(args);
            AbstractQueryImpl query = (AbstractQueryImpl)s.CreateQuery(hql).SetParameters(args);
            // A positive MaxResultCount limits the rows to one more than the count, so 100 gives
            // 101. Zero or less leaves the query unlimited.
            if (entityQuery.MaxResultCount > 0)
            {
                query.SetMaxResults(entityQuery.MaxResultCount + 1);
            }

            QueryParameters qp = query.GetQueryParameters();

            SessionFactoryImpl sessionFactory = (SessionFactoryImpl)s.SessionFactory;

            IQueryPlan plan = sessionFactory.QueryPlanCache.GetHQLQueryPlan(new global::NHibernate.Hql.StringQueryExpression(hql), false, s.EnabledFilters);
            // Only the first translator of the plan is used, so the HQL is expected to translate
            // to a single SQL statement.
            QueryTranslatorImpl q = ((QueryTranslatorImpl)plan.Translators[0]);

            return PrepareQueryCommand(q.Loader.CreateSqlCommand(qp, s), s);
        }

        /// <summary>
        /// Builds ADO commands for several entity queries. Each query is parsed with its own
        /// arguments, and unknown named parameters are ignored so an argument set may hold names
        /// the HQL does not use. With more than one query and driver support, all statements are
        /// merged into one command; otherwise each query gets its own command. An empty sequence
        /// yields an empty array.
        /// </summary>
        public IDbCommand[] CreateBatcherSqlCommands(IEnumerable<IEntityQuery> entityQueries)
        {
            SessionImpl s = (SessionImpl)_session;

            SessionFactoryImpl sessionFactory = (SessionFactoryImpl)s.SessionFactory;

            List<IQuery> list = new List<IQuery>(50);
            foreach (var entityQuery in entityQueries)
            {
                ArgumentCollection args = entityQuery.CreateArguments();
                string hql = entityQuery.ToHQLString(args);
                AbstractQueryImpl query = (AbstractQueryImpl)s.CreateQuery(hql);
                // Must be set before SetParameters so arguments that the HQL does not reference
                // are skipped rather than rejected.
                query.SetIgnoreUknownNamedParameters(true);
                query.SetParameters(args);
                list.Add(query);
            }

            // A single query always takes the per-query branch below, even when the driver
            // supports multiple statements.
            if (list.Count > 1 && SupportsMultipleQueries)
            {
                // NHibernate 5 的 MultiQueryImpl 不再公开这些步骤：按其做法把各查询的 SQL 以分隔符连接，再逐个绑定参数
                List<global::NHibernate.SqlCommand.ISqlCommand> commands = new List<global::NHibernate.SqlCommand.ISqlCommand>();
                global::NHibernate.SqlCommand.SqlStringBuilder sql = new global::NHibernate.SqlCommand.SqlStringBuilder();
                for (int i = 0; i < list.Count; i++)
                {
                    AbstractQueryImpl query = (AbstractQueryImpl)list[i];
                    IQueryPlan plan = sessionFactory.QueryPlanCache.GetHQLQueryPlan(new global::NHibernate.Hql.StringQueryExpression(query.QueryString), false, s.EnabledFilters);
                    commands.Add(((QueryTranslatorImpl)plan.Translators[0]).Loader.CreateSqlCommand(query.GetQueryParameters(), s));
                    // Each statement is followed by the separator, so two queries give
                    // "sql1;sql2;".
                    sql.Add(commands[i].Query).Add(MultipleQueriesSeparator);
                }

                global::NHibernate.SqlCommand.SqlString sqlString = sql.ToSqlString();
                // The combined command declares the parameter types of all statements in order, so
                // its parameter list is the concatenation of each statement's list.
                System.Data.Common.DbCommand selectCmd = s.Batcher.PrepareQueryCommand(CommandType.Text, sqlString, commands.SelectMany(c => c.ParameterTypes).ToArray());
                IList<global::NHibernate.SqlCommand.Parameter> parameters = sqlString.GetParameters().ToList();
                // Each statement binds its values at its own position in the combined list: with 2
                // parameters in the first query and 3 in the second, the first binds from offset 0
                // and the second from offset 2, filling 5 slots.
                int offset = 0;
                foreach (global::NHibernate.SqlCommand.ISqlCommand command in commands)
                {
                    command.Bind(selectCmd, parameters, offset, s);
                    offset += command.ParameterTypes.Length;
                }

                return new[] { selectCmd };
            }
            else
            {
                List<IDbCommand> cmds = new List<IDbCommand>(50);
                foreach (AbstractQueryImpl query in list)
                {

                    QueryParameters qp = query.GetQueryParameters();

                    IQueryPlan plan = sessionFactory.QueryPlanCache.GetHQLQueryPlan(new global::NHibernate.Hql.StringQueryExpression(query.QueryString), false, s.EnabledFilters);
                    QueryTranslatorImpl q = ((QueryTranslatorImpl)plan.Translators[0]);

                    IDbCommand cmd = PrepareQueryCommand(q.Loader.CreateSqlCommand(qp, s), s);

                    cmds.Add(cmd);
                }

                return cmds.ToArray();
            }

        }

        /// <summary>
        /// Prepares a text command through the session's batcher with the statement's SQL and
        /// parameter types, then binds the statement's values into it.
        /// </summary>
        private static IDbCommand PrepareQueryCommand(global::NHibernate.SqlCommand.ISqlCommand sqlCommand, SessionImpl s)
        {
            System.Data.Common.DbCommand cmd = s.Batcher.PrepareQueryCommand(CommandType.Text, sqlCommand.Query, sqlCommand.ParameterTypes);
            sqlCommand.Bind(cmd, s);
            return cmd;
        }

        /// <summary>
        /// Gives direct access to the wrapped NHibernate session; PropertyExpandor reads it to run
        /// its own queries.
        /// </summary>
        public ISession InnerSession
        {
            get
            {
                return _session;
            }
        }
        #endregion Native Query

        #endregion interface IEntitySession implements

        #region internal methods

        /// <summary>
        /// Obtains the session through EntitySessionUtils, creating one only if allowCreate
        /// permits. Flush mode Commit means pending changes are written when the transaction
        /// commits rather than before each query.
        /// </summary>
        internal EntitySession(ISessionFactory sessionFactory, bool allowCreate, bool batchUpdate, IGTPDbProvider provider)
            : base(batchUpdate, provider)
        {
            _session = EntitySessionUtils.GetSession(sessionFactory, provider, allowCreate);
            _session.FlushMode = FlushMode.Commit;
            _factory = sessionFactory;
        }
        #endregion internal methods

        #region override methods

        /// <summary>
        /// Detaches every entity the session is tracking, so pending unflushed changes to them are
        /// not written.
        /// </summary>
        public override void Clear()
        {
            _session.Clear();
        }

        protected override IPlatformTransactionManager CreateTransactionManager()
        {
            return VALRELIOTransactionManager.CreateDefaultTxTransactionManager();
        }

        /// <summary>
        /// Writes pending session changes to the database right away instead of waiting for commit.
        /// </summary>
        public override void Flush()
        {
            _session.Flush();
        }

        /// <summary>
        /// Built lazily from the session factory the first time a conversion needs it, then reused.
        /// </summary>
        protected override IAdoExceptionTranslator AdoExceptionTranslator
        {
            get
            {
                if (_adoExceptionTranslator == null)
                {
                    _adoExceptionTranslator = SessionFactoryUtils.NewAdoExceptionTranslator(_factory);
                }

                return _adoExceptionTranslator;
            }
        }

        /// <summary>
        /// Maps NHibernate errors to data-access exceptions, then gives foreign-key violations a
        /// domain-specific exception. ADOException is tested before HibernateException because it
        /// derives from it and needs the translator-based conversion. The foreign-key check runs on
        /// the already converted exception.
        /// </summary>
        protected override Exception ConvertException(Exception ex)
        {
            if (ex is ADOException)
            {
                ex = SessionFactoryUtils.ConvertAdoAccessException(this.AdoExceptionTranslator, (ADOException)ex);
            }
            else if (ex is global::NHibernate.HibernateException)
            {
                ex = SessionFactoryUtils.ConvertHibernateAccessException((global::NHibernate.HibernateException)ex);
            }

            if (ex is DatabaseForeignKeyException)
            {
                return ForeignKeyException(ex);
            }

            return ex;
        }

        #endregion override methods

        #region private methods

        /// <summary>
        /// Builds a foreign-key exception from a database error. The provider's DatabaseType text
        /// picks the dialect, and any other value becomes NativeDb.Unknown. The dialect pulls the
        /// constraint name out of the error message. With no name, the exception is returned
        /// unchanged. A known constraint yields an exception carrying the entity and property names
        /// and the current module code; an unknown one yields a not-found error with just the
        /// constraint name.
        /// </summary>
        private Exception ForeignKeyException(Exception ex)
        {
            NativeDb dbType = NativeDb.Unknown;

            if (Provider.DatabaseType == "Oracle")
            {
                dbType = NativeDb.Oracle;
            }
            else if (Provider.DatabaseType == "Microsoft SQL Server")
            {
                dbType = NativeDb.MSSQLServer;
            }
            else if (Provider.DatabaseType == "GSql")
            {
                dbType = NativeDb.Gsql;
            }

            BaseDialect translator = TranslatorFactory.GetTranslator(dbType);
            string fkName = translator.ParseFKNameFormExceptionMessage(ex.Message);

            if (string.IsNullOrEmpty(fkName))
            {
                return ex;
            }

            // Looks up the stored description of the constraint by name; a null result selects the
            // not-found error below.
            ExceptionWrapper wrapper =ForeignKeyCach.GetExceptionMessage(fkName);

            if (wrapper != null)
            {
                wrapper.ModuleCode = DataContextManager.RequestContext.BizComponentName;
                ex = new VALRELIODasForeignKeyException(ex, "DB_FOREIGNKEY_ERROR", wrapper, wrapper.SelfEntityFullName, wrapper.MastEntityFullName, wrapper.SelfPropertyName);
            }
            else
            {
                ex = new VALRELIODasForeignKeyException(ex, "DB_FOREIGNKEY_NOT_FIND_ERROR", wrapper, fkName);
            }

            return ex;
        }

        /// <summary>
        ///     Close this entity session.
        /// </summary>
        public override void Close()
        {
            if (!_closed)
            {
                try
                {
                    EntitySessionUtils.ReleaseSession(_session, _factory, Provider);
                }
                finally
                {
                    _closed = true;
                }
            }
        }

        /// <summary>
        /// Builds an equality condition on the entity's key property for the given key value. A
        /// non-empty alias qualifies the property name, so alias "e" and key property "Id" give
        /// "e.Id". Throws ArgumentNullException for a null key or entity name, and
        /// VALRELIODasException when the entity metadata or its key information is missing.
        /// </summary>
        internal static Condition GetKeyCondition(IEntityKey key, string entityAlias = null)
        {
            if (key == null || key.EntityName == null)
            {
                logger.WriteTraceLog(LogLevel.Debug, "参数为空");
                throw new ArgumentNullException("GetKeyCondition(IEntityKey key)");
            }

            IEntityInfo meta = helper.GetEntityInfo(key.EntityName);

            if (meta == null)
            {
                logger.WriteTraceLog(LogLevel.Debug, "实体信息没有找到");
                throw new VALRELIODasException("000015$ENTITY_META_NOT_FOUND", key.EntityName);
            }

            IEntityKeyInfo entityKeyInfo = meta.EntityKey;

            string keyPropertyName = null;

            if (entityKeyInfo != null)
            {
                if (string.IsNullOrEmpty(entityAlias))
                {
                    keyPropertyName = entityKeyInfo.PropertyName;
                }
                else
                {
                    keyPropertyName = entityAlias + "." + entityKeyInfo.PropertyName;
                }
            }

            if (keyPropertyName == null)
            {
                logger.WriteTraceLog(LogLevel.Debug, "实体的主键信息没有找到");
                throw new VALRELIODasException("000014$ENTITY_KEY_META_NOT_FOUND", meta.FullName);
            }

            return Condition.KeyEqualConditionExpression(keyPropertyName, key.Value);
        }

        /// <summary>
        /// A key counts as assigned when its property holds a non-null value; SaveOrUpdateEntity
        /// uses this to choose between insert and update.
        /// </summary>
        private bool IsKeyAssigned(IEntity entity, IEntityKeyInfo keyInfo)
        {
            return !entity.IsNull(keyInfo.PropertyName);
        }

        /// <summary>
        /// Points a child entity back at its parent before the child is saved. For a bidirectional
        /// relation the child's opposite property is set; for a one-way one-to-one relation, the
        /// child property named after the source entity is set. Other one-way relations leave the
        /// child untouched.
        /// </summary>
        private void SetForeignKeyValues(IEntity entity, ILinkPropertyInfo linkProperty, IEntity child)
        {
            IRelationInfo relationInfo = linkProperty.Relation;
            if (relationInfo.IsBidirectional)
            {
                child[relationInfo.DestinationPropertyName] = entity;
            }
            else
            {
                if (relationInfo.RelationType == RelationType.OneOne)
                {
                    child[relationInfo.SourceEntity.Name] = entity;
                }
            }
        }

        private static bool HasProjection(IEntityQuery entityQuery)
        {
            return entityQuery.Projection != null;
        }

        /// <summary>
        /// Counts the rows an entity query would return. The count runs on a clone whose projection
        /// is just the key property and whose sorts are switched off. Its SQL is wrapped in an
        /// outer "select Count(*) ... From(...) t_src" and executed directly. If no row is read,
        /// the result stays 0.
        /// </summary>
        public int Count(IEntityQuery entityQuery)
        {
            IDbCommand cmd = null;
            entityQuery = entityQuery.Clone();
            entityQuery.Projection = Projection.NewSelectProjection(entityQuery.Entity.EntityKey.PropertyName, null);
            entityQuery.DisableSorts();
            try
            {
                SessionImpl s = (SessionImpl)_session;
                cmd = CreateBatcherSqlCommand(entityQuery);
                string sql = cmd.CommandText;
                // Wrapping the generated SQL as a derived table lets any joins and conditions stay
                // as they are while only the outer select counts the rows.
                cmd.CommandText = "select Count(*) as row_count From(" + sql + ") t_src";
                int ret = 0;
                ExecuteReader(cmd, s, (reader) =>
                {
                    if (reader.Read())
                    {
                        ret = Convert.ToInt32(reader.GetValue(0));
                    }
                });
                return ret;
            }
            finally
            {
                entityQuery.EnableSorts();
            }
        }

        /// <summary>
        /// Marks the entity's current state as accepted before inserting, when it supports change
        /// tracking.
        /// </summary>
        public void Insert(IEntity entity)
        {
            if (entity is IBaseEntity)
            {
                ((IBaseEntity)entity).AcceptChanges();
            }
            InnerInsert(entity);
        }

        private void InnerInsert(IEntity entity)
        {
            InnerInsert(entity, true);
        }

        /// <summary>
        /// Inserts the entity graph in a transaction that joins an existing one or starts one. The
        /// map collects, per entity, the references InnerInsert0 swapped for session-loaded
        /// instances. The finally block puts the original objects back even if the insert fails.
        /// Array values are appended item by item to the entity's list, and any other value is
        /// assigned back to its property.
        /// </summary>
        private void InnerInsert(IEntity entity, bool autoGenerateKeyIfNeeded)
        {
            Dictionary<IEntity, Dictionary<string, object>> map = new Dictionary<IEntity, Dictionary<string, object>>();
            try
            {
                ExecuteWithTransaction(() =>
                {
                    InnerInsert0(entity, map, autoGenerateKeyIfNeeded);
                }, false, PropagationOption.Required);
            }
            finally
            {
                foreach (KeyValuePair<IEntity, Dictionary<string, object>> pair in map)
                {
                    IEntity targetEntity = pair.Key;
                    foreach (KeyValuePair<string, object> itemPair in pair.Value)
                    {
                        string key = itemPair.Key;
                        object value = itemPair.Value;
                        if ((value is Array))
                        {
                            var collection = targetEntity.GetList(key);
                            IList itemList = value as IList;

                            for (int i = 0; i < itemList.Count; i++)
                            {
                                collection.Add(itemList[i]);
                            }
                        }
                        else
                        {
                            targetEntity[key] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one entity, then its composed children recursively. The entity must have
        /// metadata and a key property name, or VALRELIODasException is thrown. The parent is saved
        /// before its children so their back references point to an entity already in the session.
        /// Single references to non-composed entities are swapped for instances loaded by key, and
        /// the originals are recorded in the map so InnerInsert0's caller can restore them.
        /// </summary>
        private void InnerInsert0(IEntity entity, Dictionary<IEntity, Dictionary<string, object>> map, bool autoGenerateKeyIfNeeded)
        {
            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entity);

            if (meta == null)
            {
                logger.WriteTraceLog(LogLevel.Debug, "实体信息没有找到");
                throw new VALRELIODasException("000015$ENTITY_META_NOT_FOUND", entity.GetTypeName());
            }

            IEntityKeyInfo keyInfo = meta.EntityKey;
            string idPropertyName = keyInfo == null ? null : keyInfo.PropertyName;

            if (String.IsNullOrEmpty(idPropertyName))
            {
                logger.WriteTraceLog(LogLevel.Debug, "实体信息没有找到");
                throw new VALRELIODasException("000014$ENTITY_KEY_META_NOT_FOUND", meta.FullName);
            }

            // Every inserted entity gets a new GUID string in its "guid" property, whatever its
            // key type.
            entity["guid"] = System.Guid.NewGuid().ToString();

            // Keys are generated only for BusinessKey entities, and only when the caller allows
            // it. The one-to-one child path passes false, so such a child keeps the key it already
            // has.
            if (keyInfo.GenerateType == GenerateType.BusinessKey && autoGenerateKeyIfNeeded)
            {
                IPropertyInfo keyProperty = meta[keyInfo.PropertyName];

                VALRELIO.Runtime.Metadata.Model.DataType dataType = keyProperty.DataType;
                switch (dataType.BasicType)
                {
                    case (BasicDataType.Integer):
                        IPersistentEntityInfo persistentMeta = MetadataHelper.Instance.GetPersistentEntityInfo(entity);
                        // Integer keys come from GetNextSequence for the entity's mapped table,
                        // named by its full table name.
                        entity[idPropertyName] = GetNextSequence(persistentMeta.Table.FullName);
                        break;
                    case (BasicDataType.String):
                        // String keys use a GUID in "N" format: 32 hex digits without hyphens.
                        entity[idPropertyName] = Guid.NewGuid().ToString("N");
                        break;
                    default:
                        logger.WriteTraceLog(LogLevel.Debug, "不支持的实体主键值或类型：" + dataType.BasicRuntimeType);
                        throw new DataObject.VALRELIODataException("000019$NOT_SUPPORTED_ENTITY_KEY_OR_TYPE", dataType.BasicRuntimeType);
                }
            }

            _session.Save(entity.GetTypeName(), entity);
            Dictionary<string, object> subDict = new Dictionary<string, object>();
            // Composed collections insert every child, and composed single links insert their
            // child unless the relation is one-to-many. Non-composed collections are skipped. A
            // non-composed single reference is replaced by the session's instance for the same
            // key.
            foreach (ILinkPropertyInfo linkProperty in meta.GetAllLinkProperties())
            {
                IRelationInfo relationInfo = linkProperty.Relation;
                if (linkProperty.IsCompose)
                {
                    if (linkProperty.IsCollection)
                    {
                        IList children = entity.GetList(linkProperty.Name);
                        if (children != null && children.Count != 0)
                        {
                            for (int i = 0; i < children.Count; i++)
                            {
                                IEntity subEntity = children[i] as IEntity;
                                InnerInsert0(entity, relationInfo, subEntity, map);
                            }
                        }
                    }
                    else
                    {
                        if (relationInfo.RelationType != RelationType.OneMany)
                        {
                            IEntity subEntity = entity.GetEntity(linkProperty.Name);
                            if (subEntity != null)
                            {
                                InnerInsert0(entity, relationInfo, subEntity, map);
                            }
                        }
                    }
                }
                else
                {
                    if (linkProperty.IsCollection)
                    {
                        continue;
                    }

                    IEntity target = entity.GetEntity(linkProperty.Name);
                    if (target != null)
                    {
                        // Session.Load gives the instance the session associates with this key, so
                        // saving the entity refers to a session-bound object rather than the
                        // caller's detached one.
                        IEntity inSession = (IEntity)_session.Load(target.GetTypeName(), target.GetEntityKey().Value);
                        entity.SetEntity(linkProperty.Name, inSession);
                        subDict.Add(linkProperty.Name, target);
                    }
                }
            }

            if (subDict.Count > 0)
            {
                map.Add(entity, subDict);
            }
        }

        /// <summary>
        /// Prepares a composed child for insertion. A bidirectional relation sets the child's back
        /// reference to the parent. A one-way relation must be one-to-one or VALRELIODasException
        /// is thrown; in that case the child property named after the source entity is set and key
        /// generation is turned off. The parent's changes are accepted for each child before the
        /// child is inserted.
        /// </summary>
        private void InnerInsert0(IEntity parentEntity, IRelationInfo relation, IEntity subEntity, Dictionary<IEntity, Dictionary<string, object>> map)
        {
            bool autoGenerateKey = true;
            if (relation.IsBidirectional)
            {
                subEntity[relation.DestinationPropertyName] = parentEntity;
            }
            else
            {
                if (relation.RelationType != RelationType.OneOne)
                {
                    throw new VALRELIODasException("000039$COMPOSE_AND_NOT_BIDIRECTIONAL_RELATION_MUST_BE_ONEONE", relation.SourceEntityName, relation.DestinationEntityName);
                }
                else
                {
                    autoGenerateKey = false;
                    // 一对一单向关联关系
                    string name = relation.SourceEntity.Name;
                    subEntity[name] = parentEntity;
                }
            }

            // 把关联实体的状态改为Flush 状态
            if (parentEntity is IBaseEntity)
            {
                ((IBaseEntity)parentEntity).AcceptChanges();
            }

            InnerInsert0(subEntity, map, autoGenerateKey);
        }

        #region ExpandPropertyMethods
        /// <summary>
        /// Loads all relation properties of an entity in place. An entity without persistent
        /// metadata is left untouched, and the loading is done by a PropertyExpandor bound to this
        /// session.
        /// </summary>
        public void ExpandRelations(IEntity entity)
        {
            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entity);
            if (meta == null)
                return;

            string methodName = "ExpandRelations(IEntity)";
            ExecuteWithTransaction(
                () =>
                {
                    PropertyExpandor expandor = new PropertyExpandor(this);
                    expandor.ExpandRelations(entity, meta);
                }, true, PropagationOption.Supports, methodName);
        }

        /// <summary>
        /// Loads only the named relation properties; names that are not relation properties are
        /// ignored by the expandor.
        /// </summary>
        public void ExpandRelations(IEntity entity, params string[] relationProperties)
        {
            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entity);
            if (meta == null)
                return;

            string methodName = "ExpandRelations(IEntity, params string[])";
            ExecuteWithTransaction(
                () =>
                {
                    PropertyExpandor expandor = new PropertyExpandor(this);
                    expandor.ExpandRelations(entity, meta, relationProperties);
                }, true, PropagationOption.Supports, methodName);
        }

        /// <summary>
        /// Loads large-object property values into the entity. An empty name list means every
        /// large-object property of the entity type.
        /// </summary>
        public void ExpandLobProperties(IEntity entity, params string[] lobProperties)
        {
            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entity);
            if (meta == null)
                return;

            string methodName = "ExpandLobProperties(IEntity, params string[])";
            ExecuteWithTransaction(
                () =>
                {
                    PropertyExpandor expandor = new PropertyExpandor(this);
                    expandor.ExpandLobProperties(entity, meta, lobProperties);
                }, true, PropagationOption.Supports, methodName);
        }
        #endregion

        /// <summary>
        /// Same as the paged overload with begin and length 0, which returns all matching rows.
        /// </summary>
        public IList<T> SelectList<T>(IEntityQuery entityQuery, ProjectionLookup projections = null) where T : IEntity
        {
            return SelectList<T>(entityQuery, 0, 0, projections);
        }

        /// <summary>
        /// Collects results into a typed list. The private SelectList fills it, so every returned
        /// row must be a T.
        /// </summary>
        public IList<T> SelectList<T>(IEntityQuery entityQuery, int begin, int length, ProjectionLookup projections = null) where T : IEntity
        {
            List<T> result = new List<T>();
            SelectList(entityQuery, begin, length, result, projections);
            return result;
        }

        public IList SelectList(IEntityQuery entityQuery, ProjectionLookup projections = null)
        {
            return SelectList(entityQuery, 0, 0, projections);
        }

        public IList SelectList(IEntityQuery entityQuery, int begin, int length, ProjectionLookup projections = null)
        {
            IList result = new ArrayList();
            SelectList(entityQuery, begin, length, result, projections);
            return result;
        }

        /// <summary>
        /// Runs a list query on a clone of the caller's query. Without projections, each
        /// non-abstract, non-composed, single-valued relation is added as a left join. With
        /// projections, the selected columns of those related entities and of the root entity are
        /// collected into one projection list. Paging applies only when length is positive and
        /// begin is not negative. Rows are transformed into entities when a projection is set and
        /// appended to the given list.
        /// </summary>
        private void SelectList(IEntityQuery entityQuery, int begin, int length, IList results, ProjectionLookup projections)
        {
            string methodName = "SelectList(IEntityQuery, int, int, IList, ProjectionLookup))";
            ExecuteWithTransaction(() =>
            {
                entityQuery = entityQuery.Clone();
                ProjectionList pList = Projection.List();

                IPersistentEntityInfo oppEntityInfo = entityQuery.Entity;
                string currentEntityPath = string.Empty;

                // Makes sure the root's key property is selected when projections include specific
                // columns; PrepareProjectionLookup throws if an exclude list names the key.
                PrepareProjectionLookup(oppEntityInfo, currentEntityPath, projections);

                // 处理一对一扩展关联，采用左关联；集合关系和一对多关联关系由Expandor默认处理或通过ExpandRelations处理
                foreach (ILinkPropertyInfo link in oppEntityInfo.GetAllLinkProperties())
                {
                    if (!link.IsAbstracted && !link.IsCompose && !link.IsCollection)
                    {
                        if (projections == null)
                        {
                            entityQuery.AddJoin(link.Name, JoinType.LeftJoin, entityQuery.Alias, null, true);
                        }
                        else
                        {
                            // The related entity's columns are selected under the link name as
                            // prefix, so link "Customer" selects paths such as "Customer.Name".
                            GetProjectionList(link.OppositeEntity, projections, ref pList, currentEntityPath, link.Name, false);
                            entityQuery.Projection = pList;
                        }
                    }
                }

                if (projections != null)
                {
                    GetProjectionList(oppEntityInfo, projections, ref pList, currentEntityPath, "", false);
                }

                if (pList.Count > 0)
                {
                    entityQuery.Projection = pList;
                }

                ArgumentCollection args = entityQuery.CreateArguments();
                string hql = entityQuery.ToHQLString(args);

                IQuery query = this._session.CreateQuery(hql).SetParameters(args);
                if (begin >= 0 && length > 0)
                {
                    query.SetMaxResults(length).SetFirstResult(begin);
                }

                if (HasProjection(entityQuery))
                    query.SetResultTransformer(new AliasToGDOResultTransformer(entityQuery.Entity.FullName));

                query.List(results);
            }, true, PropagationOption.Supports, methodName);
        }

        public T SelectOne<T>(IEntityKey key, SortLookup sorts = null,
                          ProjectionLookup projections = null) where T : IEntity
        {
            return (T) SelectOne(key, sorts, projections);
        }

        public T SelectOne<T>(IEntityQuery entityQuery, SortLookup sorts = null, ProjectionLookup projections = null)
            where T : IEntity
        {
            return (T) SelectOne(entityQuery, sorts, projections);
        }


        /// <summary>
        /// Loads one entity by key. The entity metadata and its key property must exist or
        /// VALRELIODasException is thrown. The key condition is qualified with the new query's
        /// alias before delegating to the query-based SelectOne.
        /// </summary>
        public IEntity SelectOne(IEntityKey key, SortLookup sorts = null, ProjectionLookup projections = null)
        {
            IEntityInfo meta = helper.GetEntityInfo(key.EntityName);
            if (meta == null)
            {
                logger.WriteTraceLog(LogLevel.Debug, "实体信息没有找到");
                throw new VALRELIODasException("000015$ENTITY_META_NOT_FOUND", key.EntityName);
            }

            IEntityKeyInfo entityKeyInfo = meta.EntityKey;

            string keyPropertyName = entityKeyInfo == null ? null : entityKeyInfo.PropertyName;

            if (string.IsNullOrEmpty(keyPropertyName))
            {
                logger.WriteTraceLog(LogLevel.Debug, "实体信息没有找到");
                throw new VALRELIODasException("000014$ENTITY_KEY_META_NOT_FOUND", key.EntityName);
            }

            IEntityQuery query = (IEntityQuery)Query.QueryFactory.Create(key.EntityName, Provider.DataSourceName);

            query.AddCondition(GetKeyCondition(key, query.Alias));

            return SelectOne(query, sorts, projections);
        }

        /// <summary>
        /// Loads the first matching entity and then its expanded relations. PrepareResultProperties
        /// adds joins or projections to the cloned query and returns the relations to fetch
        /// afterwards. The query is limited to one row, and null is returned when nothing matches.
        /// Otherwise each returned relation is fetched by FetchChildren and set on the entity.
        /// </summary>
        public IEntity SelectOne(IEntityQuery entityQuery, SortLookup sorts = null, ProjectionLookup projections = null)
        {
            entityQuery = entityQuery.Clone();
            string methodName = "SelectOne(IEntityQuery, SortLookup, ProjectionLookup)";
            return ExecuteWithTransaction<VALRELIOEntity>(() =>
            {
                IEntityInfo meta = entityQuery.Entity;

                IPersistentEntityInfo oppEntityInfo = meta as IPersistentEntityInfo;

                string currentPropertyPath = string.Empty;

                IList<ILinkPropertyInfo> newProperties = PrepareResultProperties(oppEntityInfo, currentPropertyPath, projections, entityQuery, false);

                ArgumentCollection args = entityQuery.CreateArguments();
                string hql = entityQuery.ToHQLString(args);

                IQuery query = this._session.CreateQuery(hql).SetMaxResults(1).SetParameters(args);

                if (HasProjection(entityQuery))
                    query.SetResultTransformer(new AliasToGDOResultTransformer(entityQuery.Entity.FullName));

                object rt = query.UniqueResult();

                if (rt == null)
                {
                    return null;
                }

                VALRELIOEntity entity = (VALRELIOEntity)rt;
                //获得扩展属性值
                InnerLoadRelations(entity, newProperties, currentPropertyPath, sorts, projections);

                return entity;
            }, true, PropagationOption.Supports, methodName);
        }

        #region expand relation members for SelectOne

        /// <summary>
        /// Fetches the related entity or entities for one relation of a loaded parent. The child
        /// query filters on the opposite property equal to the parent. Without an opposite
        /// property, a non-one-to-one relation filters on the child property named after the parent
        /// entity type, and a one-to-one relation filters on the child's own key; both compare
        /// against the parent's key value. Sorts apply only to collections, taken from the node at
        /// the relation's path.
        /// </summary>
        private object FetchChildren(VALRELIOEntity entity, string currentEntityPath, ILinkPropertyInfo linkPropertyInfo, SortLookup sorts, ProjectionLookup projections)
        {
            IPersistentEntityInfo oppEntityInfo = linkPropertyInfo.OppositeEntity;
            string oppFullName = oppEntityInfo.FullName;

            EntityQuery query =
                new EntityQuery(MetadataHelper.Instance.GetPersistentEntityInfo(oppFullName));

            // Extends the path used to look up projections and sorts, so "" and "Lines" give
            // "Lines", and "Lines" and "Product" give "Lines.Product".
            currentEntityPath = GetCurrentPropertyPath(currentEntityPath, linkPropertyInfo.Name);
            // asLink is true here, so a related entity with no projection node selects all its
            // persistent properties once projections are in use.
            IList<ILinkPropertyInfo> newProperties = PrepareResultProperties(oppEntityInfo, currentEntityPath, projections, query, true);

            ILinkPropertyInfo opposite = linkPropertyInfo.OppositeProperty;
            string onEntityProperty = null;
            if (opposite != null)
            {
                onEntityProperty = query.Alias + "." + opposite.Name;
                query.AddCondition(Condition.EqualExpression(onEntityProperty, entity));
            }
            else
            {
                IRelationInfo r = linkPropertyInfo.Relation;
                if (r.RelationType != RelationType.OneOne)
                {
                    onEntityProperty = query.Alias + "." + linkPropertyInfo.Entity.Name;
                }
                else
                {
                    onEntityProperty = query.Alias + "." + r.DestinationEntity.EntityKey.PropertyName;
                }

                query.AddCondition(Condition.EqualExpression(onEntityProperty, ((AbstractEntity)entity).GetEntityKey().Value));
            }

            if (linkPropertyInfo.IsCollection && sorts != null)
            {
                SortLookup.EntityNode node = sorts[currentEntityPath];
                if (node != null)
                {
                    foreach (Sort sort in node.Values)
                    {
                        query.AddSort(sort);
                    }
                }
            }

            ArgumentCollection args = query.CreateArguments();
            string hql = query.ToHQLString(args);

            IQuery itemQuery = this._session.CreateQuery(hql).SetParameters(args);

            if (HasProjection(query))
                itemQuery.SetResultTransformer(new AliasToGDOResultTransformer(query.Entity.FullName));

            object rt = null;
            if (linkPropertyInfo.IsCollection)
            {
                IEntityList list = EntityFactory.CreateEntityList(oppFullName);
                itemQuery.List(list);
                // An empty list is returned as is, without loading deeper relations; it is still
                // non-null, so the parent property is set to the empty list.
                if (list.Count == 0)
                {
                    return list;
                }
                rt = list;
            }
            else
            {
                rt = itemQuery.UniqueResult();
                if (rt == null)
                {
                    return null;
                }
            }

            // Only composed relations load their children's own relations, recursively along the
            // extended path; referenced entities are returned without further expansion.
            if (linkPropertyInfo.IsCompose)
            {
                if ((rt is IList))
                {
                    foreach (VALRELIOEntity item in (IList)rt)
                    {
                        InnerLoadRelations(item, newProperties, currentEntityPath, sorts, projections);
                    }
                }
                else
                {
                    InnerLoadRelations((VALRELIOEntity)rt, newProperties, currentEntityPath, sorts, projections);
                }
            }

            return rt;
        }

        /// <summary>
        /// Joins a parent path and a property name with a dot, or returns the property name alone
        /// when the parent path is null or empty.
        /// </summary>
        private string GetCurrentPropertyPath(string entityPath, string propName)
        {
            string rt = null;
            if (String.IsNullOrEmpty(entityPath))
            {
                rt = propName;
            }
            else
            {
                rt = entityPath + "." + propName;
            }

            return rt;
        }

        /// <summary>
        /// Fetches each listed relation and sets it as the entity's current value; a null result
        /// leaves the property unchanged.
        /// </summary>
        private void InnerLoadRelations(VALRELIOEntity en, IList<ILinkPropertyInfo> extendedProperties, string currentPath, SortLookup sorts, ProjectionLookup projections)
        {
            foreach (ILinkPropertyInfo p in extendedProperties)
            {
                object rtValue = FetchChildren(en, currentPath, p, sorts, projections);
                if (rtValue != null)
                {
                    en.Set(p.Name, EntityValueVersion.Current, rtValue);
                }
            }
        }

        /// <summary>
        /// Decides how each relation is loaded for a select. Abstract links are skipped. Composed
        /// links are returned for later fetching, except single-valued one-to-many ones.
        /// Non-composed single links become left joins without projections, or projected columns
        /// with them. Non-composed collections are returned for later fetching without projections,
        /// or projected with them. With projections, the root's own columns are added and merged
        /// with any projection already on the query.
        /// </summary>
        private IList<ILinkPropertyInfo> PrepareResultProperties(IPersistentEntityInfo oppEntityInfo, string currentEntityPath, ProjectionLookup projections,
            IEntityQuery entityQuery, bool asLink)
        {
            IList<ILinkPropertyInfo> newProperties = new List<ILinkPropertyInfo>();
            ProjectionList pList = Projection.List();

            PrepareProjectionLookup(oppEntityInfo, currentEntityPath, projections);

            // 处理一对一扩展关联，采用左关联；集合关系和一对多关联关系由Expandor默认处理或通过ExpandRelations处理
            foreach (ILinkPropertyInfo link in oppEntityInfo.GetAllLinkProperties())
            {
                if (link.IsAbstracted)
                {
                    continue;
                }

                //Expand one to many or many to many relationship
                if (link.IsCompose)
                {
                    IRelationInfo relationInfo = link.Relation;

                    if (relationInfo.RelationType != RelationType.OneMany || link.IsCollection)
                    {
                        newProperties.Add(link);
                    }
                }
                else
                {
                    if (!link.IsCollection)// Expand one to one relation: processed by left join
                    {
                        if (projections == null)
                        {
                            entityQuery.AddJoin(link.Name, JoinType.LeftJoin, entityQuery.Alias, null, true);
                        }
                        else
                        {
                            GetProjectionList(link.OppositeEntity, projections, ref pList, currentEntityPath, link.Name, asLink);
                        }
                    }
                    else // Expand association
                    {
                        if (projections == null)
                        {
                            newProperties.Add(link);                            
                        }
                        else
                        {
                            GetProjectionList(link.OppositeEntity, projections, ref pList, currentEntityPath, link.Name, asLink);
                        }
                    }
                }
            }

            if (projections != null)
            {
                GetProjectionList(oppEntityInfo, projections, ref pList, currentEntityPath, "", asLink);

                Projection p = entityQuery.Projection;
                // An existing projection is added to the new list rather than replaced, so columns
                // already requested stay selected.
                entityQuery.Projection = p == null ? pList : pList.Add(p);
            }

            return newProperties;
        }

        /// <summary>
        /// Adjusts the projection node at the given path so the entity key stays selected. An
        /// include list without the key gets the key added, and an exclude list that names the key
        /// throws. Nothing changes when projections are null, no node exists for the path, or the
        /// node lists no properties.
        /// </summary>
        private static void PrepareProjectionLookup(IPersistentEntityInfo oppEntityInfo, string currentEntityPath, ProjectionLookup projections)
        {
            if (projections != null)
            {
                bool hasKey = false;

                ProjectionLookup.EntityNode node = projections[currentEntityPath];

                if (node != null)
                {
                    ProjectionMode mode = node.Mode;
                    string keyName = null;

                    if (node.Values.Count == 0)
                        return;

                    foreach (SelectProjection projection in node.Values)
                    {
                        if (projection.PropertyName == oppEntityInfo.EntityKey.PropertyName)
                        {
                            hasKey = true;
                            keyName = projection.PropertyName;
                            break;
                        }
                    }

                    if (hasKey)
                    {
                        if (mode == ProjectionMode.Exclude)
                        {
                            throw new VALRELIODasException(DasErrorCode.PROJECTION_LOOKUP_CAN_NOT_EXCLUDE_KEY, currentEntityPath, keyName);
                        }
                    }
                    else
                    {
                        if (mode == ProjectionMode.Include)
                        {
                            projections.AddProjection(ProjectionMode.Include, currentEntityPath, oppEntityInfo.EntityKey.PropertyName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds select projections for one entity to the list. The lookup path joins the current
        /// path and link name with a dot only when both are non-empty; for example, "" and
        /// "Customer" give "Customer", and "Lines" and "Product" give "Lines.Product". An include
        /// node lists either all persistent properties when empty or only the named persistent
        /// ones. An exclude node lists the persistent properties it does not name. With no node,
        /// all persistent properties are listed only when asLink is true.
        /// </summary>
        private static void GetProjectionList(IPersistentEntityInfo oppEntityInfo, ProjectionLookup projections, ref ProjectionList list,
            string currentEntityPath, string linkPropertyName, bool asLink)
        {
            string entityPath;
            if (currentEntityPath != "" && linkPropertyName != "")
            {
                entityPath = currentEntityPath + "." + linkPropertyName;
            }
            else
            {
                entityPath = currentEntityPath + linkPropertyName;
            }

            // The link name becomes the column prefix, so the root entity with an empty link name
            // gets unprefixed names.
            string prefix = linkPropertyName == "" ? "" : linkPropertyName + ".";

            ProjectionLookup.EntityNode node = projections[entityPath];

            if (node != null)
            {
                if (node.Mode == ProjectionMode.Include)
                {
                    // 没有指定属性时选择全部持久化属性
                    if (node.Values.Count == 0)
                    {
                        foreach (IPersistentPropertyInfo p in oppEntityInfo.GetAllPersistentProperties())
                        {
                            list.Add(Projection.NewSelectProjection(prefix + p.Name, null));
                        }
                        return;
                    }

                    foreach (SelectProjection projection in node.Values)
                    {
                        if (oppEntityInfo[projection.PropertyName] is IPersistentPropertyInfo)
                        {
                            list.Add(Projection.NewSelectProjection(prefix + projection.PropertyName, null));
                        }
                    }
                }
                else
                {
                    // Each persistent property name is added, then removed again if the exclude
                    // node names it, leaving only the names that are kept.
                    IList<string> names = new List<string>();
                    foreach (IPersistentPropertyInfo p in oppEntityInfo.GetAllPersistentProperties())
                    {
                        names.Add(p.Name);
                        foreach (SelectProjection projection in node.Values)
                        {
                            if (p.Name == projection.PropertyName)
                            {
                                names.Remove(p.Name);
                            }
                        }
                    }

                    foreach (string name in names)
                    {
                        if (oppEntityInfo[name] is IPersistentPropertyInfo)
                        {
                            list.Add(Projection.NewSelectProjection(prefix + name, null));
                        }
                    }
                }
            }
            else if (asLink)
            {
                foreach (IPersistentPropertyInfo p in oppEntityInfo.GetAllPersistentProperties())
                {
                    list.Add(Projection.NewSelectProjection(prefix + p.Name, null));
                }
            }
        }

        #endregion expand relation methods for SelectOne

        #region expand relation members for Update, Delete

        /// <summary>
        /// 得到实体的关联属性集合
        /// </summary>
        /// <param name="entityName">实体的名称，包括命名空间</param>
        /// <param name="cascadeRelations">要获得的关联属性集合</param>
        private IList<ILinkPropertyInfo> GetCascadeProperties(string entityName, params string[] cascadeRelations)
        {
            return GetCascadeProperties(entityName, "", cascadeRelations);
        }

        /// <summary>
        /// 得到实体的关联属性集合
        /// </summary>
        /// <param name="entityName">实体的名称，包括命名空间</param>
        /// <param name="cascadeRelations">要获得的关联属性集合</param>
        /// <param name="currentPath">属性的路径</param>
        private IList<ILinkPropertyInfo> GetCascadeProperties(string entityName,
            string currentPath, params string[] cascadeRelations)
        {
            // Returns the composed relations to cascade into at one level of the graph. Requested
            // paths are reduced to direct children of currentPath: at the top only names without a
            // dot are kept, and below it only names under the prefix with no further dot. For
            // example, with "Lines." both "Lines.Product" is kept and "Lines.Product.Maker" is
            // dropped. If none remain, all composed relations are returned. Single-valued
            // one-to-many links are left out in both cases.
            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entityName);

            IEntityKeyInfo entityKeyInfo = meta.EntityKey;

            string keyPropertyName = entityKeyInfo == null ? null : entityKeyInfo.PropertyName;

            if (String.IsNullOrEmpty(keyPropertyName))
            {
                logger.WriteTraceLog(LogLevel.Debug, "实体的主键信息没有找到");
                throw new VALRELIODasException("000014$ENTITY_KEY_META_NOT_FOUND", entityName);
            }

            HashSet<string> set = new HashSet<string>();

            if (cascadeRelations.Length > 0)
            {
                bool isTopNode = String.IsNullOrEmpty(currentPath);
                foreach (string s in cascadeRelations)
                {
                    if ((isTopNode && s.IndexOf('.') < 0) ||
                        (s.StartsWith(currentPath) && s.Substring(currentPath.Length).IndexOf('.') < 0))
                    {
                        set.Add(s);
                    }
                }
            }

            IList<ILinkPropertyInfo> rt = new List<ILinkPropertyInfo>();
            // 没有需要级联删除的属性
            if (set.Count == 0)
            {
                foreach (var p in meta.GetAllLinkProperties())
                {
                    if (p.IsCompose)
                    {
                        IRelationInfo relation = p.Relation;

                        if (relation.RelationType != RelationType.OneMany || p.IsCollection)
                        {
                            rt.Add(p);
                        }
                    }
                }
            }
            else
            {
                foreach (string relationPath in set)
                {
                    // The path is resolved relative to currentPath; names that are not relation
                    // properties, or not composed, are skipped.
                    IPropertyInfo prop = meta[relationPath.Substring(currentPath.Length)];
                    if (!(prop is ILinkPropertyInfo))
                        continue;
                    ILinkPropertyInfo link = (ILinkPropertyInfo)prop;
                    if (link.IsCompose)
                    {
                        var relation = link.Relation;

                        if (relation.RelationType != RelationType.OneMany || link.IsCollection)
                        {
                            rt.Add(link);
                        }
                    }
                }
            }

            return rt;
        }
        #endregion expand relation members for Update, Delete

        #endregion private methods

        /// <summary>
        /// Builds an HQL update of the given properties for the row with this key and returns the
        /// number of rows it reports as changed. Named parameters use the ":" prefix.
        /// </summary>
        public int Update(IEntityKey key, IDictionary<string, object> properties)
        {
            string methodName = "Update(IEntityKey, IDictionary<string, object>)";
            return ExecuteWithTransaction(() =>
            {
                ArgumentCollection argColl = new ArgumentCollection(":", "");
                string hql = HQLHelper.CreateUpdateHQLString(key, properties, argColl);
                return _session.CreateQuery(hql).SetParameters(argColl).ExecuteUpdate();
            }, false, PropagationOption.Required, methodName);
        }

        /// <summary>
        /// Same as the key-based update, but for every row of the entity that matches the
        /// condition.
        /// </summary>
        public int Update(string entityName, IDictionary<string, object> properties, Condition condition)
        {
            string methodName = "Update(string, IDictionary<string, object>, Condition)";
            return ExecuteWithTransaction(() =>
            {
                ArgumentCollection argColl = new ArgumentCollection(":", "");
                string hql = HQLHelper.CreateUpdateHQLString(entityName, condition, properties, argColl, Provider.DataSourceName);
                return _session.CreateQuery(hql).SetParameters(argColl).ExecuteUpdate();
            }, false, PropagationOption.Required, methodName);
        }

        /// <summary>
        /// Accepts the entity's tracked changes, then writes the entity and the requested cascaded
        /// relations.
        /// </summary>
        public int Update(IEntity entity, params string[] cascadeRelations)
        {
            if (entity is IBaseEntity)
            {
                ((IBaseEntity)entity).AcceptChanges();
            }
            return InnerUpdate(entity, cascadeRelations);
        }

        /// <summary>
        /// Runs the graph update in a transaction and returns the row count of the root entity's
        /// update. The map collects the original related objects that InnerUpdate0 replaced with
        /// session-loaded ones. The finally block puts them back even when the update fails: arrays
        /// are appended to the entity's list, and other values are assigned to the property.
        /// </summary>
        private int InnerUpdate(IEntity entity,  string[] cascadeRelations)
        {
            Dictionary<IEntity, Dictionary<string, object>> map = new Dictionary<IEntity, Dictionary<string, object>>();
            try
            {
                string methodName = "InnerUpdate(IEntity, string[])";
                return this.ExecuteWithTransaction(() =>
                {
                    return InnerUpdate0(entity, null, cascadeRelations, map);
                }, false, PropagationOption.Required, methodName);
            }
            finally
            {
                foreach (KeyValuePair<IEntity, Dictionary<string, object>> pair in map)
                {
                    IEntity targetEntity = pair.Key;
                    foreach (KeyValuePair<string, object> itemPair in pair.Value)
                    {
                        string key = itemPair.Key;
                        object value = itemPair.Value;
                        if ((value is Array))
                        {
                            IEntityList collection = targetEntity[key] as IEntityList;
                            IList itemList = value as IList;

                            for (int i = 0; i < itemList.Count; i++)
                            {
                                collection.Add(itemList[i]);
                            }
                        }
                        else
                        {
                            targetEntity[key] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates one entity and cascades into its composed relations. Every property except the
        /// key, composed links and collections is written in one bulk update by key. Then each
        /// cascade relation's children are saved or updated, references are swapped for session
        /// instances, and children no longer present are deleted. The return value is the count
        /// from the entity's own update.
        /// </summary>
        private int InnerUpdate0(IEntity entity, string entityPath, string[] cascadeRelations, Dictionary<IEntity, Dictionary<string, object>> map)
        {
            string entityName = entity.GetTypeName();

            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entityName);

            IPropertyInfo[] allProperties = meta.GetAllProperties();

            int returnValue = -1;

            Dictionary<string, object> cascadedProperties = new Dictionary<string, object>();

            // now update principal entity and its properties
            IEntityKeyInfo ekeyInfo = meta.EntityKey;
            foreach (IPropertyInfo p in allProperties)
            {
                string name = p.Name;

                if (ekeyInfo.PropertyName == name)
                {
                    continue;
                }

                if (p is ILinkPropertyInfo)
                {
                    ILinkPropertyInfo link = (ILinkPropertyInfo)p;
                    if (link.IsCompose || link.IsCollection)
                    {
                        continue;
                    }
                }

                cascadedProperties[name] = entity[name];
            }

            returnValue = this.Update(entity.GetEntityKey(), cascadedProperties);

            Dictionary<string, object> replacedProperties = new Dictionary<string, object>();

            // 统一方式处理级联更新
            IList<ILinkPropertyInfo> linksProperties = GetCascadeProperties(entity.GetTypeName(), string.IsNullOrEmpty(entityPath) ? "" : entityPath + ".", cascadeRelations);
            foreach (ILinkPropertyInfo childLinkProperty in linksProperties)
            {
                IRelationInfo relation = childLinkProperty.Relation;
                IPersistentEntityInfo oppEntityInfo = childLinkProperty.OppositeEntity;
                string property = childLinkProperty.Name;

                string title = property;
                if (!string.IsNullOrEmpty(entityPath))
                    title = entityPath + "." + title;

                Condition keysCondition = null;
                // For collections, the keys of the saved children are gathered into an OR
                // condition, which later marks all other children of this parent for deletion.
                if (childLinkProperty.IsCollection)
                {
                    Junction junction = Condition.Disjunction();
                    IList children = entity.GetList(childLinkProperty.Name);

                    if (childLinkProperty.IsCompose)
                    {
                        for (int i = 0; i < children.Count; i++)
                        {
                            IEntity item = children[i] as IEntity;

                            //android中并不会封装外键到list关系对象中
                            SetForeignKeyValues(entity, childLinkProperty, item);
                            // Each child is inserted or updated depending on its key rules and
                            // state, and receives the title path so its own cascade paths resolve
                            // correctly.
                            SaveOrUpdateEntity(item, title, cascadeRelations, map);

                            Condition condition = GetKeyCondition(item.GetEntityKey());
                            junction.Add(condition);
                        }
                    }
                    else
                    {
                        IEntity[] originalChildren = new IEntity[children.Count];
                        for (int i = 0; i < children.Count; i++)
                        {
                            IEntity item = children[i] as IEntity;
                            originalChildren[i] = item;
                            SetForeignKeyValues(entity, childLinkProperty, item);

                            IEntity inSession = (IEntity)_session.Load(item.GetTypeName(), item.GetEntityKey().Value);
                            // The list element is replaced in place with the session's instance,
                            // and the original elements are kept as an array so InnerUpdate's
                            // finally block can add them back.
                            children[i] = inSession;
                        }
                        replacedProperties.Add(childLinkProperty.Name, originalChildren);
                    }
                    keysCondition = junction;
                }
                else
                {
                    IEntity item = entity.GetEntity(childLinkProperty.Name);

                    if (item != null)
                    {
                        SetForeignKeyValues(entity, childLinkProperty, item);

                        // A one-to-one child is saved with the graph and its key becomes the
                        // condition for removing other children; other single references are only
                        // re-pointed at the session's instance.
                        if (childLinkProperty.Relation.RelationType == RelationType.OneOne)
                        {
                            SaveOrUpdateEntity(item, title, cascadeRelations, map);

                            keysCondition = GetKeyCondition(item.GetEntityKey());
                        }
                        else
                        {
                            IEntity inSession = (IEntity)_session.Load(item.GetTypeName(), item.GetEntityKey().Value);
                            if (!ReferenceEquals(item, inSession))
                            {
                                entity.SetEntity(childLinkProperty.Name, inSession);
                                replacedProperties.Add(childLinkProperty.Name, item);
                            }
                        }
                    }
                    else
                    {
                        // A missing composed single child that is not one-to-many means the
                        // relation was cleared, so the existing related rows of this parent are
                        // deleted.
                        IRelationInfo r = childLinkProperty.Relation;
                        if (childLinkProperty.IsCompose && r.RelationType != RelationType.OneMany)
                        {
                            Condition parentCondition = GetKeyCondition(entity.GetEntityKey());
                            DeleteRelation(childLinkProperty, parentCondition);
                        }
                    }
                }

                // Delete the target entities that are no longer referenced
                if (keysCondition != null)
                {
                    NotCondition notCondition = new NotCondition { Condition = keysCondition };
                    Junction junction = Condition.Conjunction();
                    junction.Add(notCondition);

                    ILinkPropertyInfo opposite = childLinkProperty.OppositeProperty;
                    string propertyName = null;
                    if (opposite != null)
                    {
                        propertyName = opposite.Name;
                        Condition propertyCondition = Condition.Equal(propertyName, entity);
                        junction.Add(propertyCondition);
                    }
                    else
                    {
                        junction.Add(Condition.Equal(oppEntityInfo.EntityKey.PropertyName, entity.GetEntityKey().Value));
                    }

                    InnerDelete(oppEntityInfo.FullName, junction);
                }
            }

            if (replacedProperties.Count > 0)
            {
                map.Add(entity, replacedProperties);
            }
            return returnValue;
        }

        /// <summary>
        /// Chooses between insert and update for a child in a cascade. For BusinessKey entities an
        /// unset key means insert and a set key means update. Assigned keys must already be set or
        /// VALRELIODasException is thrown, and then the change-tracking state decides: Added
        /// inserts, any other state updates. Other key generation types do nothing.
        /// </summary>
        private void SaveOrUpdateEntity(IEntity childEntity, string entityPath, string[] cascadeRelations, Dictionary<IEntity, Dictionary<string, object>> map)
        {
            IPersistentEntityInfo entityInfo = helper.GetPersistentEntityInfo(childEntity);
            IEntityKeyInfo keyInfo = entityInfo.EntityKey;

            if (keyInfo.GenerateType == GenerateType.BusinessKey)
            {
                if (!IsKeyAssigned(childEntity, keyInfo))
                {
                    InnerInsert0(childEntity, map, true);
                }
                else
                {
                    InnerUpdate0(childEntity, entityPath, cascadeRelations, map);
                }
            }
            else if (keyInfo.GenerateType == GenerateType.Assigned)
            {
                if (!IsKeyAssigned(childEntity, keyInfo))
                {
                    logger.WriteTraceLog(LogLevel.Debug, "实体没有设置主键信息");
                    throw new VALRELIODasException("000037$NO_PRIMARY_KEY_IN_ASSIGNED_MODE", childEntity.GetTypeName());
                }

                // The double cast requires the child to support both change tracking and merging;
                // the Added state marks a row not yet in the database.
                EntityState state = ((IEntityMergeable)(IBaseEntity)childEntity).GetEntityState();
                if (state == EntityState.Added)
                {
                    InnerInsert0(childEntity, map, true);
                }
                else
                {
                    InnerUpdate0(childEntity, entityPath, cascadeRelations, map);
                }
            }
        }

        /// <summary>
        /// Deletes by key through the condition-based Delete, which also removes composed children.
        /// </summary>
        public int Delete(IEntityKey key)
        {
            return Delete(key.EntityName, GetKeyCondition(key));
        }

        /// <summary>
        /// Accepts tracked changes, then deletes by the entity's key, throwing when the entity has
        /// no key.
        /// </summary>
        public int Delete(IEntity entity)
        {
            if (entity is IBaseEntity)
            {
                ((IBaseEntity)entity).AcceptChanges();
            }
            IEntityKey k = entity.GetEntityKey();
            if (k == null)
            {
                throw new VALRELIODasException("000022$KEY_NULL", entity.GetTypeName());
            }
            return Delete(k);
        }

        /// <summary>
        /// Runs the cascading delete in a transaction that joins or starts one and returns the
        /// number of root rows deleted.
        /// </summary>
        public int Delete(string entityName, Condition condition)
        {
            string methodName = "Delete(IEntity, Condition)";
            return ExecuteWithTransaction(() =>
            {
                return InnerDelete(entityName, condition);
            }, false, PropagationOption.Required, methodName);
        }

        /// <summary>
        /// Deletes composed collections and composed one-to-one children before the rows
        /// themselves. This order matters because child conditions that are not plain key matches
        /// are subqueries over the parent rows, which must still exist when the children are
        /// deleted. Entity names without persistent metadata throw VALRELIODasException.
        /// </summary>
        private int InnerDelete(string entityName, Condition condition)
        {
            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entityName);

            if (meta == null)
            {
                logger.WriteTraceLog(LogLevel.Debug, "试图删除实体" + entityName + "的不是持久化实体");
                throw new VALRELIODasException("000018$TRY_TO_DELETE_NON_PERSISTENCEENTITY", entityName);
            }

            foreach (ILinkPropertyInfo childLinkProperty in meta.GetAllLinkProperties())
            {
                if (childLinkProperty.IsCompose)
                {
                    IRelationInfo relation = childLinkProperty.Relation;
                    if (childLinkProperty.IsCollection || relation.RelationType == RelationType.OneOne)
                    {
                        // 修改原因，只会删除一层。
                        DeleteRelation(childLinkProperty, condition);
                    }
                }
            }

            return InnerDelete0(entityName, condition);
        }

        /// <summary>
        /// Builds a query on the entity only to turn the condition into arguments, then runs the
        /// HQL delete that HQLHelper produces for the metadata and condition, returning the
        /// affected row count.
        /// </summary>
        private int InnerDelete0(string entityName, Condition condition)
        {
            IEntityQuery query = (IEntityQuery)Query.QueryFactory.Create(entityName, Provider.DataSourceName);
            if (condition != null)
            {
                query.AddCondition(condition);
            }
            ArgumentCollection args = query.CreateArguments();

            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entityName);

            string hql = HQLHelper.CreateDeleteHQLString(meta, condition, args);

            return _session.CreateQuery(hql).SetParameters(args).ExecuteUpdate();
        }

        /// <summary>
        /// Deletes all rows of a composed relation's target that belong to the parents matched by
        /// parentCondition. Bidirectional relations match on the child's back-reference property.
        /// One-way relations must be one-to-one, match on the child's key, and otherwise throw. The
        /// child's own composed relations are deleted first, recursively, before the child rows.
        /// </summary>
        private void DeleteRelation(ILinkPropertyInfo linkProperty, Condition parentCondition)
        {
            IRelationInfo relation = linkProperty.Relation;
            string childEntityName = relation.DestinationEntityName;

            IList<ILinkPropertyInfo> childLinkProperties = GetCascadeProperties(childEntityName);

            Condition childCondition = null;
            if (relation.IsBidirectional)
            {
                string keyPropertyName = relation.DestinationPropertyName;

                childCondition = GetChildDeleteCondition(keyPropertyName, parentCondition, relation);
            }
            else
            {
                string keyPropertyName = null;

                if (relation.RelationType != RelationType.OneOne)
                {
                    throw new VALRELIODasException("000039$COMPOSE_AND_NOT_BIDIRECTIONAL_RELATION_MUST_BE_ONEONE", relation.SourceEntityName, relation.DestinationEntityName);
                }
                else
                {
                    keyPropertyName = (relation.DestinationEntity).EntityKey.PropertyName;
                    childCondition = GetChildDeleteCondition(keyPropertyName, parentCondition, relation);
                }
            }

            foreach (ILinkPropertyInfo childLinkProperty in childLinkProperties)
            {
                DeleteRelation(childLinkProperty, childCondition);
            }

            InnerDelete0(childEntityName, childCondition);
        }

        /// <summary>
        /// Turns a parent condition into a condition on the child. A simple key condition becomes
        /// child.property equal to that key value. Anything else becomes a subquery: child.property
        /// in (select the source entity alias where parentCondition), so a parent filter on
        /// "Status" selects the children of every parent with that status.
        /// </summary>
        private Condition GetChildDeleteCondition(string propertyName, Condition parentCondition, IRelationInfo relation)
        {
            Condition childCondition = null;
            if (parentCondition is KeySimpleCondition)
            {
                childCondition = Condition.Equal(propertyName, ((KeySimpleCondition)parentCondition).Value);
            }
            else
            {
                IEntityQuery query = (IEntityQuery)Query.QueryFactory.Create(relation.SourceEntityName, Provider.DataSourceName);

                query.Projection = Projection.NewExpression(query.Alias);

                if (parentCondition != null)
                {
                    query.AddCondition(parentCondition);
                }

                childCondition = new SubQueryCondition
                {
                    Projection = Projection.New(propertyName),
                    Op = " in ",
                    SubQuery = query
                };
            }

            return childCondition;
        }

        /// <summary>
        /// Writes an entity according to its change summary, in a transaction that joins or starts
        /// one. With no committable changes nothing is written and -1 is returned. Added entities
        /// are inserted and report 1, deleted entities return the delete count, and any other state
        /// writes only the changed properties. Changes are accepted only after the transaction
        /// completes without an exception.
        /// </summary>
        public int SaveChanges(IBaseEntity entity)
        {
            int result = -1;
            string methodName = "SaveChanges(IBaseEntity)";
            ExecuteWithTransaction(() =>
            {
                ChangeSummary changeSummary = entity.GetChangeSummary();
                if (!changeSummary.HasCommittableChanges())
                {
                    return;
                }
                else
                {
                    EntityState state = changeSummary.EntityState;
                    switch (state)
                    {
                        case EntityState.Added:
                            Insert(changeSummary.Entity);
                            result = 1;
                            break;
                        case EntityState.Deleted:
                            result = Delete(changeSummary.Entity);
                            break;
                        default:
                            result = InnerSaveChanges(changeSummary.Entity, changeSummary.ChangedProperties);
                            break;
                    }
                }
            }, false, PropagationOption.Required, methodName);

            if (entity != null)
            {
                entity.AcceptChanges();
            }

            return result;
        }

        /// <summary>
        /// Writes only the changed properties of an entity, then descends into changed composed
        /// relations. Non-key persistent properties and non-composed single references go into one
        /// update by key. Composed links other than single one-to-many are collected for child
        /// processing, and non-composed collections are ignored. The result is -1 when no direct
        /// column changed.
        /// </summary>
        private int InnerSaveChanges(IEntity entity, string[] changedProperties)
        {
            IPersistentEntityInfo meta = helper.GetPersistentEntityInfo(entity);
            IDictionary<string, object> changes = new Dictionary<string, object>();
            IList<ILinkPropertyInfo> links = new List<ILinkPropertyInfo>();

            foreach (var propertyName in changedProperties)
            {
                IPropertyInfo info = meta[propertyName];
                if (info is IPersistentPropertyInfo)
                {
                    if (info.IsKey) continue;
                    changes.Add(propertyName, entity[propertyName]);
                }
                else if (info is ILinkPropertyInfo)
                {
                    ILinkPropertyInfo link = (ILinkPropertyInfo)info;

                    IRelationInfo r = link.Relation;
                    if (link.IsCompose)
                    {
                        if (r.RelationType != RelationType.OneMany || link.IsCollection)
                        {
                            links.Add(link);
                        }
                    }
                    else
                    {
                        if (!link.IsCollection)
                        {
                            changes.Add(link.Name, entity[link.Name]);
                        }
                    }
                }
            }

            int result = -1;
            if (changes.Count > 0)
            {
                result = Update(entity.GetEntityKey(), changes);
            }

            foreach (ILinkPropertyInfo link in links)
            {
                var r = link.Relation;

                // Only one-to-many and one-to-one relations are descended into; each child is
                // handled according to its own change summary.
                switch (r.RelationType)
                {
                    case RelationType.OneMany:
                        IList list = entity.GetList(link.Name);
                        foreach (IEntity item in list)
                        {
                            if (item is IBaseEntity)
                            {
                                ChangeSummary changeSummary = ((IBaseEntity)item).GetChangeSummary();
                                InnerSaveChildChanges(entity, changeSummary, link);
                            }
                        }
                        break;
                    case RelationType.OneOne:
                        IEntity target = entity.GetEntity(link.Name);
                        if (target != null)
                        {
                            ChangeSummary changeSummary = ((IBaseEntity)target).GetChangeSummary();
                            InnerSaveChildChanges(entity, changeSummary, link);
                        }
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Applies a child's tracked change in the context of its parent. Added children get their
        /// back reference set and are inserted, with key generation off for one-to-one relations.
        /// Deleted children are removed by key, including their composed children. Modified
        /// children recurse through InnerSaveChanges. Children without committable changes, or in
        /// any other state, are left alone.
        /// </summary>
        private void InnerSaveChildChanges(IEntity parentEntity, ChangeSummary childChangeSummary, ILinkPropertyInfo linkProperty)
        {
            if (!childChangeSummary.HasCommittableChanges())
            {
                return;
            }

            IEntity childEntity = childChangeSummary.Entity;

            EntityState state = childChangeSummary.EntityState;
            switch (state)
            {
                case EntityState.Added:
                    SetForeignKeyValues(parentEntity, linkProperty, childEntity);
                    var isAutoGenerateKey = linkProperty.Relation.RelationType != RelationType.OneOne;
                    InnerInsert(childEntity, isAutoGenerateKey);
                    break;
                case EntityState.Deleted:
                    Condition condition = GetKeyCondition(childEntity.GetEntityKey());
                    InnerDelete(childEntity.GetTypeName(), condition);
                    break;
                case EntityState.Modified:
                    InnerSaveChanges(childEntity, childChangeSummary.ChangedProperties);
                    break;
                default:
                    break;
            }
        }

        #region Expand Property Expandor
        /// <summary>
        /// Loads relation and large-object properties into an already loaded entity using the
        /// owning EntitySession's session, provider and transaction handling.
        /// </summary>
        class PropertyExpandor
        {
            private EntitySession _impl;

            public PropertyExpandor(EntitySession impl)
            {
                this._impl = impl;
            }

            /// <summary>
            /// 展开指定实体的关联属性
            /// </summary>
            public void ExpandRelations(IEntity entity, IPersistentEntityInfo meta)
            {
                // Passes all link properties of the entity type, which resolves to the array
                // overload below.
                ExpandRelations(entity, meta, meta.GetAllLinkProperties());
            }

            /// <summary>
            /// 展开指定实体的关联属性
            /// </summary>
            /// <param name="relationProperties"></param>
            public void ExpandRelations(IEntity entity, IPersistentEntityInfo meta, params string[] relationProperties)
            {
                // Resolves the names to relation properties, dropping names that are not relations
                // and duplicates, and expands them inside a transaction that joins an existing one
                // if present.
                _impl.ExecuteWithTransaction(() =>
                {
                    HashSet<ILinkPropertyInfo> set = new HashSet<ILinkPropertyInfo>();
                    foreach (string propertyPath in relationProperties)
                    {
                        IPropertyInfo propertyInfo = meta[propertyPath];
                        if (propertyInfo is ILinkPropertyInfo)
                        {
                            set.Add((ILinkPropertyInfo)propertyInfo);
                        }
                    }

                    ExpandRelations(entity, meta, set.ToArray());
                }, false, PropagationOption.Supports, "ExpandRelations(IEntity, IPersistentEntityInfo, params string[])"
                    );
            }

            /// <summary>
            /// Splits relations into collections and non-abstract single references, so all single
            /// references are loaded with one query and each collection with its own query.
            /// </summary>
            private void ExpandRelations(IEntity entity, IPersistentEntityInfo meta, ILinkPropertyInfo[] relationProperties)
            {
                // Split associate relations
                IList<ILinkPropertyInfo> singleLinkProperties = new List<ILinkPropertyInfo>();
                IList<ILinkPropertyInfo> manyLinkProperties = new List<ILinkPropertyInfo>();
                foreach (var link in relationProperties)
                {
                    if (link.IsCollection)
                    {
                        manyLinkProperties.Add(link);
                    }
                    else if (!link.IsAbstracted)
                    {
                        singleLinkProperties.Add(link);
                    }
                }

                // Expand one-one aggregation property
                if (singleLinkProperties.Count > 0)
                {
                    ExpandOneLinkProperties(entity, meta, singleLinkProperties);
                }

                // Expand associate collection property
                if (manyLinkProperties.Count > 0)
                {
                    ExpandManyLinkProperties(entity, manyLinkProperties);
                }
            }

            /// <summary>
            /// Reloads the entity by key with a projection of the requested single-valued
            /// relations, then copies those values onto the given entity. If the row no longer
            /// exists, the entity is left unchanged.
            /// </summary>
            private void ExpandOneLinkProperties(IEntity entity, IPersistentEntityInfo meta, IList<ILinkPropertyInfo> singleLinkProperties)
            {
                IEntityKeyInfo keyInfo = meta.EntityKey;
                if (keyInfo == null)
                {
                    logger.WriteTraceLog(LogLevel.Debug, "实体的主键信息没有找到");
                    throw new VALRELIODasException("000014$ENTITY_KEY_META_NOT_FOUND", meta.FullName);
                }

                // Fetch data from db
                IEntityQuery query =
                    (IEntityQuery)Query.QueryFactory.Create(entity.GetTypeName(), _impl.Provider.DataSourceName);
                {
                    query.AddCondition(EntitySession.GetKeyCondition(entity.GetEntityKey(), query.Alias));
                    ProjectionList pList = Projection.List();
                    foreach (ILinkPropertyInfo link in singleLinkProperties)
                    {
                        pList.Add(Projection.NewSelectProjection(link.Name));
                    }

                    if (pList.Count > 0)
                    {
                        query.Projection = pList;
                    }

                    ArgumentCollection args = query.CreateArguments();
                    string hql = query.ToHQLString(args);

                    object rt = _impl.InnerSession.CreateQuery(hql)
                        .SetParameters(args)
                            .SetResultTransformer(new AliasToGDOResultTransformer(query.Entity.FullName))
                        .UniqueResult();
                    if (rt == null)
                        return;

                    IEntity source = (IEntity)rt;
                    foreach (ILinkPropertyInfo link in singleLinkProperties)
                    {
                        entity[link.Name] = source[link.Name];
                    }
                }
            }

            /// <summary>
            /// 展开指定的集合关系属性
            /// </summary>
            private void ExpandManyLinkProperties(IEntity entity, IList<ILinkPropertyInfo> manyLinkProperties)
            {
                // Loads each bidirectional collection by querying the related entity type for rows
                // whose opposite property points at this entity, then appends them to the entity's
                // list; items already in the list stay there.
                foreach (var link in manyLinkProperties)
                {
                    // 获取关联的另外一方信息
                    string entityName = link.DataType.FullTypeName;

                    IEntityQuery query =
                        (IEntityQuery)Query.QueryFactory.Create(entityName, _impl.Provider.DataSourceName);

                    IRelationInfo relation = link.Relation;
                    if (relation.IsBidirectional)
                    {
                        // 一方是多方的属性
                        Condition condition = Condition.Equal(link.OppositeProperty.Name, entity);
                        query.AddCondition(condition);
                    }
                    else
                    {
                        logger.WriteTraceLog(LogLevel.Debug, "非双向关联扩展未实现");
                        throw new NotImplementedException("非双向关联扩展未实现");
                    }

                    ArgumentCollection args = query.CreateArguments();
                    string hql = query.ToHQLString(args);
                    IList list = _impl._session.CreateQuery(hql).SetParameters(args).List();
                    foreach (IEntity oppEntity in list)
                    {
                        entity.GetList(link.Name).Add(oppEntity);
                    }
                }
            }

            /// <summary>
            /// 展开指定的lob字段
            /// </summary>
            public void ExpandLobProperties(IEntity entity, IPersistentEntityInfo meta, string[] lobProperties)
            {
                // Reads the requested large-object columns of one row with an NHibernate criteria
                // query filtered on the key and projected to just those properties. An empty name
                // list selects every large-object property; names that are not persistent
                // large-object properties are ignored, and with none left nothing is queried.
                // Several columns come back as an object array matched to the properties by
                // position, and a single column comes back as a plain value.
                _impl.ExecuteWithTransaction(() =>
                {
                    IEntityKeyInfo keyInfo = meta.EntityKey;
                    if (keyInfo == null)
                    {
                        logger.WriteTraceLog(LogLevel.Debug, "实体的主键信息没有找到");
                        throw new VALRELIODasException("000014$ENTITY_KEY_META_NOT_FOUND", meta.FullName);
                    }

                    IList<IPropertyInfo> properties = new List<IPropertyInfo>();

                    // 如果没有指定lob字段的名字列表，则展开该实体类型的全部lob字段
                    if (lobProperties.Length == 0)
                    {
                        foreach (IPersistentPropertyInfo p in meta.GetAllLobPersistentProperties())
                        {
                            properties.Add(p);
                        }
                    }
                    else
                    {
                        // 确认所有的lob属性是否是persistentproperty类别的
                        foreach (string name in lobProperties)
                        {
                            IPropertyInfo p = meta[name];
                            if (p is IPersistentPropertyInfo)
                            {
                                IPersistentPropertyInfo pp = (IPersistentPropertyInfo)p;
                                if (pp.IsLob)
                                {
                                    properties.Add(pp);
                                }
                            }
                        }
                    }

                    if (properties.Count == 0)
                    {
                        return;
                    }
                    // 1. use nhibernate to query lob
                    ICriteria criteria = _impl._session.CreateCriteria(entity.GetTypeName());
                    String primaryProperty = keyInfo.PropertyName;
                    criteria.Add(global::NHibernate.Criterion.Restrictions.Eq(primaryProperty, entity.Get(primaryProperty)));
                    global::NHibernate.Criterion.ProjectionList plist = global::NHibernate.Criterion.Projections.ProjectionList();
                    for (int i = 0; i < properties.Count; i++)
                    {
                        IPropertyInfo property = properties[i];
                        plist.Add(global::NHibernate.Criterion.Projections.Property(property.Name));
                    }
                    criteria.SetProjection(new global::NHibernate.Criterion.IProjection[] { plist });
                    object rt = criteria.UniqueResult();
                    if (rt == null)
                        return;

                    // With one projected column the result is the bare value, so only the
                    // multi-column case is unpacked element by element.
                    if ((rt is object[]))
                    {
                        IList rtlist = rt as IList;
                        for (int i = 0; i < rtlist.Count; i++)
                        {
                            entity.Set(properties[i].Name, rtlist[i]);
                        }
                    }
                    else
                    {
                        entity.Set(properties[0].Name, rt);
                    }
                }, true, PropagationOption.Supports, "ExpandLobProperties(IEntity, IPersistentEntityInfo, string[])");
            }
        }
        #endregion Expand Property Expandor
    }
}
