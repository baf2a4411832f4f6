using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// Taldazo 16-input recorder: LGR login, server info and event registration over TCP, the
	/// remote-count keep-alive, and the recorder's alarm-input notices.
	/// </summary>
	public class TaldazoDeviceTests
	{
		private const string TypeID = "8100B605BB1B4A8EAB10806EBEB500CA";

		/// <summary>An LGR control message: 20-byte header (host order) and body.</summary>
		private static byte[] Lgr(uint nCCode, byte[] abBody)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write((byte)0xBF);
			w.Write((byte)0);
			w.Write((ushort)20);
			w.Write((uint)abBody.Length);
			w.Write(nCCode);
			w.Write(0u);
			w.Write(0u);
			w.Write(abBody);
			return ms.ToArray();
		}

		private static void Name(BinaryWriter w, string s)
		{
			w.Write(Encoding.Unicode.GetBytes(s + "\0"));
		}

		/// <summary>Server info: 2 cameras, 2 alarm inputs, no outputs, no audio.</summary>
		private static byte[] ServerInfo()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(new byte[20 + 4 + 2 + 2]);
			Name(w, "DVR");
			w.Write(2u); w.Write(2u); w.Write(0u);
			Name(w, "C1"); Name(w, "C2"); Name(w, "A1"); Name(w, "A2");
			for (int n = 0; n < 2 * 3 + 2; n++)
				w.Write(0u);
			w.Write((ushort)0);
			w.Write(0u);
			return ms.ToArray();
		}

		[Fact]
		public void AlarmInputNotice_RaisesTriggerAlarm_AfterLoginAndServerInfo()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			List<uint> commands = new List<uint>();
			using (FakeTcpDevice dvr = new FakeTcpDevice(ab =>
			{
				if (ab.Length < 20)
					return (0, null);
				int nLen = 20 + (int)BitConverter.ToUInt32(ab, 4);
				if (ab.Length < nLen)
					return (0, null);
				uint nCCode = BitConverter.ToUInt32(ab, 8);
				lock (commands)
					commands.Add(nCCode);
				byte[] abReply = null;
				switch (nCCode)
				{
					case 0: abReply = Lgr(0x01000000, new byte[25]); break;
					case 100: abReply = Lgr(0x01000064, ServerInfo()); break;
					case 103: abReply = Lgr(0x01000067, new byte[0]); break;
					case 201:
						// The keep-alive: answered, then the recorder reports alarm input 1 on.
						ready.WaitOne(20000);
						MemoryStream ms = new MemoryStream();
						byte[] abCount = Lgr(0x010000C9, BitConverter.GetBytes(1u));
						ms.Write(abCount, 0, abCount.Length);
						byte[] abNotice = new byte[8];
						BitConverter.GetBytes(1u).CopyTo(abNotice, 0);
						BitConverter.GetBytes(1u).CopyTo(abNotice, 4);
						byte[] abEvent = Lgr(0x08000000 | 1105, abNotice);
						ms.Write(abEvent, 0, abEvent.Length);
						abReply = ms.ToArray();
						break;
				}
				return (nLen, abReply);
			}))
			using (DeviceKit kit = new DeviceKit(TypeID, dvr.Address,
				new RCParam("PelviVel.Devices.Param.Username.String", "admin"),
				new RCParam("PelviVel.Devices.Param.Password.String", "pw")))
			{
				Assert.Equal(2, ((IRCDeviceSource)kit.Device.GetService(typeof(IRCLiveService))).Count);
				Assert.Equal(2, ((IRCDeviceSource)kit.Device.GetService(typeof(IRCTriggerService))).Count);
				lock (commands)
					Assert.Equal(new uint[] { 0, 100, 103 }, commands.ToArray());

				string strTrig = kit.Enable(typeof(IRCTriggerService), 1);
				ready.Set();
				Assert.NotNull(kit.WaitFor("PelviVel.Devices.Event.TriggerAlarm", strTrig));
				lock (commands)
					Assert.Contains(201u, commands);
			}
		}
	}
}
