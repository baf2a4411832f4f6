// Test helper: stands in for an IP camera's HTTP server on 127.0.0.1 (picked port): JPEG snapshot pull,
// multipart (MJPEG) push and canned CGI replies per path; records every request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DraviVexSuite.Tests.Fakes
{
	public sealed class FakeHttpCamera : FakeServer
	{
		private readonly Dictionary<string, Action<Stream>> m_routes = new Dictionary<string, Action<Stream>>(StringComparer.OrdinalIgnoreCase);
		private readonly string m_strAuth;
		private int m_nPartsSent;

		/// <summary>Answers every request; credentials are only recorded.</summary>
		public FakeHttpCamera() : this(null, null)
		{
		}

		/// <summary>Requests without Basic strUser:strPassword get 401 with a Basic challenge.</summary>
		public FakeHttpCamera(string strUser, string strPassword)
		{
			if (strUser != null)
				m_strAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(strUser + ":" + strPassword));
		}

		/// <summary>Closes each connection after its first reply, as HTTP/1.0 servers do.</summary>
		public bool CloseAfterReply { get; set; }

		/// <summary>Push parts sent so far, over all connections.</summary>
		public int PartsSent { get { return m_nPartsSent; } }

		/// <summary>
		/// A canned reply. A request is matched on path and query, then on the path alone; no match gets 404.
		/// astrHeaders are extra "Name: value" lines.
		/// </summary>
		public void AddBody(string strPath, byte[] abBody, string strContentType, int nStatus = 200, params string[] astrHeaders)
		{
			Route(strPath, stream => Write(stream, "HTTP/1.1 " + nStatus + (nStatus == 200 ? " OK" : " Status"), strContentType, abBody, astrHeaders));
		}

		/// <summary>A canned text reply, e.g. for a PTZ or parameter CGI.</summary>
		public void AddText(string strPath, string strBody, string strContentType = "text/plain", int nStatus = 200, params string[] astrHeaders)
		{
			AddBody(strPath, Encoding.ASCII.GetBytes(strBody), strContentType, nStatus, astrHeaders);
		}

		/// <summary>A snapshot (pull): 200, image/jpeg, Content-Length; TestMedia.Jpeg by default.</summary>
		public void AddJpeg(string strPath, byte[] abJpeg = null)
		{
			AddBody(strPath, abJpeg ?? TestMedia.Jpeg, "image/jpeg");
		}

		/// <summary>An MJPEG push of nFrames JPEG parts (0 = until the client leaves or Dispose).</summary>
		public void AddMjpeg(string strPath, int nFrames = 0, int nIntervalMs = 40, byte[] abJpeg = null)
		{
			byte[] ab = abJpeg ?? TestMedia.Jpeg;
			AddPush(strPath, n => (ab, "image/jpeg", null), nFrames, nIntervalMs);
		}

		/// <summary>
		/// A multipart/x-mixed-replace push: part n is fnPart(n), nFrames parts (0 = endless) nIntervalMs
		/// apart, astrHeaders added to the response head. Each part is "--boundary", Content-Type,
		/// Content-Length, the part's headers (or null), a blank line, the body and CRLF. The connection
		/// stays open after the last part until the client closes it.
		/// </summary>
		public void AddPush(string strPath, Func<int, (byte[] body, string contentType, string[] headers)> fnPart, int nFrames = 0,
			int nIntervalMs = 40, string strBoundary = "myboundary", params string[] astrHeaders)
		{
			Route(strPath, stream =>
			{
				Write(stream, "HTTP/1.1 200 OK", "multipart/x-mixed-replace; boundary=" + strBoundary, null, astrHeaders);
				for (int n = 0; !m_fStopped && (nFrames <= 0 || n < nFrames); n++)
				{
					if (n > 0)
						Thread.Sleep(nIntervalMs);
					(byte[] body, string contentType, string[] headers) = fnPart(n);
					Write(stream, "--" + strBoundary, contentType, body, headers);
					stream.Write(new byte[] { 13, 10 }, 0, 2);
					Interlocked.Increment(ref m_nPartsSent);
				}
				while (!m_fStopped && stream.ReadByte() >= 0)
				{
				}
			});
		}

		private void Route(string strPath, Action<Stream> reply)
		{
			lock (m_routes)
			{
				m_routes[strPath] = reply;
			}
		}

		protected override void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			FakeRequest req;
			while (!m_fStopped && (req = FakeRequest.Read(stream)) != null)
			{
				Record(req);
				Action<Stream> reply;
				lock (m_routes)
				{
					if (!m_routes.TryGetValue(req.Path, out reply))
						m_routes.TryGetValue(req.Path.Split('?')[0], out reply);
				}
				if (m_strAuth != null && req.Header("Authorization") != m_strAuth)
					Write(stream, "HTTP/1.1 401 Unauthorized", "text/plain", new byte[0], "WWW-Authenticate: Basic realm=\"camera\"");
				else if (reply == null)
					Write(stream, "HTTP/1.1 404 Not Found", "text/plain", new byte[0]);
				else
					reply(stream);
				if (CloseAfterReply)
					break;
			}
		}

		/// <summary>A head (first line, Content-Type, Content-Length unless abBody is null, extra headers) and the body.</summary>
		private static void Write(Stream stream, string strFirst, string strContentType, byte[] abBody, params string[] astrHeaders)
		{
			StringBuilder head = new StringBuilder(strFirst + "\r\nContent-Type: " + strContentType + "\r\n");
			if (abBody != null)
				head.Append("Content-Length: " + abBody.Length + "\r\n");
			foreach (string strHeader in astrHeaders ?? new string[0])
			{
				head.Append(strHeader + "\r\n");
			}
			byte[] abHead = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
			stream.Write(abHead, 0, abHead.Length);
			if (abBody != null)
				stream.Write(abBody, 0, abBody.Length);
		}
	}
}
