/*
 * Defines how additional codes move through authentication: one is generated per user and tag and
 * identified by CodeIndex, sent to the client either as Base64 image data in the step XML or as an
 * image stream over HTTP, then checked against the client's addCodeInput node.
 */
using System.Web;
using System.Xml;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Provider
{
    /// <summary>附加码（验证码）Provider</summary>
    public interface IAdditionalCodeProvider
    {
        AddCodeObject GenerateAdditionalCode(IUserData user, string tag);

        void DropAdditionalCode(string codeIndex);

        /// <summary>把请求（codeIndex）的附加码图片写入响应</summary>
        void ProcessGetAddCodeImageStream(HttpContext context);

        /// <summary>生成附加码，并把 codeIndex、imageBase64 写到 addCodeInput 节点上</summary>
        void ProcessXmlNodeAndGenerateAdditionalCode(XmlNode node, IUserData user, string step, string sessionID, int langID, string clientTag);

        /// <summary>验证客户端提交的 addCodeInput 节点（codeIndex、value），附加码只能用一次</summary>
        bool ValidateAdditionalCode(XmlNode addCodeInfo);
    }

    public class AddCodeObject
    {
        public string CodeIndex { get; set; }

        public string ImageBase64 { get; set; }
    }
}
