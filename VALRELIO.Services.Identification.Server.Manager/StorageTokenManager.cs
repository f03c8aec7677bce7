/*
 * Saves and reloads the server's active tokens through one FileStorageToken, which is created when
 * the static constructor first runs.
 */
using VALRELIO.Services.Identification.Server.Manager.Token;

namespace VALRELIO.Services.Identification.Server.Manager
{
    public class StorageTokenManager
    {
        static StorageTokenManager() {
            _storage = new FileStorageToken();
        }

        private static readonly IStorageToken _storage;

        public static void SaveTokens()
        {
            _storage.Save();
        }

        public static void LoadTokens()
        {
            _storage.Load();
        }
    }
} 
