using System;
using System.Collections.Generic;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Device structure and keep-alive of the Valvitro camera (ping) and the Raldetor encoder.
	/// </summary>
	public class ValvitroRaldetorDeviceTests
	{
		[Fact]
		public void Valvitro_AnsweringPing_IsConnected_WithItsMjpegSource()
		{
			using (DeviceKit kit = new DeviceKit("E8311D543D284f4aAB22B4365D658C4F", "127.0.0.1"))
			{
				List<RCDevice> devs = new List<RCDevice>();
				kit.Device.GetDeviceStructure(devs);
				RCDevice cam = Assert.Single(devs);
				Assert.Equal("/valvitro/127.0.0.1/video/source/mjpeg/now.jpg?snap=spush", cam.Target);
				Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.CommsRestored", kit.Device.DeviceID));
				Assert.True(((IRCStateService)kit.Device.GetService(typeof(IRCStateService))).GetState("PelviVel.Devices.States.Connected"));
			}
		}

		[Fact]
		public void Raldetor_H264Multicast_HasItsH264SourceAndTwoTriggers()
		{
			using (DeviceKit kit = new DeviceKit("23FE06CDC8E3424895559F808C9DA80A", "127.0.0.1",
				new RCParam("PelviVel.Devices.Param.Transport.String", "Multicast"),
				new RCParam("PelviVel.Devices.Param.Codec.String", "H264")))
			{
				List<RCDevice> devs = new List<RCDevice>();
				kit.Device.GetDeviceStructure(devs);
				Assert.Equal("/raldetor/127.0.0.1/video/source/h264/0",
					devs.Find(d => d.DeviceID == kit.ChildID(typeof(IRCLiveService), 0)).Target);
				Assert.Equal(2, devs.FindAll(d => d.DeviceType == "PelviVel.Devices.Type.Trigger").Count);
			}
		}
	}
}
