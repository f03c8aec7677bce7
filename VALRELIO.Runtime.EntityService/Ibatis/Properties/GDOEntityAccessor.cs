/*
 * Supplies iBATIS with property get and set accessors that work on both entity objects and plain
 * .NET objects. Each accessor is built for one target type and one property name. Its constructor
 * settles MemberType once: from entity metadata when the type derives from AbstractEntity,
 * otherwise from the reflected property. At run time Get and Set check the actual target. IEntity
 * instances are read from their property value collection or written through the entity indexer,
 * and any other object is reached by reflection on the stored target type. Both constructors use
 * the same metadata-to-type mapping.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ibatis.Common.Utilities.Objects.Members;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Core.Extension;
using VALRELIO.Runtime.Common;
using System.Reflection;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.DataObject;

namespace VALRELIO.Runtime.EntityService.Ibatis.Properties
{
    /// <summary>
    /// Write accessor handed to iBATIS; it keeps the target type and property name given to its
    /// constructor and uses them on every Set call.
    /// </summary>
    internal class GDOEntitySetAccessor : ISetAccessor
    {

        #region ISetAccessor 成员

        /// <summary>
        /// Null when the target is not an entity type and has no public property of this name,
        /// because the constructor then leaves the field unset.
        /// </summary>
        public Type MemberType
        {
            get { return _memberType; }
        }

        #endregion

        #region IAccessor 成员
        /// <summary>
        /// 传入类型
        /// </summary>
        private Type _memberType;
        /// <summary>
        /// 传入的属性名称
        /// </summary>
        private string _memberName;
        /// <summary>
        /// 传入的类型
        /// </summary>
        private Type _targetType;

        public string Name
        {
            get { return _memberName; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="targetType">传入类型</param>
        /// <param name="name">传入的属性名称</param>
        public GDOEntitySetAccessor(Type targetType, string name)
        {
            // Name and target type are stored before MemberType is worked out, since Set needs
            // them even when no metadata or property is found.
            _targetType = targetType;
            _memberName = name;
            //1.获取MemberType
            if (typeof(AbstractEntity).IsAssignableFrom(targetType))    //如果是GDO实体类型或GDO接口类型
            {
                //获得GDO对象的创建类型
                var entityInfo = MetadataHelper.Instance.GetEntityInfo(targetType);
                // The metadata for the named property decides the reported type. Link properties
                // are tested before the basic type, so any ILinkPropertyInfo reports IEntity or
                // IEntityList whatever its BasicType is.
                IPropertyInfo p = entityInfo[name];
                DataType dataType = p.DataType;
                Type returnType = null;
                if (p is ILinkPropertyInfo)
                {
                    if (dataType.IsCollection)
                    {
                        returnType = typeof(DataObject.Entity.Collections.IEntityList);
                    }
                    else
                    {
                        returnType = typeof(IEntity);
                    }
                }
                else if (dataType.BasicType == BasicDataType.EnumType)
                {
                    returnType = typeof(DataObject.Enums.VALRELIOEnum);
                }
                else if (dataType.BasicType == BasicDataType.DataDictType)
                {
                    // Data dictionary and string properties ask CollectionInfo, not
                    // DataType.IsCollection, whether the property holds many values. Multi-valued
                    // ones report DataDictList or StringList; single ones report DataDict or the
                    // basic runtime type.
                    if (CollectionInfo.IsCollectionProperty(p))
                    {
                        returnType = typeof(DataDictList);
                    }
                    else
                    {
                        returnType = typeof(DataDict);
                    }
                }
                else if (dataType.BasicType == BasicDataType.STRING_TYPE)
                {
                    if (CollectionInfo.IsCollectionProperty(p))
                    {
                        returnType = typeof(StringList);
                    }
                    else
                    {
                        returnType = dataType.BasicRuntimeType;
                    }
                }
                else
                {
                    // All other basic types report the runtime type that the metadata attaches to
                    // the data type.
                    returnType = dataType.BasicRuntimeType;
                }
                this._memberType = returnType;
            }
            else
            {
                // For non-entity types GetProperty finds a public property by name; when there is
                // none, MemberType stays null.
                var info= targetType.GetProperty(name);
                if(info!=null)
                    this._memberType = info.PropertyType;
            }
        }

        #endregion

        #region ISetAccessor 成员

        /// <summary>
        /// Entity targets are written through the indexer by property name. Other targets get a
        /// reflective property set on the type given to the constructor, so they must be instances
        /// of that type.
        /// </summary>
        public void Set(object target, object value)
        {
            if (target is IEntity)
            {
                IEntity entity = (IEntity)target;
                object newValue = null;
                    newValue = value;
                // A null value is skipped for entities, which leaves the stored value unchanged.
                // For non-entity targets null is passed through to the property setter.
                if (newValue != null)
                {
                    entity[_memberName] = newValue;
                }
            }
            else
            {
                this._targetType.InvokeMember(
                       _memberName,
                       BindingFlags.SetProperty,
                       null, target, new object[] { value });
            }
        }

        #endregion
    }

    /// <summary>
    /// GDO实体属性取值器
    /// </summary>
    public class GDOEntityGetAccessor : IGetAccessor
    {
        /// <summary>
        /// 属性类型
        /// </summary>
        private Type _memberType;
        /// <summary>
        /// 传入的属性名称
        /// </summary>
        private string _propertyName;
        /// <summary>
        /// 传入的类型
        /// </summary>
        private Type _targetType;

        #region IAccessor 成员

        public Type MemberType
        {
            get { return _memberType; }
        }

        public string Name
        {
            get { return _propertyName; }
        }

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="targetType">传入类型</param>
        /// <param name="name">传入的属性名称</param>
        public GDOEntityGetAccessor(Type targetType, string name)
        {
            _targetType = targetType;
            _propertyName = name;
            //1.获取MemberType
            if (typeof(AbstractEntity).IsAssignableFrom(targetType))    //如果是GDO实体类型或GDO接口类型
            {
                var entityInfo = MetadataHelper.Instance.GetEntityInfo(targetType);
                IPropertyInfo p = entityInfo[name];
                DataType dataType = p.DataType;
                Type returnType = null;
                // Same mapping as GDOEntitySetAccessor's constructor: link, enum, data dictionary
                // and string properties are checked in that order, and everything else reports the
                // metadata's runtime type.
                if (p is ILinkPropertyInfo)
                {
                    if (dataType.IsCollection)
                    {
                        returnType = typeof(DataObject.Entity.Collections.IEntityList);
                    }
                    else
                    {
                        returnType = typeof(IEntity);
                    }
                }
                else if (dataType.BasicType == BasicDataType.EnumType)
                {
                    returnType = typeof(DataObject.Enums.VALRELIOEnum);
                }
                else if (dataType.BasicType == BasicDataType.DataDictType)
                {
                    if (CollectionInfo.IsCollectionProperty(p))
                    {
                        returnType = typeof(DataDictList);
                    }
                    else
                    {
                        returnType = typeof(DataDict);
                    }
                }
                else if (dataType.BasicType == BasicDataType.STRING_TYPE)
                {
                    if (CollectionInfo.IsCollectionProperty(p))
                    {
                        returnType = typeof(StringList);
                    }
                    else
                    {
                        returnType = dataType.BasicRuntimeType;
                    }
                }
                else
                {
                    returnType = dataType.BasicRuntimeType;
                }
                this._memberType = returnType;
            }
            else
            {
                var info = targetType.GetProperty(name);
                if (info != null)
                    this._memberType = info.PropertyType;
            }
        }

        #region IGet 成员

        /// <summary>
        /// Entity targets are read from the stored property values without using the indexer; other
        /// targets are read by reflection from the type given to the constructor.
        /// </summary>
        public object Get(object target)
        {
            if (target is IEntity)
            {
                // The cast requires every IEntity target here to be a VALRELIOEntity. If its inner
                // collection is not a PropertyValueCollection, the as-cast yields null and Get
                // returns null.
                KeyedCollection<string, IPropertyValue> values = ((VALRELIOEntity)target).InnerCollection as PropertyValueCollection;
                // A property with no stored value reads as null instead of raising an error.
                if (values == null || !values.Contains(_propertyName))
                {
                    return null;
                }
                IPropertyValue propertyValue = values[_propertyName];
                // The raw NativeValue is returned, not the IPropertyValue wrapper; a null wrapper
                // also gives null.
                object value = propertyValue != null ? propertyValue.NativeValue : null;
                //空字符串视为空值
                if ("".Equals(value))
                {
                    value = null;
                }
                return value;
            }
            return this._targetType.InvokeMember(
                   _propertyName,
                   BindingFlags.GetProperty,
                   null, target, null);
        }

        #endregion
    }
}
