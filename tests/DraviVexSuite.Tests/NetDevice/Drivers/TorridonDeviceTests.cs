using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Torridon: the BMS link (TorridonBMSClient) logs in to the BMS peer, turns its alarm
	/// messages into custom events and logs out when the device goes.
	/// </summary>
	public class TorridonDeviceTests
	{
		private const string TypeID = "76E57D6BE59046318F602E86A7876E0B";

		[Fact]
		public void AlarmFromTheBms_RaisesTheCustomEvent_AndDisposeLogsOut()
		{
			TcpListener bms = new TcpListener(IPAddress.Loopback, 0);
			bms.Start();
			try
			{
				string strAddr = "127.0.0.1:" + ((IPEndPoint)bms.LocalEndpoint).Port;
				DeviceKit kit = new DeviceKit(TypeID, strAddr,
					new RCParam("PelviVel.Devices.Param.LocalPort.Integer", DeviceKit.FreePort()),
					new RCParam("PelviVel.Devices.Param.Username.String", "op"),
					new RCParam("PelviVel.Devices.Param.Password.String", "pw"));
				Assert.True(bms.Server.Poll(20000000, SelectMode.SelectRead));
				using (TcpClient peer = bms.AcceptTcpClient())
				{
					peer.ReceiveTimeout = 20000;
					StreamReader reader = new StreamReader(peer.GetStream(), Encoding.UTF8);
					StreamWriter writer = new StreamWriter(peer.GetStream(), Encoding.UTF8);
					string strLogin = reader.ReadLine();
					Assert.Contains("type=\"Login\"", strLogin);
					Assert.Contains("user=\"op\"", strLogin);
					Assert.Contains("password=\"pw\"", strLogin);

					string strCustom = kit.Enable(typeof(IRCCustomEventService), 0);
					// A malformed alarm (too few fields) is dropped and the link stays up.
					writer.Write("<Message type=\"Alarm\" link=\"3\">7|2</Message>\n");
					writer.Write("<Message type=\"Alarm\" link=\"3\">7|2|Open|1|25/12/08|14:03:09</Message>\n");
					writer.Flush();

					RCEvent ev = kit.WaitFor("PelviVel.Event.CustomEvent", strCustom);
					Assert.NotNull(ev);
					Assert.EndsWith("3:7:2", ev.EventType);
					Assert.Equal("7", ev.Source);
					Assert.Equal("Open", ev.GetParam("Condition.String").AsString);
					Assert.Single(kit.Events, e => e.EventType.StartsWith("PelviVel.Event.CustomEvent"));

					kit.Dispose();
					Assert.Contains("type=\"Logout\"", reader.ReadLine());
				}
			}
			finally
			{
				bms.Stop();
			}
		}
	}
}
