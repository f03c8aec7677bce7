/*
 * Lets NHibernate read and write mapped properties on platform entities through their string
 * indexer instead of CLR reflection. Each getter and setter is bound to one property name. The
 * setter unwraps lazy-load proxies, merges initialized collections into the entity's own list and
 * records unfetched lazy properties. Entities implementing IVersionedPropertyAccessorImplementor
 * receive values and lazy state through that interface at the Current version; other entities go
 * through the indexer.
 */
using System;
using System.Collections.Generic;
using NHibernate.Properties;

using System.Reflection;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject.Entity.Collections;
using System.Collections;

using NHibernate.Proxy;
using VALRELIO.Runtime.Common;


namespace VALRELIO.Runtime.EntityService.NHibernate.Properties
{
    public partial class GDOEntityAccessor : IPropertyAccessor
    {

        #region IPropertyAccessor 成员
        public global::NHibernate.Properties.IGetter GetGetter(Type theClass, string propertyName)
        {
            return new GDOEntityGetter(propertyName);
        }

        public global::NHibernate.Properties.ISetter GetSetter(Type theClass, string propertyName)
        {
            return new GDOEntitySetter(propertyName);
        }

        /// <summary>
        /// False tells NHibernate not to use its reflection optimizer for these properties, so
        /// reads and writes go through the getter and setter below.
        /// </summary>
        public bool CanAccessThroughReflectionOptimizer
        {
            get { return false; }
        }

        #endregion

        public sealed partial class GDOEntityGetter : IGetter
        {
            private readonly string _propertyName;
            internal GDOEntityGetter(string propertyName)
            {
                this._propertyName = propertyName;
            }

            #region IGetter 成员

            /// <summary>
            /// No CLR member backs the property, so Method and PropertyName are null and ReturnType
            /// is object.
            /// </summary>
            public MethodInfo Method
            {
                get { return null; }
            }

            /// <summary>
            /// Insert-time reads ignore the merge map and the session and return whatever Get
            /// returns.
            /// </summary>
            public object GetForInsert(object owner, IDictionary mergeMap, global::NHibernate.Engine.ISessionImplementor session)
            {
                return Get(owner);
            }

            public string PropertyName
            {
                get { return null; }
            }

            public Type ReturnType
            {
                get { return typeof(object); }
            }

            #endregion
        }

        public sealed class GDOEntitySetter : ISetter
        {
            private readonly string _propertyName;
            internal GDOEntitySetter(string propertyName)
            {
                this._propertyName = propertyName;
            }

            #region ISetter 成员
            public MethodInfo Method
            {
                get { return null; }
            }

            public string PropertyName
            {
                get { return null; }
            }

            /// <summary>
            /// Only a resolved proxy, a plain value or null reaches the final write. Collections
            /// and the unfetched marker are handled inside their own branches.
            /// </summary>
            public void Set(object target, object value)
            {
                IEntity entity = (IEntity)target;
                object valueToSet = null;
                //处理延迟加载
                if (value is INHibernateProxy)
                {
                    INHibernateProxy proxy = value as INHibernateProxy;
                    // The real object is stored in place of the proxy, and the proxy entry is then
                    // dropped from the session's persistence context.
                    valueToSet = proxy.HibernateLazyInitializer.GetImplementation();
                    RemoveProxy(proxy);
                }
                //延迟加载的集合
                else if (value is global::NHibernate.Collection.IPersistentCollection)
                {
                    global::NHibernate.Collection.IPersistentCollection pc = (global::NHibernate.Collection.IPersistentCollection)value;
                    //初始化了
                    if (pc.WasInitialized)
                    {
                        // If the collection's value is null, value becomes null and the final
                        // write below sets the property to null.
                        value = pc.GetValue();
                        if (value != null)
                        {
                            IEntityList list = entity.GetList(_propertyName) as IEntityList;
                            if (list != value)
                            {
                                IEnumerable items = value as IEnumerable;
                                
                                list.Merge(items);
                            }
                        }
                    }

                }
                //延迟加载未初始化的实体
                else if (value == global::NHibernate.Intercept.LazyPropertyInitializer.UnfetchedProperty)
                {
                    // Versioned entities record the property as lazy instead of storing the
                    // marker; other entities store the marker object itself.
                    if (entity is IVersionedPropertyAccessorImplementor)
                    {
                        ((IVersionedPropertyAccessorImplementor)entity).SetLazyState(_propertyName, true);
                    }
                    else
                    {
                        entity[_propertyName] = value;
                    }
                }
                else
                {
                    valueToSet = value;
                }

                // For example, a null value passes this check and clears the property. A proxy
                // whose implementation is null passes neither test and writes nothing.
                if (valueToSet != null || value == null)
                {
                    if (entity is IVersionedPropertyAccessorImplementor)
                    {
                        ((IVersionedPropertyAccessorImplementor)entity).Set(_propertyName, EntityValueVersion.Current, valueToSet);
                    }
                    else
                    {
                        entity[_propertyName] = valueToSet;
                    }
                }
            }
            #endregion

            private static void RemoveProxy(INHibernateProxy proxy)
            {
                // The proxy's entity name and identifier rebuild its EntityKey, which is then
                // removed from the persistence context's proxy table.
                global::NHibernate.Proxy.ILazyInitializer li = proxy.HibernateLazyInitializer;
                global::NHibernate.Engine.ISessionImplementor session = li.Session;
                global::NHibernate.Persister.Entity.IEntityPersister persister = session.Factory.GetEntityPersister(li.EntityName);
                global::NHibernate.Engine.EntityKey key = session.GenerateEntityKey(li.Identifier, persister);
                session.PersistenceContext.RemoveProxy(key);
            }
        }
    }
}
