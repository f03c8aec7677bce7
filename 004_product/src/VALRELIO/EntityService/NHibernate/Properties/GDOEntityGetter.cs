using VALRELIO.Runtime.DataObject.Entity;

namespace VALRELIO.Runtime.EntityService.NHibernate.Properties
{
    public partial class GDOEntityAccessor
    {
        public sealed partial class GDOEntityGetter
        {
            /// <summary>
            /// 取实体 InnerCollection 中的属性值，空字符串视为空值
            /// </summary>
            public object Get(object target)
            {
                PropertyValueCollection values = ((VALRELIOEntity)target).InnerCollection as PropertyValueCollection;
                if (values == null || !values.Contains(_propertyName))
                {
                    return null;
                }
                IPropertyValue propertyValue = values[_propertyName];
                object value = propertyValue != null ? propertyValue.NativeValue : null;
                if ("".Equals(value))
                {
                    value = null;
                }
                return value;
            }
        }
    }
}
