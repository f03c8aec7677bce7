/*
 * Session contract for plain, non-object queries, built on the base session and exposing an iBATIS
 * data mapper session. It offers paged and unpaged list queries, single-result lookups and counts,
 * in an untyped form and in a generic form constrained to entity types.
 */
using System.Collections;
using System.Collections.Generic;
using Spring.Data.IBatis;
using Ibatis.Common.Data;
using VALRELIO.Runtime.Core.Log;
using VALRELIO.Runtime.Core.Utils;
using VALRELIO.Runtime.Core.DBUtility;
using VALRELIO.Runtime.Core.Exceptions;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model.Query;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Entity;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Sql
{
    /// <summary>
    /// Plain Query 表示为非面向对象查询会话，一般用与报表等数据提取功能 
    /// </summary>
    public interface IQuerySession : IDASSession
    {
        Ibatis.DataMapper.Session.ISession InnerSession { get; }

        /// <summary>
        /// Paging here uses offset and limit, while the entity session's paged SelectList takes
        /// begin and length.
        /// </summary>
        IList SelectList(IPlainQuery query, int offset, int limit);
        
        IList SelectList(IPlainQuery query);
        
        IEntity SelectOne(IPlainQuery query);
        
        int Count(IPlainQuery query);
        
        IList<TEntity> SelectList<TEntity>(IPlainQuery query, int offset, int limit) where TEntity : IEntity;
        
        IList<TEntity> SelectList<TEntity>(IPlainQuery query) where TEntity : IEntity; 
        
        T SelectOne<T>(IPlainQuery query) where T : IEntity;
    }
}
