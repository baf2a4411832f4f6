using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using DraviVexSuite.Tests.Fakes;
using static DraviVexSuite.Tests.Fakes.FakeKtRecorder;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// The Ixravel recorder over KT (frame: FF FF, u16 type, u32 length, big-endian, then content),
	/// and the drivers whose constructors reach the licensed access router.
	/// </summary>
	public class KtAndRouterDriverTests
	{
		/// <summary>
		/// A recorder that accepts the control connection and the async message mask; once armed, its
		/// answer to the keep-alive (camera titles) is followed by an async VSR message: an alarm
		/// chunk, alarm input 2 set and changed, and a motion chunk, video input 1 set and changed.
		/// </summary>
		[Fact]
		public void Ixravel_AsyncAlarmAndMotionChunks_RaiseTheEventsOfTheirInputs()
		{
			List<int> requests = new List<int>();
			bool fArmed = false;
			byte[] abVsr = Frame(29796, 0, 2, 0, 1, 0, 8, 0, 0, 0, 4, 0, 0, 0, 4, 0, 3, 0, 8, 0, 0, 0, 2, 0, 0, 0, 2);
			using (FakeTcpDevice recorder = new FakeTcpDevice(ab =>
			{
				if (ab.Length < 8)
					return (0, null);
				int nLen = (ab[4] << 24) | (ab[5] << 16) | (ab[6] << 8) | ab[7];
				if (ab.Length < 8 + nLen)
					return (0, null);
				int nType = (ab[2] << 8) | ab[3];
				lock (requests)
					requests.Add(nType);
				switch (nType)
				{
					case 1280: return (8 + nLen, Frame(26880, 1, 0, 0, 113));
					case 4104: return (8 + nLen, Frame(29704));
					case 1: return (8 + nLen, fArmed ? Concat(Frame(25601, Encoding.ASCII.GetBytes("Lobby\0\0\0")), abVsr) : Frame(25601));
					default: return (8 + nLen, null);
				}
			}))
			using (DriverBed bed = DriverBed.Create("7564DA462D574e56A3257C4168CCC1D2", recorder.Address))
			{
				lock (requests)
					Assert.Equal(new[] { 1280, 4104 }, requests.ToArray());
				Assert.Equal(4, bed.Structure().FindAll(d => d.DeviceType == RCDevConst.Types.Camera).Count);
				RCDevice trigger = bed.Child(RCDevConst.Types.Trigger, 2);
				RCDevice camera = bed.Child(RCDevConst.Types.Camera, 1);
				bed.RaiseAll(trigger.DeviceID);
				bed.RaiseAll(camera.DeviceID);
				fArmed = true;

				Assert.NotNull(bed.WaitFor(RCDevConst.Events.TriggerAlarm, trigger.DeviceID, 30000));
				Assert.NotNull(bed.WaitFor(RCDevConst.Events.MotionDetection, camera.DeviceID));
				Assert.Equal(1, bed.Count(RCDevConst.Events.TriggerAlarm));
			}
		}

		/// <summary>
		/// These drivers (and the JALRINEX.DraviVexSuite.Manager GUIDs of the 1- and 4-input Lorvalia models) are found by
		/// GUID, and their constructors stop at the router's licence check.
		/// </summary>
		[Theory]
		[InlineData("795A6F061FEE4b8bA188BAED6EB3679C")]
		[InlineData("3481684953A1421DA1C4D05C8F17ADF8")]
		[InlineData("27BA14D72EAC408c90D67BE33F8BBD3C")]
		[InlineData("003DE4E5315142348A11BA95970543D2")]
		[InlineData("EFB020150A03406D882BD66DDBC08A07")]
		public void RouterDrivers_AreFoundByGuidAndRefusedByTheLicenceCheck(string strGuid)
		{
			TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => DriverBed.Create(strGuid, "127.0.0.1"));
			Assert.IsType<LicenseException>(ex.InnerException);
		}

		[Fact]
		public void CreateDevice_UnknownGuid_IsRefused()
		{
			ArgumentException ex = Assert.Throws<ArgumentException>(() => DriverBed.Create("00000000000000000000000000000000", "127.0.0.1"));
			Assert.Contains("Cannot handle complex devices", ex.Message);
		}
	}
}
