/*
 * A token carries the user's identity and language, the ticket it was issued for, and its own
 * lifetime. The copy constructor makes a value-for-value duplicate of any IUserToken, and
 * ToCas20FormatXml renders the token as a CAS 2.0 authentication-success document.
 */
using System;
using System.Security;

namespace VALRELIO.Services.Identification.User
{
    /// <summary>用户令牌：验证票据后得到，在 ServerManager.ActiveTokens 中保持到 TokenTimeOut</summary>
    public interface IUserToken
    {
        string TokenID { get; set; }

        string UserID { get; set; }

        string UserCode { get; set; }

        string UserName { get; set; }

        int LangID { get; set; }

        string TicketString { get; set; }

        DateTime TicketTimeOut { get; set; }

        DateTime TokenActivateTime { get; set; }

        int TimeoutMinutes { get; set; }

        DateTime TokenTimeOut { get; set; }

        string ToCas20FormatXml();
    }

    [Serializable]
    public class UserToken : IUserToken
    {
        /// <summary>
        /// Leaves every member at its default: null strings, 0 for the ints, and DateTime.MinValue
        /// for the times.
        /// </summary>
        public UserToken()
        {
        }

        /// <summary>
        /// Copies all ten properties. The members are strings, ints and DateTimes, so changing a
        /// property on the copy does not change the source token.
        /// </summary>
        public UserToken(IUserToken token)
        {
            TokenID = token.TokenID;
            UserID = token.UserID;
            UserCode = token.UserCode;
            UserName = token.UserName;
            LangID = token.LangID;
            TicketString = token.TicketString;
            TicketTimeOut = token.TicketTimeOut;
            TokenActivateTime = token.TokenActivateTime;
            TimeoutMinutes = token.TimeoutMinutes;
            TokenTimeOut = token.TokenTimeOut;
        }

        public string TokenID { get; set; }

        public string UserID { get; set; }

        public string UserCode { get; set; }

        public string UserName { get; set; }

        public int LangID { get; set; }

        public string TicketString { get; set; }

        public DateTime TicketTimeOut { get; set; }

        public DateTime TokenActivateTime { get; set; }

        public int TimeoutMinutes { get; set; }

        public DateTime TokenTimeOut { get; set; }

        /// <summary>CAS 2.0 serviceValidate 的成功应答，用户属性中带 TokenID</summary>
        public string ToCas20FormatXml()
        {
            // cas:user carries UserCode, and the attributes carry UserID, UserName, LangID and
            // TokenID. SecurityElement.Escape turns <, >, &, " and ' into XML entities, so a name
            // such as "A&B" is written as "A&amp;B". LangID and TokenID are inserted as they are.
            return string.Format("<cas:serviceResponse xmlns:cas=\"http://www.yale.edu/tp/cas\"><cas:authenticationSuccess>"
                + "<cas:user>{0}</cas:user><cas:attributes><cas:userID>{1}</cas:userID><cas:userName>{2}</cas:userName>"
                + "<cas:langID>{3}</cas:langID><cas:tokenID>{4}</cas:tokenID>"
                + "</cas:attributes></cas:authenticationSuccess></cas:serviceResponse>",
                SecurityElement.Escape(UserCode), SecurityElement.Escape(UserID), SecurityElement.Escape(UserName),
                LangID, TokenID);
        }
    }
}
