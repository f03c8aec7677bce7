/*
 * Base for translators that write a property's mapping into HBM XML. TranslateSingleColumn creates
 * a column element with the given name, appends it under the context's current node, and returns
 * it so subclasses can add more attributes.
 */
using System.Xml;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM.HBM
{
    /// <summary>
    /// 列转换：把属性的列写成当前节点下的 column 元素
    /// </summary>
    internal abstract class ColumnTranslator<T> : PropertyTranslator<T> where T : IPropertyInfo
    {
        private const string ELEMENT_COLUMN = "column";

        private const string ATTR_NAME = "name";

        protected ColumnTranslator(T propertyInfo, HBMTranslateContext context)
            : base(propertyInfo, context)
        {
        }

        protected virtual XmlElement TranslateSingleColumn(string name)
        {
            XmlElement column = Context.CreateElement(ELEMENT_COLUMN);
            column.SetAttribute(ATTR_NAME, name);
            Context.AppendChild(column);
            return column;
        }
    }
}
