using System;
using System.Text;

using Galvoza.Core;
using Galvoza.Core.Media;

namespace Galvoza.WebServer
{
	/// <summary>
	/// Sends an endless ASF video stream over one HTTP response.
	/// </summary>
	public class HttpASFMediaSink: HttpMediaSink
	{
		bool m_processing = false;
		bool m_insertHeader = true;

		public HttpASFMediaSink(MediaSite site, HttpConnection conn, bool cleanUp)
				:base(site, conn, cleanUp)
		{
			SetMediaDescription(
				new MediaDescription(MediaMajorType.MMT_VIDEO,
										MediaMinorType.ASF,
										MediaFamilyType.MFT_STANDARD,
										ProfileType.PFL_NONE));
		}
		
		protected override void ImplSendMedia(MediaPacket mPacket)
		{
			// A packet arriving while the previous one is still being written is dropped, not
			// queued.
			lock (SyncRoot)
			{
				if (m_processing)
					return;
				
				m_processing = true;
			}

			if (mPacket.ProfileInformation.Description.MajorType == MediaMajorType.MMT_VIDEO)
			{
				//Check to see if there is a request pending or if this the first one,
				//and then build a packet to send.
				StringBuilder sb = new StringBuilder();
				// Headers are written only before the first packet; later packets go out as raw
				// body bytes.
				if (m_insertHeader)
				{
					m_insertHeader = false;

					sb = new StringBuilder();
					sb.Append("HTTP/1.1 200 OK\r\n");
					sb.Append("Content-Type: video/x-ms-asf\r\n");
					sb.Append("Last-Modified: Thu, 11 Jun 2009 16:13:58 GMT\r\n");
					sb.Append("ETag: \"251eba0afeac91:0\"\r\n");
					sb.Append("Date: Thu, 11 Jun 1009 16:14:20 GMT\r\n");
					//Need to send a huge number of bytes to fool the browser into playing the
					//stream.
					sb.Append("Content-Length: 1000000000\r\n");					
					sb.Append("\r\n");

				}
				try
				{
					if (sb.Length > 0)
					{
						m_conn.WriteCustomHeaders(sb.ToString());
					}
				
					m_conn.WriteBody(mPacket.MediaData, (int) mPacket.PayloadOffset, (int) mPacket.PayLoadLength);
				}
				catch
				{
					// Any write failure ends the sink and closes the connection.
					Dispose();
				}
			}
			lock (SyncRoot)
			{
				m_processing = false;
			}
		}

		protected override void Dispose (bool disposing)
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
			base.Dispose (disposing);
		}

		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{
			switch(ctrl)
			{
				// Both STOPPED and DISCONNECT tear the sink down.
				case MediaSnkCtrl.STOPPED :
				case MediaSnkCtrl.SOURCE_SHUTDOWN :
					Dispose();
					break;
			}
		}


	}
}
