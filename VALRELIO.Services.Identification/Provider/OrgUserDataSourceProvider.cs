/*
 * Keeps a Hashtable of UserData keyed by user code in step with T_ORG_USER. At startup it fills
 * the table from the valrelio_org database; later update, add and remove calls edit the same table
 * the caller passes in. Because the table is keyed by code, a user whose code changes can only be
 * found by UserID, which is why an update removes old entries by ID first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALRELIO.Runtime.DataService;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Provider
{
    /// <summary>
    /// 组织机构用户数据源：启动时从 valrelio_org 的 T_ORG_USER 装载有效用户，按用户编码存放
    /// </summary>
    public class OrgUserDataSourceProvider : IDataSourceProvider
    {
        public void ProcessServerStartup(Hashtable users)
        {
            using (GSqlDataAccess dataService = GSqlDataAccessFactory.GetDataAccess("valrelio_org"))
            {
                // Only rows with F_STATE=0 are loaded, so rows in any other state never reach the
                // table.
                DataSet ds = dataService.SelectDataSet("select F_USER_ID, F_CODE, F_NAME, F_PWD_MD5 from T_ORG_USER where F_STATE=0");
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    UserData user = new UserData();
                    // A DBNull column becomes "" through ToString, not null.
                    user.UserID = row["F_USER_ID"].ToString();
                    user.UserCode = row["F_CODE"].ToString();
                    user.UserName = row["F_NAME"].ToString();
                    user.PwdMD5 = row["F_PWD_MD5"].ToString();
                    // The indexer overwrites, so if two rows share an F_CODE the one read last is
                    // kept.
                    users[user.UserCode] = user;
                }
            }
        }

        public void ProcessUpdateUser(Hashtable users, UserData user)
        {
            // 用户编码可能已变：先移除同一 UserID 的旧用户
            foreach (string userCode in users.Keys.Cast<string>().Where(k => ((IUserData)users[k]).UserID == user.UserID).ToList())
            {
                // ToList takes a snapshot first, because removing from a Hashtable while
                // enumerating its Keys throws InvalidOperationException.
                users.Remove(userCode);
            }
            // The same user is stored again under its possibly new code. For example, an ID stored
            // under "u01" that now has code "u02" ends up only under "u02".
            users[user.UserCode] = user;
        }

        public void ProcessAddUser(Hashtable users, UserData user)
        {
            users[user.UserCode] = user;
        }

        public void ProcessRemoveUserList(Hashtable users, List<string> userCodeList)
        {
            // Codes that are not in the table are ignored by Hashtable.Remove. A null entry in the
            // list throws ArgumentNullException.
            userCodeList.ForEach(users.Remove);
        }
    }
}
