/*
 * Generates an NHibernate hbm mapping document from the metadata of one persistent entity.
 * PersistentMappingTranslator builds a fresh document whose root carries mapping defaults and a
 * typedef, then hands a context over that root to a PersistentEntityTranslator. The entity
 * translator writes a single class or subclass element, depending on whether the entity lets
 * sub-entities share its table or reuses its parent's table. It then fills that element in schema
 * order: tuplizer, id, optional discriminator, column-backed properties, link properties and a
 * reverse one-to-one. Each element gets a child HBMTranslateContext so nested translators append
 * beneath it. The key translator must run first, because it stores the one-to-one relation it
 * finds in the context's Data, and the reverse one-to-one step reads it later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Entity.Type;
using VALRELIO.Runtime.EntityService.NHibernate.Properties;
using VALRELIO.Runtime.EntityService.NHibernate.Tuple;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Table;
using NHibernate;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM.HBM
{
    /// <summary>
    /// 实体转换
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class EntityTranslator<T> where T : IPersistentEntityInfo
    {
        /// <summary>
        /// Element and attribute names from the hbm mapping schema that the entity-level
        /// translation writes.
        /// </summary>
        private const String ELEMENT_CLASS = "class";

        private const String ELEMENT_TUPLIZER = "tuplizer";

        private const String ELEMENT_ID = "id";

        private const String ATTR_ENTITY_MODE = "entity-mode";

        private const String ATTR_CLASS = "class";

        private const String ATTR_TABLE = "table";

        private const String ATTR_ENTITY_NAME = "entity-name";

        private const String ATTR_PROXY = "proxy";

        private const String ATTR_CLASS_NAME = "name";

        private const String ATTR_DISCRIMINATOR_VALUE = "discriminator-value";

        private const String ELEMENT_DISCRIMINATOR = "discriminator";

        private const String ATTR_COLUMN = "column";

        private const String ATTR_TYPE = "type";

        private const String ELEMENT_SUBCLASS = "subclass";

        private const String ATTR_EXTENDS = "extends";



        /// <summary>
        /// Keeps the entity metadata and the context whose current element will receive the
        /// generated class or subclass element.
        /// </summary>
        protected EntityTranslator(T entityInfo, HBMTranslateContext context)
        {
            _entityInfo = entityInfo;
            _context = context;
        }

        #region field

        /// <summary>
        /// Protected so derived translators can read the table name and link properties when they
        /// fill in the abstract steps.
        /// </summary>
        protected T _entityInfo;

        private HBMTranslateContext _context;

        #endregion field       

        /// <summary>
        /// 转换
        /// </summary>
        public void Translate()
        {
            //优先级： 允许子表复用本表 > 本表使用父表 > 既不允许子表复用本表，也不使用父表

            //可以做父类的表
            if (_entityInfo.AllowSubUseMyTable)
            {

                // This test comes first, so an entity with both AllowSubUseMyTable and
                // UseParentTable set is mapped as a root class with a discriminator, not as a
                // subclass.
                TranslateAsParent();
                return;
            }


            //复用父类的表 本类对应的应该是子类
            if (_entityInfo.UseParentTable)
            {

                // Sub-entities stored in the parent's table become a subclass element, and their
                // rows are told apart by the parent's discriminator column.
                TranslateAsSub();
                return;
            }

            // Reached only when the entity neither shares its table downward nor reuses the
            // parent's table, so it gets a standalone class with no discriminator.
            TranslateCommon();

        }

        /// <summary>
        /// 不可以做父类，也不使用父类的表
        /// </summary>
        private void TranslateCommon()
        {
            // The class element is appended before any attributes are set. Later children go
            // through thisContext, which wraps this element, so they nest inside it.
            XmlElement classElement = _context.CreateElement(ELEMENT_CLASS);
            _context.AppendChild(classElement);

            // The same name is used both to look up the runtime CLR class and as the entity-name,
            // so entity-name lookups and class lookups line up.
            var entityName = GetEntityName();

            // The name attribute needs the assembly-qualified name of the runtime type that
            // EntityFactory produces for this entity, not the metadata name.
            classElement.SetAttribute(ATTR_CLASS_NAME,
                EntityFactory.GetRuntimeClass(entityName).AssemblyQualifiedName);
            // The proxy is the IEntity interface, so lazy proxies created by NHibernate expose
            // that interface rather than the concrete runtime class.
            classElement.SetAttribute(ATTR_PROXY, typeof (IEntity).AssemblyQualifiedName);
            // entity-name is what a subclass refers to through its extends attribute, so parent
            // entities must be mapped with exactly this value.
            classElement.SetAttribute(ATTR_ENTITY_NAME, entityName);
            // The table name comes from the derived translator. PersistentEntityTranslator returns
            // it quoted and stripped of any schema prefix.
            classElement.SetAttribute(ATTR_TABLE, GetMappedTableName());

            //            Tuplizer和映射的key映入本级
            var thisContext = new HBMTranslateContext(_context, classElement);

            //  根元素映入tuplizer
            CreateTuplizer(thisContext);

            //根元素映入主键属性
            bool mappingKeyIsOneToOneRelationDestinationEntity = TranslateEntityKey(
                thisContext
                );

            //根元素映入属性
            TranslatePersistentProperties(thisContext, true);


            //根元素映入单向1对1关系

            //根元素映入关联


            TranslateOtherProperties(thisContext,
                                     mappingKeyIsOneToOneRelationDestinationEntity,
                                     true
                );
        }

        /// <summary>
        /// 可以做父类
        /// </summary>
        private void TranslateAsParent()
        {
            //实体
            var classElement = _context.CreateElement(ELEMENT_CLASS);
            // Unlike TranslateCommon, this path also sets a discriminator-value and writes a
            // discriminator element, so rows of sub-entities sharing this table can be told apart.
            _context.AppendChild(classElement);
            // Same naming rule as TranslateCommon: the virtual GetEntityName drives both the
            // runtime class lookup and the entity-name.
            var entityName = GetEntityName();
            // Assembly-qualified runtime class for this entity name, taken from EntityFactory.
            classElement.SetAttribute(ATTR_CLASS_NAME,
                EntityFactory.GetRuntimeClass(entityName).AssemblyQualifiedName);
            // Proxy interface is IEntity, the same as for a standalone class.
            classElement.SetAttribute(ATTR_PROXY, typeof (IEntity).AssemblyQualifiedName);
            // Sub-entities refer to this value through extends.
            classElement.SetAttribute(ATTR_ENTITY_NAME, entityName);
            // The shared table. Sub-entities written by TranslateAsSub have no table attribute of
            // their own and store their rows here.
            classElement.SetAttribute(ATTR_TABLE, GetMappedTableName());
            // The discriminator value is the entity FullName. TranslateAsSub uses the same rule,
            // so each concrete entity in the hierarchy writes its own FullName into F_ENTITY_TYPE.
            classElement.SetAttribute(ATTR_DISCRIMINATOR_VALUE, _entityInfo.FullName);
            //根元素 EntityMode
            var thisContext = new HBMTranslateContext(_context, classElement);
            // The tuplizer is written before id, and the discriminator after id, to follow the
            // child order the hbm class element expects.
            CreateTuplizer(thisContext);

            //根元素映入主键属性
            bool mappingKeyIsOneToOneRelationDestinationEntity = TranslateEntityKey(
                thisContext
                );

            //discriminator
            Discriminator(thisContext);

            //根元素映入属性
            TranslatePersistentProperties(thisContext, true);


            //根元素映入单向1对1关系

            //根元素映入关联

            TranslateOtherProperties(thisContext, mappingKeyIsOneToOneRelationDestinationEntity, true);
        }

        /// <summary>
        /// 可以使用父类的映射
        /// </summary>
        private void TranslateAsSub()
        {
            //实体
            XmlElement subclassElement = _context.CreateElement(ELEMENT_SUBCLASS);
            // A subclass element has no table, proxy or id of its own. It inherits them from the
            // class named in extends.
            _context.AppendChild(subclassElement);
            // Uses FullName directly instead of the virtual GetEntityName, so an override of
            // GetEntityName does not affect subclass naming.
            subclassElement.SetAttribute(ATTR_CLASS_NAME,
                EntityFactory.GetRuntimeClass(_entityInfo.FullName).AssemblyQualifiedName);
            // Must match the FullName rule used for the root class, or the rows of this entity
            // would not be recognised when loaded.
            subclassElement.SetAttribute(ATTR_DISCRIMINATOR_VALUE, _entityInfo.FullName);
            // ParentEntityName has to equal the entity-name the parent was mapped with, or
            // NHibernate cannot resolve the superclass.
            subclassElement.SetAttribute(ATTR_EXTENDS, _entityInfo.ParentEntityName);
            // entity-name is the FullName, the same value used as the discriminator value.
            subclassElement.SetAttribute(ATTR_ENTITY_NAME, _entityInfo.FullName);

            // Child context over the subclass element, so the tuplizer and properties nest inside
            // it.
            var thisContext = new HBMTranslateContext(_context, subclassElement);
            // Each subclass still gets its own tuplizer element.
            CreateTuplizer(thisContext);
            // With includeParent false, KeyPropertyTranslator still scans for a one-to-one
            // relation, so the returned flag is valid, but it writes no id element because the id
            // comes from the parent mapping.
            bool mappingKeyIsOneToOneRelationDestinationEntity = TranslateEntityKey(
                thisContext, false);
            // includeParent false limits the properties to those the sub-entity declares itself;
            // inherited columns are already mapped by the parent class.
            TranslatePersistentProperties(thisContext, false);

            // The link properties are also restricted to the sub-entity's own, and a reverse
            // one-to-one is added if the key scan found one.
            TranslateOtherProperties(thisContext, mappingKeyIsOneToOneRelationDestinationEntity, false);
        }

        /// <summary>
        /// Virtual hook for the entity-name and runtime class lookup; by default the metadata
        /// FullName.
        /// </summary>
        protected virtual String GetEntityName()
        {
            return _entityInfo.FullName;
        }

        /// <summary>
        /// Sets POCO entity mode and names GDOEntityTuplizer, so NHibernate creates and accesses
        /// entities of this mapping through that tuplizer type.
        /// </summary>
        private void CreateTuplizer(HBMTranslateContext context)
        {
            XmlElement tuplizerElement = context.CreateElement(ELEMENT_TUPLIZER);
            tuplizerElement.SetAttribute(ATTR_ENTITY_MODE,
                "poco");
            tuplizerElement.SetAttribute(ATTR_CLASS,
                typeof (GDOEntityTuplizer).AssemblyQualifiedName);
            context.AppendChild(tuplizerElement);
        }

        /// <summary>
        /// 转换实体主键。
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="includeParent">子实体转换时，无需转换key，key由父表转换获得</param>
        private bool TranslateEntityKey(HBMTranslateContext context, bool includeParent = true)
        {
            // The key metadata is resolved by property name, and that name is then used to fetch
            // the property descriptor from the entity.
            IEntityKeyInfo entityKey = _entityInfo.EntityKey;
            IPersistentPropertyInfo keyPropertyInfo = null;
            // A missing EntityKey is handled the same way as an empty key property name.
            var keyName = entityKey == null ? null : entityKey.PropertyName;
            if (String.IsNullOrEmpty(keyName))
            {
                // An entity without key metadata cannot be mapped. The error is logged, then an
                // exception is thrown that carries the entity FullName as its argument.
                logger.WriteTraceLog(LogLevel.Error, "实体的主键信息没有找到");
                throw new VALRELIODasException("000014$ENTITY_KEY_META_NOT_FOUND", new object[]{_entityInfo.FullName});
            }

            // The cast assumes the key property is a persistent (column-backed) property; a key of
            // another property kind fails here.
            keyPropertyInfo = (IPersistentPropertyInfo) _entityInfo[keyName];

            // The key is always written under the element name "id", at this entity's level.
            var translator = new KeyPropertyTranslator(keyPropertyInfo, ELEMENT_ID, context);
            // includeParent reaches KeyPropertyTranslator only through the context Data, which its
            // Translate reads back.
            translator.Context.Data.Add("includeParent", includeParent);
            translator.Translate(); // 主键始终映射到本级. 主键有生成策略配置，需配置在本级
            // The flag is set during Translate, so it is read only after that call has finished.
            return translator.IsOneToOneRelationDestinationEntity;
        }

        /// <summary>
        /// Each non-key persistent property becomes its own property element directly under the
        /// class or subclass element.
        /// </summary>
        private void TranslatePersistentProperties(HBMTranslateContext context, bool includeParent)
        {
            IEnumerable<IPersistentPropertyInfo> properties
                = GetPersistentProperties(_entityInfo, includeParent);
            foreach (IPersistentPropertyInfo pi in properties)
            {
                PersistentPropertyTranslator translator
                    = new PersistentPropertyTranslator(pi, context); //非key属性直接映射到本级
                translator.Translate();
            }
        }

        /// <summary>
        /// FetchProperties collects only persistent, non-key properties. includeParent decides
        /// whether inherited properties are included. The list is then copied into an array of the
        /// persistent interface type.
        /// </summary>
        protected virtual IEnumerable<IPersistentPropertyInfo> GetPersistentProperties(
            IPersistentEntityInfo entityInfo, Boolean includeParent)
        {

            IList<IPropertyInfo> properties = new List<IPropertyInfo>();
            entityInfo.FetchProperties(properties,
                                       property =>
                                       property is IPersistentPropertyInfo && !property.IsKey,
                                       includeParent);
            // The array is sized from the filled list, so an entity with no matching properties
            // yields an empty array and writes no property elements.
            IPersistentPropertyInfo[] persistentProperties = new IPersistentPropertyInfo[properties.Count];
            properties.CopyTo(persistentProperties, 0);

            return persistentProperties;
        }

        /// <summary>
        /// 区分鉴别器 是复用了父表，启用此功能
        /// </summary>
        /// <param name="context"></param>
        private void Discriminator(HBMTranslateContext context)
        {

            // Called only from TranslateAsParent. The discriminator is a string column named
            // F_ENTITY_TYPE, which holds the FullName values set as discriminator-value.
            if (_entityInfo.AllowSubUseMyTable)
            {
                XmlElement discriminatorElement = context.CreateElement(ELEMENT_DISCRIMINATOR);
                discriminatorElement.SetAttribute(ATTR_COLUMN, "F_ENTITY_TYPE");
                discriminatorElement.SetAttribute(ATTR_TYPE, "String");
                context.AppendChild(discriminatorElement);
            }
        }



        /// <summary>
        /// One static logger shared by every closed generic form of this translator.
        /// </summary>
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<DASSession>();

        /// <summary>
        /// 处理其他映射信息，由子类定义
        /// </summary>
        /// <param name="context"></param>
        /// <param name="oneToOneRelationDestinationEntity"></param>
        protected abstract void TranslateOtherProperties(HBMTranslateContext context,
                                                         bool oneToOneRelationDestinationEntity,
                                                         bool includeParent);

        /// <summary>
        /// Derived translators decide how the metadata table name becomes the table attribute.
        /// </summary>
        protected abstract String GetMappedTableName();
    }

    /// <summary>
    /// 属性转换
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class PropertyTranslator<T> where T : IPropertyInfo
    {
        /// <summary>
        /// The property metadata this translator renders; derived classes read it through
        /// PropertyInfo.
        /// </summary>
        private T _propertyInfo;

        private HBMTranslateContext _context;

        /// <summary>
        /// Each derived translator creates and appends its own elements under Context.
        /// </summary>
        public abstract void Translate();

        /// <summary>
        /// Only stores the descriptor and target context; nothing is written until Translate is
        /// called.
        /// </summary>
        protected PropertyTranslator(T propertyInfo, HBMTranslateContext context)
        {
            _propertyInfo = propertyInfo;
            _context = context;
        }

        /// <summary>
        /// 设置属性名
        /// </summary>
        /// <param name="property"></param>
        public void TranslateProperty(XmlElement property)
        {
            // Every property-level element names its mapped member with the metadata property
            // name.
            property.SetAttribute("name", _propertyInfo.Name);
        }

        protected T PropertyInfo
        {
            get { return _propertyInfo; }
        }


        /// <summary>
        /// Internal so EntityTranslator can put values into Context.Data before calling Translate.
        /// </summary>
        internal HBMTranslateContext Context
        {
            get { return _context; }
        }
    }


    /// <summary>
    /// 关键属性转换
    /// </summary>
    internal class KeyPropertyTranslator : PropertyTranslator<IPersistentPropertyInfo>
    {

        private const String ATTR_CLASS = "class";

        private const String ELEMENT_ID = "id";

        private const String ELEMENT_GENERATOR = "generator";

        private const String ELEMENT_COMPOSITE_ID = "composite-id";

        private const String ELEMENT_KEY_PROPERTY = "key-property";

        private const String ELEMENT_PARAM = "param";

        /// <summary>
        /// Element name for the key, which is "id" when called from EntityTranslator.
        /// </summary>
        private readonly String _elementName;

        /// <summary>
        /// Set during Translate when some one-to-one relation targets this key's entity; false
        /// until then.
        /// </summary>
        private bool _isOneToOneRelationDestinationEntity;

        public KeyPropertyTranslator(IPersistentPropertyInfo propertyInfo,
            String elementName, HBMTranslateContext context) : base(propertyInfo, context)
        {
            _elementName = elementName;
        }

        /// <summary>
        /// 当前实体是1对1关联中的被关联实体吗？
        /// </summary>
        public bool IsOneToOneRelationDestinationEntity
        {
            get { return _isOneToOneRelationDestinationEntity; }
        }

        /// <summary>
        /// First looks for a one-to-one relation that points at this entity. Unless includeParent
        /// is false, it then writes the id element with its type, its column and a generator that
        /// depends on whether such a relation was found.
        /// </summary>
        public override void Translate()
        {
            IPersistentPropertyInfo pi = PropertyInfo;

            //搜一下 1对1 关系
            IEntityInfo entityInfo = pi.Entity;
            // Filled only when a matching one-to-one relation is found; used as the foreign
            // generator's param.
            string oneToOneForeignPropertyName = null;
            string oneToOneSourceEntityName = null;
            // Walks every relation metadata object. The match requires the destination entity to
            // be the same instance as this key's entity. Setting cancel stops the walk at the
            // first match, so only one relation is recorded.
            MetadataEngineFactory.Engine.VisitObjects(delegate(IRootMetadataObject rootObject,
                ref Boolean cancel)
            {
                IRelationInfo relationInfo = (IRelationInfo) rootObject;
                if (relationInfo.RelationType == RelationType.OneToOne &&
                    ReferenceEquals(relationInfo.DestinationEntity, entityInfo))
                {
                    // Bidirectional relations use the destination-side property name.
                    // Unidirectional ones fall back to the source entity's Name.
                    // TranslateOneToOneLogicBidirectionalRelation applies the same rule, so the
                    // generator param and the one-to-one element name agree.
                    oneToOneForeignPropertyName = relationInfo.IsBidirectional
                                                      ? relationInfo.DestinationPropertyName
                                                      : relationInfo.SourceEntity.Name;
                    oneToOneSourceEntityName = relationInfo.SourceEntityName;
                    // Stored under "OneToOneRelation" so that the reverse one-to-one element can
                    // later be written from the same context.
                    Context.Data.Add("OneToOneRelation", relationInfo);
                    _isOneToOneRelationDestinationEntity = true;
                    cancel = true;
                }
            },
                                                      RootObjectType.RelationInfo);

            // This check comes after the relation scan, so subclasses still report the one-to-one
            // flag even though they write no id.
            if (!(bool) Context.Data["includeParent"])
            {
                return; //key映入本级
            }

            // The id element is appended before its attributes and children are filled in.
            XmlElement keyPropertyElement = Context.CreateElement(_elementName);
            Context.AppendChild(keyPropertyElement);
            TranslateProperty(keyPropertyElement); //有1级的name属性

            //key属性的类型
            String nhType = NHibernateTypeResolver.ResolveNHibernateTypeName(pi);
            // The type attribute is written only when the resolver produced a name; otherwise it
            // is left out.
            if (nhType != null)
            {
                keyPropertyElement.SetAttribute(ATTR_TYPE, nhType);
            }

            // The generator is created here but appended only after the column translator has run,
            // so the column comes before the generator inside id, as the schema requires.
            XmlElement generatorElement = Context.CreateElement(ELEMENT_GENERATOR);
            // The column translator gets its own context over the id element, so its column
            // element nests inside id.
            var propertyColumnTranslator = new KeyPropertyColumnTranslator(pi,
                                                                           new HBMTranslateContext
                                                                               (Context,
                                                                                keyPropertyElement)
                );
            // The key always maps to a single column, and the shared column rules set length,
            // scale and precision.
            propertyColumnTranslator.Translate(); // key属性依然映入本级
            // For the destination of a one-to-one, the id is taken from the associated object: the
            // foreign generator reads it through the property named in the param.
            if (_isOneToOneRelationDestinationEntity)
            {
                // The foreign generator carries one param named "property" whose text is the
                // chosen property name.
                generatorElement.SetAttribute(ATTR_CLASS, "foreign");
                XmlElement paramElement = Context.CreateElement(ELEMENT_PARAM);
                generatorElement.AppendChild(paramElement);
                paramElement.SetAttribute("name", "property");
                paramElement.InnerText = oneToOneForeignPropertyName;
            }
            else
            {
                // Without such a relation, ids are assigned: the application must set the key
                // before the entity is saved.
                generatorElement.SetAttribute(ATTR_CLASS, "assigned");
            }
            keyPropertyElement.AppendChild(generatorElement);
        }
        #region static constant

        /// <summary>
        /// Used for the id element's type attribute.
        /// </summary>
        private static String ATTR_TYPE = "type";

        #endregion
        #region KeyPropertyColumnTranslator nested type

        /// <summary>
        /// key属性的column转换
        /// </summary>
        private class KeyPropertyColumnTranslator : PersistentPropertyColumnTranslator
        {
            /// <summary>
            /// Key columns reuse the persistent column rules but bypass the multilingual and
            /// dictionary column expansion.
            /// </summary>
            public KeyPropertyColumnTranslator(IPersistentPropertyInfo propertyInfo,
                HBMTranslateContext context) : base(propertyInfo, context)
            {
            }

            public override void Translate()
            {
                IPersistentPropertyInfo ppi = PropertyInfo;
                // Exactly one column, named after ColumnName, even if the key property's type
                // would otherwise expand into several columns.
                TranslateSingleColumn(ppi.ColumnName);
            }
        }

        #endregion
    }

    /// <summary>
    /// 持久属性的列
    /// </summary>
    internal class PersistentPropertyColumnTranslator : ColumnTranslator<IPersistentPropertyInfo>
    {
        #region consts

        /// <summary>
        /// Attribute names on the column element for decimal precision, scale and character length.
        /// </summary>
        private const String ATTR_PRECISION = "precision";

        private const String ATTR_SCALE = "scale";

        private const String ATTR_LENGTH = "length";

        /// <summary>
        /// Default length written for Unicode Text columns whose metadata gives no positive length.
        /// </summary>
        private const int UnicodeCharLobLength = 1073741823;

        private const int AnsiCharLobLength = 2147483647;

        private const int BinaryLobLength = 2147483647;

        #endregion

        /// <summary>
        /// Internal constructor; the base class holds the property and target context.
        /// </summary>
        internal PersistentPropertyColumnTranslator(IPersistentPropertyInfo propertyInfo,
                                                    HBMTranslateContext context) :
                                                        base(propertyInfo, context)
        {
        }

        /// <summary>
        /// Works out the physical column names for a property, then writes each one through
        /// TranslateSingleColumn, so every column gets the same length and decimal settings.
        /// </summary>
        public override void Translate()
        {
            IPersistentPropertyInfo ppi = PropertyInfo;
            string columnName = ppi.ColumnName;
            SystemInfo info = SystemInfo.Instance;
            string[] columnNames = null;
            // Multilingual properties get one column per supported culture key, in key order. For
            // example, column NAME with keys k1 and k2 becomes NAME_k1 and NAME_k2. An empty key
            // list produces no columns at all.
            if (ppi.IsMultilingual)
            {
                string[] keys = info.SupportedCultureKeys;
                int count = keys.Length;
                columnNames = new string[count];
                for (int i = 0; i < count; i++)
                {
                    columnNames[i] = columnName + "_" + keys[i];
                }
            }
            else if (ppi.DataType.BasicType == BasicDataType.MultilingualText || ppi.DataType.BasicType == BasicDataType.Dict)
            {
                columnNames = new[] {columnName, columnName + "_K"};
            }
            else
            {
                // Every other property maps to one column named exactly ColumnName.
                columnNames = new[] {columnName};
            }

            foreach (string name in columnNames)
            {
                TranslateSingleColumn(name);
            }
        }

        /// <summary>
        /// Adds length, scale and precision to the column element the base class created. A
        /// non-positive metadata length is replaced by a per-type default.
        /// </summary>
        protected override XmlElement TranslateSingleColumn(string name)
        {
            XmlElement ret = base.TranslateSingleColumn(name);
            IPersistentPropertyInfo ppi = PropertyInfo;
            int length = ppi.Length;
            int scale = ppi.Scale;
            BasicDataType basicType = ppi.DataType.BasicType;
            // A positive length from the metadata always wins. The defaults below apply only when
            // the length is zero or negative.
            if (length <= 0)
            {
                switch (basicType) // 根据类型不同，给出不同的默认长度
                {
                    case BasicDataType.String: //字符串类型字段
                        // Plain strings with no length default to 2000.
                        length = 2000;
                        break;
                    case BasicDataType.MultilingualString: //多语言字符串类型字段
                    case BasicDataType.MultilingualText: //多语言文本类型字段
                        // Both multilingual types default to 255 per column.
                        length = 255;
                        break;
                    case BasicDataType.Clob: //CLOB类型字段
                        length = Int32.MaxValue;
                        break;
                    case BasicDataType.Text: //文本类型字段
                        // Unicode text gets the Unicode LOB length; non-Unicode text gets
                        // Int32.MaxValue.
                        length = ppi.IsUnicode ? UnicodeCharLobLength : Int32.MaxValue;
                        break;
                    case BasicDataType.Blob: //BLOB类型字段
                        length = 0;
                        break;
                    default:
                        length = 0;
                        break;
                }
            }

            // Because only positive lengths are written, Blob and every other type that falls to 0
            // get no length attribute.
            if (length > 0)
            {
                ret.SetAttribute(ATTR_LENGTH, length.ToString());
            }

            int precision = 0;
            // For decimal columns, precision is taken from the metadata Length, not from a
            // separate field. For example, Length 10 with Scale 2 gives precision 10 and scale 2.
            // Length has already been written as length.
            if (ppi.DbType == DbType.Decimal)
            {
                precision = ppi.Length;
                // A Decimal with neither length nor scale falls back to precision 18 and scale 6.
                if (scale == 0 && precision == 0 && basicType == BasicDataType.Decimal)
                {
                    precision = 18;
                    scale = 6;
                }
            }

            // scale and precision are written only when positive, so a decimal with an explicit
            // length but scale 0 gets precision only.
            if (scale > 0)
            {
                ret.SetAttribute(ATTR_SCALE, scale.ToString());
            }

            if (precision > 0)
            {
                ret.SetAttribute(ATTR_PRECISION, precision.ToString());
            }
            return ret;
        }
    }

    /// <summary>
    /// 关联属性的列转换
    /// </summary>
    internal class LinkPropertyColumnTranslator : ColumnTranslator<ILinkPropertyInfo>
    {
        /// <summary>
        /// The relation provides the foreign key column name, which may differ from anything on the
        /// property itself.
        /// </summary>
        private IRelationInfo _relationInfo;

        /// <summary>
        /// The base class receives the relation's ColumnMappingProperty as its property info, so
        /// type-based column settings in the base follow that property, not the link property.
        /// </summary>
        public LinkPropertyColumnTranslator(IRelationInfo relationInfo, HBMTranslateContext context) :
            base(relationInfo.ColumnMappingProperty, context)
        {
            _relationInfo = relationInfo;
        }


        public override void Translate()
        {
            // Writes one column named by the relation's ColumnName.
            TranslateSingleColumn(_relationInfo.ColumnName);
        }
    }


    /// <summary>
    /// Link属性
    /// </summary>
    internal class LinkPropertyTranslator : PropertyTranslator<ILinkPropertyInfo>
    {
        private const String ELEMENT_META_VALUE = "meta-value";

        private const String ELEMENT_MANY_TO_ONE = "many-to-one";

        private const String ELEMENT_ANY = "any";

        private const String ELEMENT_ONE_TO_MANY = "one-to-many";

        private const String ELEMENT_BAG = "bag";

        private const String ELEMENT_KEY = "key";

        private const String ELEMENT_ONE_TO_ONE = "one-to-one";

        private const String ATTR_COLUMN = "column";

        private const String ATTR_UNIQUE = "unique";

        private const String ATTR_NOT_NULL = "not-null";

        private const String ATTR_CONSTRAINED = "constrained";

        private const String ATTR_NAME = "name";

        private const String ATTR_VALUE = "value";

        private const String ATTR_META_TYPE = "meta-type";

        private const String ATTR_ID_TYPE = "id-type";

        private const String ATTR_CLASS = "class";

        private const String ATTR_INVERSE = "inverse";

        private const String ATTR_UPDATE = "update";

        private const String ATTR_INSERT = "insert";

        private const String ATTR_FOREIGN_KEY = "foreign-key";



        /// <summary>
        /// Writes the collection or association element for one link property into the given
        /// context.
        /// </summary>
        internal LinkPropertyTranslator(ILinkPropertyInfo propertyInfo, HBMTranslateContext context) :
            base(propertyInfo, context)
        {
        }

        #region PropertyTranslator members

        /// <summary>
        /// Chooses the mapping element from the relation type and, for OneToMany, from the side
        /// this property is on.
        /// </summary>
        public override void Translate()
        {
            ILinkPropertyInfo pi = PropertyInfo;
            IRelationInfo relationInfo = pi.Relation;
            // OneToMany: the collection side becomes a bag and the single-valued side becomes
            // many-to-one. ManyToOne becomes many-to-one. OneToOne becomes one-to-one. Any other
            // relation type writes nothing.
            switch (relationInfo.RelationType)
            {
                    // 一个实体中只可能出现一个关联属性和多个基础属性
                case RelationType.OneToMany:
                    // IsCollection tells the "one" side, which holds a collection, from the "many"
                    // side, which holds a single reference.
                    if (pi.IsCollection)
                    {
                        TranslateOne2ManyRelation(pi);
                    }
                    else
                    {
                        TranslateMany2OneRelation(pi);
                    }
                    break;
                case RelationType.ManyToOne:
                    TranslateMany2OneRelation(pi);
                    break;
                case RelationType.OneToOne:
                    TranslateOne2OneRelation(pi);
                    break;
                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// 转换1对1关系
        /// <p>
        /// 描述了从每个属性元数据对象映射创建的 XML 节点
        /// 1对1绑定不支持懒加载
        /// </p>
        /// </summary>
        /// <param name="propertyInfo"></param>
        private void TranslateOne2OneRelation(ILinkPropertyInfo propertyInfo)
        {
            // The element is appended to this translator's context, which is the class or subclass
            // element.
            HBMTranslateContext context = Context;
            IRelationInfo relationInfo = propertyInfo.Relation;
            // The assertion is checked only in debug builds; release builds map whatever relation
            // arrives here as one-to-one.
            Debug.Assert(relationInfo.RelationType == RelationType.OneToOne);

            bool isSourceEntity = propertyInfo.IsSource; //是否为源实体对象

            // Only name and class are written: no constrained or property-ref, so the association
            // is mapped as plain unidirectional one-to-one on the primary key.
            XmlElement oneToOne = context.CreateElement(ELEMENT_ONE_TO_ONE);
            oneToOne.SetAttribute(ATTR_NAME, propertyInfo.Name);
            oneToOne.SetAttribute(ATTR_CLASS, propertyInfo.DataType.FullTypeName);

            //假定处理成为单向1:1
            context.AppendChild(oneToOne);
        }

        /// <summary>
        /// 转换1对多关系
        /// <p>
        /// 表达了从关联元数据对象映射创建的 XML 定义。
        /// </p>
        /// </summary>
        private void TranslateOne2ManyRelation(ILinkPropertyInfo propertyInfo)
        {
            HBMTranslateContext context = Context;

            // The bag is appended first and named through TranslateProperty, then configured in
            // place.
            XmlElement eleBag = context.CreateElement(ELEMENT_BAG);
            context.AppendChild(eleBag);
            TranslateProperty(eleBag);

            // A link property that cannot be updated is excluded from both INSERT and UPDATE
            // statements.
            if (!propertyInfo.IsUpdateable)
            {
                eleBag.SetAttribute(ATTR_INSERT, "false");
                eleBag.SetAttribute(ATTR_UPDATE, "false");
            }

            // inverse is always true, so the many side's foreign key column, not this collection,
            // decides what is persisted for the association.
            eleBag.SetAttribute(ATTR_INVERSE, "true");


            //子元素key
            XmlElement eleKey = context.CreateElement(ELEMENT_KEY);
            // The key element holds the foreign key column in the child table that points back to
            // this entity.
            eleBag.AppendChild(eleKey);
            if (!propertyInfo.IsUpdateable)
            {
                // A non-updatable collection also leaves its key column out of updates.
                eleKey.SetAttribute(ATTR_UPDATE, "false");
            }


            // The key column comes from the relation's ColumnName and nests inside key through a
            // child context.
            var translator = new LinkPropertyColumnTranslator(propertyInfo.Relation,
                                                              new HBMTranslateContext(context,
                                                                                      eleKey));
            translator.Translate(); // 属性映入本级


            XmlElement oneToMany = context.CreateElement(ELEMENT_ONE_TO_MANY);
            // The element type is the full type name of the link property's data type, which is
            // the child entity name.
            eleBag.AppendChild(oneToMany);
            oneToMany.SetAttribute(ATTR_CLASS, propertyInfo.DataType.FullTypeName);
        }

        /// <summary>
        /// 转换多对1关系
        /// <p>
        /// 描述了从每个属性元数据对象映射创建的 XML 节点
        /// </p>
        /// </summary>
        /// <param name="propertyInfo"></param>
        private void TranslateMany2OneRelation(ILinkPropertyInfo propertyInfo)
        {
            HBMTranslateContext context = Context;

            XmlElement eleManyToOne = null;


            // Holds the foreign key column on this entity's table that points at the referenced
            // entity.
            eleManyToOne = context.CreateElement(ELEMENT_MANY_TO_ONE);


            context.AppendChild(eleManyToOne);
            if (eleManyToOne == null)
            {
                return;
            }
            // A link property that cannot be updated does not write its foreign key column on
            // insert or update.
            if (!propertyInfo.IsUpdateable)
            {
                eleManyToOne.SetAttribute(ATTR_INSERT, "false");
                eleManyToOne.SetAttribute(ATTR_UPDATE, "false");
            }
            eleManyToOne.SetAttribute(ATTR_CLASS, propertyInfo.DataType.FullTypeName);
            // A named database foreign key constraint is written only when the relation defines
            // one.
            if (propertyInfo.Relation.ForeignKeyName != null)
            {
                eleManyToOne.SetAttribute(ATTR_FOREIGN_KEY, propertyInfo.Relation.ForeignKeyName);
            }
            // The foreign key column nests inside many-to-one through a child context over that
            // element.
            var translator = new LinkPropertyColumnTranslator(propertyInfo.Relation,
                                                              new HBMTranslateContext(context,
                                                                                      eleManyToOne));
            translator.Translate(); // 属性映入本级
            // The name attribute is set last; attribute order does not matter in the generated
            // XML.
            TranslateProperty(eleManyToOne);
        }
    }

    /// <summary>
    /// Base for translators that produce a whole mapping document; GetNewHBMTranslateContext gives
    /// each one a fresh document with the common root.
    /// </summary>
    public abstract class MappingTranslator
    {
        private const String ELEMENT_TYPE_DEF = "typedef";

        private const String ELEMENT_HIBERNATE_MAPPING = "hibernate-mapping";

        /// <summary>
        /// Prefix and namespace of the NHibernate 2.2 mapping schema, used for every element
        /// created through the context.
        /// </summary>
        public const String HBM_PREFIX = "hbm";

        public const String HBM_NAMESPACE = "urn:nhibernate-mapping-2.2";

        private const String ATTR_CLASS = "class";

        private const String ATTR_NAME = "name";

        private const String ATTR_AUTO_IMPORT = "auto-import";

        private const String ATTR_DEFAULT_LAZY = "default-lazy";

        private const String ATTR_DEFAULT_ACCESS = "default-access";

        private const String ATTR_DEFAULT_CASCADE = "default-cascade";

        /// <summary>
        /// 转换
        /// </summary>
        public abstract XmlDocument Translate();

        /// <summary>
        /// Creates a new document each time it is called, so no state carries over between
        /// translations. Callers get a context bound to the prefixed namespace.
        /// </summary>
        internal HBMTranslateContext GetNewHBMTranslateContext()
        {
            XmlDocument doc = new XmlDocument();
            //生成xml 声明部分
            XmlDeclaration xmlDec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            // The utf-8 declaration goes first, before the root element.
            doc.AppendChild(xmlDec);

            // The root element is created with the hbm prefix and the mapping namespace, as
            // NHibernate requires.
            XmlElement hibernateElement = doc.CreateElement(HBM_PREFIX, ELEMENT_HIBERNATE_MAPPING,
                                                            HBM_NAMESPACE);
            doc.AppendChild(hibernateElement);

            // Defaults for every mapping in the document: no cascading, property access through
            // GDOEntityAccessor and lazy loading on. auto-import false means class names are not
            // imported unqualified for queries.
            hibernateElement.SetAttribute(ATTR_DEFAULT_CASCADE, "none");
            hibernateElement.SetAttribute(ATTR_DEFAULT_ACCESS,
                                          typeof (GDOEntityAccessor).AssemblyQualifiedName);
            hibernateElement.SetAttribute(ATTR_DEFAULT_LAZY, "true");
            hibernateElement.SetAttribute(ATTR_AUTO_IMPORT, "false");

            // The context carries the prefix, namespace and document that CreateElement uses for
            // all later elements.
            var context = new HBMTranslateContext(HBM_PREFIX, HBM_NAMESPACE, doc);


            // A typedef named MultilingualStringType lets property mappings refer to the
            // MultilingualStringType user type by that short name.
            XmlElement typeDefElement = context.CreateElement(ELEMENT_TYPE_DEF);
            typeDefElement.SetAttribute(ATTR_NAME, "MultilingualStringType");
            typeDefElement.SetAttribute(ATTR_CLASS,
                                        typeof (MultilingualStringType).AssemblyQualifiedName);
            hibernateElement.AppendChild(typeDefElement);
            return context;
        }
    }

    /// <summary>
    /// Static entry point for obtaining mapping translators; the private constructor keeps it from
    /// being instantiated.
    /// </summary>
    public class MappingTranslatorFactory
    {
        private MappingTranslatorFactory()
        {
        }


        /// <summary>
        /// Returns a translator for the given entity; nothing is generated until Translate is
        /// called on it.
        /// </summary>
        public static MappingTranslator CreatePersistentMappingTranslator(IPersistentEntityInfo entity)
        {
            return new PersistentMappingTranslator(entity);
        }
    }


    /// <summary>
    /// Produces the mapping document for a single persistent entity.
    /// </summary>
    internal class PersistentMappingTranslator : MappingTranslator
    {
        private IPersistentEntityInfo _entity;

        /// <summary>
        /// Only stores the entity; translation happens in Translate.
        /// </summary>
        internal PersistentMappingTranslator(IPersistentEntityInfo entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// 翻译成HBM
        /// </summary>
        public override XmlDocument Translate()

        {
            // Every call builds a new document, so calling Translate twice gives two independent
            // documents.
            HBMTranslateContext context = GetNewHBMTranslateContext();

            // The entity translator appends one class or subclass element under the document's
            // root through the context.
            GetEntityTranslator(_entity, context).Translate();

            // Returns the document held by the context, now containing the entity's mapping.
            return context.Document;
        }

        /// <summary>
        /// Virtual so a derived mapping translator can supply a different entity translator. The
        /// cast requires the entity to be persistent.
        /// </summary>
        protected virtual PersistentEntityTranslator GetEntityTranslator(IEntityInfo entity,
            HBMTranslateContext context)
        {
            return new PersistentEntityTranslator((IPersistentEntityInfo) entity, context);
        }

        /// <summary>
        /// Fills in the steps EntityTranslator leaves abstract: table naming, link properties and
        /// the reverse one-to-one element.
        /// </summary>
        protected class PersistentEntityTranslator : EntityTranslator<IPersistentEntityInfo>
        {
            #region const

            /// <summary>
            /// Names for the reverse one-to-one element this translator adds.
            /// </summary>
            private const string ELEMENT_ONE_TO_ONE = "one-to-one";

            private const string ATTR_NAME = "name";

            private const string ATTR_CLASS = "class";

            private const string ATTR_CONSTRAINED = "constrained";

            private const string ATTR_PROPERTY_REF = "property-ref";

            #endregion
            /// <summary>
            /// Passes the entity and context straight to EntityTranslator.
            /// </summary>
            public PersistentEntityTranslator(IPersistentEntityInfo entity,
                                              HBMTranslateContext context) : base(entity, context)
            {
            }


            /// <summary>
            /// Link properties are written first, then the reverse one-to-one, after the ordinary
            /// properties the base class has already written.
            /// </summary>
            protected override void TranslateOtherProperties(HBMTranslateContext context,
                                                             bool
                                                                 oneToOneRelationDestinationEntity,
                                                             bool includeParent)
            {
                //根元素映入关联
                TranslateLinkProperties(context, includeParent);

                //需要根据relation判断是否需要插入Bidirection的1对1映射
                TranslateOneToOneLogicBidirectionalRelation(context,
                                                            oneToOneRelationDestinationEntity);
            }


            /// <summary>
            /// 转换单向1对1关系
            /// <p>
            /// 二级元素one-to-one中，如果是单向1对1关系则不写property-ref属性。参见:http://www.hibernate.org/hib_docs/v3/reference/zh-CN/html/example-mappings.html的7.1.2小节
            /// </p>
            /// </summary>
            /// <param name="context"></param>
            /// <param name="oneToOneRelationDestinationEntity"></param>
            private void TranslateOneToOneLogicBidirectionalRelation(HBMTranslateContext context,
                bool oneToOneRelationDestinationEntity)
            {
                // The relation is read from context Data, where KeyPropertyTranslator stored it
                // under "OneToOneRelation" when the flag was set.
                if (oneToOneRelationDestinationEntity)
                {
                    IRelationInfo relationInfo =
                        (IRelationInfo) context.Data["OneToOneRelation"];

                    XmlElement eleOneToOne = context.CreateElement(ELEMENT_ONE_TO_ONE);
                    // Same naming rule as the foreign generator's param, so the generator's
                    // property and this element refer to the same member.
                    eleOneToOne.SetAttribute(ATTR_NAME,
                                                  relationInfo.IsBidirectional
                                                      ? relationInfo.DestinationPropertyName
                                                      : relationInfo.SourceEntity.Name);
                    // The associated class is the relation's source entity.
                    eleOneToOne.SetAttribute(ATTR_CLASS, relationInfo.SourceEntityName);
                    // constrained true declares that this entity's primary key references the
                    // source entity's primary key; this works together with the foreign id
                    // generator.
                    eleOneToOne.SetAttribute(ATTR_CONSTRAINED, "true");

                    context.AppendChild(eleOneToOne);
                }
            }

            /// <summary>
            /// Resolves the metadata table name to the physical name, drops any schema prefix and
            /// quotes the result.
            /// </summary>
            protected override string GetMappedTableName()
            {
                //上级表名
                string tableName = _entityInfo.TableName;

                // If the table name resolves to a table metadata object, its DbTableName is used;
                // otherwise the entity's TableName is used as it is.
                IDataTableInfo tableInfo = MetadataEngineFactory.Engine.TryGetObject<IDataTableInfo>
                    (tableName);
                if (tableInfo != null)
                {
                    tableName = tableInfo.DbTableName;
                }

                // NHibernate只处理最后一个'.'之前的部分作为Schema
                int index = tableName.LastIndexOf('.');
                // Everything up to and including the last dot is dropped. For example, S.T_ORDER
                // becomes T_ORDER and then `T_ORDER`; a name without a dot is kept whole.
                if (index >= 0)
                {
                    tableName = tableName.Substring(index + 1);
                }

                //必须使用quote，否则在动态构造的SQL中很多情况下表名不带前导Schema
                return '`' + tableName + '`';
            }

            /// <summary>
            /// 转换关联属性
            /// <p>
            /// 元素link(linkInfo) --> p1:one-to-many/p2:set
            /// </p>
            /// </summary>
            /// <param name="context"></param>
            /// <param name="includeParent">子实体转换时，只处理自身有映射关系的关联属性</param>
            private void TranslateLinkProperties(HBMTranslateContext context,
                                                 Boolean includeParent = true)
            {
                // Root classes map every link property, inherited ones included. Subclasses map
                // only link properties found in their own Properties list.
                if (includeParent)
                {
                    // GetAllLinkProperties supplies the full set, inherited links included, for
                    // class-level mappings.
                    foreach (ILinkPropertyInfo pi in _entityInfo.GetAllLinkProperties())
                    {
                        var translator = new LinkPropertyTranslator(pi, context);
                        translator.Translate(); // 关联属性映入本级
                    }
                }
                else
                {
                    // Only entries that are link properties are translated; other property kinds
                    // in the list are skipped.
                    foreach (IPropertyInfo pi in _entityInfo.Properties)
                    {
                        if (pi is ILinkPropertyInfo)
                        {
                            var translator =
                                new LinkPropertyTranslator(pi as ILinkPropertyInfo, context);
                            translator.Translate(); // 关联属性映入本级
                        }
                    }
                }
            }
        }
    }
}
