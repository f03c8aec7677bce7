/*
 * The user identity passed between the locator, tickets and the user store. UserData adds the
 * stored password hash and is the concrete, serializable form.
 */
using System;

namespace VALRELIO.Services.Identification.User
{
    /// <summary>用户数据</summary>
    public interface IUserData
    {
        string UserID { get; }

        string UserCode { get; }

        string UserName { get; }
    }

    /// <summary>
    /// 用户存储中的一个用户（T_ORG_USER），也是用户数据推送（List&lt;UserData&gt;）的 Xml 序列化格式
    /// </summary>
    [Serializable]
    public class UserData : IUserData
    {
        /// <summary>
        /// UserID is what ProcessUpdateUser matches on when a user's code changes, so it must stay
        /// the same for a user across updates.
        /// </summary>
        public string UserID { get; set; }

        public string UserCode { get; set; }

        public string UserName { get; set; }

        /// <summary>密码的 MD5（F_PWD_MD5）</summary>
        public string PwdMD5 { get; set; }
    }
}
