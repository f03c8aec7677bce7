/*
 * Ticket stubs copy the user's ID, code and name once, at construction, and those values cannot
 * change afterwards. The caller sets the ticket string, language and timeout later.
 */
using System;

namespace VALRELIO.Services.Identification.User
{
    /// <summary>票据存根：身份认证通过后在 ServerManager.ActiveTickets 中等待验证（一次）</summary>
    public interface IUserTicketStub
    {
        string TicketString { get; set; }

        int LangID { get; set; }

        /// <summary>过期时间，过期的票据由服务器的定时器移除</summary>
        DateTime TicketTimeOut { get; set; }
    }

    public class UserTicketStub : IUserTicketStub
    {
        /// <summary>
        /// A null user throws NullReferenceException on the first property read. Later changes to
        /// the user object are not reflected in the stub.
        /// </summary>
        public UserTicketStub(IUserData user, string masterTokenID)
        {
            UserID = user.UserID;
            UserCode = user.UserCode;
            UserName = user.UserName;
        }

        public string TicketString { get; set; }

        public int LangID { get; set; }

        public DateTime TicketTimeOut { get; set; }

        public string UserID { get; private set; }

        public string UserCode { get; private set; }

        public string UserName { get; private set; }
    }
}
