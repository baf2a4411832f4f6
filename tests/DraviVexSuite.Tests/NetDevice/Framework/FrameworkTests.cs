using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// The driver framework: the factory, the config schema JALRINEX.DraviVexSuite.Manager reads, late-bound service calls
	/// and the complex alarm device.
	/// </summary>
	public class FrameworkTests
	{
		/// <summary>Capture device: four inputs, no licensed router in its constructor.</summary>
		private const string CaptureGuid = "28554FA5EFAD4561910BC0F2EB2CADD6";
		private const string AlarmGuid = "A6430B61F621480EB0FF9FA312262598";

		[Fact]
		public void CreateDevice_ByGuid_BuildsAndRegistersTheDriver_AndRefusesOthers()
		{
			using (DriverBed bed = DriverBed.Create(CaptureGuid, "127.0.0.1"))
			{
				Assert.Equal("CaptureDevice", bed.Device.GetType().Name);
				Assert.Same(bed.Device, RCNetDevMgr.Instance.GetDevice(bed.Device.DeviceID));
				Assert.Contains(bed.Device.DeviceID, RCNetDevMgr.Instance.DeviceIDs);

				RCDevice cam = bed.Child(RCDevConst.Types.Camera, 1);
				Assert.Equal(bed.Device.DeviceID + "IRCLiveService000001", cam.DeviceID);
				Assert.Equal(4, bed.Structure().FindAll(d => d.DeviceType == RCDevConst.Types.Camera).Count);
			}

			ArgumentException unknown = Assert.Throws<ArgumentException>(() =>
				RCNetDevMgr.Instance.CreateDevice(DriverBed.Record("00000000000000000000000000000000", "127.0.0.1")));
			Assert.Equal("Cannot handle complex devices of this type", unknown.Message);

			// The lookup is case-sensitive: JALRINEX.DraviVexSuite.Manager stores the GUIDs exactly as the drivers declare them.
			Assert.Throws<ArgumentException>(() =>
				RCNetDevMgr.Instance.CreateDevice(DriverBed.Record(CaptureGuid.ToLower(), "127.0.0.1")));

			RCDevice camera = new RCDevice("TestCam", RCDevConst.Types.Camera, null, "Site/Cam", "Cam", null, null);
			camera.Add(new RCParam("PelviVel.Devices.Param.ComplexType.String", CaptureGuid));
			Assert.Throws<ArgumentException>(() => RCNetDevMgr.Instance.CreateDevice(camera));
		}

		[Fact]
		public void RCDevConfigParams_ComeInTabOrder_WhateverTheDeclarationOrder()
		{
			// The Sytator NVC direct-PTZ camera declares its codec (tab 4) before its transport (tab 3).
			RCDevConfParam[] aParams = RCDevConfigAttribute.RCDevConfigParams("D035DAF353DF49339D7319F9B6AEDE0E");

			Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Array.ConvertAll(aParams, p => p.TabIndex));
			Assert.Equal("PelviVel.Devices.Param.Username.String", aParams[0].DefaultParam.FullName);
			Assert.Equal("PelviVel.Devices.Param.Transport.String", aParams[3].DefaultParam.FullName);
			Assert.Equal("PelviVel.Devices.Param.Codec.String", aParams[4].DefaultParam.FullName);

			Assert.Empty(RCDevConfigAttribute.RCDevConfigParams("00000000000000000000000000000000"));
		}

		[Fact]
		public void ServiceProxyExecute_CallsTheNamedOperation_AndReportsMisuse()
		{
			using (DriverBed bed = DriverBed.Create(AlarmGuid, "127.0.0.1"))
			{
				IRCNetServiceProxy proxy = bed.Device.GetService(typeof(IRCCustomEventService)).Proxy;

				Assert.Equal(bed.Device.DeviceID + "IRCCustomEventService000000", proxy.Execute("GetDeviceID", 0));
				Assert.Equal(new[] { "PelviVel.Event.CustomEvent.Generic.ComplexAlarm" }, (string[])proxy.Execute("GetRaisableEvents", 0));

				Assert.Throws<ArgumentException>(() => proxy.Execute("NoSuchOperation", 0));
				Assert.Throws<ArgumentException>(() => proxy.Execute("GetDeviceID", 0, 1));
				// An operation's own failure reaches the caller as itself, not wrapped by reflection.
				Exception e = Record.Exception(() => proxy.Execute("GetDeviceID", 5));
				Assert.NotNull(e);
				Assert.False(e is System.Reflection.TargetInvocationException);
			}
		}

		[Fact]
		public void AlarmDevice_RaisesComplexAlarm_OnlyWhenItsLogicOverOtherDevicesFires()
		{
			RCLogicOperator logic = new RCLogicOperator(RCLogicType.AND);
			logic.AddLogic(new RCLogicElement("CamA", RCDevConst.Events.MotionDetection));
			logic.AddLogic(new RCLogicElement("DoorB", RCDevConst.Events.TriggerAlarm));
			string strAlarm = RCConst.CoreEvents.CustomEventName("ComplexAlarm");

			using (DriverBed bed = DriverBed.Create(AlarmGuid, "127.0.0.1", RCDevConst.Params.ComplexAlarmLogic, logic.Serialise()))
			{
				IRCServerEventSink sink = bed.Device.EventSink;
				Assert.Contains(RCConst.CoreEvents.CustomEventRoot, sink.HandledEvents);

				sink.SendEvent(new RCEvent(RCDevConst.Events.MotionDetection, "Cam A", "UnknownLocation", "UnknownUsername", "CamA"));
				Assert.Null(bed.WaitFor(strAlarm, bed.Device.DeviceID, 1000));

				sink.SendEvent(new RCEvent(RCDevConst.Events.TriggerAlarm, "Door B", "UnknownLocation", "UnknownUsername", "DoorB"));
				RCEvent alarm = bed.WaitFor(strAlarm, bed.Device.DeviceID);
				Assert.NotNull(alarm);
				Assert.True(alarm[RCDevConst.Params.EventState].AsBoolean);
			}
		}
	}
}
