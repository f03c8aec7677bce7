/*
 * Describes a root metadata object that is backed by a named database table.
 */
namespace VALRELIO.Runtime.Metadata.Model.Table
{
    public interface IDataTableInfo : IRootMetadataObject
    {
        string DbTableName { get; }
    }
}
