/*
 * On application start, calls VALRELIORuntime.Start, ServerManager.Startup and
 * StorageTokenManager.LoadTokens in that order; on application end, saves the tokens with
 * StorageTokenManager.SaveTokens.
 */
using System;
using System.Web;
using VALRELIO.Runtime.Core;
using VALRELIO.Services.Identification.Server.Manager;

namespace VALRELIO.Backend.Web
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            VALRELIORuntime.Start();
            ServerManager.Startup();
            StorageTokenManager.LoadTokens();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            StorageTokenManager.SaveTokens();
        }
    }
}
