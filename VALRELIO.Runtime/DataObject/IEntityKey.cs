/*
 * Identifies an entity instance by its entity name and primary key value; EntityKey holds both and
 * sets them only in its constructor.
 */
namespace VALRELIO.Runtime.DataObject
{
    public interface IEntityKey
    {
        string EntityName { get; }

        object Value { get; }
    }

    /// <summary>
    /// 实体主键：实体名和主键值
    /// </summary>
    public class EntityKey : IEntityKey
    {
        public EntityKey(string entityName, object value)
        {
            EntityName = entityName;
            Value = value;
        }

        public string EntityName { get; private set; }

        public object Value { get; private set; }
    }
}
