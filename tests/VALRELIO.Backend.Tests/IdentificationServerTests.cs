/*
 * Exercises the identification server end to end against the test database, driving it through
 * ServerManager as the HTTP handler would. A collection fixture seeds two users in a reserved id
 * range and starts the server once, and every test class in the "IdentificationServer" collection
 * shares that started server and its static state. The helpers build XML requests by command
 * number and turn each result into an XmlDocument. Login first selects the password provider to
 * get a captcha index, reads that captcha's answer from MemoryCache.Default, and then submits the
 * step. Tests that swap the config file or a provider instance restore it in finally, so later
 * tests still see a working server.
 */
using System;
using System.IO;
using System.Runtime.Caching;
using System.Web;
using System.Xml;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Identification.Server.Manager;
using VALRELIO.Services.Identification.Server.Provider;
using Xunit;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// The identification server started once on its own users (ids 9051xx): idt_user (password "secret")
    /// and idt_gone, a deleted user (F_STATE=1).
    /// </summary>
    public class IdentificationServerFixture : IDisposable
    {
        /// <summary>
        /// The range covers both seeded ids, and deleting first lets the insert succeed even when
        /// an earlier run ended without Dispose.
        /// </summary>
        const string Cleanup = "delete from T_ORG_USER where F_USER_ID between 905100 and 905199;";

        public IdentificationServerFixture()
        {
            // idt_gone has F_STATE 1, which startup is expected to leave out of
            // ServerManager.Users. Passwords are stored as the database's md5 of the plain text.
            TestDb.Sql(Cleanup + "insert into T_ORG_USER (F_USER_ID, F_CODE, F_NAME, F_STATE, F_PWD_MD5) values"
                + " (905101, 'idt_user', 'Id User', 0, md5('secret')), (905102, 'idt_gone', 'Id Gone', 1, md5('secret'));");
            // Startup runs after the insert so that the user list it loads contains the seeded
            // rows.
            ServerManager.Startup();
        }

        /// <summary>
        /// Removes only the seeded range; the started server and its loaded user list stay as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            TestDb.Sql(Cleanup);
        }

    }

    /// <summary>
    /// xUnit gives every class marked with this collection one shared fixture instance and runs
    /// their tests one after another, which matters because they change shared static server state.
    /// </summary>
    [CollectionDefinition("IdentificationServer")]
    public class IdentificationServerCollection : ICollectionFixture<IdentificationServerFixture>
    {
    }

    /// <summary>A login method that fills in the user code of the form it sends.</summary>
    public class PresetUserCodeProvider : IIdentifyProvider
    {
        /// <summary>
        /// The test expects the form sent to the client to carry this value while the provider's
        /// configured InputXmlNode stays unchanged.
        /// </summary>
        public void ProcessInputNodeSchema(XmlNode inputNode, string providerID, string step, string sessionID, int langID, string clientTag)
        {
            // Only nodes whose type attribute is "Text" get the preset value; the password input
            // is left alone.
            if (inputNode.Attributes["type"].Value == "Text")
            {
                ((XmlElement)inputNode).SetAttribute("value", "idt_preset");
            }
        }

        /// <summary>
        /// The tests that use this provider only select it and never submit a step, so this is not
        /// reached.
        /// </summary>
        public ServerIdentifyStepResult ProcessClientData(XmlNode clientData, string sessionID, string identifyStep, string providerType)
        {
            throw new NotSupportedException();
        }
    }

    [Collection("IdentificationServer")]
    public class IdentificationServerTests
    {
        /// <summary>
        /// Returns null when ServerManager gives no result, as for command 4 with an unknown
        /// addCodeType.
        /// </summary>
        public static XmlDocument Identify(string requestXml)
        {
            IServerProcessResult result = ServerManager.ProcessIdentifyRequest(requestXml);
            return result == null ? null : result.ToXmlDocument();
        }

        public static XmlDocument SelectPassword()
        {
            // Command 3 selects a provider; each call returns a new session and puts a new captcha
            // entry in MemoryCache.
            return Identify("<request command=\"3\" lang=\"2052\" provider=\"password\" />");
        }

        /// <summary>Submits the login step, answering the captcha of the form with the given code (null: the right one).</summary>
        public static XmlDocument Login(string userCode, string password, string addCode = null)
        {
            // Fetching a fresh form on every login gives an unused captcha index, so repeated
            // logins in one test don't share a code.
            XmlElement captcha = (XmlElement)SelectPassword().SelectSingleNode("//addCodeInput");
            string codeIndex = captcha.GetAttribute("codeIndex");
            // Without addCode, the right answer is the cached value under codeIndex, lowercased
            // before it is sent; callers pass "????" to force a wrong code.
            return Identify("<request command=\"1\" lang=\"2052\" provider=\"password\" step=\"1\"><inputs>"
                + "<input id=\"userCode\" type=\"Text\" value=\"" + userCode + "\" /><input id=\"password\" type=\"Password\" value=\"" + password + "\" />"
                + "</inputs><addCodeInputs><addCodeInput addCodeType=\"image\" codeIndex=\"" + codeIndex + "\" value=\""
                + (addCode ?? ((string)MemoryCache.Default.Get(codeIndex)).ToLower()) + "\" /></addCodeInputs></request>");
        }

        public static IServerProcessResult Validate(string ticket)
        {
            // The ticket goes in the query string under cmd=9; an empty ticket yields the "ticket
            // is null" error.
            HttpRequest request = new HttpRequest("httpRequest.ashx", "http://localhost/httpRequest.ashx", "cmd=9&ticket=" + ticket);
            // The response writes into a StringWriter, so any output stays in memory.
            return ServerManager.ProcessValidateTicket(request, new HttpResponse(new StringWriter()));
        }

        public static string TokenOf(IServerProcessResult validated)
        {
            // The answer puts tokenID in the cas namespace, and XPath can only match the prefixed
            // name once that prefix is registered with the same URI.
            XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
            ns.AddNamespace("cas", "http://www.yale.edu/tp/cas");
            // This reads the first tokenID; on a failed validation no node is found and InnerText
            // throws.
            return validated.ToXmlDocument().SelectSingleNode("//cas:tokenID", ns).InnerText;
        }

        [Fact]
        public void StartupLoadsTheConfigProvidersAndLiveUsers()
        {
            Assert.True(ServerManager.ServerStarted);
            Assert.Equal("", ServerManager.StartupErrorMessage);
            Assert.True(ServerManager.Providers.IdentifyProviderList.ContainsKey("password"));
            Assert.True(ServerManager.Users.ContainsKey("idt_user"));
            // The deleted user is absent because its F_STATE is 1, though the row exists.
            Assert.False(ServerManager.Users.ContainsKey("idt_gone"));
        }

        [Fact]
        public void StartupWithABrokenOrMissingConfigReportsIt()
        {
            // This test rewrites the real config file, so the finally block restores it and
            // restarts the server for the tests that follow.
            string configFile = ServerConfiguration.IDServerConfigFile;
            string config = File.ReadAllText(configFile);
            try
            {
                // Renaming one type reference makes loading that type fail, and the error message
                // is expected to name it.
                File.WriteAllText(configFile, config.Replace("Login.UserCodeLocator,", "Login.NoSuchLocator,"));
                ServerManager.Startup();
                Assert.Contains("Login.NoSuchLocator", ServerManager.StartupErrorMessage);

                // With the file gone, the message is expected to contain its path.
                File.Delete(configFile);
                ServerManager.Startup();
                Assert.Contains(configFile, ServerManager.StartupErrorMessage);
            }
            finally
            {
                File.WriteAllText(configFile, config);
                ServerManager.Startup();
            }
            // An empty message after the restore shows that Startup clears the previous error.
            Assert.Equal("", ServerManager.StartupErrorMessage);
        }

        [Fact]
        public void ListProvidersGivesTheLoginMethods()
        {
            // Command 2 lists the configured login methods.
            XmlDocument xml = Identify("<request command=\"2\" lang=\"2052\" />");
            Assert.Equal("True", xml.DocumentElement.GetAttribute("success"));
            Assert.Equal("用户名密码", ((XmlElement)xml.SelectSingleNode("/response/providers/provider[@id='password']")).GetAttribute("name"));
        }

        [Fact]
        public void SelectProviderGivesTheFirstStepWithItsCaptcha()
        {
            XmlDocument xml = SelectPassword();
            XmlElement inputData = (XmlElement)xml.SelectSingleNode("/response/inputData");
            Assert.Equal("1", inputData.GetAttribute("step"));
            // The step's sessionID must match the one on the response root.
            Assert.Equal(xml.DocumentElement.GetAttribute("sessionID"), inputData.GetAttribute("sessionID"));
            Assert.Equal("用户名", ((XmlElement)inputData.SelectSingleNode("inputs/input[@id='userCode']")).GetAttribute("label"));
            XmlElement captcha = (XmlElement)inputData.SelectSingleNode("addCodeInputs/addCodeInput[@addCodeType='image']");
            Assert.NotNull(MemoryCache.Default.Get(captcha.GetAttribute("codeIndex")));
            Assert.Equal(0x89, Convert.FromBase64String(captcha.GetAttribute("imageBase64"))[0]);

            XmlDocument unknown = Identify("<request command=\"3\" lang=\"2052\" provider=\"idt_none\" />");
            Assert.Equal("False", unknown.DocumentElement.GetAttribute("success"));
        }

        [Fact]
        public void SelectProviderSendsTheInputsAsTheProviderPreparesThem()
        {
            // The ProviderObject is shared by the whole server, so the original instance goes back
            // in finally.
            ProviderObject provider = ServerManager.Providers.IdentifyProviderList["password"];
            IIdentifyProvider password = provider.IdentifyProviderInstance;
            provider.IdentifyProviderInstance = new PresetUserCodeProvider();
            try
            {
                Assert.Equal("idt_preset", ((XmlElement)SelectPassword().SelectSingleNode("//input[@id='userCode']")).GetAttribute("value"));
                Assert.Equal("", ((XmlElement)provider.InputXmlNode.SelectSingleNode("step/inputs/input[@id='userCode']")).GetAttribute("value"));
            }
            finally
            {
                provider.IdentifyProviderInstance = password;
            }
        }

        [Fact]
        public void InvokeIdentifyStepGivesATicketForTheRightPasswordAndCaptcha()
        {
            XmlDocument xml = Login("idt_user", "secret");
            Assert.Equal("True", xml.DocumentElement.GetAttribute("finished"));
            Assert.True(ServerManager.ActiveTickets.ContainsKey(xml.DocumentElement.GetAttribute("ticket")));
            // Logging in with different letter case also finishes, so user codes are matched
            // without regard to case.
            Assert.Equal("True", Login("IDT_User", "secret").DocumentElement.GetAttribute("finished"));
        }

        [Fact]
        public void InvokeIdentifyStepRefusesAWrongPasswordCaptchaOrUser()
        {
            Assert.Equal("000005$PASSWORD_FAILURE", Login("idt_user", "wrong").DocumentElement.GetAttribute("errorCode"));
            // A wrong password and a deleted user get the same error code.
            Assert.Equal("000005$PASSWORD_FAILURE", Login("idt_gone", "secret").DocumentElement.GetAttribute("errorCode"));
            XmlDocument xml = Login("idt_user", "secret", "????");
            Assert.Equal("False", xml.DocumentElement.GetAttribute("success"));
            Assert.Equal("验证码错误", xml.DocumentElement.GetAttribute("errorMessage"));
            // A wrong captcha fails before any ticket is issued.
            Assert.Equal("", xml.DocumentElement.GetAttribute("ticket"));
        }

        [Fact]
        public void ReloadAddCodeDropsTheOldCodeAndServesTheNewImage()
        {
            string oldIndex = ((XmlElement)SelectPassword().SelectSingleNode("//addCodeInput")).GetAttribute("codeIndex");
            XmlDocument xml = Identify("<request command=\"4\" addCodeType=\"image\" oldCodeIndex=\"" + oldIndex + "\" />");
            string newIndex = ((XmlElement)xml.SelectSingleNode("/response/addCode")).GetAttribute("codeIndex");
            // Command 4 drops the old captcha from the cache and stores a new one under a new
            // index.
            Assert.False(MemoryCache.Default.Contains(oldIndex));
            Assert.True(MemoryCache.Default.Contains(newIndex));
            Assert.Null(Identify("<request command=\"4\" addCodeType=\"idt_none\" oldCodeIndex=\"\" />"));

            HttpResponse response = new HttpResponse(new StringWriter());
            // cmd=8 serves the captcha image for a cached index as PNG.
            ServerManager.ProcessGetAddCodeImageStream(new HttpContext(new HttpRequest("httpRequest.ashx", "http://localhost/httpRequest.ashx",
                "cmd=8&addCodeType=image&codeIndex=" + newIndex), response));
            Assert.Equal("image/png", response.ContentType);
            response = new HttpResponse(new StringWriter());
            ServerManager.ProcessGetAddCodeImageStream(new HttpContext(new HttpRequest("httpRequest.ashx", "http://localhost/httpRequest.ashx",
                "cmd=8&addCodeType=image&codeIndex=" + oldIndex), response));
            // The dropped index is answered with 404 instead of an image.
            Assert.Equal(404, response.StatusCode);
        }

        [Fact]
        public void ValidateTicketOnceGivesTheCas20AnswerAndAToken()
        {
            string ticket = Login("idt_user", "secret").DocumentElement.GetAttribute("ticket");
            IServerProcessResult validated = Validate(ticket);
            Assert.True(validated.Success);
            Assert.Contains("<cas:user>idt_user</cas:user>", validated.XML);
            Assert.True(ServerManager.ActiveTokens.ContainsKey(TokenOf(validated)));

            // A ticket is good for one validation only, and an unknown ticket fails as well.
            Assert.False(Validate(ticket).Success);
            Assert.False(Validate("T-idt_unknown").Success);
            // The cast gives access to ErrorMessage, which IServerProcessResult doesn't expose.
            Assert.Equal("ticket is null", ((ServerIdentifyStepResult)Validate("")).ErrorMessage);
        }

        [Fact]
        public void LoginFormRendersAsHtml()
        {
            ProviderObject provider = ServerManager.Providers.IdentifyProviderList["password"];
            // "1" is the step whose inputs are rendered.
            string inputs = IDServerXmlConfigToHtml.GetTextBoxByInputXmlNode(provider.InputXmlNode, "1");
            Assert.Contains("userName='userCode'", inputs);
            Assert.Contains("<input type=\"Password\" id=\"password\"", inputs);
            string addCode = IDServerXmlConfigToHtml.GetAddCodeByAddCodeXmlNode(provider.AddCodeXmlNode, "1");
            const string link = "httpRequest.ashx?cmd=8&addCodeType=image&codeIndex=";
            // The codeIndex runs from the end of the image link to the next single quote;
            // rendering the captcha is expected to have cached a new code under it.
            int start = addCode.IndexOf(link) + link.Length;
            Assert.True(MemoryCache.Default.Contains(addCode.Substring(start, addCode.IndexOf('\'', start) - start)));
        }
    }
}
