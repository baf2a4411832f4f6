using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DraviVexSuite.Tests.Fakes;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Sytator NVC (here the UDP NVC1000/IPE1100 type): once the HTTP poll answers, the device
	/// registers for events over param.cgi and reads the notices sent to UDP port 30000.
	/// </summary>
	public class SytatorDeviceTests
	{
		private const string UdpNvcTypeID = "28F629F5A5C348e78F87905ED9A85814";

		[Fact]
		public void NvcNotices_RaiseTriggerAlarmForThatTrigger_AndMotionDetection()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/nvc-cgi/admin/param.cgi", "brand=test");
				using (DeviceKit kit = new DeviceKit(UdpNvcTypeID, "127.0.0.1:" + cam.Port,
					new RCParam("PelviVel.Devices.Param.Transport.String", "UDP")))
				{
					string strTrig = kit.Enable(typeof(IRCTriggerService), 0);
					string strCam = kit.Enable(typeof(IRCLiveService), 0);
					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.CommsRestored", kit.Device.DeviceID));
					Assert.NotNull(cam.WaitForRequest("/nvc-cgi/admin/param.cgi?action=update&group=Event.Rule.health", 20000));
					Assert.NotNull(cam.WaitForRequest("/nvc-cgi/admin/param.cgi?action=update&group=Event.Notify.multicast&port=30000"));

					Assert.NotNull(SendUntilRaised(kit, "ip=127.0.0.1\ntype=di\ninfo=count=1&prevmask=0&currmask=1\n",
						"PelviVel.Devices.Event.TriggerAlarm", strTrig));
					// A nonzero configmask flags motion on a region.
					Assert.NotNull(SendUntilRaised(kit, "ip=127.0.0.1\ntype=md\ninfo=configmask=1&ch=0&streamNo=0\n",
						"PelviVel.Devices.Event.MotionDetection", strCam));
				}
			}
		}

		/// <summary>
		/// Video signal notices on a two-input encoder (two encoders an input) go to the first encoder of
		/// the changed input, and a change on an input whose events are off does not hide the others'.
		/// </summary>
		[Fact]
		public void NvcVideoSignalNotices_RaiseOnTheInputsFirstEncoder()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/nvc-cgi/admin/param.cgi", "brand=test");
				using (DeviceKit kit = new DeviceKit("781F7D7D5C904184857511F6E03DA401", "127.0.0.1:" + cam.Port,
					new RCParam("PelviVel.Devices.Param.Transport.String", "UDP")))
				{
					string strCam = kit.Enable(typeof(IRCLiveService), 2);
					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.CommsRestored", kit.Device.DeviceID));
					Assert.NotNull(cam.WaitForRequest("/nvc-cgi/admin/param.cgi?action=update&group=Event.Rule.health", 20000));

					Assert.NotNull(SendUntilRaised(kit, "ip=127.0.0.1\ntype=vsignal\ninfo=count=2&prevmask=3&currmask=1\n",
						"PelviVel.Devices.Event.VideoLost", strCam));
					// Input 1's signal is back as input 0's (events off) goes.
					Assert.NotNull(SendUntilRaised(kit, "ip=127.0.0.1\ntype=vsignal\ninfo=count=2&prevmask=1&currmask=2\n",
						"PelviVel.Devices.Event.VideoRestored", strCam));
				}
			}
		}

		/// <summary>
		/// The event port is the device's own: another run on this machine may hold it too and take
		/// a notice, so the notice is sent again until the event arrives (bounded).
		/// </summary>
		private static RCEvent SendUntilRaised(DeviceKit kit, string strNotice, string strEventType, string strResource)
		{
			byte[] abNotice = Encoding.ASCII.GetBytes(strNotice);
			RCEvent evt = null;
			using (UdpClient udp = new UdpClient())
			{
				for (int i = 0; i < 20 && evt == null; i++)
				{
					udp.Send(abNotice, abNotice.Length, new IPEndPoint(IPAddress.Loopback, 30000));
					evt = kit.WaitFor(strEventType, strResource, 1000);
				}
			}
			return evt;
		}

		[Fact]
		public void UdpTypes_AreCreatedByTheirDialogTypeIDs()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				using (DeviceKit kit = new DeviceKit("3F765D4A726E4b728EDBC362DB881F5F", "127.0.0.1:" + cam.Port,
					new RCParam("PelviVel.Devices.Param.Transport.String", "UDP"),
					new RCParam("PelviVel.Devices.Param.Codec.String", "H264")))
				{
					System.Collections.Generic.List<RCDevice> devs = new System.Collections.Generic.List<RCDevice>();
					kit.Device.GetDeviceStructure(devs);
					RCDevice live = devs.Find(d => d.DeviceID == kit.ChildID(typeof(IRCLiveService), 0));
					Assert.Equal("/sytator/NVC/UDP/127.0.0.1:" + cam.Port + "/video/source/h264/0", live.Target);
					Assert.Equal("PelviVel.Devices.SubType.Camera", kit.Device.SubType);
				}
			}
		}
	}
}
