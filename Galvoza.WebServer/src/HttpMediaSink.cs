/*
 * Base for HTTP video sinks that ties one sink to a site and a connection. The constructor
 * registers the sink with the site and subscribes to the connection's close event. That event
 * leads to Dispose, which removes the sink from the site and detaches it from its source.
 * Subclasses register the minor types they accept through SetMediaDescription.
 */
using System.Collections.Generic;

using Galvoza.Core;
using Galvoza.Core.Media;

namespace Galvoza.WebServer
{
	public abstract class HttpMediaSink: BaseMedSink
	{
		protected Dictionary<MediaMinorType, MediaDescription> m_desc;
		protected MediaMajorType m_major;
		protected HttpConnection m_conn;
		protected bool m_reqPending;
		protected IMediaSource m_source;
		protected bool m_cleanUpRequired;
		private MediaSite m_site;
						
		public HttpMediaSink(MediaSite site, HttpConnection conn, bool cleanUp) :
					base(conn.ConnectionID)
		{
			m_desc = new Dictionary<MediaMinorType, MediaDescription>();
			m_major = MediaMajorType.MMT_VIDEO;
			
			m_site = site;

			m_conn = conn;
			m_cleanUpRequired = cleanUp;
			m_site.AddSink(this);
			m_conn.OnConnectionClosed +=
				new ConnectionClosedEvent(OnConnectionClosed);

			m_reqPending = true;
		}

		private void OnConnectionClosed(object sender, string connID)
		{
			try
			{
				Dispose();
			}
			catch
			{}
		}

		protected internal virtual void ReplaceConnection(HttpConnection conn)
		{
			// The old connection is unhooked and closed only when the new one has a different ID;
			// reusing the same connection only re-arms the pending request.
			if (m_conn != null && m_conn.ConnectionID != conn.ConnectionID)
			{
				m_conn.OnConnectionClosed -=
					new ConnectionClosedEvent(OnConnectionClosed);
				m_conn.Close();
				m_conn = conn;
				m_conn.OnConnectionClosed +=
					new ConnectionClosedEvent(OnConnectionClosed);
			}
			m_reqPending = true;
		}

							
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_site != null)
				{
					m_site.RemoveSink(AsIMediaSink.SinkName);
				}
				
				try
				{
					if (AsIMediaSink.Source != null)
					{
						AsIMediaSink.Source.DetachMediaSink(this);
					}
				}
				catch{}
				
			}
			base.Dispose(disposing);
		}

		public void SetMediaDescription(MediaDescription desc)
		{
			// Descriptions of any other major type are silently ignored; a repeated minor type
			// makes Dictionary.Add throw.
			if (desc.MajorType != m_major)
				return;

			m_desc.Add(desc.MinorType, desc);
		}
				
		protected override bool ImplCanHandle(MediaDescription desc)
		{
			return desc.MajorType == m_major &&
				m_desc.ContainsKey(desc.MinorType);
		}
		
		
	}
}
