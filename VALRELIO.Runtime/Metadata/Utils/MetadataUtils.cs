/*
 * Finds a metadata object's owner: a property yields its entity cast to T, while any other object,
 * or an entity not of type T, yields null.
 */
namespace VALRELIO.Runtime.Metadata.Utils
{
    public static class MetadataUtils
    {
        /// <summary>
        /// 取得元数据对象的上级（属性所在的实体）
        /// </summary>
        public static T GetParent<T>(object child) where T : class
        {
            Model.Entity.IPropertyInfo property = child as Model.Entity.IPropertyInfo;
            return property == null ? null : property.Entity as T;
        }
    }
}
