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
	/// Rensavan recorder: KT connection request and async-message mask over TCP, keep-alive, and
	/// the recorder's VSR notices turned into input events.
	/// </summary>
	public class RensavanDeviceTests
	{
		private const string TypeID = "98539917C18649ED95FB9FABF1384E53";

		/// <summary>A KT message: FF FF, type and content length in network order, content.</summary>
		private static byte[] Kt(ushort nType, params byte[] abContent)
		{
			byte[] ab = new byte[8 + abContent.Length];
			ab[0] = 0xFF; ab[1] = 0xFF;
			ab[2] = (byte)(nType >> 8); ab[3] = (byte)nType;
			ab[7] = (byte)abContent.Length;
			abContent.CopyTo(ab, 8);
			return ab;
		}

		[Fact]
		public void VsrAlarmNotice_RaisesTriggerAlarmForTheUpdatedPin()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			using (FakeTcpDevice dvr = new FakeTcpDevice(ab =>
			{
				if (ab.Length < 8)
					return (0, null);
				int nLen = 8 + ((ab[4] << 24) | (ab[5] << 16) | (ab[6] << 8) | ab[7]);
				if (ab.Length < nLen)
					return (0, null);
				switch ((ab[2] << 8) | ab[3])
				{
					case 0x0500:	// connection request: accepted
						return (nLen, Kt(0x6900, 1, 1, 3, 133));
					case 0x1008:	// async message mask
						return (nLen, Kt(0x7408));
					case 0x1011:	// keep-alive; then alarm pin 2 goes on
						ready.WaitOne(20000);
						MemoryStream ms = new MemoryStream();
						byte[] abKeep = Kt(0x7411);
						ms.Write(abKeep, 0, abKeep.Length);
						byte[] abVsr = Kt(0x7464, 0, 1, 0, 1, 0, 8, 0, 0, 0, 4, 0, 0, 0, 4);
						ms.Write(abVsr, 0, abVsr.Length);
						return (nLen, ms.ToArray());
				}
				return (nLen, null);
			}))
			using (DeviceKit kit = new DeviceKit(TypeID, dvr.Address))
			{
				string strTrig = kit.Enable(typeof(IRCTriggerService), 2);
				string strOther = kit.Enable(typeof(IRCTriggerService), 1);
				ready.Set();

				Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.TriggerAlarm", strTrig));
				Assert.Null(kit.WaitFor("PelviVel.Devices.Event.TriggerAlarm", strOther, 200));
				Assert.Null(kit.WaitFor("PelviVel.Devices.Event.CommsLost", kit.Device.DeviceID, 0));
			}
		}
	}
}
