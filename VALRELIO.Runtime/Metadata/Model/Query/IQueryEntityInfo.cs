/*
 * Interfaces for query entities built over database table views. A query entity exposes its
 * namespace and properties, and looks up joined entities by alias; each query property has a
 * column and maps onto properties of aliased related entities.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.Metadata.Model.Query
{
    /// <summary>
    /// 查询实体：数据库表视图的结构
    /// </summary>
    public interface IQueryEntityInfo : IEntityInfo
    {
        string Namespace { get; }

        IEnumerable<IPropertyInfo> Properties { get; }

        IEntityInfo GetEntityByAlias(string alias);
    }

    public interface IQueryPropertyInfo : IPropertyInfo, IPropertyExpression
    {
        string ColumnName { get; }

        IList<IQueryPropertyMapping> Mappings { get; }
    }

    public interface IQueryPropertyMapping
    {
        string RelatedEntityAlias { get; }

        string PropertyName { get; }
    }
}
