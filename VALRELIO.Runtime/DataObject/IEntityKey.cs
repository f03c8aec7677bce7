namespace VALRELIO.Runtime.DataObject
{
    public interface IEntityKey
    {
        object Value { get; }
    }
}
