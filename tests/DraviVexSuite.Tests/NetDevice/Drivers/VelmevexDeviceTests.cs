using System;
using System.IO;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Velmevex recorder (here the 4-input type): IL connect, login and time zone over TCP 6100,
	/// the output poll, and the recorder's event messages.
	/// </summary>
	public class VelmevexDeviceTests
	{
		private const string Dev04TypeID = "46BA4C22DEE64e7e90D3953BF10E6CD3";

		/// <summary>An IL message: direction, type (request) or error (response), length, content.</summary>
		private static byte[] Il(byte nDir, byte nTypeOrError, byte[] abContent)
		{
			byte[] ab = new byte[4 + abContent.Length];
			ab[0] = nDir; ab[1] = nTypeOrError;
			ab[2] = (byte)(abContent.Length >> 8); ab[3] = (byte)abContent.Length;
			abContent.CopyTo(ab, 4);
			return ab;
		}

		/// <summary>An HTR16 event message holding one record of that type and params.</summary>
		private static byte[] Htr16Event(byte nType, byte nParam1, byte nParam2)
		{
			byte[] abContent = new byte[4 + 272];
			BitConverter.GetBytes(1u).CopyTo(abContent, 0);
			abContent[4 + 5] = nType;
			abContent[4 + 6] = nParam1;
			abContent[4 + 7] = nParam2;
			return Il(0x01, 0x66, abContent);
		}

		[Fact]
		public void Htr16SensorEvent_RaisesTriggerAlarm_AndOutputPollReportsTheOutputs()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			using (FakeTcpDevice dvr = new FakeTcpDevice(ab =>
			{
				if (ab.Length < 4)
					return (0, null);
				int nLen = 4 + ((ab[2] << 8) | ab[3]);
				if (ab.Length < nLen)
					return (0, null);
				if (ab[0] != 0x01)
					return (nLen, null);	// the driver's acknowledgements
				switch (ab[1])
				{
					case 0x01:	// connect: key, product HTR1648, protocol 2
						return (nLen, Il(0x02, 0, new byte[] { 0, 0, 0, 42, 0x0A, 0, 2, 0 }));
					case 0x20:	// login: user group
						return (nLen, Il(0x02, 0, new byte[4]));
					case 0x3D:	// time zone
						return (nLen, Il(0x02, 0, new byte[8]));
					case 0x3A:	// alarm (output) status: output 1 on; then sensor 3 fires
						ready.WaitOne(20000);
						MemoryStream ms = new MemoryStream();
						byte[] abStatus = Il(0x02, 0, BitConverter.GetBytes(2u));
						ms.Write(abStatus, 0, abStatus.Length);
						byte[] abEvent = Htr16Event(0x0E, 3, 1);
						ms.Write(abEvent, 0, abEvent.Length);
						return (nLen, ms.ToArray());
				}
				return (nLen, null);
			}))
			using (DeviceKit kit = new DeviceKit(Dev04TypeID, dvr.Address,
				new RCParam("PelviVel.Devices.Param.Username.String", "admin"),
				new RCParam("PelviVel.Devices.Param.Password.String", "pw")))
			{
				Assert.Equal(4, ((IRCDeviceSource)kit.Device.GetService(typeof(IRCTriggerService))).Count);
				string strTrig = kit.Enable(typeof(IRCTriggerService), 3);
				ready.Set();

				RCEvent evOut = kit.WaitFor("PelviVel.Devices.Event.OutputUpdated", kit.ChildID(typeof(IRCOutputService), 1));
				Assert.NotNull(evOut);
				Assert.True(evOut.GetParam("PelviVel.Devices.Param.EventState.Bool").AsBoolean);
				Assert.True(((IRCOutputService)kit.Device.GetService(typeof(IRCOutputService))).GetOutput(kit.ChildID(typeof(IRCOutputService), 1)));
				Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.TriggerAlarm", strTrig));
			}
		}
	}
}
