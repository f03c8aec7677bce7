/*
 * Implements token single sign-on. A token ID is valid when ServerManager.ActiveTokens holds it
 * and its TokenTimeOut is later than the current local time. ProcessHttpRequest turns a valid
 * token from the request's token parameter into a successful result that carries the token's user.
 * TokenToSSOUrlParameters builds the query string that passes a valid token on to another system,
 * and returns an empty string otherwise.
 */
using System;
using System.Web;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Manager.Login
{
    /// <summary>
    /// 令牌单点登录：持有有效令牌（ServerManager.ActiveTokens）的用户以请求参数 token 登录到其它系统
    /// </summary>
    public class TokenSSOProvider : ISSOProvider
    {
        public IServerProcessResult ProcessHttpRequest(HttpRequest request, HttpResponse response)
        {
            ServerIdentifyStepResult result = new ServerIdentifyStepResult();
            IUserToken token = _validToken(request["token"]);
            if (token != null)
            {
                result.Success = true;
                result.ResultUser = new UserData() { UserID = token.UserID, UserCode = token.UserCode, UserName = token.UserName };
            }
            else
            {
                result.Success = false;
                result.ErrorCode = "404";
                result.ErrorMessage = "Token不合法或者已失效";
            }
            return result;
        }

        public string TokenToSSOUrlParameters(string tokenID)
        {
            return _validToken(tokenID) == null ? string.Empty : "sso=1&ssoProvider=TokenSSO&token=" + tokenID;
        }

        private static IUserToken _validToken(string tokenID)
        {
            IUserToken token = string.IsNullOrEmpty(tokenID) ? null : ServerManager.ActiveTokens[tokenID] as IUserToken;
            // Compares against DateTime.Now, so TokenTimeOut must hold local time.
            return token != null && token.TokenTimeOut > DateTime.Now ? token : null;
        }
    }
}
