/*
 * Resolves a credential, taken as a user code, to its entry in ServerManager.Users; a null or
 * empty credential gives null.
 */
using VALRELIO.Services.Identification.Server.Provider;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Manager.Login
{
    /// <summary>以用户编码为凭据，在 ServerManager.Users 中找到用户</summary>
    public class UserCodeLocator : IUserLocator
    {
        public IUserData Locate(string credential)
        {
            return string.IsNullOrEmpty(credential) ? null : ServerManager.Users[credential] as IUserData;
        }
    }
}
