/*
 * Hooks the ASP.NET application and session lifecycle events (start, begin request,
 * authentication, error, session end and application end); every handler body is empty, so the
 * framework's default handling applies to each of them.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace VideoWall.Web.Quorum
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(Object sender, EventArgs e)
        {
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
        }

        protected void Session_End(Object sender, EventArgs e)
        {
        }

        protected void Application_End(Object sender, EventArgs e)
        {
        }
    }
}
