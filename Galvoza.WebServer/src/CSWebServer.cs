using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

namespace Galvoza.WebServer
{
	/// <summary>
	/// Embedded HTTP server. Each request goes to the site whose virtual path is the longest
	/// prefix of the request path (MEDIA, ASPNET or HTML); no site or a site that declines
	/// answers 404.
	/// </summary>
	public class CSWebServer : IDisposable
	{
		#region PRIVATE MEMBERS
		private object m_lock = new object();
		private NetNode m_endPoint;
		private TcpListener m_listener;
		private int m_port;
		private List<BaseSite> m_sites = new List<BaseSite>();
		private Dictionary<string, HttpConnection> m_connections = new Dictionary<string, HttpConnection>();
		#endregion PRIVATE MEMBERS

		#region CONSTRUCTORS
		public CSWebServer(NetNode ep, string siteType, string virtPath, string physPath)
		{
			m_endPoint = ep;
			m_port = ep.Port;
			AddSite(siteType, virtPath, physPath);
		}
		#endregion CONSTRUCTORS

		#region PUBLIC PROPERTIES
		/// <summary>
		/// The bound port once started (port 0 binds any free port).
		/// </summary>
		public int Port
		{
			get { return m_port; }
		}
		#endregion PUBLIC PROPERTIES

		#region PUBLIC METHODS
		public void AddSite(string siteType, string virtPath, string physPath)
		{
			BaseSite site;
			switch(BaseSite.GetType(siteType))
			{
				case SiteType.MEDIA:
					site = new MediaSite();
					break;
				case SiteType.ASPNET:
					site = new AspNetSite(physPath);
					break;
				case SiteType.HTML:
					site = new HtmlSite(physPath);
					break;
				default:
					throw new ArgumentException("Unknown site type " + siteType);
			}
			site.VirtualPath = virtPath;

			lock(m_lock)
			{
				m_sites.Add(site);
			}
		}

		/// <summary>
		/// Binds the listener; a SocketException (port in use) goes to the caller, which may
		/// try another port.
		/// </summary>
		public void Start()
		{
			m_listener = new TcpListener(m_endPoint);
			m_listener.Start();
			m_port = ((System.Net.IPEndPoint) m_listener.LocalEndpoint).Port;

			Thread thread = new Thread(new ThreadStart(AcceptLoop));
			thread.IsBackground = true;
			thread.Name = "CSWebServer " + m_port;
			thread.Start();
		}

		public void Stop()
		{
			List<HttpConnection> connections;
			List<BaseSite> sites;
			lock(m_lock)
			{
				if(m_listener != null)
				{
					m_listener.Stop();
					m_listener = null;
				}
				connections = new List<HttpConnection>(m_connections.Values);
				sites = new List<BaseSite>(m_sites);
				m_sites.Clear();
			}

			foreach(HttpConnection conn in connections)
				conn.Close();
			foreach(BaseSite site in sites)
			{
				IDisposable disp = site as IDisposable;
				if(disp != null)
					disp.Dispose();
			}
		}

		public void Dispose()
		{
			Stop();
		}
		#endregion PUBLIC METHODS

		#region INTERNAL METHODS
		internal void RemoveConnection(HttpConnection conn)
		{
			lock(m_lock)
			{
				m_connections.Remove(conn.ConnectionID);
			}
		}

		/// <summary>
		/// Hands the request to the site with the longest matching virtual path. The path is
		/// matched lower-cased with a trailing slash, as BaseSite stores VirtualPathNormalised.
		/// </summary>
		internal void ProcessRequest(HttpRequest req)
		{
			string path = BaseSite.NormalisePath(BaseSite.TerminatePath(req.UriPath));
			BaseSite site = null;
			lock(m_lock)
			{
				foreach(BaseSite s in m_sites)
				{
					if(path.StartsWith(s.VirtualPathNormalised) &&
						(site == null || s.VirtualPathNormalised.Length > site.VirtualPathNormalised.Length))
						site = s;
				}
			}

			try
			{
				if(site == null || !site.Process(req))
					req.Connection.WriteCustomHeaders("HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n");
			}
			catch(Exception ex)
			{
				LOG.ERROR_SDK("Request {0} failed: {1}", req.RawUrl, ex.ToString());
				try
				{
					req.Connection.WriteCustomHeaders("HTTP/1.0 500 Internal Server Error\r\nContent-Length: 0\r\n\r\n");
				}
				catch{}
				req.Connection.Close();
			}
		}
		#endregion INTERNAL METHODS

		#region PRIVATE METHODS
		private void AcceptLoop()
		{
			TcpListener listener = m_listener;
			try
			{
				while(true)
				{
					Socket socket = listener.AcceptSocket();
					HttpConnection conn = new HttpConnection(this, socket);
					lock(m_lock)
					{
						m_connections.Add(conn.ConnectionID, conn);
					}
					conn.Start();
				}
			}
			catch(Exception ex)
			{
				// Stop() closes the listener, which ends the loop here.
				LOG.DEBUG_SDK("CSWebServer on port {0} stopped accepting: {1}", m_port, ex.Message);
			}
		}
		#endregion PRIVATE METHODS
	}
}
