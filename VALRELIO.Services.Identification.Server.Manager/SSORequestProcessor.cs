/*
 * Authenticates a request through a configured single sign-on provider and then finishes the
 * result. ProcessRequest picks the provider from the "sso" and "ssoProvider" parameters or falls
 * back to the "WindowsAuth" entry. It rejects admin logins that are not allowed and passes any
 * non-null provider result to ProcessTheSsoResult. That method makes sure a successful result
 * carries a ticket string and marks it finished. It then either writes the result as XML or
 * redirects to a same-host service URL with the ticket appended. ProcessRequest returns null when
 * the provider is missing, disabled, refuses the admin login or yields no result.
 */
using System;
using System.Text;
using VALRELIO.Services.Identification.User;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Identification.Server.Manager.Login;
using VALRELIO.Services.Identification.Server.Manager.Token;
using VALRELIO.Services.Identification.IdException;
using VALRELIO.Services.Lang;


namespace VALRELIO.Services.Identification.Server.Manager
{
    // 此处处理SSO的请求（包括自动登录的结果）
    internal class SSORequestProcessor
    {
        // 处理SSO最终返回结果
        /// <summary>
        /// SSO自动登录
        /// </summary>
        public static void ProcessTheSsoResult(
            System.Web.HttpRequest request,
            System.Web.HttpResponse response,
            IServerProcessResult result)
        {
            if (result == null) return;

            // 如果是SSO自动登录获得结果
            // 判断是否要求返回结果
            // 这里的Request["service"]值是由SSOProvider提供的
            string param_Service = request["service"] ?? string.Empty;

            // （1）传入进来值Success为true且其提供了User，那么
            // 清除临时的Session
            // 生成Ticket
            // 把ticket.tostring输出
            // （2）传入进来值Success为true但没有提供user，但有ticketReq
            // 清除临时的Session
            // 返回出去ticketReq.ToString()
            if (result != null)
            {
                if (result.Success)
                {
                    _clearTempSession();
                    result.Finished = true;
                    // A ticket string already set by the provider is kept, and a new one is built
                    // from ResultUser only when it is empty, so a success with neither ticket nor
                    // user throws.
                    if (String.IsNullOrEmpty(result.TicketString))
                    {
                        if (result.ResultUser == null)
                        { 
                            // 走到这里，一定是出错了
                            throw new IdServerException("000004$SSO_FAILURE");
                        }
                        result.TicketString = RequestProcessor.MakeNewIdentifiedUserTicketStub(
                            result.ResultUser,
                            string.Empty).TicketString;
                    }
                }
            }

            // （1）如果没有输入Service，返回ResultXML
            if (string.IsNullOrEmpty(param_Service))
            {
                response.Clear();
                response.ContentType = "text/plain";
                response.ContentEncoding = Encoding.UTF8;

                // With no service parameter the whole result, failed ones included, goes back as
                // XML in a plain-text UTF-8 body.
                response.Write(ExtendIServerProcessResult.ToXmlDocument(result).OuterXml);
            }
            // （2）如果服务定位：只跳转到本服务器所在主机上的Service
            else
            {
                Uri serviceUri;
                // Relative service paths resolve against the request URL, and absolute ones must
                // name the same host; a failed result or another host leaves the response
                // untouched.
                if (result.Success && Uri.TryCreate(request.Url, param_Service, out serviceUri) && serviceUri.Host == request.Url.Host)
                {
                    string ticket = result.TicketString;
                    // A service URL that already has a query string gets "&ticket=", otherwise
                    // "?ticket=" starts one.
                    if (param_Service.IndexOf("?") >= 0)
                    {
                        param_Service = string.Format("{0}&ticket={1}", param_Service, ticket);
                    }
                    else
                    {
                        param_Service = string.Format("{0}?ticket={1}", param_Service, ticket);
                    }

                    response.Redirect(param_Service);
                }
            }
        }

        private static void _clearTempSession()
        {
        }



        /// <summary>
        /// SSO自动登录
        /// </summary>
        public static IServerProcessResult ProcessRequest(System.Web.HttpRequest request, System.Web.HttpResponse response)
        {
            // 是否管理登入
            bool isAdminLogin = (request["admin"] != null && request["admin"] == "1");


            // 访问
            IServerProcessResult ssoLogonResult = null;

            string sso = request["sso"];

            ProviderManager providers = ServerManager.Providers;
            string loginProvider = String.Empty;


            // 当sso=1而且ssoProvider不为空，表示要从下拉菜单中选择SSO
            // 否则直接去windows集成认证                

            if (!string.IsNullOrEmpty(sso) &&
                (sso == "1") &&
                !string.IsNullOrEmpty(request["ssoProvider"]))
            {
                // Only sso equal to "1" together with a non-empty ssoProvider selects that
                // provider; every other combination uses the "WindowsAuth" entry.
                loginProvider = request["ssoProvider"];
            }
            else
            {
                loginProvider = "WindowsAuth";
            }

            SSOProviderObject ssoProviderObject = null;
            // An unknown provider name leaves the object null, which takes the same null-return
            // path as a disabled provider.
            if (providers.SSOProviderList.ContainsKey(loginProvider))
            {
                ssoProviderObject = providers.SSOProviderList[loginProvider];
            }

            if (ssoProviderObject != null && ssoProviderObject.Enable)
            {
                // Admin logins are refused before the provider is called when the provider does
                // not allow them.
                if (isAdminLogin && !ssoProviderObject.IsEnableAdminLogin)
                {
                    _clearTempSession();
                    return null;
                }
                ssoLogonResult = ssoProviderObject.SSOProvider.ProcessHttpRequest(request, response);
            }
            else
            {
                _clearTempSession();
                return null;
            }

            // 如果是管理登录而且sso认证成功
            // 那么，验证该用户是否为admin或者administrator！
            if (isAdminLogin
                && ssoLogonResult != null
                && ssoLogonResult.Success)
            {
                // After a successful admin login the user code must equal "admin" or
                // "administrator", ignoring case, or null is returned even though the provider
                // succeeded.
                if (!ssoProviderObject.IsEnableAdminLogin || ssoLogonResult.ResultUser == null ||
                    !(String.Compare(ssoLogonResult.ResultUser.UserCode, "admin", true) == 0
                    || String.Compare(ssoLogonResult.ResultUser.UserCode, "administrator", true) == 0))
                {
                    _clearTempSession();
                    return null;
                }
            }

            // 处理SSO返回结果

            if (ssoLogonResult != null)
            {
                // By the time the result is returned, the response may already hold the XML body
                // or a redirect.
                ProcessTheSsoResult(request, response, ssoLogonResult);
                return ssoLogonResult;
            }
            else
            {
                _clearTempSession();
                return null;
            }
        }


    }

    /// <summary>
    /// Settings for one SSO provider, stored in SSOProviderList under its name; ProcessRequest
    /// checks Enable and IsEnableAdminLogin.
    /// </summary>
    public class SSOProviderObject
    {
        /// <summary>
        /// ProviderID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// DomainName
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// Enable
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// IsForceWindowAuth
        /// </summary>
        public bool IsForceWindowAuth { get; set; }
        
        /// <summary>
        /// IsEnableAdminLogin
        /// </summary>
        public bool IsEnableAdminLogin { get; set; }

        /// <summary>
        /// SSOProvider
        /// </summary>
        public ISSOProvider SSOProvider { get; set; }
    }
}
