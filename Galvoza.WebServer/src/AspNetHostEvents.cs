using System;

namespace Galvoza.WebServer
{
	internal class AspNetHostEvents : MarshalByRefObject
	{
		public event EventHandler HostAppDomainUnload; // EVENT BRIDGE
		
		public override object InitializeLifetimeService()
		{
			return null; // INFINITE LIFETIME IN THIS CASE
		}
		
		/*
		** PUBLIC METHODS
		*/
		// FORWARD APP DOMAIN RESTART REQUEST TO HTTPHOSTMANAGER
		public void OnHostAppDomainUnload(object sender, EventArgs e)
		{
			if(HostAppDomainUnload != null)
			{
				HostAppDomainUnload(sender, e);
			}
		} // END METHOD [OnHostAppDomainUnload]
	}
}
