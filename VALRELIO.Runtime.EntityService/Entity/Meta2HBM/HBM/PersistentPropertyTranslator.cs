/*
 * Writes the NHibernate mapping element for one persistent property into an hbm XML document that
 * is built through a shared translate context. Translate appends a property element and lets the
 * base class and a column translator fill it. It then chooses how the type is declared: a type
 * attribute for multilingual and ordinary properties, or a nested type element with parameters for
 * enum, data-dictionary and string-collection properties.
 */
using System;
using System.Xml;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Entity.Type;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM.HBM
{
    internal class PersistentPropertyTranslator : PropertyTranslator<IPersistentPropertyInfo>
    {
        private const string ELEMENT_PROPERTY = "property";
        private const string ELEMENT_TYPE = "type";
        private const string ATTR_FORMULA = "formula";
        private const string ATTR_NAME = "name";
        private const string ATTR_TYPE = "type";
        private const string ATTR_UPDATE = "update";
        private const string ATTR_INSERT = "insert";
        private const string ATTR_LAZY = "lazy";

        internal PersistentPropertyTranslator(IPersistentPropertyInfo propertyInfo, HBMTranslateContext context)
            : base(propertyInfo, context)
        {
        }

        public override void Translate()
        {
            HBMTranslateContext context = base.Context;
            IPersistentPropertyInfo property = base.PropertyInfo;
            // Composite-typed properties produce no element at all, because this return comes
            // before anything is appended.
            if (property.DataType.BasicType == BasicDataType.Composite)
            {
                return;
            }

            // The element is attached to the context's current parent before it is filled, so
            // every later step writes into a node that is already in the tree.
            XmlElement elem = context.CreateElement(ELEMENT_PROPERTY);
            context.AppendChild(elem);
            TranslateProperty(elem);

            // A non-updatable property is left out of INSERT statements as well as UPDATE
            // statements.
            if (!property.IsUpdateable)
            {
                elem.SetAttribute(ATTR_INSERT, "false");
                elem.SetAttribute(ATTR_UPDATE, "false");
            }

            // The column translator gets a child context rooted at the new property element, so
            // any columns it creates are nested inside it.
            new PersistentPropertyColumnTranslator(property, new HBMTranslateContext(context, elem)).Translate();

            //多语言属性SET数据类型为配置的类型
            if (property.IsMultilingual)
            {
                // Multilingual properties take this custom type name whatever their basic type is.
                // The return skips the enum, dictionary, string-list and lazy handling below.
                elem.SetAttribute(ATTR_TYPE, "MultilingualStringType");
                return;                 
            }

            // Enum properties use a nested type element that carries GDOEnumType's
            // assembly-qualified name and three param children: the enum's full type name, the
            // collection flag, and a type_length fixed at "50".
            if (property.DataType.BasicType == BasicDataType.Enum)
            {
                XmlElement type = context.CreateElement(ELEMENT_TYPE);
                elem.AppendChild(type);
                type.SetAttribute(ATTR_NAME, typeof (GDOEnumType).AssemblyQualifiedName);

                XmlElement param = context.CreateElement("param");
                type.AppendChild(param);
                param.SetAttribute(ATTR_NAME, GDOEnumType.TYPE_NAME);
                param.InnerText = property.DataType.FullTypeName;

                param = context.CreateElement("param");
                type.AppendChild(param);
                param.SetAttribute(ATTR_NAME, GDOEnumType.IsComposite);
                // Collection properties set the composite param text to true; single-valued
                // properties set it to false.
                if (CollectionInfo.IsCollectionProperty(property))
                {
                    param.InnerText = "true";
                }
                else
                {
                    param.InnerText = "false";
                }

                param = context.CreateElement("param");
                type.AppendChild(param);
                param.SetAttribute(ATTR_NAME, "type_length");
                param.InnerText = "50";
            }
            else if (property.DataType.BasicType == BasicDataType.DataDictType)
            {
                // Data-dictionary properties get the same nested type element shape, but with only
                // the composite flag param.
                XmlElement type = context.CreateElement(ELEMENT_TYPE);
                elem.AppendChild(type);
                type.SetAttribute(ATTR_NAME, typeof (DataDictType).AssemblyQualifiedName);

                XmlElement param = context.CreateElement("param");
                type.AppendChild(param);
                param.SetAttribute(ATTR_NAME, DataDictType.IsComposite);
                if (CollectionInfo.IsCollectionProperty(property))
                {
                    param.InnerText = "true";
                }
                else
                {
                    param.InnerText = "false";
                }
            }

            else if (property.DataType.BasicType == BasicDataType.StringType &&
                     CollectionInfo.IsCollectionProperty(property))
            {
                // Only a collection of strings maps through StringListType. A single string falls
                // through to the general branch below.
                XmlElement type = context.CreateElement(ELEMENT_TYPE);
                elem.AppendChild(type);
                type.SetAttribute(ATTR_NAME, typeof (StringListType).AssemblyQualifiedName);
            }

            else
            {
                // When the resolver returns null, no type attribute is written.
                string nhType = NHibernateTypeResolver.ResolveNHibernateTypeName(property);
                if (nhType != null)
                {
                    elem.SetAttribute(ATTR_TYPE, nhType);
                }

                // Large-object properties and any property named exactly guid are marked lazy.
                // This happens only in this last branch, so enum, dictionary, string-list and
                // multilingual properties never get it.
                if (property.IsLob || property.Name == "guid")
                {
                    elem.SetAttribute(ATTR_LAZY, "true");
                }
            }
        }
    }
}
