using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Caching;

using System.Xml;
using VALRELIO.Services.Identification.User;
using VALRELIO.Services.Identification.Server.Provider;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Lang;
namespace VALRELIO.Services.Identification.Server.Manager
{
    public class RequestProcessor
    {
        /// <summary>
        /// A ticket is good for one exchange. It yields a token valid for Config.TokenTimeOut
        /// minutes and is then removed.
        /// </summary>
        public static IUserToken ValidateTicket(string ticket)
        {
            var tickets = ServerManager.ActiveTickets;
            if (tickets.Contains(ticket))
            {
                IUserToken result = new UserToken();
                var stub = (UserTicketStub)tickets[ticket];
                result.UserCode = stub.UserCode;
                result.UserID = stub.UserID;
                result.UserName = stub.UserName;
                result.LangID = stub.LangID;

                result.TokenID = _newTokenString();
                result.TicketString = stub.TicketString;
                result.TicketTimeOut = DateTime.Now;
                result.TokenActivateTime = DateTime.Now;
                result.TimeoutMinutes = ServerManager.Config.TokenTimeOut;
                result.TokenTimeOut = DateTime.Now.AddMinutes(result.TimeoutMinutes);

                // Removed after its data is copied, so a second call with the same ticket returns
                // null.
                ServerManager.ActiveTickets.Remove(ticket);//验证票后失效
                if (!ServerManager.ActiveTokens.Contains(result.TokenID))
                {
                    ServerManager.ActiveTokens.Add(result.TokenID, result);
                }
                return result;
            }
            return null;
        }

