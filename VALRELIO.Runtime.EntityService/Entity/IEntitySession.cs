using System;
using System.Collections;
using System.Collections.Generic;
using Spring.Data.NHibernate;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Entity
{
    /// <summary>
    /// DAS实体对象访问会话接口,继承<seealso cref="IDASSession"/>接口，实现具体的数据库访问功能
    /// </summary>
    public interface IEntitySession: IDASSession
    {
        /// <summary>
        /// 取得内部的基于NHibernate的数据库访问会话<cref>NHibernate.ISession</cref>接口
        /// </summary>
        global::NHibernate.ISession InnerSession{get;}
        
        /// <summary>
        /// 删除指定主键的实体对象
        /// </summary>
        /// <param name="key">实体对象主键</param>
        /// <returns></returns>
        int Delete(IEntityKey key);
        
        /// <summary>
        /// 删除实体对象
        /// </summary>
        /// <param name="entity">待删除的实体对象</param>
        /// <returns>删除影响数据<code>0</code>表示失败，<code>大于0</code>表示成功</returns>
        int Delete(IEntity entity);
        
        /// <summary>
        /// 条件删除
        /// </summary>
        /// <param name="entityName">实体对象类名</param>
        /// <param name="condition">删除条件</param>
        /// <returns>删除影响数据<code>0</code>表示失败，<code>大于0</code>表示成功</returns>
        int Delete(string entityName, Condition condition);
        
        /// <summary>
        /// 插入实体对象
        /// </summary>
        /// <param name="entity">待插入的实体对象</param>
        void Insert(IEntity entity);
        
        /// <summary>
        /// 更新实体对象
        /// </summary>
        /// <param name="entity">待更新的实体对象</param>
        /// <param name="cascadeRelations">级联更新的实体对象属性名，级联更新的实体需有主键，否则执行插入操作</param>
        /// <returns>更新影响数据<code>0</code>表示失败，<code>大于0</code>表示成功</returns>
        int Update(IEntity entity, params string[] cascadeRelations);
        
        /// <summary>
        /// 更新实体对象
        /// </summary>
        /// <param name="key">实体对象主键</param>
        /// <param name="properties">待更新的属性</param>
        /// <returns>更新影响数据<code>0</code>表示失败，<code>大于0</code>表示成功</returns>
        int Update(IEntityKey key, IDictionary<string, object> properties);
        
        /// <summary>
        /// 条件更新实体对象
        /// </summary>
        /// <param name="entityName">实体对象类名</param>
        /// <param name="properties">待更新的属性</param>
        /// <param name="condition">更新条件</param>
        /// <returns></returns>
        int Update(string entityName, IDictionary<string, object> properties, Condition condition);
        
        /// <summary>
        /// 根据实体对象主键查询实体对象
        /// </summary>
        /// <typeparam name="T">实体对象类型</typeparam>
        /// <param name="key">实体对象主键</param>
        /// <param name="sorts">排序方法<seealso cref="SortLookup"/></param>
        /// <param name="projections">选择哪些属性或者不选择哪些属性<seealso cref="ProjectionLookup"/></param>
        /// <returns></returns>
        T SelectOne<T>(IEntityKey key, SortLookup sorts = null, ProjectionLookup projections = null) where T : IEntity;
        
        /// <summary>
        /// 查询一个实体对象
        /// </summary>
        /// <typeparam name="T">实体对象类型</typeparam>
        /// <param name="entityQuery">查询条件</param>
        /// <param name="sorts">排序方法<seealso cref="SortLookup"/></param>
        /// <param name="projections">选择哪些属性或者不选择哪些属性<seealso cref="ProjectionLookup"/></param>
        /// <returns></returns>
        /// <exception cref="BusinessException">当查询结果数大于1时抛出异常</exception>
        T SelectOne<T>(IEntityQuery entityQuery, SortLookup sorts = null, ProjectionLookup projections = null)
            where T : IEntity;
        
        /// <summary>
        /// 查询多个实体对象
        /// </summary> 
        /// <typeparam name="T">实体对象类型</typeparam>
        /// <param name="entityQuery">查询条件</param>
        /// <param name="projections">选择哪些属性或者不选择哪些属性<seealso cref="ProjectionLookup"/></param>
        /// <returns></returns>
        IList<T> SelectList<T>(IEntityQuery entityQuery, ProjectionLookup projections = null) where T : IEntity;
        
        /// <summary>
        /// 分页查询多个实体对象
        /// </summary>
        /// <typeparam name="T">实体对象类型</typeparam>
        /// <param name="entityQuery">查询条件</param>
        /// <param name="begin"></param>
        /// <param name="length"></param>
        /// <param name="projections">选择哪些属性或者不选择哪些属性<seealso cref="ProjectionLookup"/></param>
        /// <returns></returns>
        IList<T> SelectList<T>(IEntityQuery entityQuery, int begin, int length, ProjectionLookup projections = null)
            where T : IEntity;
        
        /// <summary>
        /// 查询实体对象的数量
        /// </summary>
        /// <param name="entityQuery">查询条件</param>
        /// <returns></returns>
        int Count(IEntityQuery entityQuery);
        
        /// <summary>
        /// 取消实体对象数据级联延迟加载
        /// </summary>
        /// <param name="entity"></param>
        void ExpandRelations(IEntity entity);
        
        /// <summary>
        /// 取消指定实体对象数据级联延迟加载
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="relationProperties"></param>
        void ExpandRelations(IEntity entity, params string[] relationProperties);
        
        /// <summary>
        /// 取消指定实体对象属性数据延迟加载
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="properties"></param>
        void ExpandLobProperties(IEntity entity, params string[] properties);
        
        /// <summary>
        /// 保存修改到数据库，已弃用
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [Obsolete("方法已弃用")]
        int SaveChanges(IBaseEntity entity);
        
        /// <summary>
        /// 检查一个特定过滤条件的实体对象是否存在
        /// </summary>
        /// <param name="entityQuery">查询条件</param>
        bool Exist(IEntityQuery entityQuery);
        
        /// <summary>
        /// 检查一个特定过滤条件的实体对象是否存在
        /// </summary>
        /// <param name="entityName">实体对象类名</param>
        /// <param name="condition">查询条件</param>
        bool Exist(string entityName, Condition condition);
        
        /// <summary>
        /// 检查一个特定主键的实体对象是否存在
        /// </summary>
        /// <param name="key">实体对象主键</param>
        bool Exist(IEntityKey key);
        
        /// <summary>
        /// 返回一个IEntity实例
        /// </summary>
        /// <param name="key">Key of the entity for which information has to be
        /// retreived.</param>
        /// <param name="sorts">经过排序的SortLookup实例（可以为null）</param>
        /// <returns>经过检索得到的IEntity</returns>
        IEntity SelectOne(IEntityKey key, SortLookup sorts = null, ProjectionLookup projections = null);
        
        /// <summary>
        /// 根据给出的选择值组成的查询筛选项
        /// 检索，返回符合条件的IEntity实例
        /// </summary>
        /// <param name="entityQuery">将要被检索的查询值</param>
        /// <param name="sorts">经过排序的SortLookup实例（可以为null）</param>
        /// <returns>符合筛选条件的IEntity集</returns>
        IEntity SelectOne(IEntityQuery entityQuery, SortLookup sorts = null, ProjectionLookup projections = null);

    	/// <summary>
        /// This method is used to obtain the list of all the IEntities
        /// that are matching the given input criteria.
        /// </summary>
        /// <param name="entityQuery">Should be an object of type IEntityQuery
        /// which is the subset of type IQuery, that needs to be evaluated for
        /// obtaining the result.</param>
        /// <returns>An IList of IEntities matching the specified criteria</returns>
        IList SelectList(IEntityQuery entityQuery, ProjectionLookup projections = null);
        
        /// <summary>
        /// This method is used to obtain the list of all the IEntities
        /// that are matching the given input criteria along with proper
        /// paging.
        /// </summary>
        /// <param name="entityQuery">Should be an object of type IEntityQuery
        /// which is the subset of type IQuery, that needs to be evaluated for
        /// obtaining the result.</param>
        /// <param name="begin">Represents the record from which the result set has to
        /// generated.</param>
        /// <param name="length">Represents the number of records from beginning.
        /// </param>
        /// <returns>An IList of IEntities matching the specified criteria</returns>
        IList SelectList(IEntityQuery entityQuery, int begin, int length, ProjectionLookup projections = null);
    }
}
