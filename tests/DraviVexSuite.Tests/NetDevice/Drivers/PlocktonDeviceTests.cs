using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.NetDevice.Plockton;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Plockton alarm panel on a serial line. Mono's SerialPort cannot open a pty (it sets the modem
	/// lines with an ioctl a pty refuses), so the panel's text is handed to the client's receive
	/// handler as SerialConn would hand it.
	/// </summary>
	public class PlocktonDeviceTests
	{
		private const string TypeID = "EA739276A4AE4b7CA0428F0AF176926E";

		[Fact]
		public void PanelLines_SplitAcrossReads_GiveAlarmActionAndTestModeIndication()
		{
			PlocktonClient client = new PlocktonClient(PlocktonClient.ERole.Client, "/dev/ttyS_unused", 9600,
				Parity.None, StopBits.One, 8);
			client.TestModeString = "TEST";
			List<PlocktonClient.TAlarm> alarms = new List<PlocktonClient.TAlarm>();
			List<string> others = new List<string>();
			client.AlarmReceived += (alarm, id) => alarms.Add(alarm);
			client.ActionReceived += (action, id) => others.Add(action + ":" + id);
			client.IndicationReceived += (ind, fields) => others.Add(ind + ":" + fields.Length);

			MethodInfo onData = typeof(PlocktonClient).GetMethod("OnData", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (string strPart in new string[] { "ALARM|7|event=TE", "ST\r\nALARM|7|eve", "nt=door|zone=3\r\n\nRESET|7\nJUNK\r\n" })
			{
				byte[] ab = Encoding.ASCII.GetBytes(strPart);
				onData.Invoke(client, new object[] { ab, ab.Length, DateTime.UtcNow });
			}

			PlocktonClient.TAlarm a = Assert.Single(alarms);
			Assert.Equal("7", a.ID);
			Assert.Equal("door", a.Fields["event"]);
			Assert.Contains(a.Parameters, p => p.FullName == "zone.String" && p.AsString == "3");
			Assert.Equal(new string[] { "TestMode:3", "Reset:7" }, others.ToArray());
		}

		[Fact]
		public void Device_RefusesAPortThatCannotBeOpened()
		{
			RCDevice dev = new RCDevice(RCObject.GetNewID(), "PelviVel.Devices.Type.ComplexDevice", null, "Test/Panel", "", null, null);
			dev.SetParam("PelviVel.Devices.Param.ComplexType.String", TypeID);
			dev.SetParam("PelviVel.Devices.Param.NetworkAddress.String", "serial");
			dev.SetParam("PelviVel.Devices.Param.SerialPort.String", "/dev/ttyS_missing");

			Exception e = Assert.ThrowsAny<Exception>(() => RCNetDevMgr.Instance.CreateDevice(dev));
			while (e is TargetInvocationException)
				e = e.InnerException;
			Assert.IsType<PlocktonClient.ClientException>(e.InnerException);
			Assert.Null(RCNetDevMgr.Instance.GetDevice(dev.DeviceID));
		}
	}
}
