using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using static DraviVexSuite.Tests.Fakes.FakeKtRecorder;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Rensavan;
using Xunit;

namespace DraviVexSuite.Tests.Rensavan
{
	/// <summary>
	/// Drives RensavanAccess against a fake recorder speaking KT on TCP (frame: FF FF, u16 type,
	/// u32 length, big-endian, then content); media arrives as GE chunks of MPEG-PS over UDP.
	/// </summary>
	public class RensavanTests
	{

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaPacket> Packets = new BlockingCollection<MediaPacket>();
			public Sink() : base("/test/rensavan/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Packets.Add(mPacket); }
		}

		/// <summary>A recorder source that keeps the packets a media stream hands it.</summary>
		private sealed class KeepSource : BladeBaseSource
		{
			public readonly List<MediaPacket> Packets = new List<MediaPacket>();
			public KeepSource(MediaDescription desc)
				: base("/test/rensavan/source", "s", 1, new NetNode(IPAddress.Loopback, 0), null, ConnectionProtocol.UDP, null, null, desc) { }
			protected override bool LiveSource { get { return false; } }
			protected override KTStreamType GetStreamType() { return KTStreamType.CUSTOM_MP4PS_UDP_LIVE; }
			protected override void OnMedia(MediaPacket mPacket) { Packets.Add(mPacket); }
		}

		/// <summary>Default replies: login accepted by a Blade, stream 7 opened, controls acknowledged.</summary>
		private static byte[] Reply(int nType, byte[] abContent)
		{
			switch (nType)
			{
				case 1280: return Frame(26880, 1, 0, 0, 137);
				case 4096: return Frame(29696, 1, 0, 7, 0, 0);
				case 4098: return Frame(29698, 1, 0, 7, 0, 0, 0, 0);
				case 1: return Frame(25601, Encoding.ASCII.GetBytes("Lobby\0\0\0Gate\0\0\0\0"));
			}
			return null;
		}

		/// <summary>MPEG-4 VOP start (I picture) in a PES packet with PTS 90000, behind a pack header.</summary>
		private static readonly byte[] Es = { 0x00, 0x00, 0x01, 0xB6, 0x10, 0x22, 0x33, 0x44 };

		private static byte[] ProgramStream()
		{
			byte[] abPes = Concat(new byte[] { 0x00, 0x00, 0x01, 0xE0, 0x00, (byte)(8 + Es.Length), 0x84, 0x80, 0x05,
				0x21, 0x00, 0x05, 0xBF, 0x21 }, Es);
			return Concat(new byte[] { 0x00, 0x00, 0x01, 0xBA, 0x44, 0x00, 0x04, 0x00, 0x04, 0x01, 0x01, 0x89, 0xC3, 0xF8 }, abPes);
		}

		/// <summary>One GE chunk (14-byte header), with a 12-byte RTP header (marker set) in front for live.</summary>
		private static byte[] GeChunk(bool fRtp, byte nGeType, byte[] abPayload)
		{
			byte[] abGe = Concat(new byte[] { 0xFF, 0xFF, 0x01, nGeType, 0x00, 14, 0, 0, 0, 0 }, Be32(abPayload.Length), abPayload);
			return fRtp ? Concat(new byte[] { 0x80, 0xE0, 0x00, 0x01, 0, 0, 0, 0, 0, 0, 0, 1 }, abGe) : abGe;
		}

		/// <summary>Sends the datagrams to the port the open request named until the sink has a packet.</summary>
		private static MediaPacket SendUntilReceived(Sink sink, byte[] abOpen, params byte[][] datagrams)
		{
			int nPort = (abOpen[2] << 8) | abOpen[3];
			using (UdpClient udp = new UdpClient())
			{
				MediaPacket packet = null;
				for (int i = 0; i < 25 && packet == null; i++)
				{
					foreach (byte[] ab in datagrams)
						udp.Send(ab, ab.Length, new IPEndPoint(IPAddress.Loopback, nPort));
					sink.Packets.TryTake(out packet, 200);
				}
				return packet;
			}
		}

