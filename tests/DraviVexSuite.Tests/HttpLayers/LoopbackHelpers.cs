// Test helpers for the HTTP camera layers (Galvoza.Dechmont, Galvoza.Mivitro, Galvoza.Evroza, Galvoza.Cydaria, Galvoza.Fenbedex): a camera that closes the
// connection after each reply, and a relay from a port the code fixes to a fake's picked port.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;

namespace DraviVexSuite.Tests.HttpLayers
{
	/// <summary>
	/// A camera on 127.0.0.1 (picked port) that answers one request a connection and then closes
	/// it, as the layers' non-keep-alive pulls expect; records every request.
	/// </summary>
	public sealed class ClosingHttpCamera : FakeServer
	{
		private readonly Dictionary<string, Tuple<string, byte[], string[]>> m_routes = new Dictionary<string, Tuple<string, byte[], string[]>>();
		private volatile bool m_fHold;
		private int m_nHeld;

		/// <summary>A reply for a path (the query is ignored); other paths get 404.</summary>
		public void Add(string strPath, string strContentType, byte[] abBody, params string[] astrHeaders)
		{
			lock (m_routes)
			{
				m_routes[strPath] = Tuple.Create(strContentType, abBody, astrHeaders);
			}
		}

		/// <summary>
		/// From now on requests get no reply until Dispose; returns once one is held. A throttled
		/// pull source must be stopped while it waits for an image: HttpClientLiveMediaSource joins
		/// its request thread under its lock, and a thread between images waits for that lock.
		/// </summary>
		public bool HoldReplies()
		{
			m_fHold = true;
			for (int n = 0; n < 250 && m_nHeld == 0; n++)
			{
				Thread.Sleep(20);
			}
			return m_nHeld > 0;
		}

		protected override void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			FakeRequest req = FakeRequest.Read(stream);
			if (req == null)
				return;
			Record(req);
			if (m_fHold)
			{
				Interlocked.Increment(ref m_nHeld);
				while (!m_fStopped)
				{
					Thread.Sleep(20);
				}
				return;
			}
			// A camera takes a moment: an instant reply and close can beat the end of the client's
			// own send, which then fails on the socket its receive side has already closed.
			Thread.Sleep(10);
			Tuple<string, byte[], string[]> reply;
			lock (m_routes)
			{
				m_routes.TryGetValue(req.Path.Split('?')[0], out reply);
			}
			StringBuilder head = new StringBuilder(reply == null ? "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n" :
				"HTTP/1.0 200 OK\r\nContent-Type: " + reply.Item1 + "\r\nContent-Length: " + reply.Item2.Length + "\r\n");
			foreach (string strHeader in reply == null ? new string[0] : reply.Item3)
			{
				head.Append(strHeader + "\r\n");
			}
			byte[] abHead = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
			stream.Write(abHead, 0, abHead.Length);
			if (reply != null)
				stream.Write(reply.Item2, 0, reply.Item2.Length);
		}
	}

	/// <summary>
	/// Relays 127.0.0.1:nPort (a port the code under test fixes, e.g. 80 for HTTP PTZ) to a fake's
	/// picked port; a busy port is retried for up to 10 s.
	/// </summary>
	public sealed class PortRelay : IDisposable
	{
		private readonly TcpListener m_listener;

		public PortRelay(int nPort, int nTargetPort)
		{
			m_listener = new TcpListener(IPAddress.Loopback, nPort);
			for (int n = 0; ; n++)
			{
				try
				{
					m_listener.Start();
					break;
				}
				catch (SocketException) when (n < 100)
				{
					Thread.Sleep(100);
				}
			}
			Thread thread = new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient client = m_listener.AcceptTcpClient();
						TcpClient target = new TcpClient("127.0.0.1", nTargetPort);
						Pump(client, target);
						Pump(target, client);
					}
				}
				catch (Exception)
				{
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		private static void Pump(TcpClient from, TcpClient to)
		{
			Thread thread = new Thread(() =>
			{
				try
				{
					from.GetStream().CopyTo(to.GetStream());
				}
				catch (Exception)
				{
				}
				finally
				{
					from.Close();
					to.Close();
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose()
		{
			m_listener.Stop();
		}
	}
}
