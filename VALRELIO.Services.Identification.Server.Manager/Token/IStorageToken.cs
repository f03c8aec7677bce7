/*
 * Declares the save and load contract for a storable token.
 */
namespace VALRELIO.Services.Identification.Server.Manager.Token
{
    internal interface IStorageToken
    {
        void Save();
        void Load();
    }
}
