/*
 * Holds the outcome of one authentication step and renders it as a response XML string; an
 * extension method parses that string back into a document. Success and finished are written on
 * every render, the other attributes only when non-empty, and the step's own XML forms the body;
 * NextStepIndex, Credential and ResultUser are not rendered.
 */
using System.Xml;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Identify
{
    /// <summary>服务器处理结果</summary>
    public interface IServerProcessResult
    {
        bool Success { get; }

        bool Finished { get; set; }

        string TicketString { get; set; }

        IUserData ResultUser { get; }

        string XML { get; }
    }

    public static class ExtendIServerProcessResult
    {
        public static XmlDocument ToXmlDocument(this IServerProcessResult result)
        {
            // Renders and parses anew on each call, so changes to the returned document never flow
            // back.
            var xml = new XmlDocument();
            xml.LoadXml(result.XML);
            return xml;
        }
    }

    /// <summary>
    /// 身份认证步骤的结果，Xml 为
    /// &lt;response success finished [sessionID ticket errorCode errorMessage]&gt;StepResultXml&lt;/response&gt;
    /// </summary>
    public class ServerIdentifyStepResult : IServerProcessResult
    {
        public bool Success { get; set; }

        public bool Finished { get; set; }

        public string TicketString { get; set; }

        public IUserData ResultUser { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string StepResultXml { get; set; }

        public string SessionID { get; set; }

        public string NextStepIndex { get; set; }

        /// <summary>认证通过后由 IUserLocator 解析为用户的凭据</summary>
        public string Credential { get; set; }

        public string XML
        {
            get
            {
                var xml = new XmlDocument();
                xml.LoadXml("<response />");
                // bool.ToString writes True or False with a capital letter.
                xml.DocumentElement.SetAttribute("success", Success.ToString());
                xml.DocumentElement.SetAttribute("finished", Finished.ToString());
                _setAttribute(xml, "sessionID", SessionID);
                _setAttribute(xml, "ticket", TicketString);
                _setAttribute(xml, "errorCode", ErrorCode);
                _setAttribute(xml, "errorMessage", ErrorMessage);
                if (string.IsNullOrEmpty(StepResultXml) == false)
                {
                    // InnerXml parses the fragment as the response's children and throws
                    // XmlException when it is not well-formed; e.g. <user id="1"/> becomes the
                    // only child.
                    xml.DocumentElement.InnerXml = StepResultXml;
                }
                return xml.OuterXml;
            }
        }

        private static void _setAttribute(XmlDocument xml, string name, string value)
        {
            // Skipping null and empty values leaves absent fields out instead of writing empty
            // attributes.
            if (string.IsNullOrEmpty(value) == false)
            {
                xml.DocumentElement.SetAttribute(name, value);
            }
        }
    }
}
