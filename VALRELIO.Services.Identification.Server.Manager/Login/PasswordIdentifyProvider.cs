/*
 * Checks a one-step user code and password login. It reads the Text and Password inputs from the
 * client XML and finds the user by code in ServerManager.Users. It then encodes the password with
 * the first registered encoder and compares the result with the stored PwdMD5. A match gives a
 * finished, successful step whose credential is the user code. A missing user or input and a wrong
 * password all give the same password failure.
 */
using System.Linq;
using System.Xml;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Identification.Server.Provider;
using VALRELIO.Services.Identification.User;

namespace VALRELIO.Services.Identification.Server.Manager.Login
{
    /// <summary>
    /// 用户名密码认证（一步）：客户端提交的 Text 输入为用户编码、Password 输入为密码，
    /// 经密码编码器编码后与 ServerManager.Users 中用户的 PwdMD5 比较，通过时以用户编码为凭据
    /// </summary>
    public class PasswordIdentifyProvider : IIdentifyProvider
    {
        public void ProcessInputNodeSchema(XmlNode inputNode, string providerID, string step, string sessionID, int langID, string clientTag)
        {
        }

        public ServerIdentifyStepResult ProcessClientData(XmlNode clientData, string sessionID, string identifyStep, string providerType)
        {
            ServerIdentifyStepResult result = new ServerIdentifyStepResult();
            string userCode = _inputValue(clientData, "Text");
            string password = _inputValue(clientData, "Password");
            UserData user = string.IsNullOrEmpty(userCode) ? null : ServerManager.Users[userCode] as UserData;
            // Only the first value in PasswordEncoderList is used, so the stored PwdMD5 values
            // must come from that encoder.
            if (user != null && password != null
                && ServerManager.Providers.PasswordEncoderList.Values.First().Encode(password) == user.PwdMD5)
            {
                result.Success = true;
                result.Finished = true;
                result.Credential = user.UserCode;
            }
            else
            {
                result.Success = false;
                result.ErrorCode = "000005$PASSWORD_FAILURE";
                result.ErrorMessage = Res.Str["PASSWORD_FAILURE"];
            }
            return result;
        }

        private static string _inputValue(XmlNode clientData, string inputType)
        {
            // Takes a direct child input element whose type attribute equals inputType. A null
            // clientData or a missing element gives null.
            XmlElement input = clientData == null ? null : clientData.SelectSingleNode("input[@type='" + inputType + "']") as XmlElement;
            return input == null ? null : input.GetAttribute("value");
        }
    }
}
