/*
 * Declares the entity metadata contracts: entities and their persistent form, keys, properties and
 * link properties, relations, and property extension data; of these, only ExtendData carries code.
 * A link property points along a relation to the opposite entity and property, and a relation
 * records both ends plus the foreign-key name used when explaining constraint errors.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Runtime.Metadata.Model.Entity
{
    public enum GenerateType
    {
        Assigned,
        BusinessKey
    }

    /// <summary>
    /// 关系类型（各处代码使用的写法都在此声明）
    /// </summary>
    public enum RelationType
    {
        OneToOne,
        /// <summary>
        /// OneOne and OneMany share the values of OneToOne and OneToMany, so either spelling
        /// compares equal.
        /// </summary>
        OneOne = OneToOne,
        OneToMany,
        OneMany = OneToMany,
        /// <summary>
        /// The foreign-key error lookup treats this as the only type whose key lies on the source
        /// entity's table.
        /// </summary>
        ManyToOne
    }

    public interface IEntityInfo : IRootMetadataObject
    {
        string Name { get; }

        IEntityKeyInfo EntityKey { get; }

        /// <summary>
        /// 按属性名或属性路径（link.property）取属性，没有时返回 null
        /// </summary>
        IPropertyInfo this[string name] { get; }
    }

    public interface IPersistentEntityInfo : IEntityInfo
    {
        IEnumerable<IPropertyInfo> Properties { get; }

        bool IsAbstracted { get; }

        bool AllowSubUseMyTable { get; }

        bool UseParentTable { get; }

        string ParentEntityName { get; }

        string TableName { get; }

        IDataTableInfo Table { get; }

        IPropertyInfo[] GetAllProperties();

        ILinkPropertyInfo[] GetAllLinkProperties();

        IEnumerable<IPersistentPropertyInfo> GetAllPersistentProperties();

        IEnumerable<IPersistentPropertyInfo> GetAllLobPersistentProperties();

        void FetchProperties(IList<IPropertyInfo> properties, Predicate<IPropertyInfo> filter, bool includeParent);
    }

    public interface IEntityKeyInfo
    {
        string PropertyName { get; }

        GenerateType GenerateType { get; }
    }

    public interface IPropertyInfo
    {
        string Name { get; }

        DataType DataType { get; }

        bool IsKey { get; }

        bool IsUpdateable { get; }

        bool IsMultilingual { get; }

        IEntityInfo Entity { get; }

        ExtendData ExtData { get; }
    }

    public interface IPersistentPropertyInfo : IPropertyInfo
    {
        string ColumnName { get; }

        bool IsLob { get; }

        bool IsUnicode { get; }

        int Length { get; }

        int Scale { get; }

        DbType DbType { get; }
    }

    public interface ILinkPropertyInfo : IPropertyInfo
    {
        IRelationInfo Relation { get; }

        string ColumnName { get; }

        bool IsCompose { get; }

        bool IsCollection { get; }

        bool IsAbstracted { get; }

        bool IsSource { get; }

        IPersistentEntityInfo OppositeEntity { get; }

        ILinkPropertyInfo OppositeProperty { get; }
    }

    public interface IRelationInfo : IRootMetadataObject
    {
        RelationType RelationType { get; }

        bool IsBidirectional { get; }

        string SourceEntityName { get; }

        string DestinationEntityName { get; }

        string DestinationPropertyName { get; }

        string ColumnName { get; }

        IEntityInfo SourceEntity { get; }

        IPersistentEntityInfo DestinationEntity { get; }

        ILinkPropertyInfo ColumnMappingProperty { get; }

        /// <summary>
        /// The foreign-key error lookup matches this ignoring case; with duplicates, only the first
        /// relation visited is reported.
        /// </summary>
        string ForeignKeyName { get; }
    }

    /// <summary>
    /// 属性的扩展数据（元数据文件中属性元素的其余特性）
    /// </summary>
    public class ExtendData
    {
        private readonly IDictionary<string, string> _data;

        public ExtendData(IDictionary<string, string> data)
        {
            // The dictionary is held by reference, not copied, so later changes to it show
            // through; a null dictionary makes both lookups throw.
            _data = data;
        }

        public bool HasExtendData(string key)
        {
            // Only presence counts; the stored value is not inspected.
            return _data.ContainsKey(key);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            string value;
            // bool.Parse accepts only true or false, ignoring case and surrounding whitespace;
            // text such as 1 or yes throws FormatException rather than giving the default, and a
            // stored null throws ArgumentNullException.
            return _data.TryGetValue(key, out value) ? bool.Parse(value) : defaultValue;
        }
    }

    /// <summary>
    /// 可编译为表达式的属性（查询实体的属性）
    /// </summary>
    public interface IPropertyExpression
    {
        string CompilePropertyExpression(string cultureKey);

        string[] CompileDataFieldExpression(string cultureKey = null);
    }
}
