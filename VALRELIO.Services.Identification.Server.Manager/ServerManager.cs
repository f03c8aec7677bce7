/*
 * Runs the server side of an identification service. Shared static state holds the loaded
 * providers, the active user tokens keyed by token ID and the user table, and static methods turn
 * incoming web or XML requests into results. Startup must run first: it reads the configuration
 * file, builds the provider manager that the provider-based methods reach through Providers, fills
 * Users from the data-source providers, and starts a timer that drops expired tokens. Token
 * methods look tokens up in ActiveTokens, while short-lived temporary credentials map to token IDs
 * through the default MemoryCache. Most string-returning methods build their reply with
 * MakeResponseXml.
 */
namespace VALRELIO.Services.Identification.Server.Manager
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Caching;
    using System.Web;
    using System.Xml;
    using VALRELIO.Runtime.Common.Logging;
    using VALRELIO.Services.Identification.IdException;
    using VALRELIO.Services.Identification.Server.Identify;
    using VALRELIO.Services.Identification.Server.Provider;
    using VALRELIO.Services.Identification.User;

    /// <summary>服务器端管理器</summary>
    public class ServerManager
    {
        #region [ Public Properties ]

        /// <summary>所有Provider集合</summary>
        public static ProviderManager Providers;

        /// <summary>活动会话: Hashtable(Ticket, SessionData)</summary>
        public static Hashtable ActiveTickets = new Hashtable(167);

        /// <summary>活动会话: Hashtable(TokenID, SessionData)</summary>
        public static Hashtable ActiveTokens = new Hashtable();

        /// <summary>用户集合: Hashtable(LoginName, UserData)</summary>
        public static Hashtable Users = new Hashtable();

        /// <summary>服务器端状态</summary>
        public static bool ServerStarted { get; set; }

        /// <summary>服务器配置</summary>
        private static ServerConfiguration _config;

        /// <summary>服务器配置</summary>
        public static ServerConfiguration Config
        {
            // Only Startup assigns the backing field, so this stays null until a configuration
            // file has been found and loaded.
            get { return _config; }
        }

        /// <summary>启动错误信息</summary>
        public static string StartupErrorMessage { get; set; }

        #endregion

        #region [ Static methods ]

        /// <summary>创建 Response Xml Document 文档</summary>
        /// <param name="success">成功状态</param>
        /// <param name="innerXml">cas20:serviceResponse 节点下的 Inner Xml</param>
        /// <param name="errorCode">错误代码</param>
        /// <param name="errorMessage">错误消息</param>
        /// <param name="errorStackTrace">错误堆栈</param>
        /// <returns>Xml Document</returns>
        public static XmlDocument MakeResponseXml(bool success, string innerXml = null,
            string errorCode = null, string errorMessage = null, string errorStackTrace = null)
        {
            // The success flag is formatted with bool.ToString, so the attribute reads True or
            // False. For example, MakeResponseXml(false, null, "404", msg) yields a response
            // element with success="False", errorCode="404" and errorMessage set to msg.
            var responseXml = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><response success=\"{0}\"></response>", success);
            var xml = new XmlDocument();
            xml.LoadXml(responseXml);
            // Inner XML is parsed as markup, not escaped as text, so the caller's string must be a
            // well-formed XML fragment or the InnerXml setter throws.
            if (string.IsNullOrEmpty(innerXml) == false)
            {
                xml.DocumentElement.InnerXml = innerXml;
            }
            // Each error attribute is added only when its value is non-empty. SetAttribute stores
            // the value as attribute text, so quotes or angle brackets in a message are escaped
            // when the document is serialized.
            if (string.IsNullOrEmpty(errorCode) == false)
            {
                xml.DocumentElement.SetAttribute("errorCode", errorCode);
            }
            if (string.IsNullOrEmpty(errorMessage) == false)
            {
                xml.DocumentElement.SetAttribute("errorMessage", errorMessage);
            }
            if (string.IsNullOrEmpty(errorStackTrace) == false)
            {
                xml.DocumentElement.SetAttribute("errorStackTrace", errorStackTrace);
            }
            return xml;
        }

        #region [ Web解决方案相关的处理方法 ]

        /// <summary>处理验证Ticket请求</summary>
        /// <param name="request">客户端Http请求</param>
        /// <param name="response">客户端Http响应</param>
        /// <returns>服务器处理响应结果</returns>
        public static IServerProcessResult ProcessValidateTicket(HttpRequest request, HttpResponse response)
        {
            // The result starts out successful and is switched to failure on each failing path
            // below.
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));
            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessValidateTicket:request url ={0}", request.RawUrl));

            // 准备返回值
            var result = new ServerIdentifyStepResult() { Success = true };
            // The ticket is read only from the query string, so a ticket sent in a form body is
            // not seen here.
            var ticket = request.QueryString["ticket"];

            // A missing or empty ticket returns at once with Success false, without calling the
            // validator.
            if (string.IsNullOrEmpty(ticket))
            {
                result.Success = false;
                result.ErrorCode = "ProcessValidateTicket, ticket is null";
                result.ErrorMessage = "ticket is null";

                logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessValidateTicket:ticket is null");
                return result;
            }

            // RequestProcessor decides whether the ticket is valid. A non-null token means
            // success, and the XML from its ToCas20FormatXml becomes the step result.
            var userToken = RequestProcessor.ValidateTicket(ticket);
            if (userToken != null)
            {
                result.StepResultXml = userToken.ToCas20FormatXml();

                logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessValidateTicket success :{0}", result.XML));
            }
            else
            {
                result.Success = false;
                // Finished is set to false only on this path; the empty-ticket path leaves it at
                // whatever the result object starts with.
                result.Finished = false;
                result.ErrorCode = "ProcessValidateTicket fail";
                result.ErrorMessage = "ticket not Validate";

                logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessValidateTicket:ticket not Validate");
            }

            return result;
        }

        /// <summary>处理单点登录请求</summary>
        /// <param name="request">客户端Http请求</param>
        /// <param name="response">客户端Http响应</param>
        /// <returns>服务器处理响应结果</returns>
        public static IServerProcessResult ProcessSSORequest(HttpRequest request, HttpResponse response)
        {
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));
            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessSSORequest:request url ={0}", request.RawUrl));

            // All processing is delegated to SSORequestProcessor, which receives both the request
            // and the response. This method only logs and passes the result through unchanged,
            // including a null result.
            var serverProcessResult = SSORequestProcessor.ProcessRequest(request, response);

            if (serverProcessResult != null)
            {
                logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessSSORequest:result={0}", serverProcessResult.XML));
            }
            else
            {
                logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessSSORequest:result is null");
            }

            return serverProcessResult;
        }

        /// <summary>处理更新令牌超时请求</summary>
        public static string ProcessUpdateTokenTimeOut(string tokenID, int timeOut)
        {
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));
            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessUpdateTokenTimeOut:tokenID={0},timeOut={1}", tokenID, timeOut));

            // Both the stored minute count and the absolute expiry are updated, and the expiry is
            // counted from now rather than from the old expiry. For example, timeOut 30 at 10:00
            // sets TokenTimeOut to 10:30 whatever it was before. The cleanup timer in Startup
            // compares this value with the current time.
            if (ActiveTokens.Contains(tokenID))
            {
                var userToken = ActiveTokens[tokenID] as IUserToken;
                userToken.TimeoutMinutes = timeOut;
                userToken.TokenTimeOut = DateTime.Now.AddMinutes(timeOut);
                var result = ServerManager.MakeResponseXml(true).OuterXml;

                logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessUpdateTokenTimeOut: result={0}", result));

                return result;
            }
            else
            {
                // 返回错误信息
                logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessUpdateTokenTimeOut fail: token not valid}");
                // An unknown token ID, or one already removed by the cleanup timer, gets a failure
                // response with code 404.
                return ServerManager.MakeResponseXml(false, null, "404", @"不存在该token或者已经过期").OuterXml;
            }
        }

        /// <summary>删除临时证书缓存</summary>
        /// <param name="tempCredential">需要删除的临时证书</param>
        private static void _cacheDeleteTempCredential(string tempCredential)
        {
            // Removal is guarded by Contains, so a credential that is not cached leads to no
            // action.
            if (MemoryCache.Default.Contains(tempCredential))
            {
                MemoryCache.Default.Remove(tempCredential);
            }
        }

        /// <summary>添加临时票据到缓存，并设置过期时间</summary>
        /// <param name="tempCredential">临时证书字符串</param>
        /// <param name="tokenID">当前登录用户的TokenID</param>
        private static void _cacheAddTempCredential(string tempCredential, string tokenID)
        {
            // An existing entry is left untouched, so adding the same credential twice keeps the
            // first token ID. The entry expires two minutes after it was last accessed.
            if (MemoryCache.Default.Contains(tempCredential) == false)
            {
                var policy = new CacheItemPolicy();
                policy.SlidingExpiration = TimeSpan.FromMinutes(2);

                MemoryCache.Default.Add(tempCredential, tokenID, policy);
            }
        }

        /// <summary>获取指定临时证书对应的TokenID</summary>
        /// <param name="tempCredential">临时证书字符串</param>
        /// <returns>对应的TokenID</returns>
        private static string _cacheGetTokenIdByTempCredential(string tempCredential)
        {
            // The lookup works only once: a found credential is removed right after its token ID
            // is read, so a second call with the same credential returns null.
            if (MemoryCache.Default.Contains(tempCredential))
            {
                var tokenID = MemoryCache.Default.Get(tempCredential).ToString();
                MemoryCache.Default.Remove(tempCredential);
                return tokenID;
            }
            return null;
        }

        /// <summary>根据 TokenID 请求临时证书票据</summary>
        public static string ProcessGetTempCredentialByToken(string tokenID, out string tempCredential)
        {
            //获得证书，可能是有其它业务系统发起的请求

            tempCredential = string.Empty;

            // 写日志
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));

            // An empty token ID returns null rather than a failure XML, unlike the unknown-token
            // case below, and tempCredential stays empty.
            if (string.IsNullOrEmpty(tokenID))
            {
                logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessGetTempCredentialByToken:tokenID is null");
                return null;
            }

            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessGetTempCredentialByToken:tokenID={0}", tokenID));

            if (ActiveTokens.Contains(tokenID))
            {
                var userToken = ActiveTokens[tokenID] as IUserToken;

                // 创建临时证书
                tempCredential = "C-" + Guid.NewGuid().ToString().Replace("-", string.Empty);

                // The credential is C- followed by a GUID's 32 hex digits with the dashes removed,
                // 34 characters in all. It is returned both in the TempCredential attribute and
                // through the out parameter.
                var xml = ServerManager.MakeResponseXml(true);
                xml.DocumentElement.SetAttribute("TempCredential", tempCredential);

                var result = xml.OuterXml;
                // The logged copy replaces the credential with ***, so the trace log does not hold
                // a usable credential, while the returned XML keeps it.
                var logResult = result.Replace(tempCredential, "***");

                logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessGetTempCredentialByToken: result={0}", logResult));

                // The cache entry maps the credential to the token's TokenID, which lets
                // ProcessGetTokenByTempCredential redeem it within the two-minute sliding window.
                _cacheAddTempCredential(tempCredential, userToken.TokenID);

                return result;
            }
            else
            {
                // 返回错误信息
                logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessGetTempCredentialByToken fail: token not valid}");
                return ServerManager.MakeResponseXml(false, null, "404", @"不存在该token或者已经过期").OuterXml;
            }
        }

        /// <summary>根据Credential请求Token验证</summary>
        public static string ProcessGetTokenByTempCredential(string tempCredential, out IUserToken userToken)
        {
            userToken = null;

            // 写日志
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));

            // An empty credential returns null and leaves userToken null.
            if (string.IsNullOrEmpty(tempCredential))
            {
                logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessGetTokenByTempCredential:tempCredential is null");
                return null;
            }

            // Reading the credential also removes it from the cache, so it is consumed even when
            // the token lookup below then fails.
            var tokenID = _cacheGetTokenIdByTempCredential(tempCredential);

            if (string.IsNullOrEmpty(tokenID) == false)
            {
                logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessGetTokenByTempCredential:tokenID={0}", tokenID));

                // A credential can outlive its token: if the token was removed from ActiveTokens
                // after the credential was issued, a 404 failure is returned.
                if (ActiveTokens.Contains(tokenID))
                {
                    // 新建一个token对象，并清空其中可能存在用的TokenID
                    userToken = new UserToken(ActiveTokens[tokenID] as IUserToken);
                    // The object handed back through the out parameter is built from the stored
                    // token and then has its TokenID cleared, so the caller gets the user's
                    // identity without a token ID.
                    userToken.TokenID = string.Empty;

                    var xml = ServerManager.MakeResponseXml(true);
                    // Only the user ID, code, name and language ID go into the response; LangID is
                    // written with ToString.
                    xml.DocumentElement.SetAttribute("UserID", userToken.UserID);
                    xml.DocumentElement.SetAttribute("UserCode", userToken.UserCode);
                    xml.DocumentElement.SetAttribute("UserName", userToken.UserName);
                    xml.DocumentElement.SetAttribute("LangID", userToken.LangID.ToString());

                    var result = xml.OuterXml;

                    logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessGetTokenByTempCredential: result={0}", result));

                    _cacheAddTempCredential(tempCredential, userToken.TokenID);

                    return result;
                }
                else
                {
                    // 返回错误信息
                    logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessGetTokenByTempCredential fail: token not valid}");
                    return ServerManager.MakeResponseXml(false, null, "404", @"不存在该token或者已经过期").OuterXml;
                }
            }

            // 返回错误信息
            logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessGetTokenByTempCredential fail: tempCredential not valid}");
            // Reached when the cache held no non-empty token ID for the credential, whether it was
            // never issued, already redeemed or expired.
            return ServerManager.MakeResponseXml(false, null, "404", @"不存在该 credential 或者已经过期").OuterXml;
        }

        /// <summary>将 Token 转换为单点登录目标 URL 和 Post 参数列表</summary>
        public static string ProcessTokenToSSOParam(string ssoProvider, string tokenID)
        {
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));
            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessTokenToSSOParam:ssoProvider={0},tokenID={1}", ssoProvider, tokenID));

            // An empty provider name falls back to the provider registered under the key TokenSSO.
            if (string.IsNullOrEmpty(ssoProvider))
            {
                ssoProvider = "TokenSSO";
            }

            // Checks run in this order: provider, token ID, then the generated parameters. Each
            // failure returns a 404 response, and a missing provider has its own message.
            if (Providers.SSOProviderList.ContainsKey(ssoProvider))
            {
                if (string.IsNullOrEmpty(tokenID) == false)
                {
                    // The provider turns the token ID into a URL parameter string. An empty or
                    // null result is treated as an invalid or expired token.
                    var parameters = Providers.SSOProviderList[ssoProvider].SSOProvider.TokenToSSOUrlParameters(tokenID);
                    if (string.IsNullOrEmpty(parameters) == false)
                    {
                        var xml = ServerManager.MakeResponseXml(true);
                        // The parameter string is stored as an attribute, so characters such as &
                        // or < are escaped in the serialized XML.
                        xml.DocumentElement.SetAttribute("parameters", parameters);

                        logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessTokenToSSOParam success: parameters={0}", parameters));

                        return xml.OuterXml;
                    }
                    else
                    {
                        logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessTokenToSSOParam fail: Token not validate");
                        return ServerManager.MakeResponseXml(false, null, "404", @"Token不合法或者已失效").OuterXml;
                    }
                }
                else
                {
                    logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessTokenToSSOParam fail: tokenID is null");
                    return ServerManager.MakeResponseXml(false, null, "404", @"Token不合法或者已失效").OuterXml;
                }
            }
            else
            {
                logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessTokenToSSOParam fail: provider not exists");
                return ServerManager.MakeResponseXml(false, null, "404", @"单点登录的provider不存在").OuterXml;
            }
        }

        /// <summary>处理更新数据源的请求</summary>
        public static IServerProcessResult ProcessUpdateDataSource(string requestXml)
        {
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));
            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessUpdateDataSource:requestXml={0}", requestXml));

            var xml = new XmlDocument();
            // With XmlResolver set to null, the loader resolves no external entities or DTD
            // references while parsing the request.
            xml.XmlResolver = null;
            xml.LoadXml(requestXml);

            var requestNode = xml.DocumentElement;
            // The command attribute must be present and numeric. A missing attribute throws
            // NullReferenceException and a non-numeric value throws FormatException; both are
            // outside any try block here, so they reach the caller.
            var cmd = (RequestCommand)Convert.ToInt32(requestNode.Attributes["command"].Value);

            // Commands other than the three data-source commands fall out of the switch and return
            // null.
            switch (cmd)
            {
                case RequestCommand.UpdateDataSource:
                    {
                        var result = new ServerIdentifyStepResult() { Success = true };
                        try
                        {
                            // The inner XML must deserialize as a List<UserData>. Each user is
                            // passed to every data-source provider in turn, and the providers
                            // update the shared Users table.
                            var stringReader = new StringReader(requestNode.InnerXml);
                            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(List<UserData>));
                            var updateUserList = (List<UserData>)xmlSerializer.Deserialize(stringReader);
                            if (updateUserList != null)
                            {
                                updateUserList.ForEach(userData =>
                                {
                                    var providers = Providers.DataSourceProviderList;
                                    foreach (var provider in providers)
                                    {
                                        provider.Value.ProcessUpdateUser(ServerManager.Users, userData);
                                    }
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure during parsing or provider updates marks the whole
                            // result as failed. Users processed before the exception keep their
                            // changes, because nothing here rolls them back.
                            result.Success = false;
                            result.ErrorMessage = (new IdServerException("000003$USER_FAILURE", "更新").Message);
                            result.ErrorCode = ex.StackTrace;
                        }
                        logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessUpdateDataSource:UpdateUserDataSource, result={0}", result.ToXmlDocument().OuterXml));
                        return result;
                    }
                case RequestCommand.DelDataSource:
                    {
                        var result = new ServerIdentifyStepResult() { Success = true };
                        try
                        {
                            var userCodeList = new List<string>();
                            // The body is read as a comma-separated list of user codes taken
                            // verbatim from the inner text, without trimming. For example, "a, b"
                            // yields "a" and " b", and empty text yields a list with one empty
                            // string.
                            var userList = requestNode.InnerText;
                            foreach (var userCode in userList.Split(','))
                            {
                                userCodeList.Add(userCode);
                            }

                            var providers = Providers.DataSourceProviderList;
                            foreach (var provider in providers)
                            {
                                // The full code list goes to each data-source provider in one
                                // call, unlike the add and update commands, which call the
                                // providers once per user.
                                provider.Value.ProcessRemoveUserList(ServerManager.Users, userCodeList);
                            }
                        }
                        catch (Exception ex)
                        {
                            result.Success = false;
                            result.ErrorMessage = (new IdServerException("000003$USER_FAILURE", "删除").Message);
                            result.ErrorCode = ex.StackTrace;
                        }
                        logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessUpdateDataSource:DelUserDataSource, result={0}", result.ToXmlDocument().OuterXml));
                        return result;
                    }
                case RequestCommand.AddDataSource:
                    {
                        // Same flow as the update command, except that each provider's
                        // ProcessAddUser is called for every deserialized user.
                        var result = new ServerIdentifyStepResult() { Success = true };
                        try
                        {
                            var stringReader = new StringReader(requestNode.InnerXml);
                            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(List<UserData>));
                            var updateUserList = (List<UserData>)xmlSerializer.Deserialize(stringReader);
                            if (updateUserList != null)
                            {
                                updateUserList.ForEach(userData =>
                                {
                                    var providers = Providers.DataSourceProviderList;
                                    foreach (var provider in providers)
                                    {
                                        provider.Value.ProcessAddUser(ServerManager.Users, userData);
                                    }
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            result.Success = false;
                            result.ErrorMessage = (new IdServerException("000003$USER_FAILURE", "添加").Message);
                            result.ErrorCode = ex.StackTrace;
                        }
                        logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 AddUserDataSource:DelUserDataSource, result={0}", result.ToXmlDocument().OuterXml));
                        return result;
                    }
            }
            return null;
        }

        /// <summary>处理身份认证请求</summary>
        /// <param name="requestXml">身份认证请求Xml，REST方式</param>
        /// <returns>服务器处理响应结果</returns>
        public static IServerProcessResult ProcessIdentifyRequest(string requestXml)
        {
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));
            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessIdentifyRequest:requestXml={0}", requestXml));

            var xml = new XmlDocument();
            // External entity and DTD resolution is disabled here as well before the request is
            // parsed.
            xml.XmlResolver = null;
            xml.LoadXml(requestXml);

            var requestNode = xml.DocumentElement;
            // As in ProcessUpdateDataSource, a missing or non-numeric command attribute throws to
            // the caller.
            var cmd = (RequestCommand)Convert.ToInt32(requestNode.Attributes["command"].Value);

            // Unknown command values go to the default branch, which logs an error and returns
            // null.
            switch (cmd)
            {
                case RequestCommand.InvokeIdentifyStep:
                    {
                        // The whole request document, not just its root element, is wrapped in a
                        // ClientIdentifyRequest for RequestProcessor.
                        var request = new ClientIdentifyRequest(xml);
                        var serverProcessResult = RequestProcessor.ExecuteServerIdentifyStep(request);
                        if (serverProcessResult == null)
                        {
                            logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessIdentifyRequest:IdentifyStep, result is null");
                        }
                        else
                        {
                            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessIdentifyRequest:IdentifyStep, result={0}", serverProcessResult.ToXmlDocument().OuterXml));
                        }
                        return serverProcessResult;
                    }
                case RequestCommand.ListProviders:
                    {
                        // lang is required and must be numeric, while tag is optional and defaults
                        // to an empty string.
                        int langID = Convert.ToInt32(requestNode.Attributes["lang"].Value);
                        string tag = string.Empty;
                        if (requestNode.Attributes["tag"] != null)
                        {
                            tag = requestNode.Attributes["tag"].Value;
                        }

                        var serverProcessResult = RequestProcessor.ListAllProviders(langID, tag);
                        if (serverProcessResult == null)
                        {
                            logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessIdentifyRequest:ListProviders, result is null");
                        }
                        else
                        {
                            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessIdentifyRequest:ListProviders, result={0}", serverProcessResult.ToXmlDocument().OuterXml));
                        }
                        return serverProcessResult;
                    }
                case RequestCommand.SelectProvider:
                    {
                        int langID = Convert.ToInt32(requestNode.Attributes["lang"].Value);
                        string tag = string.Empty;
                        if (requestNode.Attributes["tag"] != null)
                        {
                            tag = requestNode.Attributes["tag"].Value;
                        }

                        // The provider attribute is required; if it is missing, reading .Value
                        // throws.
                        string provider = requestNode.Attributes["provider"].Value;

                        var serverProcessResult = RequestProcessor.SelectProvider(provider, langID, tag);
                        if (serverProcessResult == null)
                        {
                            logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessIdentifyRequest:SelectProvier, result is null");
                        }
                        else
                        {
                            logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessIdentifyRequest:SelectProvier, result={0}", serverProcessResult.ToXmlDocument().OuterXml));
                        }
                        return serverProcessResult;
                    }
                case RequestCommand.ReloadAddCode:
                    {
                        string tag = string.Empty;
                        if (requestNode.Attributes["tag"] != null)
                        {
                            tag = requestNode.Attributes["tag"].Value;
                        }

                        // addCodeType and oldCodeIndex are both required attributes.
                        var addCodeType = requestNode.Attributes["addCodeType"].Value;
                        var oldIndex = requestNode.Attributes["oldCodeIndex"].Value;

                        if (Providers.AdditionalCodeProviderList.ContainsKey(addCodeType))
                        {
                            var provider = Providers.AdditionalCodeProviderList[addCodeType];
                            // The old code at oldIndex is dropped from the provider before
                            // RequestProcessor loads a new one, so the drop happens even when
                            // reloading then returns null.
                            provider.DropAdditionalCode(oldIndex);

                            var serverProcessResult = RequestProcessor.ReloadAddCode(provider, addCodeType, tag);

                            if (serverProcessResult == null)
                            {
                                logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessIdentifyRequest:ReloadAddCode, result is null");
                            }
                            else
                            {
                                logger.WriteTraceLog(LogLevel.Trace, m => m("身份认证服务 ProcessIdentifyRequest:ReloadAddCode, result={0}", serverProcessResult.ToXmlDocument().OuterXml));
                            }
                            return serverProcessResult;
                        }
                        else
                        {
                            logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessIdentifyRequest, ReloadAddCode: invalid additional code provider type:" + addCodeType);
                            // An unknown additional-code type returns null, the same as the
                            // default branch.
                            return null;
                        }
                    }
                default:
                    {
                        logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessIdentifyRequest: invalid request");
                        return null;
                    }
            }
        }

        /// <summary>启动服务</summary>
        public static void Startup()
        {
            // The error message is reset on each call, so an empty value after Startup means no
            // failure was recorded during that run.
            StartupErrorMessage = string.Empty;

            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));

            try
            {
                logger.WriteSystemLog(LogLevel.Critical, "身份认证服务开始启动");
                string configFile = ServerConfiguration.IDServerConfigFile;
                logger.WriteSystemLog(LogLevel.Critical, m => m("身份认证服务配置文件路径：{0}", configFile));

                // A missing config file is not treated as an exception. A message is recorded,
                // ServerStarted is left unchanged, and no providers are built.
                if (System.IO.File.Exists(configFile) == true)
                {
                    _config = new ServerConfiguration(configFile);

                    logger.WriteSystemLog(LogLevel.Critical, "身份认证服务开始加载 Providers");

                    Providers = new ProviderManager(Config);

                    logger.WriteSystemLog(LogLevel.Critical, "身份认证服务 Providers 加载完毕");

                    // Users is replaced by a new table whose key comparer follows
                    // UserCodeCaseInsensitive; for example, with the setting on, "ADMIN" and
                    // "admin" reach the same entry. Each data-source provider then fills this
                    // table.
                    ServerManager.Users = new Hashtable(Config.UserCodeCaseInsensitive ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
                    foreach (var provider in Providers.DataSourceProviderList.Values)
                    {
                        provider.ProcessServerStartup(ServerManager.Users);
                    }
                    // ServerStarted is set only after every data-source provider has loaded its
                    // users; neither failure path sets it.
                    ServerManager.ServerStarted = true;

                    // The interval is TokenTimeOut minutes in milliseconds, so a value of 20 gives
                    // 1,200,000 ms, and the timer fires repeatedly. A token can therefore remain
                    // up to one interval past its own TokenTimeOut before it is removed.
                    var timer = new System.Timers.Timer(Config.TokenTimeOut * 60 * 1000) { AutoReset = true, Enabled = true };
                    timer.Elapsed += (source, e) =>
                    {
                        // Expired IDs are collected first and removed afterwards, because removing
                        // entries from a Hashtable while enumerating its Values would invalidate
                        // the enumerator.
                        var removeList = new List<string>();
                        foreach (var item in ServerManager.ActiveTokens.Values)
                        {
                            var token = item as IUserToken;
                            if (token.TokenTimeOut < DateTime.Now)
                            {
                                removeList.Add(token.TokenID);
                            }
                        }
                        removeList.ForEach(key => { ServerManager.ActiveTokens.Remove(key); });
                    };

                    logger.WriteSystemLog(LogLevel.Critical, "身份认证服务启动完成");
                }
                else
                {
                    StartupErrorMessage = string.Format("未找到服务配置文件：{0}", configFile);

                    logger.WriteSystemLog(LogLevel.Critical, m => m("身份认证服务未启动完成，未找到服务配置文件：{0}", configFile));
                }
            }
            catch (Exception ex)
            {
                // Any exception during loading is captured with its stack trace. Fields assigned
                // before the throw, such as _config or Providers, keep their new values.
                StartupErrorMessage = string.Format("发生未捕获异常：{0}\r\n{1}", ex.Message, ex.StackTrace);

                logger.WriteSystemLog(LogLevel.Critical, "身份认证服务未启动完成，发生异常");
                logger.WriteSystemLog(LogLevel.Critical, "异常信息:" + ex.Message);
                logger.WriteExceptionLog(ex, "身份认证服务未启动完成，发生异常");

                return;
            }
        }

        /// <summary>生成附加码图片数据流</summary>
        /// <param name="context">当前请求资源，需要写入数据流</param>
        public static void ProcessGetAddCodeImageStream(HttpContext context)
        {
            var logger = VALRELIOLogManager.GetLogger(typeof(ServerManager));

            // The indexer on context.Request searches the query string, form, cookies and server
            // variables, so addCodeType may arrive by any of them.
            var addCodeType = context.Request["addCodeType"];
            if (string.IsNullOrEmpty(addCodeType) == false)
            {
                if (ServerManager.Providers.AdditionalCodeProviderList.ContainsKey(addCodeType))
                {
                    logger.WriteTraceLog(LogLevel.Trace, "身份认证服务 ProcessGetAddCodeImageStream addCodeType=" + addCodeType);

                    var provider = ServerManager.Providers.AdditionalCodeProviderList[addCodeType];
                    // The provider writes the image to the context itself. On either failure path
                    // below nothing is written to the response, and only an error is logged.
                    provider.ProcessGetAddCodeImageStream(context);
                }
                else
                {
                    logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessGetAddCodeImageStream fail: invalid additional code provider type:" + addCodeType);
                    return;
                }
            }
            else
            {
                logger.WriteTraceLog(LogLevel.Error, "身份认证服务 ProcessGetAddCodeImageStream fail: addCodeType is null");
                return;
            }
        }

        #endregion

        #endregion
    }
}
