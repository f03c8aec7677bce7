/*
 * Creates entities and entity lists. GetRuntimeClass ignores its argument, and EntityList ignores
 * the entity name it receives, so lists carry no element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Runtime.DataObject.Entity.Collections;

namespace VALRELIO.Runtime.DataObject.Entity
{
    /// <summary>
    /// 实体工厂：一个运行时类 VALRELIOEntity 服务所有实体名，映射中以 entity-name 区分
    /// </summary>
    public static class EntityFactory
    {
        public static Type GetRuntimeClass(string entityName)
        {
            return typeof(VALRELIOEntity);
        }

        public static IEntity CreateEntity(string entityName)
        {
            return new VALRELIOEntity(entityName);
        }

        public static IEntityList CreateEntityList(string entityName)
        {
            return new EntityList(entityName);
        }
    }
}

namespace VALRELIO.Runtime.DataObject.Entity.Collections
{
    public interface IEntityList : IList
    {
        void Merge(IEnumerable items);
    }

    /// <summary>
    /// 实体列表：Merge 把另一集合中尚未包含的实体加入本列表
    /// </summary>
    [Serializable]
    public class EntityList : List<object>, IEntityList
    {
        public EntityList(string entityName)
        {
        }

        public void Merge(IEnumerable items)
        {
            // Membership uses object Equals, so items equal to one already present are skipped,
            // including repeats inside items. Each check scans the list, so merging m items into n
            // costs about n·m comparisons.
            foreach (object item in items)
            {
                if (!Contains(item))
                {
                    Add(item);
                }
            }
        }
    }
}
