// Test helper: stands in for a Welvara IP camera on 127.0.0.1:49152 (the control port WelvaraSource
// fixes): answers the SOAP calls of /control/<Service>-1 by their SOAPAction, records them, and after
// StreamControl.Play sends MPEG-4 frames as RTP to the transportURL the client gave to Connect.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DraviVexSuite.Tests.Fakes;

namespace DraviVexSuite.Tests.Welvara
{
	internal sealed class WelvaraCamera : IDisposable
	{
		public const int PORT = 49152;
		/// <summary>Query answers a catalog without entries.</summary>
		public bool EmptyCatalog;
		/// <summary>RTP payload of frame n (one packet, marker set).</summary>
		public Func<int, byte[]> Frame = n => new byte[] { 0, 0, 1, 0xB6, (byte)(n % 2 == 0 ? 0x10 : 0x50), 0x22, 0x33 };

		private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, PORT);
		private readonly List<(string action, FakeRequest req)> m_calls = new List<(string, FakeRequest)>();
		private readonly List<TcpClient> m_clients = new List<TcpClient>();
		private volatile bool m_fStopped;
		private string m_transportUrl;

		public WelvaraCamera()
		{
			m_listener.Start();
			Thread thread = new Thread(Accept);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>The first call of the SOAP method (e.g. "SetVelocity"), waiting up to nTimeoutMs; null if none came.</summary>
		public FakeRequest WaitForCall(string strMethod, int nTimeoutMs = 5000)
		{
			for (int n = 0; n <= nTimeoutMs / 20; n++)
			{
				lock (m_calls)
				{
					foreach ((string action, FakeRequest req) in m_calls)
					{
						if (action.EndsWith("#" + strMethod))
							return req;
					}
				}
				if (n < nTimeoutMs / 20)
					Thread.Sleep(20);
			}
			return null;
		}

		private void Accept()
		{
			try
			{
				while (!m_fStopped)
				{
					TcpClient client = m_listener.AcceptTcpClient();
					lock (m_clients)
						m_clients.Add(client);
					Thread thread = new Thread(() => Serve(client));
					thread.IsBackground = true;
					thread.Start();
				}
			}
			catch (Exception)
			{
			}
		}

		private void Serve(TcpClient client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				FakeRequest req;
				while (!m_fStopped && (req = FakeRequest.Read(stream)) != null)
				{
					string action = (req.Header("SOAPAction") ?? "").Trim('"');
					lock (m_calls)
						m_calls.Add((action, req));
					int nHash = action.IndexOf('#');
					string ns = action.Substring(0, Math.Max(nHash, 0));
					string method = action.Substring(nHash + 1);
					string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
						"<m:" + method + "Response xmlns:m=\"" + ns + "\">" + Reply(method, req) + "</m:" + method + "Response></soap:Body></soap:Envelope>";
					byte[] body = Encoding.UTF8.GetBytes(xml);
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
					if (method == "Play")
					{
						Thread sender = new Thread(SendFrames);
						sender.IsBackground = true;
						sender.Start();
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				client.Close();
			}
		}

		private string Reply(string method, FakeRequest req)
		{
			switch (method)
			{
				case "GetModelName":
					return "<modelName>Test.Camera</modelName>";
				case "GetModelNumber":
					return "<modelNumber>1</modelNumber>";
				case "Query":
					return "<streamCatalog><entries>" + (EmptyCatalog ? "" : "<entry><streamSession><sessionId>catalog</sessionId>" +
						"<transportURL>rtp://0.0.0.0:0</transportURL><iFrameOnly>1</iFrameOnly></streamSession></entry>") + "</entries></streamCatalog><asyncId>1</asyncId>";
				case "GetConfiguration":
					return "<cameraConfig><localQuality>1</localQuality></cameraConfig>";
				case "Connect":
					m_transportUrl = Regex.Match(req.BodyText, "<transportURL>(.*?)</transportURL>").Groups[1].Value;
					return "<streamParameters><streamSession><sessionId>session-1</sessionId><transportURL>" + m_transportUrl +
						"</transportURL><iFrameOnly>0</iFrameOnly></streamSession><preAlarmDurationInManualRecord>0</preAlarmDurationInManualRecord></streamParameters><asyncId>1</asyncId>";
				case "Play":
					return "<asyncId>1</asyncId><streamPos>0</streamPos>";
				case "Disconnect":
					return "<asyncId>1</asyncId>";
				default:
					return "";
			}
		}

		private void SendFrames()
		{
			Match m = Regex.Match(m_transportUrl ?? "", @"rtp://(.*):(\d+)");
			IPEndPoint dest = new IPEndPoint(IPAddress.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				for (int n = 0; n < 100 && !m_fStopped; n++)
				{
					byte[] payload = Frame(n);
					byte[] rtp = new byte[12 + payload.Length];
					byte[] head = { 0x80, 0x80 | 96, (byte)(n >> 8), (byte)n, 0, 0, (byte)((n * 3600) >> 8), (byte)(n * 3600), 1, 2, 3, 4 };
					head.CopyTo(rtp, 0);
					payload.CopyTo(rtp, 12);
					udp.Send(rtp, rtp.Length, dest);
					Thread.Sleep(40);
				}
			}
		}

		public void Dispose()
		{
			m_fStopped = true;
			m_listener.Stop();
			lock (m_clients)
			{
				foreach (TcpClient client in m_clients)
					client.Close();
			}
		}
	}
}
