using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// HttpClientSession.GetResponse against a camera-like HTTP server on 127.0.0.1: Basic
	/// credentials up front, and the Digest challenge answered on a new connection; and the
	/// parts of a server push.
	/// </summary>
	public class HttpClientSessionTests
	{
		/// <summary>
		/// Answers each request with Respond(request head); one request per connection.
		/// </summary>
		private sealed class Camera : IDisposable
		{
			private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly Thread m_thread;
			public readonly List<string> Requests = new List<string>();
			public Func<string, string> Respond;

			public Camera()
			{
				m_listener.Start();
				m_thread = new Thread(Serve);
				m_thread.IsBackground = true;
				m_thread.Start();
			}

			public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

			private void Serve()
			{
				try
				{
					for (int n = 0; n < 10; n++)
					{
						using (TcpClient client = m_listener.AcceptTcpClient())
						{
							client.ReceiveTimeout = 5000;
							NetworkStream stream = client.GetStream();
							StringBuilder head = new StringBuilder();
							while (!head.ToString().EndsWith("\r\n\r\n"))
							{
								int b = stream.ReadByte();
								if (b < 0)
									break;
								head.Append((char)b);
							}
							lock (Requests)
							{
								Requests.Add(head.ToString());
							}
							byte[] abRsp = Encoding.ASCII.GetBytes(Respond(head.ToString()));
							stream.Write(abRsp, 0, abRsp.Length);
							stream.Flush();
							// The client closes first (after a 401 it reconnects), as cameras that
							// keep the connection alive see it.
							while (stream.ReadByte() >= 0)
							{
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}

			public void Dispose()
			{
				m_listener.Stop();
			}
		}

		private static string Header(string strHead, string strName)
		{
			foreach (string strLine in strHead.Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				if (strLine.StartsWith(strName + ": "))
					return strLine.Substring(strName.Length + 2);
			}
			return null;
		}

		private static string Md5(string str)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(str))).Replace("-", "").ToLower();
			}
		}

		/// <summary>
		/// Answers one request with the given writes, 100 ms apart, then closes the connection.
		/// </summary>
		private static TcpListener Serve(params string[] writes)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Thread thread = new Thread(() =>
			{
				try
				{
					using (TcpClient client = listener.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						string strHead = "";
						while (!strHead.EndsWith("\r\n\r\n"))
						{
							int b = stream.ReadByte();
							if (b < 0)
								break;
							strHead += (char)b;
						}
						foreach (string strWrite in writes)
						{
							byte[] ab = Encoding.ASCII.GetBytes(strWrite);
							stream.Write(ab, 0, ab.Length);
							stream.Flush();
							Thread.Sleep(100);
						}
					}
				}
				catch (Exception)
				{
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return listener;
		}

		private static string Param(string strAuth, string strName)
		{
			int n = strAuth.IndexOf(strName + "=\"");
			if (n < 0)
				return null;
			n += strName.Length + 2;
			return strAuth.Substring(n, strAuth.IndexOf('"', n) - n);
		}

		[Fact]
		public void BasicCredentialsSentWithTheRequest()
		{
			using (Camera cam = new Camera())
			{
				cam.Respond = head => Header(head, "Authorization") == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret"))
					? "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nSet-Cookie: sid=42; path=/\r\nContent-Length: 2\r\n\r\nok"
					: "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"cam\"\r\nContent-Length: 0\r\n\r\n";

				HttpClientSession http = new HttpClientSession(new NetNode(IPAddress.Loopback, cam.Port), null, true, "admin", "secret");
				try
				{
					WebMsgResponse rsp = http.GetResponse("/cgi-bin/status");
					Assert.NotNull(rsp);
					Assert.Equal(200u, rsp.WebResponse.StatusCode);
					Assert.Equal("ok", new StreamReader(rsp.WebResponse.Content).ReadToEnd());
					Assert.Equal(new string[] { "sid=42" }, http.Cookies);
					Assert.StartsWith("GET http://127.0.0.1:" + cam.Port + "/cgi-bin/status HTTP/1.1\r\n", cam.Requests[0]);
					Assert.Equal("127.0.0.1:" + cam.Port, Header(cam.Requests[0], "Host"));
				}
				finally
				{
					http.Dispose();
				}
			}
		}

		[Fact]
		public void DigestChallengeAnsweredOnANewConnection()
		{
			using (Camera cam = new Camera())
			{
				cam.Respond = head =>
				{
					string strAuth = Header(head, "Authorization");
					if (strAuth != null && strAuth.StartsWith("Digest "))
					{
						string strExpect = Md5(Md5("admin:cam:secret") + ":n0nce:" + Md5("GET:" + Param(strAuth, "uri")));
						if (Param(strAuth, "response") == strExpect && Param(strAuth, "uri") == "/snap.jpg")
							return "HTTP/1.1 200 OK\r\nContent-Length: 4\r\n\r\nJPEG";
					}
					return "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"n0nce\"\r\nContent-Length: 0\r\n\r\n";
				};

				HttpClientSession http = new HttpClientSession(new NetNode(IPAddress.Loopback, cam.Port), null, true, "admin", "secret");
				try
				{
					WebMsgResponse rsp = http.GetResponse("/snap.jpg");
					Assert.NotNull(rsp);
					Assert.Equal(200u, rsp.WebResponse.StatusCode);
					Assert.Equal("JPEG", new StreamReader(rsp.WebResponse.Content).ReadToEnd());
					Assert.Equal(2, cam.Requests.Count);
					Assert.StartsWith("Basic ", Header(cam.Requests[0], "Authorization"));
					Assert.Equal("admin", Param(Header(cam.Requests[1], "Authorization"), "username"));
				}
				finally
				{
					http.Dispose();
				}
			}
		}

		[Fact]
		public void WrongPasswordGivesNoResponse()
		{
			using (Camera cam = new Camera())
			{
				cam.Respond = head => "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"n0nce\"\r\nContent-Length: 0\r\n\r\n";

				HttpClientSession http = new HttpClientSession(new NetNode(IPAddress.Loopback, cam.Port), null, true, "admin", "wrong");
				try
				{
					// The challenge is answered once; a second refusal returns null.
					Assert.Null(http.GetResponse("/snap.jpg"));
					Assert.Equal(2, cam.Requests.Count);
				}
				finally
				{
					http.Dispose();
				}
			}
		}

		[Fact]
		public void BodyInSeveralReadsIsDeliveredWhole()
		{
			// Without keep-alive the body runs to the close; here it comes in two reads.
			TcpListener server = Serve("HTTP/1.1 200 OK\r\nContent-Length: 12\r\n\r\n", "first,", "second");
			HttpClientSession http = new HttpClientSession(new NetNode(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port), null, false, null, null);
			try
			{
				WebMsgResponse rsp = http.GetResponse("/status");
				Assert.NotNull(rsp);
				Assert.Equal("first,second", new StreamReader(rsp.WebResponse.Content).ReadToEnd());
			}
			finally
			{
				http.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void CloseAfterAnAcceptedLoginReachesTheHandler()
		{
			TcpListener server = Serve("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nok");
			ManualResetEvent closed = new ManualResetEvent(false);
			HttpClientSession http = new HttpClientSession(new NetNode(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port), (trans, ev, msg) =>
			{
				if (ev == TransportEvent.TE_NETWORK_ERROR)
					closed.Set();
			}, true, "admin", "secret");
			try
			{
				Assert.NotNull(http.GetResponse("/status"));
				Assert.True(closed.WaitOne(5000));
			}
			finally
			{
				http.Dispose();
				server.Stop();
			}
		}

		[Fact]
		public void PushPartsInTheReadOfTheHeadAreDelivered()
		{
			using (Camera cam = new Camera())
			{
				// The head and both parts in one write, so they reach the client in one read.
				cam.Respond = head => "HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n" +
					"--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: 5\r\n\r\npart0\r\n" +
					"--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: 5\r\n\r\npart1\r\n";
				List<string> parts = new List<string>();
				AutoResetEvent arrived = new AutoResetEvent(false);
				// Reads each message as the HTTP sources do; the head has no content, so this throws
				// on it.
				HttpClientSession http = new HttpClientSession(new NetNode(IPAddress.Loopback, cam.Port), (trans, ev, msg) =>
				{
					if (ev != TransportEvent.TE_MSG_DELIVERED)
						return;
					byte[] abData = msg.Content.GetBuffer();
					lock (parts)
					{
						parts.Add(Encoding.ASCII.GetString(abData, trans.ContentOffset, trans.ContentSize));
					}
					arrived.Set();
				}, true, null, null);
				try
				{
					http.SendRequest("/push");
					for (int n = 0; n < 50 && parts.Count < 2; n++)
					{
						arrived.WaitOne(100);
					}
					lock (parts)
					{
						Assert.Equal(new string[] { "part0", "part1" }, parts.ToArray());
					}
				}
				finally
				{
					http.Dispose();
				}
			}
		}
	}
}
