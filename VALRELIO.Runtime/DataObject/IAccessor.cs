/*
 * Read-only access by name; IEntity adds a writable indexer.
 */
namespace VALRELIO.Runtime.DataObject
{
    public interface IAccessor
    {
        object this[string name] { get; }
    }
}
