/*
 * Builds an in-memory metadata model from every *.xml file in one directory, read in sorted path
 * order. Loading runs in stages because later objects refer to earlier ones. First the entities
 * from all files are read, then each entity's parent is resolved, then one table object is derived
 * per distinct table name. Last the relations are built, and each also adds link properties to its
 * source entity and, for a bidirectional one-to-many, to its destination. Entities, relations and
 * tables share one dictionary keyed by full name for lookups, while the three lists keep load
 * order for VisitObjects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Runtime.Metadata.Engine
{
    /// <summary>
    /// 从一个目录中的元数据文件（*.xml）加载实体和关系。文件格式：
    /// &lt;metadata&gt;
    ///   &lt;entity name="全名" table="[命名空间.]表名" key="主键属性" generate="BusinessKey|Assigned" parent="父实体"
    ///           abstract="false" allowSubUseMyTable="false" useParentTable="false"&gt;
    ///     &lt;property name="" type="BasicDataType" column="" length="" scale="" unicode="true" lob=""
    ///               updateable="true" collection="false" multilingual="false" enumType="" /&gt;
    ///   &lt;/entity&gt;
    ///   &lt;relation type="OneToOne|OneToMany|ManyToOne" source="源实体" sourceProperty="" destination="目标实体"
    ///             destinationProperty="(双向时)" column="外键列" compose="false" abstract="false" foreignKey="" /&gt;
    /// &lt;/metadata&gt;
    /// 一对多关系的 destinationProperty 在目标实体上生成多对一的关联属性。
    /// </summary>
    internal class MetadataEngine : IMetadataEngine
    {
        /// <summary>
        /// Adding an entity or relation whose full name is already present throws
        /// ArgumentException; a table is added only when its name is still free.
        /// </summary>
        private readonly Dictionary<string, IRootMetadataObject> _objects = new Dictionary<string, IRootMetadataObject>();
        private readonly List<IRootMetadataObject> _entities = new List<IRootMetadataObject>();
        private readonly List<IRootMetadataObject> _relations = new List<IRootMetadataObject>();
        private readonly List<IRootMetadataObject> _tables = new List<IRootMetadataObject>();

        internal MetadataEngine(string directory)
        {
            List<XmlElement> relations = new List<XmlElement>();
            // Sorting makes the load order, and so the order seen by VisitObjects, the same on
            // every file system.
            foreach (string file in Directory.GetFiles(directory, "*.xml").OrderBy(f => f))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                // Only element children of the root count; elements other than entity and relation
                // are ignored.
                foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    if (element.LocalName == "entity")
                    {
                        EntityInfo entity = new EntityInfo(element);
                        _objects.Add(entity.FullName, entity);
                        _entities.Add(entity);
                    }
                    else if (element.LocalName == "relation")
                    {
                        // Relations wait until the entities of every file are loaded, so a
                        // relation may name an entity from a later file.
                        relations.Add(element);
                    }
                }
            }
            // Parents are resolved after all entities exist; an unknown parent name throws
            // VALRELIOMetadataException from GetEntity.
            foreach (EntityInfo entity in _entities)
            {
                if (entity.ParentEntityName != null)
                {
                    entity.Parent = GetEntity(entity.ParentEntityName);
                }
            }
            foreach (EntityInfo entity in _entities)
            {
                // TableName falls back to the parent's, so a child without its own table attribute
                // yields the parent's table, and the Any check keeps one table object per name.
                string table = entity.TableName;
                if (table != null && !_tables.Any(t => t.FullName == table))
                {
                    // The database name is the part after the last dot, so Sales.T_ORDER gives
                    // T_ORDER.
                    DataTableInfo tableInfo = new DataTableInfo { FullName = table, DbTableName = table.Substring(table.LastIndexOf('.') + 1) };
                    // If an entity already has this full name, the table is kept only in _tables,
                    // where TryGetObject still finds it.
                    if (!_objects.ContainsKey(table))
                    {
                        _objects.Add(table, tableInfo);
                    }
                    _tables.Add(tableInfo);
                }
            }
            foreach (XmlElement element in relations)
            {
                // A missing source or destination attribute reaches GetEntity as null and throws.
                RelationInfo relation = new RelationInfo(element, GetEntity(Attr(element, "source", null)), GetEntity(Attr(element, "destination", null)));
                _objects.Add(relation.FullName, relation);
                _relations.Add(relation);
            }
        }

        private EntityInfo GetEntity(string name)
        {
            IRootMetadataObject entity;
            // Null names, unknown names and names that belong to a table or relation all throw.
            if (name == null || !_objects.TryGetValue(name, out entity) || !(entity is EntityInfo))
            {
                throw new VALRELIOMetadataException("000002$ENTITY_NOT_FOUND", name);
            }
            return (EntityInfo)entity;
        }

        internal static string Attr(XmlElement element, string name, string defaultValue)
        {
            // A present but empty attribute returns the empty string, not the default.
            return element.HasAttribute(name) ? element.GetAttribute(name) : defaultValue;
        }

        internal static bool Flag(XmlElement element, string name, bool defaultValue)
        {
            // bool.Parse accepts true or false in any letter case and throws FormatException for
            // anything else, including an empty value.
            return element.HasAttribute(name) ? bool.Parse(element.GetAttribute(name)) : defaultValue;
        }

        #region IMetadataEngine

        public void VisitObjects(MetadataObjectVisitor visitor, RootObjectType objectType)
        {
            // Any object type other than Entity and RelationInfo visits the tables.
            List<IRootMetadataObject> objects = objectType == RootObjectType.Entity ? _entities
                : objectType == RootObjectType.RelationInfo ? _relations : _tables;
            bool cancel = false;
            foreach (IRootMetadataObject rootObject in objects)
            {
                // The visitor sets cancel to stop the walk after the current object.
                visitor(rootObject, ref cancel);
                if (cancel)
                {
                    break;
                }
            }
        }

        public T TryGetObject<T>(string fullName) where T : class, IRootMetadataObject
        {
            IRootMetadataObject rootObject;
            // When the dictionary holds a different kind of object under the name, the table list
            // is searched instead, which finds a table shadowed by a same-named entity; a null or
            // unknown name gives null.
            return fullName != null && _objects.TryGetValue(fullName, out rootObject) ? rootObject as T ?? _tables.FirstOrDefault(t => t.FullName == fullName) as T : null;
        }

        public bool HasObject(string fullName)
        {
            // A null name makes Dictionary.ContainsKey throw ArgumentNullException.
            return _objects.ContainsKey(fullName);
        }

        #endregion

        private class DataTableInfo : IDataTableInfo
        {
            public string FullName { get; set; }

            public string DbTableName { get; set; }
        }

        private class EntityKeyInfo : IEntityKeyInfo
        {
            public string PropertyName { get; set; }

            public GenerateType GenerateType { get; set; }
        }

        internal class EntityInfo : IPersistentEntityInfo
        {
            private readonly List<IPropertyInfo> _properties = new List<IPropertyInfo>();
            private readonly EntityKeyInfo _key;
            private readonly string _tableName;

            internal EntityInfo(XmlElement element)
            {
                FullName = element.GetAttribute("name");
                // Name is the part after the last dot, or the whole name when there is no dot.
                Name = FullName.Substring(FullName.LastIndexOf('.') + 1);
                ParentEntityName = Attr(element, "parent", null);
                // 数据表的元数据全名：没有命名空间时取实体的命名空间（序列以此命名，与库中的表名不同）
                _tableName = Attr(element, "table", null);
                // Entity Sales.Order with table T_ORDER gets the metadata table name
                // Sales.T_ORDER; a table name that has a dot, or an entity name without one, is
                // kept as given.
                if (_tableName != null && _tableName.IndexOf('.') < 0 && FullName.IndexOf('.') > 0)
                {
                    _tableName = FullName.Substring(0, FullName.LastIndexOf('.') + 1) + _tableName;
                }
                IsAbstracted = Flag(element, "abstract", false);
                AllowSubUseMyTable = Flag(element, "allowSubUseMyTable", false);
                UseParentTable = Flag(element, "useParentTable", false);
                // Without a key attribute the entity inherits its parent's key through EntityKey;
                // generate defaults to BusinessKey and must name a GenerateType member exactly, or
                // Enum.Parse throws.
                if (element.HasAttribute("key"))
                {
                    _key = new EntityKeyInfo
                    {
                        PropertyName = element.GetAttribute("key"),
                        GenerateType = (GenerateType)Enum.Parse(typeof(GenerateType), Attr(element, "generate", "BusinessKey"))
                    };
                }
                // Every child element becomes a persistent property, whatever its element name;
                // link properties are appended later by relations.
                foreach (XmlElement property in element.ChildNodes.OfType<XmlElement>())
                {
                    _properties.Add(new PropertyInfo(property, this));
                }
            }

            /// <summary>
            /// Set by the engine after loading; EntityKey and TableName walk up this chain until a
            /// value is found.
            /// </summary>
            internal EntityInfo Parent { get; set; }

            internal void AddLink(LinkPropertyInfo link)
            {
                _properties.Add(link);
            }

            public string FullName { get; private set; }

            public string Name { get; private set; }

            public string ParentEntityName { get; private set; }

            public bool IsAbstracted { get; private set; }

            public bool AllowSubUseMyTable { get; private set; }

            public bool UseParentTable { get; private set; }

            public IEntityKeyInfo EntityKey
            {
                get { return _key ?? (Parent == null ? null : Parent.EntityKey); }
            }

            public string TableName
            {
                get { return _tableName ?? (Parent == null ? null : Parent.TableName); }
            }

            public IDataTableInfo Table
            {
                // Resolved on each call through the engine held by MetadataEngineFactory, not
                // through the engine that built this entity.
                get { return MetadataEngineFactory.Engine.TryGetObject<IDataTableInfo>(TableName); }
            }

            public IEnumerable<IPropertyInfo> Properties
            {
                get { return _properties; }
            }

            public IPropertyInfo this[string name]
            {
                get
                {
                    // A dotted path is followed through link properties: Customer.Name finds the
                    // link Customer on this entity or an ancestor, then looks up Name on the
                    // opposite entity, and if the first segment is not a link the result is null.
                    int index = name.IndexOf('.');
                    string first = index < 0 ? name : name.Substring(0, index);
                    IPropertyInfo property = _properties.FirstOrDefault(p => p.Name == first) ?? (Parent == null ? null : Parent[first]);
                    if (index < 0 || property == null)
                    {
                        return property;
                    }
                    ILinkPropertyInfo link = property as ILinkPropertyInfo;
                    return link == null ? null : link.OppositeEntity[name.Substring(index + 1)];
                }
            }

            public void FetchProperties(IList<IPropertyInfo> properties, Predicate<IPropertyInfo> filter, bool includeParent)
            {
                // Ancestors are fetched first, so the list runs from the root entity down to this
                // one.
                if (includeParent && Parent != null)
                {
                    Parent.FetchProperties(properties, filter, true);
                }
                foreach (IPropertyInfo property in _properties)
                {
                    if (filter(property))
                    {
                        properties.Add(property);
                    }
                }
            }

            public IPropertyInfo[] GetAllProperties()
            {
                List<IPropertyInfo> properties = new List<IPropertyInfo>();
                FetchProperties(properties, p => true, true);
                return properties.ToArray();
            }

            public ILinkPropertyInfo[] GetAllLinkProperties()
            {
                // Link properties include only those added by relations, here or on ancestors.
                return GetAllProperties().OfType<ILinkPropertyInfo>().ToArray();
            }

            public IEnumerable<IPersistentPropertyInfo> GetAllPersistentProperties()
            {
                return GetAllProperties().OfType<IPersistentPropertyInfo>();
            }

            public IEnumerable<IPersistentPropertyInfo> GetAllLobPersistentProperties()
            {
                return GetAllPersistentProperties().Where(p => p.IsLob);
            }
        }

        private class PropertyInfo : IPersistentPropertyInfo
        {
            /// <summary>
            /// Properties of these types default to lob unless the lob attribute says otherwise.
            /// </summary>
            private static readonly BasicDataType[] _lobTypes = { BasicDataType.Text, BasicDataType.Clob, BasicDataType.Blob, BasicDataType.LongBinary, BasicDataType.LongChar };
            private readonly EntityInfo _entity;

            internal PropertyInfo(XmlElement element, EntityInfo entity)
            {
                _entity = entity;
                Name = element.GetAttribute("name");
                // The type attribute is required; a missing or unknown value makes Enum.Parse
                // throw.
                BasicDataType type = (BasicDataType)Enum.Parse(typeof(BasicDataType), element.GetAttribute("type"));
                DataType = new DataType(type, Attr(element, "enumType", null), Flag(element, "collection", false));
                // The column defaults to the property name; length and scale default to 0 and
                // throw FormatException if they are not integers.
                ColumnName = Attr(element, "column", Name);
                Length = int.Parse(Attr(element, "length", "0"));
                Scale = int.Parse(Attr(element, "scale", "0"));
                IsUnicode = Flag(element, "unicode", true);
                IsLob = Flag(element, "lob", _lobTypes.Contains(type));
                IsUpdateable = Flag(element, "updateable", true);
                IsMultilingual = Flag(element, "multilingual", type == BasicDataType.MultilingualString);
                // dbType defaults to Decimal for Decimal properties and to String for all others.
                DbType = (DbType)Enum.Parse(typeof(DbType), Attr(element, "dbType", type == BasicDataType.Decimal ? "Decimal" : "String"));
                // Every attribute of the element, including those read above, is kept by its local
                // name.
                ExtData = new ExtendData(element.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.LocalName, a => a.Value));
            }

            public string Name { get; private set; }

            public DataType DataType { get; private set; }

            public string ColumnName { get; private set; }

            public int Length { get; private set; }

            public int Scale { get; private set; }

            public bool IsUnicode { get; private set; }

            public bool IsLob { get; private set; }

            public bool IsUpdateable { get; private set; }

            public bool IsMultilingual { get; private set; }

            public DbType DbType { get; private set; }

            public ExtendData ExtData { get; private set; }

            public IEntityInfo Entity
            {
                get { return _entity; }
            }

            public bool IsKey
            {
                // Compares against the effective key, which may come from a parent entity.
                get { return _entity.EntityKey != null && _entity.EntityKey.PropertyName == Name; }
            }
        }

        internal class LinkPropertyInfo : ILinkPropertyInfo
        {
            internal LinkPropertyInfo(string name, RelationInfo relation, EntityInfo entity, EntityInfo opposite, bool isSource, bool isCollection)
            {
                Name = name;
                Relation = relation;
                Entity = entity;
                OppositeEntity = opposite;
                IsSource = isSource;
                IsCollection = isCollection;
                DataType = new DataType(BasicDataType.ClassObject, opposite.FullName, isCollection);
                ExtData = new ExtendData(new Dictionary<string, string>());
                // Construction registers the link on its owning entity, so a relation's links
                // become entity properties as soon as the relation is built.
                entity.AddLink(this);
            }

            public string Name { get; private set; }

            public DataType DataType { get; private set; }

            public IRelationInfo Relation { get; private set; }

            public IEntityInfo Entity { get; private set; }

            public IPersistentEntityInfo OppositeEntity { get; private set; }

            public ILinkPropertyInfo OppositeProperty { get; internal set; }

            public bool IsSource { get; private set; }

            public bool IsCollection { get; private set; }

            public bool IsCompose { get; internal set; }

            public bool IsAbstracted { get; internal set; }

            public ExtendData ExtData { get; private set; }

            public string ColumnName
            {
                // Both ends of a relation report the relation's single column.
                get { return Relation.ColumnName; }
            }

            public bool IsKey
            {
                get { return false; }
            }

            public bool IsUpdateable
            {
                get { return true; }
            }

            public bool IsMultilingual
            {
                get { return false; }
            }
        }

        internal class RelationInfo : IRelationInfo
        {
            internal RelationInfo(XmlElement element, EntityInfo source, EntityInfo destination)
            {
                // type must name a RelationType member exactly, or Enum.Parse throws.
                RelationType = (RelationType)Enum.Parse(typeof(RelationType), element.GetAttribute("type"));
                SourceEntity = source;
                DestinationEntity = destination;
                DestinationPropertyName = Attr(element, "destinationProperty", null);
                ColumnName = Attr(element, "column", null);
                ForeignKeyName = Attr(element, "foreignKey", null);
                // The source link is a collection only for OneToMany; the compose and abstract
                // flags are set only on this source link.
                LinkPropertyInfo link = new LinkPropertyInfo(element.GetAttribute("sourceProperty"), this, source, destination, true, RelationType == RelationType.OneToMany);
                link.IsCompose = Flag(element, "compose", false);
                link.IsAbstracted = Flag(element, "abstract", false);
                // Source Sales.Order with sourceProperty Lines gives Sales.Order.Lines.
                FullName = source.FullName + "." + link.Name;
                ColumnMappingProperty = link;
                // For a bidirectional OneToMany the destination gets a single-valued link back to
                // the source, which becomes the column-mapping property, and the two links point
                // to each other; otherwise the source link maps the column.
                if (RelationType == RelationType.OneToMany && DestinationPropertyName != null)
                {
                    ColumnMappingProperty = new LinkPropertyInfo(DestinationPropertyName, this, destination, source, false, false) { OppositeProperty = link };
                    link.OppositeProperty = ColumnMappingProperty;
                }
            }

            public string ForeignKeyName { get; private set; }

            public string FullName { get; private set; }

            public RelationType RelationType { get; private set; }

            public bool IsBidirectional
            {
                // Depends only on destinationProperty being present, whatever the relation type.
                get { return DestinationPropertyName != null; }
            }

            public string SourceEntityName
            {
                get { return SourceEntity.FullName; }
            }

            public string DestinationEntityName
            {
                get { return DestinationEntity.FullName; }
            }

            public string DestinationPropertyName { get; private set; }

            public string ColumnName { get; private set; }

            public IEntityInfo SourceEntity { get; private set; }

            public IPersistentEntityInfo DestinationEntity { get; private set; }

            public ILinkPropertyInfo ColumnMappingProperty { get; private set; }
        }
    }
}
