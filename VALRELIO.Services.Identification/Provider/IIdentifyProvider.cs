using System.Xml;
using VALRELIO.Services.Identification.Server.Identify;

namespace VALRELIO.Services.Identification.Server.Provider
{
    /// <summary>身份认证 Provider：处理客户端提交的一个认证步骤</summary>
    public interface IIdentifyProvider
    {
        /// <summary>发送给客户端之前处理步骤中的一个 input 节点</summary>
        void ProcessInputNodeSchema(XmlNode inputNode, string providerID, string step, string sessionID, int langID, string clientTag);

        /// <summary>处理客户端数据（请求的 inputs 节点），完成时结果带 ResultUser 或 Credential，否则带 NextStepIndex</summary>
        ServerIdentifyStepResult ProcessClientData(XmlNode clientData, string sessionID, string identifyStep, string providerType);
    }
}