		private static RensavanAccess Connect(FakeKtRecorder rec)
		{
			RensavanAccess acc = new RensavanAccess();
			Assert.True(acc.SendCommand(new AccCmd("connect", "/" + rec.Device.Address + "/control/x")).Success);
			return acc;
		}

		private static void Disconnect(RensavanAccess acc, FakeKtRecorder rec)
		{
			acc.SendCommand(new AccCmd("disconnect", "/" + rec.Device.Address + "/control/x"));
			rec.Dispose();
		}

		[Fact]
		public void LiveStreamLogsInOpensUdpStreamAndDeliversRtpFrames()
		{
			FakeKtRecorder rec = new FakeKtRecorder(Reply);
			RensavanAccess acc = Connect(rec);
			try
			{
				Assert.Equal(5, rec.Request(1280).Length);	// connection type + 4-byte password

				string target = "/" + rec.Device.Address + "/udp/video/source/mpeg4/1";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Sink sink = new Sink();
				acc.GetMediaSource(target).AttachMediaSink(sink);
				Assert.True(acc.SendCommand(new AccCmd("startstream", target)).Success);

				byte[] abOpen = rec.Request(4096);
				Assert.Equal(30, abOpen[0]);	// live MPEG-4 PS over UDP
				Assert.Equal(1, abOpen[1]);		// camera
				Assert.Equal(1, abOpen[8]);		// NAT setting for UDP
				Assert.Equal(new byte[] { 0, 7, 0, 0, 0, 0, 0, 0 }, rec.Request(4098));	// play stream 7

				MediaPacket packet = SendUntilReceived(sink, abOpen, GeChunk(true, 0x02, ProgramStream()));
				Assert.NotNull(packet);
				Assert.Equal(Es, packet.PayLoadDataCopy);
				PacketType flags = PacketType.PKT_STARTOFFRAME | PacketType.PKT_KEYFRAME | PacketType.PKT_ENDOFFRAME;
				Assert.Equal(flags, packet.Type & flags);
				Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG4, packet.ProfileInformation.Description.MinorType);
				Assert.Equal(MediaFamilyType.MFT_RENSAVAN_LIVE, packet.ProfileInformation.Description.MediaFamily);
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void AudioStreamPacketsTakeTheirPesPresentationTime()
		{
			KeepSource src = new KeepSource(new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_MPEG2,
				MediaFamilyType.MFT_RENSAVAN_RECORD, ProfileType.PFL_NONE));
			TALRELINMediaStream stream = new TALRELINMediaStream(new UdpConn(new NetNode(IPAddress.Loopback, 0), "audio"), false, src, false);
			try
			{
				// An MPEG audio PES (stream 0xC0) with PTS 90000.
				byte[] abPes = { 0x00, 0x00, 0x01, 0xC0, 0x00, 12, 0x84, 0x80, 0x05, 0x21, 0x00, 0x05, 0xBF, 0x21, 0xFF, 0xFD, 0x90, 0x00 };
				stream.SendPacket(new PesPacket(new MemoryStream(abPes)));
				Assert.Equal(90000UL, src.Packets[0].ProfileInformation.Timestamp);
			}
			finally
			{
				stream.Dispose();
			}
		}

		[Fact]
		public void RefusedLoginLeavesNoSessionForStreams()
		{
			FakeKtRecorder rec = new FakeKtRecorder((nType, ab) => nType == 1280 ? Frame(26880, 2, 0, 0, 137) : null);
			RensavanAccess acc = new RensavanAccess();
			try
			{
				Assert.False(acc.SendCommand(new AccCmd("connect", "/" + rec.Device.Address + "/control/x")).Success);
				Assert.False(acc.SendCommand(new AccCmd("start", "/" + rec.Device.Address + "/udp/video/source/mpeg4/1")).Success);
			}
			finally
			{
				rec.Dispose();
			}
		}

