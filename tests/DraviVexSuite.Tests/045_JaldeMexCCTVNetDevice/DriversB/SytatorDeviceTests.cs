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
		public void NvcDigitalInputNotice_RaisesTriggerAlarmForThatTrigger()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/nvc-cgi/admin/param.cgi", "brand=test");
				using (DevKitB kit = new DevKitB(UdpNvcTypeID, "127.0.0.1:" + cam.Port,
					new RCParam("PelviVel.Devices.Param.Transport.String", "UDP")))
				{
					string strTrig = kit.Enable(typeof(IRCTriggerService), 0);
					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.CommsRestored", kit.Device.DeviceID));
					Assert.NotNull(cam.WaitForRequest("/nvc-cgi/admin/param.cgi?action=update&group=Event.Rule.health", 20000));
					Assert.NotNull(cam.WaitForRequest("/nvc-cgi/admin/param.cgi?action=update&group=Event.Notify.multicast&port=30000"));

					byte[] abNotice = Encoding.ASCII.GetBytes("ip=127.0.0.1\ntype=di\ninfo=count=1&prevmask=0&currmask=1\n");
					// The event port is the device's own: another run on this machine may hold it too
					// and take a notice, so the notice is sent again until one arrives (bounded).
					RCEvent alarm = null;
					using (UdpClient udp = new UdpClient())
					{
						for (int i = 0; i < 20 && alarm == null; i++)
						{
							udp.Send(abNotice, abNotice.Length, new IPEndPoint(IPAddress.Loopback, 30000));
							alarm = kit.WaitFor("PelviVel.Devices.Event.TriggerAlarm", strTrig, 1000);
						}
					}
					Assert.NotNull(alarm);
				}
			}
		}

		[Fact]
		public void NvcMotionNotice_WithARegionFlagged_RaisesMotionDetection()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/nvc-cgi/admin/param.cgi", "brand=test");
				using (DevKitB kit = new DevKitB(UdpNvcTypeID, "127.0.0.1:" + cam.Port,
					new RCParam("PelviVel.Devices.Param.Transport.String", "UDP")))
				{
					string strCam = kit.Enable(typeof(IRCLiveService), 0);
					Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.CommsRestored", kit.Device.DeviceID));
					Assert.NotNull(cam.WaitForRequest("/nvc-cgi/admin/param.cgi?action=update&group=Event.Notify.multicast&port=30000", 20000));

					// A nonzero configmask flags motion on a region.
					byte[] abNotice = Encoding.ASCII.GetBytes("ip=127.0.0.1\ntype=md\ninfo=configmask=1&ch=0&streamNo=0\n");
					RCEvent motion = null;
					using (UdpClient udp = new UdpClient())
					{
						for (int i = 0; i < 20 && motion == null; i++)
						{
							udp.Send(abNotice, abNotice.Length, new IPEndPoint(IPAddress.Loopback, 30000));
							motion = kit.WaitFor("PelviVel.Devices.Event.MotionDetection", strCam, 1000);
						}
					}
					Assert.NotNull(motion);
				}
			}
		}

		[Fact]
		public void UdpTypes_AreCreatedByTheirDialogTypeIDs()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				using (DevKitB kit = new DevKitB("3F765D4A726E4b728EDBC362DB881F5F", "127.0.0.1:" + cam.Port,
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
