/*
 * Messages are resource texts chosen by the code and formatted with the arguments.
 */
using System;
using VALRELIO.Services.Lang;

namespace VALRELIO.Services.Identification.IdException
{
    /// <summary>
    /// 身份认证服务异常，Code 的格式为 "NNNNNN$RESOURCE_KEY"，消息取自资源并以参数格式化
    /// </summary>
    public class IdServerException : Exception
    {
        private static readonly ResxResourceString _res = new ResxResourceString("VALRELIO.Services.Identification.Server.Manager");

        public IdServerException(string code, params object[] args)
            : base(_formatMessage(code, args))
        {
        }

        private static string _formatMessage(string code, object[] args)
        {
            // The key follows the first $, or is the whole code when there is none, since IndexOf
            // gives -1; a missing resource leaves the raw code as the message.
            string text = _res[code.Substring(code.IndexOf('$') + 1)];
            return string.IsNullOrEmpty(text) ? code : string.Format(text, args);
        }
    }
}
