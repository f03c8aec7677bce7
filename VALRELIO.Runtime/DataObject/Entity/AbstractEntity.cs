/*
 * Base entity whose members all route through the abstract string indexer. Metadata looked up by
 * the entity name supplies the key property and the link targets.
 */
using System.Collections;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.DataObject.Entity
{
    /// <summary>
    /// 实体基类：按实体名取元数据，其余存取都经过索引器
    /// </summary>
    public abstract class AbstractEntity : IEntity
    {
        private readonly string _typeName;

        protected AbstractEntity(string typeName)
        {
            _typeName = typeName;
        }

        public abstract object this[string name] { get; set; }

        public string GetTypeName()
        {
            return _typeName;
        }

        public IEntityKey GetEntityKey()
        {
            IEntityInfo entityInfo = MetadataHelper.Instance.GetEntityInfo(_typeName);
            if (entityInfo == null || entityInfo.EntityKey == null)
            {
                return null;
            }
            // The key value is read through the indexer under the metadata's key property name;
            // missing metadata or a missing key definition gives null.
            return new EntityKey(_typeName, this[entityInfo.EntityKey.PropertyName]);
        }

        public bool IsNull(string name)
        {
            return this[name] == null;
        }

        public object Get(string name)
        {
            return this[name];
        }

        public void Set(string name, object value)
        {
            this[name] = value;
        }

        /// <summary>
        /// 取集合属性的值，没有时创建一个空的实体列表
        /// </summary>
        public IList GetList(string name)
        {
            // A stored value that isn't an IList counts as missing. The new list is stored back,
            // so later calls return the same instance. When the property isn't a link, the list is
            // created with a null entity name.
            IList list = this[name] as IList;
            if (list == null)
            {
                ILinkPropertyInfo link = MetadataHelper.Instance.GetEntityInfo(_typeName)[name] as ILinkPropertyInfo;
                list = EntityFactory.CreateEntityList(link == null ? null : link.OppositeEntity.FullName);
                this[name] = list;
            }
            return list;
        }

        public IEntity GetEntity(string name)
        {
            return this[name] as IEntity;
        }

        public void SetEntity(string name, IEntity entity)
        {
            this[name] = entity;
        }

        public override string ToString()
        {
            IEntityKey key = GetEntityKey();
            // Example: entity Order with key 42 prints Order#42; without a key it prints Order#.
            return _typeName + "#" + (key == null ? null : key.Value);
        }
    }
}
