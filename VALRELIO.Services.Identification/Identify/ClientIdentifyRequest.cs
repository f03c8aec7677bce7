/*
 * Parses a client's authentication request XML into a flat object: attributes of the root element
 * become properties, and the inputs node and the first additional-code input are kept as raw XML
 * for later steps.
 */
using System;
using System.Xml;

namespace VALRELIO.Services.Identification.Server.Identify
{
    /// <summary>身份认证请求的命令（请求 Xml 根节点的 command 属性）</summary>
    public enum RequestCommand
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no command.
        /// </summary>
        InvokeIdentifyStep = 1,
        ListProviders = 2,
        SelectProvider = 3,
        ReloadAddCode = 4,
        UpdateDataSource = 5,
        DelDataSource = 6,
        AddDataSource = 7
    }

    /// <summary>
    /// 客户端提交的一个认证步骤：
    /// &lt;request command="1" lang provider step [sessionID tag]&gt;&lt;inputs&gt;&lt;input id value/&gt;…&lt;/inputs&gt;
    /// [&lt;addCodeInputs&gt;&lt;addCodeInput addCodeType codeIndex value/&gt;&lt;/addCodeInputs&gt;]&lt;/request&gt;
    /// </summary>
    public class ClientIdentifyRequest
    {
        public ClientIdentifyRequest(XmlDocument xml)
        {
            XmlElement request = xml.DocumentElement;
            // Convert.ToInt32 throws FormatException for non-numeric lang text, so a malformed
            // request fails construction.
            LangID = Convert.ToInt32(request.GetAttribute("lang"));
            ClientTag = request.GetAttribute("tag");
            ProviderType = request.GetAttribute("provider");
            IdentifyStep = request.GetAttribute("step");
            SessionID = request.GetAttribute("sessionID");
            ClientData = request.SelectSingleNode("inputs");
            // inputs and addCodeInputs must be direct children of the root element; only the first
            // addCodeInput is read, and AddCodeType stays null when none exists.
            AddCodeInfo = request.SelectSingleNode("addCodeInputs/addCodeInput");
            if (AddCodeInfo != null)
            {
                AddCodeType = ((XmlElement)AddCodeInfo).GetAttribute("addCodeType");
            }
        }

        public int LangID { get; set; }

        public string ClientTag { get; set; }

        public string ProviderType { get; set; }

        public string IdentifyStep { get; set; }

        public string SessionID { get; set; }

        public XmlNode ClientData { get; set; }

        public string AddCodeType { get; set; }

        public XmlNode AddCodeInfo { get; set; }
    }
}
