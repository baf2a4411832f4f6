using System;
using System.Text;

using Galvoza.Core;
using Galvoza.Core.Media;

namespace Galvoza.WebServer
{
	/// <summary>
	/// Answers each request with a single JPEG still taken from the next video frame.
	/// </summary>
	public class HttpJPEGMediaSink : HttpMediaSink
	{
		bool m_processing = false;
		
		public HttpJPEGMediaSink(MediaSite site, HttpConnection conn, bool cleanUp)
				: base(site, conn, cleanUp)
		{
			SetMediaDescription(
				new MediaDescription(MediaMajorType.MMT_VIDEO,
										MediaMinorType.MMT_VIDEO_MJPEG,
										MediaFamilyType.MFT_STANDARD,
										ProfileType.PFL_NONE));
		}

		protected override void ImplSendMedia(MediaPacket mPacket)
		{
			lock (SyncRoot)
			{
				//Allow only one send at a time.
				if (! m_reqPending || m_processing)
					return;
				
				//Keep the request pending until a video buffer arrives.
				if (mPacket.ProfileInformation.Description.MajorType != MediaMajorType.MMT_VIDEO)
					return;

				m_processing = true;
				// The request counts as served once a video packet is about to be written.
				m_reqPending = false;
			}

			//If the request has been pending
			//AND we have media
			//THEN
			//  wake send the media
			if (mPacket.ProfileInformation.Description.MajorType == MediaMajorType.MMT_VIDEO)
			{
				//Check to see if there is a request pending or if this the first one,
				//and then build a packet to send.
				StringBuilder sb = new StringBuilder();
				sb = new StringBuilder();
				sb.Append("HTTP/1.0 200 OK\r\n");
				sb.Append("Cache-Control: no-cache\r\n");
				sb.Append("Pragma: no-cache\r\n");
				sb.Append("Expires: Thu, 01 Dec 1964 16:00 GMT\r\n");
				// Keep-Alive plus an exact Content-Length lets the client send its next request on
				// the same connection.
				sb.Append("Connection: Keep-Alive\r\n");
				sb.Append("Content-Type: image/jpeg\r\n");
				sb.Append("Content-Length: ");
				sb.Append(mPacket.PayLoadLength.ToString());
				sb.Append("\r\n\r\n");

				try
				{
					m_conn.WriteCustomHeaders(sb.ToString());

					m_conn.WriteBody(mPacket.MediaData, (int) mPacket.PayloadOffset, (int) mPacket.PayLoadLength);
				}
				catch
				{
					// A failed write disposes the sink, closing the connection.
					Dispose();
				}
			}

			lock (SyncRoot)
			{
				m_processing = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (m_conn != null)
					{
						m_conn.Close();
					}
				}
				catch{}
				finally
				{
					m_conn = null;
				}
			}
			base.Dispose(disposing);
		}

		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{
			switch(ctrl)
			{
				case MediaSnkCtrl.STOPPED :
				case MediaSnkCtrl.SOURCE_SHUTDOWN :
					Dispose();
					break;
			}
		}
	}
}