        private static string _newTicketString()
        {
            // The "T-" prefix sets tickets apart; tokens and session ids are the bare 32 hex
            // digits of a GUID.
            return "T-" + Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        private static string _newSessionID()
        {
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        private static string _newTokenString()
        {
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }

        private static string _xpathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        private static bool _isResourceAttribute(string attrName)
        {
            // Pipes on both sides force a whole-name match: "label" matches, "lab" does not.
            return ("|name|label|reloadLabel|headLabel|hint|".IndexOf("|" + attrName + "|") >= 0);
        }

        /// <summary>
        /// 替换节点资源
        /// </summary>
        /// <param name="inputNode">资源节点</param>
        /// <param name="providerObj">身份认证服务器的配置文件中已初始化的资源</param>
        /// <returns>资源根据xsd中的资源转换后的节点</returns>
        public static XmlNode UpdateStepInputSchemaNodeResource(XmlNode inputNode, ProviderObject providerObj)
        {
            //这个步骤是在服务器发送过程中替换资源,服务端针对客户端传过来的资源在这个方法中先转换成服务端固定的资源
            XmlNode nodeClone = inputNode.Clone();
            // Works on a clone, so the configured schema keeps its resource keys. A key is
            // replaced only when its lookup gives non-empty text; otherwise the key stays.
            foreach (XmlAttribute attr in nodeClone.Attributes)
            {
                if (_isResourceAttribute(attr.Name))
                {
                    string str = Res.Str[attr.Value];
                    if (!string.IsNullOrEmpty(str))
                    {
                        attr.Value = str;
                    }
                }
            }
            return nodeClone;
        }

        public static XmlNode UpdateStepAddCodeInputSchemaNodeResource(XmlNode addCodeInputNode)
        {
            XmlNode nodeClone = addCodeInputNode.Clone();
            foreach (XmlAttribute attr in nodeClone.Attributes)
            {
                if (_isResourceAttribute(attr.Name))
                {
                    string str = Res.Str[attr.Value];
                    if (!string.IsNullOrEmpty(str))
                    {
                        attr.Value = str;
                    }
                }
            }
            return nodeClone;
        }

        /// <summary>
        /// /客户端发送节点到服务器，服务器发送节点到客户端，在传送过程中的节点schema根据这个方法进行操作
        /// </summary>
        public static string MakeProviderStepInputSchema(string providerID, string step, string sessionID, int langID, string  clientTag)
        {
            StringBuilder sb = new StringBuilder();
            bool hasinput = false;
            // providerID must be configured, or the indexer throws.
            ProviderObject provider = ServerManager.Providers.IdentifyProviderList[providerID];
            sb.AppendFormat("<inputData step=\"{0}\" clientProviderLib=\"{1}\" provider=\"{2}\" sessionID=\"{3}\" >",
                step, provider.ProviderClientLib, providerID, sessionID);
            // Matched numerically, like ProviderObject.InputStepExists.
            XmlNode InputNode = provider.InputXmlNode.SelectSingleNode("step[@index=number(" + _xpathLiteral(step) + ")]");
            if (InputNode != null)
            {
                hasinput = true;
                sb.Append("<inputs>");
                // Inputs are read only from the step's first child element.
                XmlNode inputs = InputNode.FirstChild;
                foreach (XmlNode node in inputs.ChildNodes)
                {
                    if (node.Name == "input")
                    {
                        XmlNode resourceNode = UpdateStepInputSchemaNodeResource(node, provider);
                        // The provider may change the cloned node before it is serialized.
                        provider.IdentifyProviderInstance.ProcessInputNodeSchema(resourceNode, providerID, step, sessionID, langID, clientTag);
                        sb.Append(resourceNode.OuterXml);
                    }
                }
                sb.Append("</inputs>");
            }

            sb.Append("<addCodeInputs>");
            // Here the index is matched as a string, so "01" finds input steps with index="1" but
            // not add-code steps.
            XmlNode AddCodeInputNode = provider.AddCodeXmlNode.SelectSingleNode("step[@index=" + _xpathLiteral(step) + "]");
            if (AddCodeInputNode != null)
            {
                hasinput = true;
                foreach (XmlNode node in AddCodeInputNode.ChildNodes)
                {
                    if (node.Name == "addCodeInput")
                    {
                        XmlNode AddCodeResourceNode = UpdateStepAddCodeInputSchemaNodeResource(node);
                        // addCodeType must name a configured add-code provider, or the lookups
                        // throw.
                        string AddCodeType = AddCodeResourceNode.Attributes["addCodeType"].Value;
                        IAdditionalCodeProvider addCodeProvider = ServerManager.Providers.AdditionalCodeProviderList[AddCodeType];
                        addCodeProvider.ProcessXmlNodeAndGenerateAdditionalCode(AddCodeResourceNode, null, step, sessionID, langID, clientTag);
                        sb.Append(AddCodeResourceNode.OuterXml);

                    }
                }
            }
            sb.Append("</addCodeInputs></inputData>");
            // An empty string means the step has neither inputs nor add-code inputs.
            // ExecuteServerIdentifyStep reads it as the end of the steps.
            if (!hasinput)
                return string.Empty;
            else
                return sb.ToString();
        }

        //第一个请求处理
        public static IServerProcessResult SelectProvider(string providerID, int langID, string  clientTag)
        {
            ServerIdentifyStepResult result = new ServerIdentifyStepResult();
            result.Success = true;
            // Every provider selection starts a new session id.
            result.SessionID = _newSessionID();
            ProviderObject provider = ServerManager.Providers.IdentifyProviderList.ContainsKey(providerID) ? ServerManager.Providers.IdentifyProviderList[providerID] : null;
            if (provider != null && provider.IdentifyProviderInstance != null)
            {
                //严重错误节点：当初为简化认证器开发的一个设计（一个认证器数据认证只有一步）。这个节点只能取第一个
                XmlNode InputNode = provider.InputXmlNode.FirstChild;
                // The first step's index is taken from the first child of InputXmlNode, which must
                // carry an index attribute.
                string indexValue = InputNode.Attributes["index"].Value;//取第一个index的值
                result.StepResultXml = MakeProviderStepInputSchema(providerID, indexValue, result.SessionID, langID, clientTag);
            }
            else
            {
                result.Success = false;
                result.ErrorMessage = "provider not found:" + providerID;
            }

            return result;
        }

        //收到客户端数据后的处理
        public static ServerIdentifyStepResult ExecuteServerIdentifyStep(ClientIdentifyRequest request)
        {
            ServerIdentifyStepResult result = new ServerIdentifyStepResult();

            ProviderManager providerManager = ServerManager.Providers;
            // The additional code is checked before the provider runs, but only when AddCodeType
            // names a configured add-code provider.
            if (!string.IsNullOrEmpty(request.AddCodeType))
            {
                IAdditionalCodeProvider addCodeProvider = providerManager.AdditionalCodeProviderList.ContainsKey(request.AddCodeType) ? providerManager.AdditionalCodeProviderList[request.AddCodeType] : null;
                if (addCodeProvider != null)
                {
                    bool success = addCodeProvider.ValidateAdditionalCode(request.AddCodeInfo);
                    if (!success)
                    {
                        result.Success = false;
                        result.ErrorCode = "验证码错误";
                        result.ErrorMessage = Res.Str["res_wrongcode"];
                        return result;
                    }
                }
            }

            // An empty session id starts a new session.
            string sessionID = string.IsNullOrEmpty(request.SessionID) ? _newSessionID() : request.SessionID;
            if (!providerManager.IdentifyProviderList.ContainsKey(request.ProviderType))
            {
                result.Success = false;
                result.ErrorCode = "认证类型错误";
                result.ErrorMessage = "Identify Provider not supported:" + request.ProviderType;
                return result;
            }

            IIdentifyProvider provider = providerManager.IdentifyProviderList[request.ProviderType].IdentifyProviderInstance;
            result = provider.ProcessClientData(request.ClientData, sessionID, request.IdentifyStep, request.ProviderType);

            if (!result.Success)
            {
                return result;
            }

            // Set only after success; a failed result goes back without a session id.
            result.SessionID = sessionID;
            if (!result.Finished)
            {
                // An empty schema for the next step ends the process below as finished.
                result.StepResultXml = MakeProviderStepInputSchema(request.ProviderType, result.NextStepIndex, result.SessionID, request.LangID, request.ClientTag);
            }


            //若返回节点为空，就停止多步骤验证
            if (string.IsNullOrEmpty(result.StepResultXml))
            {
                // Finishing clears the session cache. A ticket comes from ResultUser, or from the
                // credential via the provider's configured user locator.
                result.Finished = true;
                _delUserDataCache(result.SessionID);
                if (result.ResultUser != null)//结果是用户节点
                {
                    IUserTicketStub ticketStub = MakeNewIdentifiedUserTicketStub(result.ResultUser);
                    result.TicketString = ticketStub.TicketString;//身份认证过后给的票
                    return result;
                }
                else if (result.Credential != null)//凭据
                {
                    string userLocatorID = providerManager.IdentifyProviderList[request.ProviderType].UserLocatorID;
                    IUserLocator userLocator = ServerManager.Providers.UserLocatorList[userLocatorID];
                    IUserData user = userLocator.Locate(result.Credential);
                    if (user == null)
                    {
                        result.Success = false;
                        result.ErrorCode = "locator";
                        result.ErrorMessage = "user not found";
                    }
                    else
                    {
                        result.ResultUser = user;
                        result.Finished = true;
                        result.Success = true;
                        IUserTicketStub ticketStub = MakeNewIdentifiedUserTicketStub(result.ResultUser);
                        result.TicketString = ticketStub.TicketString;
                    }
                }
                else
                {
                    result.Success = false;
                    result.ErrorCode = "processResult.Credential";
                    result.ErrorMessage = "processResult.Credential == null";
                }
                return result;
            }
            // An unfinished step keeps ResultUser under the session id for a 20-minute sliding
            // window. An existing entry is never replaced.
            _addUserDataToCache(result.SessionID, result.ResultUser);
            return result;
        }

        public static IServerProcessResult ListAllProviders(int langID, string tag)
        {
            ServerIdentifyStepResult result = new ServerIdentifyStepResult();
            result.Success = true;
            result.StepResultXml = "<providers>";
            foreach (var kv in ServerManager.Providers.IdentifyProviderList)
            {
                result.StepResultXml += string.Format("<provider name=\"{0}\" id=\"{1}\" />", kv.Value.ProviderName, kv.Value.ProviderID);
            }
            result.StepResultXml += "</providers>";
            return result;
        }

        public static IServerProcessResult ReloadAddCode(IAdditionalCodeProvider addCodeProvider, string addCodeType,string tag)
        {
            ServerIdentifyStepResult result = new ServerIdentifyStepResult();
            result.Success = true;
            AddCodeObject addCodeObject = addCodeProvider.GenerateAdditionalCode(null, tag);

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<addCode addCodeType='{0}' codeIndex=\"{1}\"  imageBase64=\"{2}\" />", addCodeType, addCodeObject.CodeIndex, addCodeObject.ImageBase64);
            result.StepResultXml = sb.ToString();
            return result;
        }

        public static IUserTicketStub MakeNewIdentifiedUserTicketStub(IUserData user, string masterTokenID = "")
        {
            IUserTicketStub ticket = new UserTicketStub(user, masterTokenID);
            // The language comes from the current context, not from the user data.
            ticket.LangID = LangContext.CurrentUserPreferenceLanguageID;
            ticket.TicketString = _newTicketString();
            // A repeated ticket string is not added again; the stub is still returned.
            if (!ServerManager.ActiveTickets.Contains(ticket.TicketString))
            {
                ServerManager.ActiveTickets.Add(ticket.TicketString, ticket);
            }
            return ticket;
        }

        private static void _delUserDataCache(string sessionID)
        {
            if (MemoryCache.Default.Contains(sessionID))//移除本次oa缓存的
            {
                MemoryCache.Default.Remove(sessionID);
            }
        }

        private static void _addUserDataToCache(string sessionID, IUserData userData)
        {
            if (userData != null && !MemoryCache.Default.Contains(sessionID))
            {
                CacheItemPolicy cacheItemPolicy = new CacheItemPolicy();
                cacheItemPolicy.SlidingExpiration = TimeSpan.FromMinutes(20);
                MemoryCache.Default.Add(sessionID, userData, cacheItemPolicy);
            }
        }
    }


    public class Res
    {
        public Res()
        {
        }
        public static ResxResourceString Str = new ResxResourceString("VALRELIO.Services.Identification.Server.Manager");
    }
}
