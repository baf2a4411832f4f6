using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Uphall camera whose event tunnel is refused (404): the driver falls back to polling the
	/// digital input/output CGIs, and sets outputs through setdo.cgi.
	/// </summary>
	public class UphallDeviceTests
	{
		private const string TypeID = "82CD2B0015924216AE0BBAC437D1369F";

		/// <summary>
		/// The camera's CGI server on 127.0.0.1: one request per connection (a thread each),
		/// answered (canned text, else 404) and closed, as the driver's non-keep-alive sessions
		/// read a reply up to the close.
		/// </summary>
		private sealed class CgiCamera : IDisposable
		{
			private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
			public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
			public readonly List<string> Requests = new List<string>();

			public CgiCamera()
			{
				m_listener.Start();
				Thread thread = new Thread(() =>
				{
					try
					{
						while (true)
						{
							TcpClient client = m_listener.AcceptTcpClient();
							Thread conn = new Thread(() =>
							{
								try
								{
									client.ReceiveTimeout = 5000;
									Serve(client.GetStream());
								}
								catch (Exception)
								{
								}
								finally
								{
									client.Close();
								}
							});
							conn.IsBackground = true;
							conn.Start();
						}
					}
					catch (Exception)
					{
					}
				});
				thread.IsBackground = true;
				thread.Start();
			}

			public string Address { get { return "127.0.0.1:" + ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

			private void Serve(NetworkStream stream)
			{
				StringBuilder head = new StringBuilder();
				int b;
				while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
					head.Append((char)b);
				string[] astrLine = head.ToString().Split(' ');
				if (astrLine.Length < 2)
					return;
				string strPath = new Uri(new Uri("http://camera"), astrLine[1]).PathAndQuery;
				lock (Requests)
					Requests.Add(strPath);
				string strBody;
				lock (Replies)
					Replies.TryGetValue(strPath.Split('?')[0], out strBody);
				string strRsp = strBody == null
					? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"
					: "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + strBody.Length + "\r\n\r\n" + strBody;
				byte[] ab = Encoding.ASCII.GetBytes(strRsp);
				stream.Write(ab, 0, ab.Length);
			}

			public string WaitFor(string strPrefix, int nTimeoutMs)
			{
				DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
				do
				{
					lock (Requests)
					{
						string strFound = Requests.Find(r => r.StartsWith(strPrefix));
						if (strFound != null)
							return strFound;
					}
					Thread.Sleep(20);
				} while (DateTime.Now < dtEnd);
				return null;
			}

			public void Dispose()
			{
				m_listener.Stop();
			}
		}

		[Fact]
		public void PolledInputAndOutput_RaiseEvents_AndSetOutputSendsTheCgi()
		{
			using (CgiCamera cam = new CgiCamera())
			{
				cam.Replies["/cgi-bin/admin/getparam.cgi"] = "system_info_modelname='IP'";
				cam.Replies["/cgi-bin/dido/getdi.cgi"] = "di0=1";
				cam.Replies["/cgi-bin/dido/getdo.cgi"] = "do0=1";
				cam.Replies["/cgi-bin/dido/setdo.cgi"] = "OK";
				using (DeviceKit kit = new DeviceKit(TypeID, cam.Address,
					new RCParam("PelviVel.Devices.Param.Username.String", "root"),
					new RCParam("PelviVel.Devices.Param.Password.String", "pw")))
				{
					string strTrig = kit.Enable(typeof(IRCTriggerService), 0);
					string strOut = kit.ChildID(typeof(IRCOutputService), 0);

					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.CommsRestored", kit.Device.DeviceID));
					Assert.NotNull(cam.WaitFor("/cgi-bin/admin/ctrlevent.cgi", 15000));
					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.TriggerAlarm", strTrig, 15000));
					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.OutputUpdated", strOut, 15000));

					IRCOutputService outSvc = (IRCOutputService)kit.Device.GetService(typeof(IRCOutputService));
					Assert.True(outSvc.GetOutput(strOut));
					outSvc.SetOutput(strOut, false);
					Assert.Equal("/cgi-bin/dido/setdo.cgi?do0=0", cam.WaitFor("/cgi-bin/dido/setdo.cgi", 15000));
				}
			}
		}

		/// <summary>
		/// The dome camera's event tunnel delivers motion and video-loss triggers, each twice, then
		/// their normals: each change is raised once.
		/// </summary>
		[Fact]
		public void TunnelMotionAndVideoLoss_RaiseOnceOnTriggerAndOnceOnNormal()
		{
			using (CgiCamera cam = new CgiCamera())
			{
				cam.Replies["/cgi-bin/admin/getparam.cgi"] = "system_info_modelname='IP'";
				cam.Replies["/cgi-bin/admin/ctrlevent.cgi"] = "<message><motion>trigger</motion></message><message><motion>trigger</motion></message>"
					+ "<message><visignal>trigger</visignal></message><message><visignal>trigger</visignal></message>"
					+ "<message><motion>normal</motion></message><message><visignal>normal</visignal></message>";
				using (DeviceKit kit = new DeviceKit("67D2B65E8E2011DD8F30DBD355D89593", cam.Address))
				{
					string strLive = kit.Enable(typeof(IRCLiveService), 0);

					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.VideoRestored", strLive, 15000));
					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.MotionStopped", strLive, 1000));
					foreach (string strType in new[] { "MotionDetection", "MotionStopped", "VideoLost", "VideoRestored" })
						Assert.Single(kit.Events, ev => ev.EventType == "PelviVel.Devices.Event." + strType && ev.ResourceID == strLive);
				}
			}
		}
	}
}
