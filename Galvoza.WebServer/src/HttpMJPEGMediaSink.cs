/*
 * Streams video packets to one HTTP client as a multipart/x-mixed-replace response, each packet
 * sent as a JPEG part. The first video packet also sends the response headers; each video packet
 * is then framed by BuildBoundaryHeader and written, and a write failure disposes the sink.
 * Dispose writes a closing boundary before closing the connection, and the STOPPED and
 * SOURCE_SHUTDOWN controls both lead there.
 */
using System;
using System.Text;

using Galvoza.Core;
using Galvoza.Core.Media;

namespace Galvoza.WebServer
{
	public class HttpMJPEGMediaSink : HttpMediaSink
	{
		const string BOUNDARY = "galvozajpegstream";
		bool m_processing = false;
		bool m_insertHeader = true;

		public HttpMJPEGMediaSink(MediaSite site, HttpConnection conn, bool cleanUp)
			:base(site, conn, cleanUp)
		{
			SetMediaDescription(
				new MediaDescription(MediaMajorType.MMT_VIDEO,
										MediaMinorType.MMT_VIDEO_MJPEG,
										MediaFamilyType.MFT_STANDARD,
										ProfileType.PFL_NONE));
		}

		/// <summary>
		/// A packet that arrives while another send is in progress is dropped, not queued, and
		/// packets of any other major type are skipped.
		/// </summary>
		protected override void ImplSendMedia(MediaPacket mPacket)
		{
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
				if (m_insertHeader)
				{
					m_insertHeader = false;

					sb = new StringBuilder();
					sb.Append("HTTP/1.0 200 OK\r\n");
					sb.Append("Cache-Control: no-cache\r\n");
					sb.Append("Pragma: no-cache\r\n");
					sb.Append("Expires: Thu, 01 Dec 1964 16:00 GMT\r\n");
					sb.Append("Content-Type: multipart/x-mixed-replace; boundary=\"");
					sb.Append(HttpMJPEGMediaSink.BOUNDARY);
					sb.Append("\"\r\n");
				}

				// On the first packet this appends to the header builder, so the boundary's
				// leading CRLF ends the header block; a 5000-byte frame adds the boundary line,
				// the Content-Type line and "Content-Length: 5000".
				BuildBoundaryHeader(sb, mPacket.PayLoadLength, false);
				
				try
				{
					m_conn.WriteCustomHeaders(sb.ToString());

					m_conn.WriteBody(mPacket.MediaData, (int) mPacket.PayloadOffset, (int) mPacket.PayLoadLength);
				}
				catch
				{
					Dispose();
				}
			}

			// Cleared even after a skipped packet or a failed write, so later packets are not
			// blocked.
			lock (SyncRoot)
			{
				m_processing = false;
			}
		}

		void BuildBoundaryHeader(StringBuilder sb, uint length, bool terminate)
		{
			sb.Append("\r\n--");
			sb.Append(HttpMJPEGMediaSink.BOUNDARY);
			if (terminate)
			{
				// The trailing "--" after the boundary marks the last part of the multipart
				// stream.
				sb.Append("--");
			}
			sb.Append("\r\nContent-Type: image/jpeg\r\n");
			sb.Append("Content-Length: ");
			sb.Append(length.ToString());

			sb.Append("\r\n\r\n");

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (m_conn != null)
					{
						StringBuilder sb = new StringBuilder();
						BuildBoundaryHeader(sb, 0, true);
						
						m_conn.WriteCustomHeaders(sb.ToString());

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
