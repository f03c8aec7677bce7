/*
 * Looks up the user for a credential string and returns null when no user matches.
 */
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Provider
{
    /// <summary>由认证凭据找到用户，找不到时返回 null</summary>
    public interface IUserLocator
    {
        IUserData Locate(string credential);
    }
}
