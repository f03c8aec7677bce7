namespace VALRELIO.Runtime.DataObject.Entity
{
    public interface IEntity
    {
        IEntityKey GetEntityKey();
    }
}
