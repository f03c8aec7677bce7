/*
 * Keeps an in-memory user table in step with a data source: each method gets the shared Hashtable
 * to fill at startup or change afterwards, with removals named by user code.
 */
using System.Collections;
using System.Collections.Generic;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Provider
{
    /// <summary>用户数据源 Provider：启动时装载用户，并应用推送来的用户变更；users 为 Hashtable(UserCode, UserData)</summary>
    public interface IDataSourceProvider
    {
        void ProcessServerStartup(Hashtable users);

        void ProcessUpdateUser(Hashtable users, UserData user);

        void ProcessAddUser(Hashtable users, UserData user);

        void ProcessRemoveUserList(Hashtable users, List<string> userCodeList);
    }
}
