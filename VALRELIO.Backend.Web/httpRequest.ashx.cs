/*
 * Routes identity-service requests to ServerManager by the numeric cmd parameter. Commands 1–4
 * pass the UTF-8 request body to ProcessIdentifyRequest and 5–7 pass it to
 * ProcessUpdateDataSource. Command 8 lets ProcessGetAddCodeImageStream write to the context
 * itself, and 9–14 pass request fields. Responses are UTF-8 XML, and a null result is replaced by
 * the failure XML from MakeResponseXml(false).
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Identification.Server.Manager;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Backend.Web
{
    /// <summary>
    /// 身份认证服务的处理程序：按 cmd 把请求交给 ServerManager 的 Process* 方法并写出其结果（见 README）
    /// </summary>
    public class HttpRequestHandler : IHttpHandler
    {
        /// <summary>
        /// True lets ASP.NET reuse one instance for many requests; the handler keeps no instance
        /// fields.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;
            response.ContentType = "text/xml";
            response.ContentEncoding = Encoding.UTF8;
            // This check runs before cmd is read, so when startup failed every request gets the
            // code 500 error with the startup message.
            if (ServerManager.ServerStarted == false)
            {
                response.Write(ServerManager.MakeResponseXml(false, null, "500", ServerManager.StartupErrorMessage).OuterXml);
                return;
            }

            int cmd;
            // A missing or non-numeric cmd leaves 0, which falls to the default failure response.
            int.TryParse(request["cmd"], out cmd);
            string tempCredential;
            IUserToken userToken;
            switch (cmd)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    _write(response, ServerManager.ProcessIdentifyRequest(_readBody(request)));
                    break;
                case 5:
                case 6:
                case 7:
                    _write(response, ServerManager.ProcessUpdateDataSource(_readBody(request)));
                    break;
                case 8:
                    ServerManager.ProcessGetAddCodeImageStream(context);
                    break;
                case 9:
                    _write(response, ServerManager.ProcessValidateTicket(request, response));
                    break;
                case 10:
                    // Only a null result writes the failure XML here; otherwise this handler
                    // writes nothing for this command.
                    if (ServerManager.ProcessSSORequest(request, response) == null)
                    {
                        _write(response, (string)null);
                    }
                    break;
                case 11:
                    int timeOut;
                    // An absent or invalid timeOut is passed on as 0.
                    int.TryParse(request["timeOut"], out timeOut);
                    _write(response, ServerManager.ProcessUpdateTokenTimeOut(request["tokenID"], timeOut));
                    break;
                case 12:
                    // The out value is discarded and only the returned result is written, as in
                    // case 13.
                    _write(response, ServerManager.ProcessGetTempCredentialByToken(request["tokenID"], out tempCredential));
                    break;
                case 13:
                    _write(response, ServerManager.ProcessGetTokenByTempCredential(request["tempCredential"], out userToken));
                    break;
                case 14:
                    _write(response, ServerManager.ProcessTokenToSSOParam(request["ssoProvider"], request["tokenID"]));
                    break;
                default:
                    _write(response, (string)null);
                    break;
            }
        }

        private static string _readBody(HttpRequest request)
        {
            // Disposing the reader also closes the request input stream; the whole body is read
            // into memory as one string.
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static void _write(HttpResponse response, IServerProcessResult result)
        {
            // A null result becomes a null string, so the overload below writes the failure XML.
            _write(response, result == null ? null : result.XML);
        }

        private static void _write(HttpResponse response, string result)
        {
            response.Write(result ?? ServerManager.MakeResponseXml(false).OuterXml);
        }
    }
}