		[Fact]
		public void ASecondConnectIsRefusedAndLeavesTheSessionConnected()
		{
			FakeKtRecorder rec = new FakeKtRecorder(Reply);
			RensavanAccess acc = Connect(rec);
			try
			{
				RensavanSession session = (RensavanSession)acc.GetDeviceControl("/127.0.0.1/control");
				Assert.Throws<InvalidOperationException>(() => session.Connect());
				Assert.True(session.SendRawMessage(new byte[] { 0xFF }, 0, 1));
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void PlaybackControlRequestsCarryCommandSpeedAndTime()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 8, 9);
			DateTime dtFrame = dtBegin.AddSeconds(5);
			FakeKtRecorder rec = new FakeKtRecorder(Reply);
			RensavanAccess acc = Connect(rec);
			try
			{
				string target = "/" + rec.Device.Address + "/udp/video/source/mpeg4/2/" + dtBegin.Ticks + "/rec1";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(target);
				src.AttachMediaSink(sink);
				Assert.True(acc.SendCommand(new AccCmd("startstream", target)).Success);
				byte[] abOpen = rec.Request(4096);
				Assert.Equal(11, abOpen[0]);	// playback MPEG-4 PS over UDP
				Assert.Equal(2, abOpen[1]);

				IMediaSourceControl ctrl = src.SourceControl;
				ctrl.Start();
				Assert.Equal(Concat(new byte[] { 0, 7, 0, 0 }, KtTime(dtBegin)), rec.Request(4098, 0));	// play forward from begin

				// recorded chunks carry no RTP header; a frame header gives the recorder's time
				byte[] abTime = Concat(KtTime(dtFrame), new byte[] { 0, 0 });
				MediaPacket packet = SendUntilReceived(sink, abOpen, GeChunk(false, 0x04, abTime), GeChunk(false, 0x02, ProgramStream()));
				Assert.NotNull(packet);
				Assert.Equal(Es, packet.PayLoadDataCopy);
				Assert.Equal(dtFrame, packet.MediaParameters["absDateTime"]);

				ctrl.AbsPosition = TimeSpan.FromMinutes(10);
				Assert.Equal(Concat(new byte[] { 0, 7, 0, 0 }, KtTime(dtBegin.AddMinutes(10))), rec.Request(4098, 1));
				ctrl.Speed = -2;
				Assert.Equal(Concat(new byte[] { 0, 7, 1, 1 }, KtTime(dtFrame)), rec.Request(4098, 2));	// backward, speed offset 1
				ctrl.Control("playSkipOneFrameFW", null);
				Assert.Equal(new byte[] { 0, 7, 2, 0, 0, 0, 0, 0 }, rec.Request(4098, 3));	// stop, then single step
				Assert.Equal(Concat(new byte[] { 0, 7, 4, 0 }, KtTime(dtFrame.AddSeconds(5))), rec.Request(4098, 4));
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void ExportRequestsTheInputsBlocksAndPassesThemOn()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 0, 0);
			DateTime dtEnd = dtBegin.AddMinutes(1);
			byte[] abBlockData = new byte[4096];
			FakeKtRecorder rec = new FakeKtRecorder((nType, ab) =>
			{
				switch (nType)
				{
					case 2560:	// one volume: recorded blocks, start, end; then the unit type
						return Frame(28160, Concat(Be32(3), KtTime(dtBegin.AddHours(-1)), KtTime(dtEnd.AddHours(1)), new byte[] { 137 }));
					case 2564:	// blocks 7 and 8 of input 2 inside the span, block 9 of input 3
						return Frame(25600, Concat(BladeMiniHeader(7, 2, dtBegin, dtBegin.AddSeconds(30)),
							BladeMiniHeader(8, 2, dtBegin.AddSeconds(30), dtEnd), BladeMiniHeader(9, 3, dtBegin, dtEnd)));
					case 4099:
						for (int i = 0; i < abBlockData.Length; i++)
							abBlockData[i] = ab[3];
						return Frame(29699, Concat(ab, abBlockData));
				}
				return Reply(nType, ab);
			});
			RensavanAccess acc = Connect(rec);
			try
			{
				string target = "/" + rec.Device.Address + "/tcp/export/source/mpeg4/2/" + dtBegin.Ticks + "/" + dtEnd.Ticks + "/exp1";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Sink sink = new Sink();
				acc.GetMediaSource(target).AttachMediaSink(sink);
				Assert.True(acc.SendCommand(new AccCmd("startstream", target)).Success);

				Assert.Equal(new byte[] { 0 }, rec.Request(2564));	// volume 0
				for (int nBlock = 7; nBlock <= 8; nBlock++)
				{
					MediaPacket packet;
					Assert.True(sink.Packets.TryTake(out packet, 5000));
					Assert.Equal(Be32(nBlock), rec.Request(4099, nBlock - 7));
					byte[] abPayload = packet.PayLoadDataCopy;
					Assert.Equal(abBlockData.Length, abPayload.Length);
					Assert.All(abPayload, b => Assert.Equal(nBlock, b));
				}
				MediaPacket extra;
				Assert.False(sink.Packets.TryTake(out extra, 500));	// block 9 is another input's
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void ExportOfASpanBetweenTwoVolumesEndsWithoutData()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 0, 0);
			DateTime dtEnd = dtBegin.AddMinutes(1);
			FakeKtRecorder rec = new FakeKtRecorder((nType, ab) =>
			{
				if (nType == 2560)	// two volumes, one before and one after the span
					return Frame(28160, Concat(Be32(3), KtTime(dtBegin.AddHours(-2)), KtTime(dtBegin.AddHours(-1)),
						Be32(3), KtTime(dtEnd.AddHours(1)), KtTime(dtEnd.AddHours(2)), new byte[] { 137 }));
				return Reply(nType, ab);
			});
			RensavanAccess acc = Connect(rec);
			bool fDone = false;
			try
			{
				string target = "/" + rec.Device.Address + "/tcp/export/source/mpeg4/2/" + dtBegin.Ticks + "/" + dtEnd.Ticks + "/exp1";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				acc.GetMediaSource(target).AttachMediaSink(new Sink());
				System.Threading.Tasks.Task<AccResp> start = System.Threading.Tasks.Task.Run(() => acc.SendCommand(new AccCmd("startstream", target)));
				fDone = start.Wait(10000);
				Assert.True(fDone, "the export start did not return");
				Assert.False(start.Result.Success);
			}
			finally
			{
				if (fDone)
					Disconnect(acc, rec);
			}
		}

