// Test helper: the loopback listener that the device fakes (FakeHttpCamera, FakeRtspCamera, FakeTcpDevice)
// share: 127.0.0.1 with a picked port, a thread per connection, everything closed on Dispose.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DraviVexSuite.Tests.Fakes
{
	public abstract class FakeServer : IDisposable
	{
		private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly List<IDisposable> m_resources = new List<IDisposable>();
		private readonly List<FakeRequest> m_requests = new List<FakeRequest>();
		protected volatile bool m_fStopped;

		protected FakeServer()
		{
			m_listener.Start();
			Thread thread = new Thread(Accept);
			thread.IsBackground = true;
			thread.Start();
		}

		public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }
		/// <summary>"127.0.0.1:port".</summary>
		public string Address { get { return "127.0.0.1:" + Port; } }
		/// <summary>Connections accepted so far.</summary>
		public int Connections { get; private set; }

		/// <summary>The HTTP/RTSP requests received so far, in order.</summary>
		public FakeRequest[] Requests { get { lock (m_requests) { return m_requests.ToArray(); } } }

		/// <summary>
		/// The first request whose method is strText or whose path starts with it, waiting up to
		/// nTimeoutMs; null if none came.
		/// </summary>
		public FakeRequest WaitForRequest(string strText, int nTimeoutMs = 5000)
		{
			DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
			do
			{
				foreach (FakeRequest req in Requests)
				{
					if (req.Method == strText || req.Path.StartsWith(strText, StringComparison.OrdinalIgnoreCase))
						return req;
				}
				Thread.Sleep(20);
			} while (DateTime.Now < dtEnd);
			return null;
		}

		protected void Record(FakeRequest req)
		{
			lock (m_requests)
			{
				m_requests.Add(req);
			}
		}

		/// <summary>Closes res on Dispose.</summary>
		protected void Track(IDisposable res)
		{
			lock (m_resources)
			{
				m_resources.Add(res);
			}
		}

		/// <summary>Talks to one client; the connection is closed when it returns or throws.</summary>
		protected abstract void Serve(TcpClient client);

		private void Accept()
		{
			try
			{
				while (!m_fStopped)
				{
					TcpClient client = m_listener.AcceptTcpClient();
					Track(client);
					Connections++;
					Thread thread = new Thread(() =>
					{
						try
						{
							Serve(client);
						}
						catch (Exception)
						{
						}
						finally
						{
							client.Close();
						}
					});
					thread.IsBackground = true;
					thread.Start();
				}
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			m_fStopped = true;
			m_listener.Stop();
			lock (m_resources)
			{
				foreach (IDisposable res in m_resources)
				{
					res.Dispose();
				}
			}
		}
	}
}
