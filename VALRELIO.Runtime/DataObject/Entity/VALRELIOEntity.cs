using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VALRELIO.Runtime.DataObject.Entity
{
    public enum EntityValueVersion
    {
        Current,
        Original
    }

    public enum EntityState
    {
        Unchanged,
        Added,
        Deleted,
        Modified
    }

    public interface IPropertyValue
    {
        string Name { get; }

        object NativeValue { get; set; }
    }

    public class PropertyValueCollection : KeyedCollection<string, IPropertyValue>
    {
        protected override string GetKeyForItem(IPropertyValue item)
        {
            return item.Name;
        }
    }

    /// <summary>
    /// 按版本写入属性值（不触发属性变更），并记录延迟加载的属性
    /// </summary>
    public interface IVersionedPropertyAccessorImplementor
    {
        void Set(string name, EntityValueVersion version, object value);

        void SetLazyState(string name, bool isLazy);
    }

    public interface IEntityMergeable
    {
        EntityState GetEntityState();
    }

    public interface IBaseEntity : IEntity
    {
        void AcceptChanges();

        ChangeSummary GetChangeSummary();
    }

    /// <summary>
    /// 实体的变更摘要
    /// </summary>
    public class ChangeSummary
    {
        public ChangeSummary(IEntity entity, EntityState entityState, string[] changedProperties)
        {
            Entity = entity;
            EntityState = entityState;
            ChangedProperties = changedProperties;
        }

        public IEntity Entity { get; private set; }

        public EntityState EntityState { get; private set; }

        public string[] ChangedProperties { get; private set; }

        public bool HasCommittableChanges()
        {
            return EntityState == EntityState.Added || EntityState == EntityState.Deleted
                || (EntityState == EntityState.Modified && ChangedProperties.Length > 0);
        }
    }

    /// <summary>
    /// 在作用域内关闭属性变更记录（数据访问时装载的值不算变更，装载中新建的实体也不算新增）
    /// </summary>
    public sealed class DisablePropertyEventScope : IDisposable
    {
        [ThreadStatic]
        private static int _depth;

        private bool _disposed;

        public DisablePropertyEventScope()
        {
            _depth++;
        }

        internal static bool IsActive
        {
            get { return _depth > 0; }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _depth--;
            }
        }
    }

    /// <summary>
    /// 所有实体名共用的运行时实体类：值存放在 InnerCollection 中，并记录变更
    /// </summary>
    [Serializable]
    public class VALRELIOEntity : AbstractEntity, IBaseEntity, IEntityMergeable, IVersionedPropertyAccessorImplementor
    {
        private readonly PropertyValueCollection _values = new PropertyValueCollection();
        private readonly List<string> _changedProperties = new List<string>();
        private EntityState _state;

        public VALRELIOEntity()
            : this(null)
        {
        }

        public VALRELIOEntity(string typeName)
            : base(typeName)
        {
            _state = DisablePropertyEventScope.IsActive ? EntityState.Unchanged : EntityState.Added;
        }

        public object InnerCollection
        {
            get { return _values; }
        }

        public override object this[string name]
        {
            get { return _values.Contains(name) ? _values[name].NativeValue : null; }
            set
            {
                Set(name, EntityValueVersion.Current, value);
                if (!DisablePropertyEventScope.IsActive && _state != EntityState.Added)
                {
                    _state = EntityState.Modified;
                    if (!_changedProperties.Contains(name))
                    {
                        _changedProperties.Add(name);
                    }
                }
            }
        }

        public void Set(string name, EntityValueVersion version, object value)
        {
            if (!_values.Contains(name))
            {
                _values.Add(new PropertyValue { Name = name });
            }
            PropertyValue propertyValue = (PropertyValue)_values[name];
            propertyValue.NativeValue = value;
            propertyValue.IsLazy = false;
        }

        public void SetLazyState(string name, bool isLazy)
        {
            if (!_values.Contains(name))
            {
                _values.Add(new PropertyValue { Name = name });
            }
            ((PropertyValue)_values[name]).IsLazy = isLazy;
        }

        public void AcceptChanges()
        {
            _state = EntityState.Unchanged;
            _changedProperties.Clear();
        }

        public ChangeSummary GetChangeSummary()
        {
            return new ChangeSummary(this, _state, _changedProperties.ToArray());
        }

        public EntityState GetEntityState()
        {
            return _state;
        }

        [Serializable]
        private class PropertyValue : IPropertyValue
        {
            public string Name { get; set; }

            public object NativeValue { get; set; }

            public bool IsLazy { get; set; }
        }
    }
}
