using System;

namespace Galvoza.WebServer
{
	/// <summary>
	/// Hosts an ASP.NET application from a physical folder in its own AppDomain, created on the
	/// first request and again after the runtime unloads it.
	/// </summary>
	public class AspNetSite : BaseSite, IDisposable
	{
		private object m_lock = new object();
		private string m_physPath;
		private AspNetHost m_host;

		public AspNetSite(string physPath) : base(SiteType.ASPNET)
		{
			m_physPath = physPath;
		}

		public override bool Process(HttpRequest req)
		{
			AspNetHost host;
			lock(m_lock)
			{
				if(m_host == null)
				{
					AspNetHostEvents events = new AspNetHostEvents();
					events.HostAppDomainUnload += new EventHandler(OnHostAppDomainUnload);
					m_host = AspNetHost.CreateHost(VirtualPath, m_physPath);
					m_host.Start(events);
				}
				host = m_host;
			}

			host.Process(req);
			return true;
		}

		public void Dispose()
		{
			lock(m_lock)
			{
				if(m_host != null)
				{
					try
					{
						m_host.Stop();
					}
					catch{}
					m_host = null;
				}
			}
		}

		private void OnHostAppDomainUnload(object sender, EventArgs e)
		{
			lock(m_lock)
			{
				m_host = null;
			}
		}
	}
}
