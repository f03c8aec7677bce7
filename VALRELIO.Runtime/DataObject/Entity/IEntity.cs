/*
 * Contract for entities accessed by property name; the new indexer re-declares IAccessor's
 * read-only indexer so entities can also be written.
 */
using System.Collections;

namespace VALRELIO.Runtime.DataObject.Entity
{
    /// <summary>
    /// 实体：按属性名存取值的动态对象，实体名（元数据全名）由 GetTypeName 给出
    /// </summary>
    public interface IEntity : IAccessor
    {
        new object this[string name] { get; set; }

        string GetTypeName();

        IEntityKey GetEntityKey();

        bool IsNull(string name);

        object Get(string name);

        void Set(string name, object value);

        IList GetList(string name);

        IEntity GetEntity(string name);

        void SetEntity(string name, IEntity entity);
    }
}
