using System;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Galvoza.WebServer
{
	internal class AspNetHost : MarshalByRefObject
	{
		// PRIVATE MEMBERS
		private EventHandler _onDomainUnload;
		private AspNetHostEvents _events;
		
		/*
		** PUBLIC METHODS
		*/
		public override object InitializeLifetimeService()
		{
			return null;
		}
		
		// CREATE NEW APP DOMAIN HOSTING THE APPLICATION
		public static AspNetHost CreateHost(string ApplicationPath, string PhysicalPath)
		{
			// CREATE APPLICATION HOST USING SYSTEM.WEB.HOSTING.APPLICATIONHOST CLASS
			AspNetHost aspHost = (AspNetHost) ApplicationHost.CreateApplicationHost(
				typeof(AspNetHost), 
				ApplicationPath, 
				PhysicalPath
				);
			
			return aspHost;
		} // END METHOD [CreateHost]
		
		public void Start(AspNetHostEvents events)
		{
			// SAVE THE AspNetHostEvents OBJECT REF USING LOCAL MEMBER VARIABLE
			_events = events;
			
			// INIT DOMAIN UNLOAD EVENT HANDLER
			_onDomainUnload = new EventHandler(this.onDomainUnload);
			
			// SUBSCRIBE TO CURRENT APPDOMAIN.DOMAINUNLOAD EVENT
			Thread.GetDomain().DomainUnload += _onDomainUnload;
		} // END METHOD [Start]
		
		public void Process(HttpRequest httpRequest)
		{
			// CREATE NEW HTTPWORKERREQUEST INSTANCE, VIZ, ASPNETWORKERREQUEST
			AspNetWorkerRequest aspNetWorkerRequest = new AspNetWorkerRequest();
			aspNetWorkerRequest.Process(httpRequest);				// PROCESS HTTP REQUEST!
		} // END METHOD [Process]
		
		public void Stop()
		{
			// FORCE THE ASP.NET RUNTIME TO UNLOAD THE CURRENT DOMAIN
			HttpRuntime.UnloadAppDomain();
		}
		
		/*
		** PRIVATE METHODS
		*/
		// CURRENT APPDOMAIN UNLOAD BRIDGE AND FORWARDING METHODS
		// ON DOMAINUNLOAD COMMUNICATE BACK TO RUNNING HTTPHOST VIA <ASPNETHOSTOBJECT> 
		// INSTANCE VIA REMOTING CHANNEL OTHERWISE HTTPHOST CAN'T RESTART CALLBACK 
		// THREADS EVER AGAIN!
		private void onDomainUnload(object sender, EventArgs e)
		{
			Thread.GetDomain().DomainUnload -= _onDomainUnload;
			this.onHostAppDomainUnload(sender, e);
		} // END METHOD [onDomainUnload]
		
		private void onHostAppDomainUnload(object sender, EventArgs e)
		{
			// ENSURE NO NULL REF BEFORE WE INVOKE REMOTE METHOD CALL
			if(_events != null)
			_events.OnHostAppDomainUnload(sender, e); // INVOKE METHOD ON REMOTE INSTANCE
		} // END METHOD [onHostAppDomainUnload]
	}
}
