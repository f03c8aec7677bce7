/*
 * Exercises the identification server's single sign-on and token endpoints through static
 * ServerManager calls, building an HttpContext by hand for the SSO path and parsing each XML reply
 * into its root element. Each token comes from a fresh login of idt_user through the
 * IdentificationServerTests helpers. ServerManager.ActiveTokens, ActiveTickets and the provider
 * list are process-wide state, so tests that add tokens, disable a provider or rewrite the config
 * remove or restore them before returning.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Xml;
using VALRELIO.Services.Identification.Server.Identify;
using VALRELIO.Services.Identification.Server.Manager;
using VALRELIO.Services.Identification.User;
using Xunit;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// Being in the IdentificationServer collection makes xUnit run this class one test at a time
    /// with the other classes of that collection, which share the static ServerManager state.
    /// </summary>
    [Collection("IdentificationServer")]
    public class IdentificationSsoTests
    {
        /// <summary>
        /// Logs in, validates the returned ticket and takes the token from that reply, so each call
        /// gives the test a new token instead of one reused across tests.
        /// </summary>
        static string NewToken()
        {
            string ticket = IdentificationServerTests.Login("idt_user", "secret").DocumentElement.GetAttribute("ticket");
            return IdentificationServerTests.TokenOf(IdentificationServerTests.Validate(ticket));
        }

        static IServerProcessResult Sso(string query, StringWriter output)
        {
            return Sso(query, new HttpResponse(output));
        }

        static IServerProcessResult Sso(string query, HttpResponse response)
        {
            // Every request starts with cmd=10 ahead of the test's own parameters, and its host is
            // localhost, the host that redirects are limited to in the redirect test.
            HttpContext context = new HttpContext(new HttpRequest("httpRequest.ashx", "http://localhost/httpRequest.ashx", "cmd=10&" + query), response);
            return ServerManager.ProcessSSORequest(context.Request, response);
        }

        /// <summary>
        /// Returns where the handler redirected, or null when it set no redirect; the service URL
        /// is encoded so its own query string stays inside one parameter.
        /// </summary>
        static string SsoRedirect(string service)
        {
            HttpResponse response = new HttpResponse(new StringWriter());
            Sso("sso=1&ssoProvider=TokenSSO&token=" + NewToken() + "&service=" + HttpUtility.UrlEncode(service), response);
            return response.RedirectLocation;
        }

        static XmlElement Response(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Builds a token that lives only in memory and expires the given number of minutes from
        /// now; -1 gives a token that is already expired.
        /// </summary>
        static UserToken ExpiringToken(string tokenID, int minutes)
        {
            return new UserToken() { TokenID = tokenID, UserCode = "idt_user", TokenTimeOut = DateTime.Now.AddMinutes(minutes) };
        }

        [Fact]
        public void TokenSsoGivesATicketForAValidToken()
        {
            StringWriter output = new StringWriter();
            IServerProcessResult result = Sso("sso=1&ssoProvider=TokenSSO&token=" + NewToken(), output);
            Assert.True(result.Success);
            // A successful token SSO registers the ticket in ActiveTickets and also writes the
            // same ticket to the response body.
            Assert.True(ServerManager.ActiveTickets.ContainsKey(result.TicketString));
            Assert.Equal(result.TicketString, Response(output.ToString()).GetAttribute("ticket"));

            // An unknown token gives a result with Success false, not the null that the refused
            // cases in the next test give.
            Assert.False(Sso("sso=1&ssoProvider=TokenSSO&token=idt_unknown", new StringWriter()).Success);
        }

        [Fact]
        public void SsoRedirectsWithTheTicketOnlyToAServiceOnTheServersHost()
        {
            // The service already has a query string, so the ticket is appended with an ampersand,
            // and its value begins with T-.
            Assert.StartsWith("http://localhost/app?x=1&ticket=T-", SsoRedirect("http://localhost/app?x=1"));
            // A service on another host than the request's gets no redirect at all, so
            // RedirectLocation stays null.
            Assert.Null(SsoRedirect("http://idt.example/app"));
        }

        [Fact]
        public void SsoGivesNoTicketThroughAMissingOrDisabledProviderOrAnAdminLoginItDoesNotAllow()
        {
            string token = NewToken();
            // An unknown provider, an admin login and a disabled provider all give null rather
            // than a failed result, so callers must check for null before reading Success.
            Assert.Null(Sso("sso=1&ssoProvider=idt_none&token=" + token, new StringWriter()));
            Assert.Null(Sso("admin=1&sso=1&ssoProvider=TokenSSO&token=" + token, new StringWriter()));
            // Enable is changed on the shared provider object; the finally block sets it back even
            // if the assertion fails, so later tests still find TokenSSO enabled.
            SSOProviderObject provider = ServerManager.Providers.SSOProviderList["TokenSSO"];
            provider.Enable = false;
            try
            {
                Assert.Null(Sso("sso=1&ssoProvider=TokenSSO&token=" + token, new StringWriter()));
            }
            finally
            {
                provider.Enable = true;
            }
        }

        [Fact]
        public void UpdateTokenTimeOutSetsAKnownTokensTimeOutFromNow()
        {
            string token = NewToken();
            // Taking now before the call and DateTime.Now after it bounds the new timeout: with 30
            // minutes it must lie between now+30 and the end of the call+30.
            DateTime now = DateTime.Now;
            Assert.Equal("True", Response(ServerManager.ProcessUpdateTokenTimeOut(token, 30)).GetAttribute("success"));
            Assert.InRange(((IUserToken)ServerManager.ActiveTokens[token]).TokenTimeOut, now.AddMinutes(30), DateTime.Now.AddMinutes(30));
            // An unknown token gives an error reply with errorCode 404 instead of throwing.
            Assert.Equal("404", Response(ServerManager.ProcessUpdateTokenTimeOut("idt_unknown", 30)).GetAttribute("errorCode"));
        }

        [Fact]
        public void TempCredentialIsIssuedForATokenAndRedeemedOnce()
        {
            string tempCredential;
            IUserToken userToken;
            XmlElement issued = Response(ServerManager.ProcessGetTempCredentialByToken(NewToken(), out tempCredential));
            Assert.Equal(tempCredential, issued.GetAttribute("TempCredential"));

            XmlElement redeemed = Response(ServerManager.ProcessGetTokenByTempCredential(tempCredential, out userToken));
            Assert.Equal("idt_user", redeemed.GetAttribute("UserCode"));
            Assert.Equal("905101", userToken.UserID);
            // Redeeming the same credential again gives success False, so each credential works
            // for one exchange only.
            Assert.Equal("False", Response(ServerManager.ProcessGetTokenByTempCredential(tempCredential, out userToken)).GetAttribute("success"));
            Assert.Equal("404", Response(ServerManager.ProcessGetTempCredentialByToken("idt_unknown", out tempCredential)).GetAttribute("errorCode"));
            // An empty token gives a null reply, while an unknown token gives an error document
            // with 404.
            Assert.Null(ServerManager.ProcessGetTempCredentialByToken("", out tempCredential));
        }

        [Fact]
        public void TokenToSsoParamGivesTheParametersOfATokenSsoLogin()
        {
            string token = NewToken();
            // An empty provider name still yields parameters, and they work unchanged as the query
            // of a token SSO request.
            string parameters = Response(ServerManager.ProcessTokenToSSOParam("", token)).GetAttribute("parameters");
            Assert.True(Sso(parameters, new StringWriter()).Success);
            Assert.Equal("404", Response(ServerManager.ProcessTokenToSSOParam("TokenSSO", "idt_unknown")).GetAttribute("errorCode"));
            // An unknown provider is reported by message (the SSO provider does not exist), an
            // unknown token by errorCode 404.
            Assert.Equal("单点登录的provider不存在", Response(ServerManager.ProcessTokenToSSOParam("idt_none", token)).GetAttribute("errorMessage"));
        }

        [Fact]
        public void PushedUserChangesDecideWhoCanSignIn()
        {
            // The same UserData row is pushed under different user codes through the {0}
            // placeholder, keeping UserID and password hash fixed.
            string user = "<ArrayOfUserData><UserData><UserID>905111</UserID><UserCode>{0}</UserCode><UserName>Pushed</UserName>"
                + "<PwdMD5>5ebe2294ecd0e0f08eab7690d2a6ee69</PwdMD5></UserData></ArrayOfUserData>";
            Assert.True(ServerManager.ProcessUpdateDataSource("<request command=\"7\">" + string.Format(user, "idt_pushed") + "</request>").Success);
            Assert.Equal("True", IdentificationServerTests.Login("idt_pushed", "secret").DocumentElement.GetAttribute("success"));

            // Command 5 with the same UserID and a new code updates the user in place: the old
            // code stops logging in and the new one works.
            Assert.True(ServerManager.ProcessUpdateDataSource("<request command=\"5\">" + string.Format(user, "idt_renamed") + "</request>").Success);
            Assert.Equal("False", IdentificationServerTests.Login("idt_pushed", "secret").DocumentElement.GetAttribute("success"));
            Assert.Equal("True", IdentificationServerTests.Login("idt_renamed", "secret").DocumentElement.GetAttribute("success"));

            // Command 6 takes a comma-separated list of codes to remove; the unknown idt_none in
            // the list does not make the request fail.
            Assert.True(ServerManager.ProcessUpdateDataSource("<request command=\"6\">idt_renamed,idt_none</request>").Success);
            Assert.Equal("False", IdentificationServerTests.Login("idt_renamed", "secret").DocumentElement.GetAttribute("success"));
            // A command 7 body that is not user XML makes the request fail instead of succeeding
            // with nothing added.
            Assert.False(ServerManager.ProcessUpdateDataSource("<request command=\"7\">idt_not_users</request>").Success);
        }

        [Fact]
        public void SavedTokensComeBackAtTheNextStartUnlessExpired()
        {
            ServerManager.ActiveTokens["idt_live"] = ExpiringToken("idt_live", 10);
            ServerManager.ActiveTokens["idt_expired"] = ExpiringToken("idt_expired", -1);
            StorageTokenManager.SaveTokens();
            // The tokens are dropped from memory after the save, so whatever LoadTokens brings
            // back must come from storage.
            ServerManager.ActiveTokens.Remove("idt_live");
            ServerManager.ActiveTokens.Remove("idt_expired");

            StorageTokenManager.LoadTokens();
            Assert.Equal("idt_user", ((IUserToken)ServerManager.ActiveTokens["idt_live"]).UserCode);
            // Only the token whose timeout is still ahead is restored; the expired one stays out.
            Assert.False(ServerManager.ActiveTokens.ContainsKey("idt_expired"));
            ServerManager.ActiveTokens.Remove("idt_live");
        }

        [Fact]
        public void TheTimerDropsExpiredTokens()
        {
            // The original config text is kept so the finally block can write it back and restart
            // with it, whatever the assertions do.
            string configFile = ServerConfiguration.IDServerConfigFile;
            string config = File.ReadAllText(configFile);
            try
            {
                // Startup runs after the rewrite so the server uses the lowered tokenTimeOut; the
                // test then relies on the expiry timer having run within the 62-second sleep.
                File.WriteAllText(configFile, config.Replace("tokenTimeOut=\"120\"", "tokenTimeOut=\"1\""));
                ServerManager.Startup();
                ServerManager.ActiveTokens["idt_live"] = ExpiringToken("idt_live", 10);
                ServerManager.ActiveTokens["idt_expired"] = ExpiringToken("idt_expired", -1);

                Thread.Sleep(TimeSpan.FromSeconds(62));
                Assert.False(ServerManager.ActiveTokens.ContainsKey("idt_expired"));
                Assert.True(ServerManager.ActiveTokens.ContainsKey("idt_live"));
                ServerManager.ActiveTokens.Remove("idt_live");
            }
            finally
            {
                File.WriteAllText(configFile, config);
                // Restarting after the file is restored gives later tests the original timeout
                // again.
                ServerManager.Startup();
            }
        }
    }
}
