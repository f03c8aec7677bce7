using System;
using System.Web;
using VALRELIO.Runtime.Core;

namespace VALRELIO.Backend.Web
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            VALRELIORuntime.Start();
        }
    }
}
