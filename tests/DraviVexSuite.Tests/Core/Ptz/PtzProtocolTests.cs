using System;
using System.Collections.Generic;
using Galvoza.Core.Media;
using Galvoza.Core.Ptz;
using Galvoza.Shared;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// Serial PTZ through BasePtzSrcCtrl, as the layers (Galvoza.Raldetor, Galvoza.Velmevex, Galvoza.Lorvalia, the HTTP cameras) and
	/// VideoClient drive it: PTZ_SetProtocol picks the protocol by name, its frames leave through
	/// OnSendPtzData, replies come back through PtzDataReceived.
	/// </summary>
	public class PtzProtocolTests
	{
		/// <summary>
		/// The serial link of a device: keeps every frame sent and answers each with Reply.
		/// </summary>
		private sealed class SerialLink : BasePtzSrcCtrl
		{
			public readonly List<byte[]> Sent = new List<byte[]>();
			public Func<byte[], byte[]> Reply = frame => new byte[] { 0x06 };
			public bool CanOpen = true;
			public double[] DirectMove;
			private readonly string[] m_offered;

			public SerialLink(params string[] offered) : base(null)
			{
				m_offered = offered;
			}

			protected override bool EnablePtzChannel() { return CanOpen; }
			protected override bool DisablePtzChannel() { return false; }

			protected override void OnSendPtzData(object sender, byte[] buffer)
			{
				Sent.Add(buffer);
				byte[] reply = Reply(buffer);
				if (reply != null)
					PtzDataReceived(this, reply);
			}

			protected override string[] FilterProtocols(string[] protocols)
			{
				if (m_offered.Length > 0)
					return m_offered;
				List<string> list = new List<string>(protocols);
				list.Add("direct");
				return list.ToArray();
			}

			[PtzControl("PTZ_SetDirection")]
			private object MoveDirect(string control, object args)
			{
				DirectMove = (double[])args;
				return true;
			}
		}

		private static IMediaSourceControl Open(SerialLink link, string protocol, int address)
		{
			IMediaSourceControl ctrl = link;
			Assert.True((bool)ctrl.Control(PtzCommands.SetProtocol, protocol));
			Assert.True((bool)ctrl.Control(PtzCommands.SetAddress, address));
			return ctrl;
		}

		private static string Frames(List<byte[]> sent)
		{
			return string.Join(" | ", sent.ConvertAll(BitConverter.ToString).ToArray());
		}

		// Preset index 4 (presets count from 0 for callers). Checksums: Pelco-D sum of bytes 2-6;
		// Pelco-P and BBV XOR of bytes 1-7 (address 5 goes out as 4 in Pelco-P); Sensormatic two's
		// complement of the sum (GO_PRESET 0xC702); Privaza XOR of bytes 1-5; ZR-DHC1630 three
		// little-endian uint32 (PTZ_PRESET 401, preset 5); C-Dome/AllView header 0x41, node 2/0x123,
		// code 0x4004, goto 2, preset 0x0005, then -(sum + length) and 1B 00; Vicon header frame,
		// then data with recall 0x10 and the preset.
		[Theory]
		[InlineData("pelcod", 5, "FF-05-00-07-00-05-11")]
		[InlineData("pelcop", 5, "A0-04-00-07-00-05-AF-09")]
		[InlineData("bbv", 5, "B0-05-00-07-00-05-BF-08")]
		[InlineData("sensormatic", 5, "05-C7-02-05-2D")]
		[InlineData("ganzptv32", 5, "05-00-11-03-04-13")]
		[InlineData("zrdhc1630", 5, "00-00-00-00-91-01-00-00-05-00-00-00")]
		[InlineData("cdomev1", 0x123, "41-21-23-40-04-02-00-05-27-1B-00")]
		[InlineData("allviewv1", 0x123, "41-21-23-40-04-02-00-05-27-1B-00")]
		[InlineData("vicon", 0x23, "82-53 | 00-00-00-00-10-05-00-00")]
		public void SeekPreset_SendsTheProtocolsFrame(string protocol, int address, string expected)
		{
			SerialLink link = new SerialLink();
			IMediaSourceControl ctrl = Open(link, protocol, address);

			Assert.True((bool)ctrl.Control(PtzCommands.PresetSeekPreset, 4));

			Assert.Equal(expected, Frames(link.Sent));
		}

		// Pan right at 50: Pelco/BBV speed 0.64 * 50 = 0x20 with the pan-right bit; Sensormatic
		// relative move (0xC0, right 0x82, speed 50) and zoom stop; Privaza tilt stop, pan right at
		// 50 / 15, zoom stop; ZR-DHC1630 speed 7 (801) then right (204); C-Dome/AllView speed 85;
		// Vicon pan-right bit and speed 512 as 4 * 128 + 0.
		[Theory]
		[InlineData("pelcod", 5, "FF-05-00-02-20-00-27")]
		[InlineData("pelcop", 5, "A0-04-00-02-20-00-AF-29")]
		[InlineData("bbv", 5, "B0-05-00-02-20-00-BF-28")]
		[InlineData("sensormatic", 5, "05-C0-82-32-87 | 05-8C-6F")]
		[InlineData("ganzptv32", 5, "05-00-14-00-00-11 | 05-00-18-00-03-1E | 05-00-24-04-00-25")]
		[InlineData("zrdhc1630", 5, "00-00-00-00-21-03-00-00-07-00-00-00 | 00-00-00-00-CC-00-00-00-00-00-00-00")]
		[InlineData("cdomev1", 0x123, "41-21-23-40-02-55-00-00-DB-1B-00")]
		[InlineData("allviewv1", 0x123, "41-21-23-40-02-55-00-00-DB-1B-00")]
		[InlineData("vicon", 0x23, "82-53 | 20-00-00-00-04-00-00-00")]
		public void SetDirection_SendsTheProtocolsMove(string protocol, int address, string expected)
		{
			SerialLink link = new SerialLink();
			IMediaSourceControl ctrl = Open(link, protocol, address);

			Assert.True((bool)ctrl.Control(PtzCommands.SetDirection, new double[] { 50, 0, 0 }));

			Assert.Equal(expected, Frames(link.Sent));
		}

		// The dome answers the position request (8-bit mode, source node 14/0x555) with pan 9000,
		// tilt 2000 and zoom 1480; a reply whose checksum is off by one is dropped and reads as 0.
		[Theory]
		[InlineData("cdomev1", "C1-E5-55-21-23-40-0F-23-28-07-D0-05-C8-75-1B-00", 90.0, 20.0, 2.0)]
		[InlineData("allviewv1", "C1-E5-55-21-23-40-0F-23-28-07-D0-05-C8-75-1B-00", 90.0, 20.0, 2.0)]
		[InlineData("cdomev1", "C1-E5-55-21-23-40-0F-23-28-07-D0-05-C8-76-1B-00", 0.0, 0.0, 0.0)]
		// Pan 7000 holds the escape byte, sent as 1B 03 as the encoders write it.
		[InlineData("cdomev1", "C1-E5-55-21-23-40-0F-1B-03-58-07-D0-05-C8-4D-1B-00", 70.0, 20.0, 2.0)]
		[InlineData("allviewv1", "C1-E5-55-21-23-40-0F-1B-03-58-07-D0-05-C8-4D-1B-00", 70.0, 20.0, 2.0)]
		public void GetPosition_ParsesTheDomesReply(string protocol, string reply, double pan, double tilt, double zoom)
		{
			SerialLink link = new SerialLink();
			IMediaSourceControl ctrl = Open(link, protocol, 0x123);
			byte[] replyBytes = Array.ConvertAll(reply.Split('-'), h => Convert.ToByte(h, 16));
			link.Reply = frame => replyBytes;

			double[] pos = (double[])ctrl.Control(PtzCommands.AbsoluteGetPosition, null);

			Assert.Equal("C1-21-23-E5-55-40-0F-00-00-00-00-00-00-64-1B-00", Frames(link.Sent));
			Assert.Equal(new double[] { pan, tilt, zoom }, pos);
		}

		// The dome answers the preset seek too (pan 9000); the position request then gets its own
		// reply (pan 6000), not the one left over from the seek.
		[Theory]
		[InlineData("cdomev1")]
		[InlineData("allviewv1")]
		public void GetPosition_TakesItsOwnReplyNotAnEarlierOne(string protocol)
		{
			SerialLink link = new SerialLink();
			IMediaSourceControl ctrl = Open(link, protocol, 0x123);
			Queue<string> replies = new Queue<string>(new string[] {
				"C1-E5-55-21-23-40-0F-23-28-07-D0-05-C8-75-1B-00",
				"C1-E5-55-21-23-40-0F-17-70-07-D0-05-C8-39-1B-00" });
			link.Reply = frame => Array.ConvertAll(replies.Dequeue().Split('-'), h => Convert.ToByte(h, 16));

			Assert.True((bool)ctrl.Control(PtzCommands.PresetSeekPreset, 4));
			double[] pos = (double[])ctrl.Control(PtzCommands.AbsoluteGetPosition, null);

			Assert.Equal(new double[] { 60.0, 20.0, 2.0 }, pos);
		}

		// All three at zero: the zoom stop and then the all-stop for pan and tilt.
		[Fact]
		public void SensormaticStopSendsAllStop()
		{
			SerialLink link = new SerialLink();
			IMediaSourceControl ctrl = Open(link, "sensormatic", 5);

			Assert.True((bool)ctrl.Control(PtzCommands.SetDirection, new double[] { 0, 0, 0 }));

			Assert.Equal("05-8C-6F | 05-93-68", Frames(link.Sent));
		}

		// Privaza reads aux 1 with 0x48/2; the same packet for aux 0 is the infrared command, so aux
		// 0 is not queried.
		[Fact]
		public void PrivazaAuxZeroQueryLeavesTheInfraredAlone()
		{
			SerialLink link = new SerialLink();
			IMediaSourceControl ctrl = Open(link, "ganzptv32", 5);

			Assert.False((bool)ctrl.Control(PtzCommands.AuxGetValue, 0));
			Assert.True((bool)ctrl.Control(PtzCommands.AuxGetValue, 1));

			Assert.Equal("05-00-48-02-01-4E", Frames(link.Sent));
		}

		[Fact]
		public void SetProtocol_TakesOnlyTheNamesTheDeviceOffers()
		{
			SerialLink link = new SerialLink("pelcod");
			IMediaSourceControl ctrl = link;

			Assert.Equal(new string[] { "pelcod" }, (string[])ctrl.Control(PtzCommands.GetProtocols, null));
			Assert.False((bool)ctrl.Control(PtzCommands.SetProtocol, "cdomev1"));
			Assert.Throws<NotSupportedException>(() => ctrl.Control(PtzCommands.PresetSeekPreset, 0));
			Assert.True((bool)ctrl.Control(PtzCommands.SetProtocol, "pelcod"));
			Assert.Equal("pelcod", link.Protocol);
			Assert.Contains(PtzCommands.PresetSeekPreset, ctrl.ListControls());
			Assert.Throws<NotSupportedException>(() => ctrl.Control(PtzCommands.AbsoluteGetPosition, null));
		}

		[Fact]
		public void DirectProtocol_UsesTheDevicesOwnHandlers()
		{
			SerialLink link = new SerialLink();
			IPTZControl ptz = link;

			Assert.True(ptz.SetProtocol("direct"));
			Assert.True(ptz.SetDirection(1, -2, 3));

			Assert.Equal(new double[] { 1, -2, 3 }, link.DirectMove);
			Assert.Empty(link.Sent);
			Assert.False(ptz.AreControlsSupported(PtzCommands.PresetSeekPreset));
		}

		[Fact]
		public void EnablePTZ_ReportsWhetherTheChannelReachedTheState()
		{
			SerialLink link = new SerialLink();
			IMediaSourceControl ctrl = Open(link, "pelcod", 1);

			Assert.True((bool)ctrl.Control(PtzCommands.EnablePTZ, true));
			Assert.True((bool)ctrl.Control(PtzCommands.GetPTZState, null));
			Assert.True((bool)ctrl.Control(PtzCommands.EnablePTZ, false));
			Assert.False((bool)ctrl.Control(PtzCommands.GetPTZState, null));

			link.CanOpen = false;
			Assert.False((bool)ctrl.Control(PtzCommands.EnablePTZ, true));
			Assert.False((bool)ctrl.Control(PtzCommands.GetPTZState, null));
		}
	}
}