		private static byte[] BladeMiniHeader(int nBlock, int nInput, DateTime dtStart, DateTime dtEnd)
		{
			return Concat(KtTime(dtEnd), KtTime(dtStart), KtTime(dtEnd), new byte[] { 0, 1 }, Be32(nBlock),
				new byte[] { (byte)(nInput << 3), 0 }, new byte[12]);
		}

		[Fact]
		public void CameraTitleRequestGetsItsReplyThroughTheControlSession()
		{
			FakeKtRecorder rec = new FakeKtRecorder(Reply);
			RensavanAccess acc = Connect(rec);
			try
			{
				ISessionControl ctl = acc.GetDeviceControl("/127.0.0.1/control");
				using (MsgRspHandler rsp = new MsgRspHandler())
				{
					Assert.True(ctl.SendControlMessage(new KTCameraTitleRequest(), rsp, 0));
					KTCameraTitleRequestReply titles = rsp.ResponseMessage as KTCameraTitleRequestReply;
					Assert.NotNull(titles);
					Assert.Contains("Lobby", Encoding.ASCII.GetString(titles.CameraTitles));
				}
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}

		[Fact]
		public void PtzProxyPassesRawPtzMessagesWhilePtzNeedsTheLicensedRouter()
		{
			FakeKtRecorder rec = new FakeKtRecorder(Reply);
			RensavanAccess acc = Connect(rec);
			try
			{
				string proxy = "/" + rec.Device.Address + "/ptzProxy/source/1";
				Assert.True(acc.SendCommand(new AccCmd("start", proxy)).Success);
				Assert.Equal(true, acc.GetMediaSource(proxy).SourceControl.Control("ptzRawData", Frame(1792, 1, 0x20, 0x05)));
				Assert.Equal(new byte[] { 1, 0x20, 0x05 }, rec.Request(1792));

				Exception ex = Record.Exception(() => acc.SendCommand(new AccCmd("start", "/" + rec.Device.Address + "/ptz/source/1/proxy/host")));
				while (ex != null && !(ex is LicenseException))
					ex = ex.InnerException;
				Assert.NotNull(ex);
			}
			finally
			{
				Disconnect(acc, rec);
			}
		}
	}
}
