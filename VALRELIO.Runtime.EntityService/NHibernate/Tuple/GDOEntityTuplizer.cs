/*
 * Connects GDO entities to NHibernate's POCO tuplizer. Instances come from EntityFactory by the
 * mapped entity name. An object counts as an instance of a mapping when its own type name, or the
 * name of any ancestor reached through metadata parent names, equals that entity name.
 */
using global::NHibernate.Mapping;
using global::NHibernate.Tuple;
using global::NHibernate.Tuple.Entity;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.NHibernate.Tuple
{
    /// <summary>
    /// GDO实体的Tuplizer：按映射的实体名创建实体（所有实体名共用一个运行时类）
    /// </summary>
    public class GDOEntityTuplizer : PocoEntityTuplizer
    {
        public GDOEntityTuplizer(EntityMetamodel entityMetamodel, PersistentClass mappedEntity)
            : base(entityMetamodel, mappedEntity)
        {
        }

        protected override IInstantiator BuildInstantiator(PersistentClass persistentClass)
        {
            return new GDOEntityInstantiator(persistentClass.EntityName);
        }

        /// <summary>
        /// 条件值为主键值而非实体时（如多对一属性等于主键），主键值即为标识；NHibernate 只对基元类型的主键值这样做
        /// </summary>
        protected override object GetIdentifierPropertyValue(object entity)
        {
            // Non-entity values are returned unchanged as the identifier, so a key of 5 given
            // where an entity is expected yields 5.
            return entity is IEntity ? base.GetIdentifierPropertyValue(entity) : entity;
        }

        private class GDOEntityInstantiator : IInstantiator
        {
            private readonly string _entityName;

            public GDOEntityInstantiator(string entityName)
            {
                _entityName = entityName;
            }

            public object Instantiate(object id)
            {
                // The id is not passed on; the instance is created the same way as without one.
                return Instantiate();
            }

            public object Instantiate()
            {
                return EntityFactory.CreateEntity(_entityName);
            }

            /// <summary>
            /// 实体名为本实体或其子实体时是本实体的实例
            /// </summary>
            public bool IsInstance(object obj)
            {
                IEntity entity = obj as IEntity;
                // Walks up the parent chain starting from the object's own type name. With type
                // Dog whose parent is Animal, instantiators for both Dog and Animal return true. A
                // non-entity, a name with no metadata, or a chain that ends in a null parent gives
                // false.
                for (string name = entity == null ? null : entity.GetTypeName(); name != null;)
                {
                    if (name == _entityName)
                    {
                        return true;
                    }
                    IPersistentEntityInfo entityInfo = MetadataHelper.Instance.GetPersistentEntityInfo(name);
                    name = entityInfo == null ? null : entityInfo.ParentEntityName;
                }
                return false;
            }
        }
    }
}
