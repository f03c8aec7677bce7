using System.Web;

namespace VALRELIO.Services.Identification.Server.Identify
{
    /// <summary>单点登录 Provider</summary>
    public interface ISSOProvider
    {
        /// <summary>从请求中认证用户，成功时结果带 ResultUser（或 TicketString）</summary>
        IServerProcessResult ProcessHttpRequest(HttpRequest request, HttpResponse response);

        /// <summary>带上令牌的单点登录参数，令牌无效时为空</summary>
        string TokenToSSOUrlParameters(string tokenID);
    }
}
