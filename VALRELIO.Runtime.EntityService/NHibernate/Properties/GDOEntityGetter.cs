/*
 * Reads one mapped property for NHibernate from a GDO entity's property value collection, looked
 * up by _propertyName.
 */
using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.EntityService.NHibernate.Properties
{
    public partial class GDOEntityAccessor
    {
        public sealed partial class GDOEntityGetter
        {
            /// <summary>
            /// 取实体 InnerCollection 中的属性值，空字符串视为空值；延迟加载而未取值的属性为 NHibernate 的未取值标记
            /// </summary>
            public object Get(object target)
            {
                PropertyValueCollection values = ((VALRELIOEntity)target).InnerCollection as PropertyValueCollection;
                // A collection that is not a PropertyValueCollection, or one without this
                // property, reads as null.
                if (values == null || !values.Contains(_propertyName))
                {
                    return null;
                }
                IPropertyValue propertyValue = values[_propertyName];
                if (propertyValue != null && propertyValue.IsLazy)
                {
                    // The marker tells NHibernate that the lazy property has not been loaded, as
                    // distinct from being null.
                    return global::NHibernate.Intercept.LazyPropertyInitializer.UnfetchedProperty;
                }
                object value = propertyValue != null ? propertyValue.NativeValue : null;
                // An empty string is turned into null, so empty text goes to NHibernate as a null
                // value.
                if ("".Equals(value))
                {
                    value = null;
                }
                return value;
            }
        }
    }
}
