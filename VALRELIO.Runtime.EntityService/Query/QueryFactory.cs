/*
 * Creates query objects from an entity name, a metadata object or a type carrying
 * BusinessAttribute. The name and type overloads resolve the metadata and end in the metadata
 * overload. That overload picks EntityQuery for persistent entities and PlainQuery for everything
 * else, then sets the database name, with null becoming "default".
 */
using System;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.Core.Loaders;

namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 基础设施设计的查询对象工厂
    /// </summary>
    public static class QueryFactory
    {
        /// <summary>
        /// All metadata lookups go through this one shared helper instance.
        /// </summary>
        private static IMetadataHelper helper = MetadataHelper.Instance;

        /// <summary>
        /// 创建指定名称的<code>Query</code>实例
        /// </summary>
        /// <param name="entityName">使用元数据中定义的全限定名</param>
        /// <param name="databaseName">数据库名称，缺省值default</param>
        /// <returns>返回指定entity name的<code>Query</code>实例</returns>
        /// <example>
        /// Query query = QueryFactory.Create("VALRELIO.MyPerson");
        /// </example>
        public static IQuery Create(String entityName, string databaseName = "default")
        {
            IEntityInfo entityInfo = helper.GetEntityInfo(entityName);

            return QueryFactory.Create(entityInfo, databaseName);
        }

        /// <summary>
        /// 根据元数据创建Query对象。这些元数据可能是手工创建出来的，也可能是根据已经有的一个元数据按照模板进行创建的
        /// </summary>
        /// <param name="entityInfo">元数据本身</param>
        /// <param name="databaseName">数据库名称，缺省值default</param>
        /// <example> 
        /// IArchetype[template] pubersonAType = helper.CreateArchetype("VALRELIO.MyPerson","myPerson",true,true); 
        /// Query query1 = QueryFactory.Create(pubersonAType.EntityInfo);
        /// </example>
        public static IQuery Create(IEntityInfo entityInfo, string databaseName = "default")
        {
            Query result = null;
            if (entityInfo is IPersistentEntityInfo)
            {
                result = new EntityQuery((IPersistentEntityInfo)entityInfo);
            }
            else
            {
                // Any metadata that is not persistent is cast to IQueryEntityInfo, so other kinds
                // throw InvalidCastException at this point.
                result = new PlainQuery((Metadata.Model.Query.IQueryEntityInfo)entityInfo);
            }

            // An explicit null from the caller becomes "default", matching the parameter's default
            // value.
            result.DatabaseName = databaseName ?? "default";
            return result;
        }

        /// <summary>
        /// 根据类型创建Query对象
        /// </summary>
        /// <param name="clz">类型</param>
        /// <param name="databaseName">数据库名称，缺省值default</param>
        /// <returns>该类型不是业务实体时返回null</returns>
        public static IQuery Create(Type clz, string databaseName = "default")
        {

            BusinessAttribute attribute = (BusinessAttribute)Attribute.GetCustomAttribute(clz, typeof(BusinessAttribute));
            // A type without BusinessAttribute gives null instead of throwing. Otherwise the
            // attribute's MetadataName is resolved like any entity name.
            if (attribute == null)
                return null;

            return Create(attribute.MetadataName, databaseName);
        }
    }
}
