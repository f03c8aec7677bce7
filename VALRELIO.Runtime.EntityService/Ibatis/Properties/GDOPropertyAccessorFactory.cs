/*
 * Exposes one shared getter factory and one shared setter factory for iBATIS. Both are created
 * once in the static constructor and returned by the static properties. The factories hold no
 * state: every CreateGetAccessor or CreateSetAccessor call builds a new entity-aware accessor for
 * the given type and property name. That accessor's constructor does the metadata or reflection
 * lookup for MemberType, so each call repeats the lookup.
 */
using System;
using Ibatis.Common.Utilities.Objects.Members;

namespace VALRELIO.Runtime.EntityService.Ibatis.Properties
{
    /// <summary>
    /// GDO属性访问器
    /// </summary>
    public class GDOPropertyAccessorFactory
    {
        /// <summary>
        /// GDO访问器访问工厂类
        /// </summary>
        public static IGetAccessorFactory GetAccessorFactory
        {
            get { return GDOPropertyAccessorFactory._getAccessorFactory; }
        }
        /// <summary>
        /// GDO赋值器访问工厂类
        /// </summary>
        public static ISetAccessorFactory SetAccessorFactory
        {
            get { return GDOPropertyAccessorFactory._setAccessorFactory; }
        }
        /// <summary>
        /// iBatisNet访问器工厂
        /// </summary>
        private static IGetAccessorFactory _getAccessorFactory;
        /// <summary>
        /// iBatisNet赋值工厂
        /// </summary>
        private static ISetAccessorFactory _setAccessorFactory;

        /// <summary>
        /// The static constructor runs before either property is first read, so both properties
        /// always return a factory.
        /// </summary>
        static GDOPropertyAccessorFactory()
        {
            _getAccessorFactory = new GDOPropertyGetAccessorFactory();
            _setAccessorFactory = new GDOPropertySetAccessorFactory();
        }
    }
    /// <summary>
    /// Object属性Get管理器
    /// </summary>
    public class GDOPropertyGetAccessorFactory : IGetAccessorFactory
    {
        /// <summary>
        /// 创建Get访问器
        /// </summary>
        /// <param name="targetType">访问的类型</param>
        /// <param name="name">属性名称</param>
        /// <returns>执行Get访问器</returns>
        public IGetAccessor CreateGetAccessor(Type targetType, string name)
        {
            // Nothing is cached here, so a caller that asks twice for the same type and name gets
            // two separate accessors, each doing its own lookup.
            return new GDOEntityGetAccessor(targetType, name);
        }
    }
    /// <summary>
    /// 属性Set赋值访问器
    /// </summary>
    public class GDOPropertySetAccessorFactory : ISetAccessorFactory
    {

        #region ISetAccessorFactory 成员

        /// <summary>
        /// 创建一个赋值器
        /// </summary>
        /// <param name="targetType">目标类型</param>
        /// <param name="name">属性名称</param>
        /// <returns>赋值器</returns>
        public ISetAccessor CreateSetAccessor(Type targetType, string name)
        {
            // Like the getter factory, this returns a fresh accessor whose constructor resolves
            // MemberType immediately.
            return new GDOEntitySetAccessor(targetType, name);
        }

        #endregion
    }
}
