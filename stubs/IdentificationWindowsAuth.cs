// Stand-in for the identification server's Windows integrated sign-in ("WindowsAuth" in IDServer.config).
// Windows sign-in (Negotiate/Kerberos against a domain) is a service this machine lacks, so this provider takes
// the user that the web server authenticated for the request: the LOGON_USER or REMOTE_USER server variable
// (behind nginx, REMOTE_USER is $remote_user), without a "DOMAIN\" prefix, looked up in ServerManager.Users.
using System.Web;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Manager.Login
{
    public class WindowsAuthSSOProvider : ISSOProvider
    {
        public IServerProcessResult ProcessHttpRequest(HttpRequest request, HttpResponse response)
        {
            ServerIdentifyStepResult result = new ServerIdentifyStepResult();
            string logonUser = request.ServerVariables["LOGON_USER"];
            if (string.IsNullOrEmpty(logonUser))
            {
                logonUser = request.ServerVariables["REMOTE_USER"];
            }
            string userCode = string.IsNullOrEmpty(logonUser) ? null : logonUser.Substring(logonUser.LastIndexOf('\\') + 1);
            result.ResultUser = string.IsNullOrEmpty(userCode) ? null : ServerManager.Users[userCode] as IUserData;
            result.Success = result.ResultUser != null;
            if (result.Success == false)
            {
                result.ErrorCode = "000004$SSO_FAILURE";
                result.ErrorMessage = "windows user not found:" + logonUser;
            }
            return result;
        }

        /// <summary>Windows 登录不带令牌</summary>
        public string TokenToSSOUrlParameters(string tokenID)
        {
            return string.Empty;
        }
    }
}
