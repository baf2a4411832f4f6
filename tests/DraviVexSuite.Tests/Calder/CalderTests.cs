using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Calder;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Xunit;

namespace DraviVexSuite.Tests.Calder
{
	/// <summary>
	/// CalderAccess: an MPEG-2 TS received over UDP on 127.0.0.1 and split into program and
	/// elementary sources, the export sink writing through the codec library, and an MJPEG
	/// file in the working directory.
	/// </summary>
	public class CalderTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, PacketType type, ulong ts, byte[] data)> Packets =
				new BlockingCollection<(MediaDescription, PacketType, ulong, byte[])>();
			public Sink() : base("/test/calder/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p)
			{
				Packets.Add((p.ProfileInformation.Description, p.Type, p.ProfileInformation.Timestamp, p.PayLoadDataCopy));
			}
			public (MediaDescription desc, PacketType type, ulong ts, byte[] data) Next()
			{
				(MediaDescription, PacketType, ulong, byte[]) pkt;
				Assert.True(Packets.TryTake(out pkt, 10000), "no media arrived");
				return pkt;
			}
		}

		/// <summary>A source the test feeds, standing for the recording an export reads.</summary>
		private sealed class PushSource : BaseMedSrc
		{
			public PushSource(MediaDescription desc) : base("/test/calder/source", desc) { }
			public void Push(MediaPacket p) { SendMediaToSinks(p); }
		}

		/// <summary>A command as the router hands it on: "/calder" + target, split into layer and target.</summary>
		private static AccCmd Cmd(string name, string target)
		{
			AccCmd cmd = new AccCmd(name, "/calder" + target);
			typeof(AccCmd).GetMethod("SetAccessTarget", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cmd, new object[] { "/calder", target });
			return cmd;
		}

		private static int FreeUdpPort()
		{
			using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return ((IPEndPoint)client.Client.LocalEndPoint).Port;
		}

		/// <summary>A 188-byte TS packet; the payload is padded with 0xFF.</summary>
		private static byte[] Ts(int pid, bool pusi, int cc, params byte[] payload)
		{
			byte[] ab = new byte[188];
			for (int i = 4; i < 188; i++)
				ab[i] = 0xFF;
			ab[0] = 0x47;
			ab[1] = (byte)((pusi ? 0x40 : 0) | (pid >> 8));
			ab[2] = (byte)pid;
			ab[3] = (byte)(0x10 | (cc & 0x0F));
			payload.CopyTo(ab, 4);
			return ab;
		}

		/// <summary>PAT: program 1 on PMT PID 0x100. PMT: PCR and MPEG-2 video (type 2) on PID 0x101,
		/// MPEG-2 audio (type 4) on PID 0x102.</summary>
		private static readonly byte[] Pat = Ts(0, true, 0, 0, 0x00, 0xB0, 13, 0, 1, 0xC1, 0, 0, 0, 1, 0xE1, 0x00, 0, 0, 0, 0);
		private static readonly byte[] Pmt = Ts(0x100, true, 0, 0, 0x02, 0xB0, 23, 0, 1, 0xC1, 0, 0, 0xE1, 0x01, 0xF0, 0, 0x02, 0xE1, 0x01, 0xF0, 0,
			0x04, 0xE1, 0x02, 0xF0, 0, 0, 0, 0, 0);

		/// <summary>One PES in one TS packet: an I picture (00 00 01 00, coding type 1) with PTS pts.</summary>
		private static byte[] VideoPes(int cc, long pts)
		{
			byte[] pes = new byte[184];
			byte[] head = { 0, 0, 1, 0xE0, 0, 178, 0x80, 0x80, 5,
				(byte)(0x21 | ((pts >> 29) & 0x0E)), (byte)(pts >> 22), (byte)(0x01 | ((pts >> 14) & 0xFE)), (byte)(pts >> 7), (byte)(0x01 | ((pts << 1) & 0xFE)),
				0, 0, 1, 0x00, 0x00, 0x08 };
			head.CopyTo(pes, 0);
			return Ts(0x101, true, cc, pes);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void UnicastTransportStreamIsDemultiplexedIntoVideoSource(bool fRtp)
		{
			int port = FreeUdpPort();
			string target = "/h222Transport/unicast/127.0.0.1:" + port + "/program/source/1/video/source/257";
			CalderAccess acc = new CalderAccess();
			bool fStop = false;
			Thread sender = new Thread(() =>
			{
				using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				{
					for (int n = 0; n < 500 && !fStop; n++)
					{
						MemoryStream ms = new MemoryStream();
						if (fRtp)
							ms.Write(new byte[] { 0x80, 33, (byte)(n >> 8), (byte)n, 0, 0, 0, 0, 1, 2, 3, 4 }, 0, 12);
						ms.Write(Pat, 0, 188);
						ms.Write(Pmt, 0, 188);
						ms.Write(VideoPes(n, 3600L * n), 0, 188);
						udp.Send(ms.ToArray(), (int)ms.Length, new IPEndPoint(IPAddress.Loopback, port));
						Thread.Sleep(20);
					}
				}
			});
			sender.IsBackground = true;
			sender.Start();
			try
			{
				Assert.True(acc.SendCommand(Cmd("start", target)).Success);
				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(target);
				Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG2_ES, src.Description.MinorType);
				Assert.Equal(MediaFamilyType.MFT_CALDER, src.Description.MediaFamily);
				src.AttachMediaSink(sink);

				var first = sink.Next();
				var second = sink.Next();
				Assert.Equal(new byte[] { 0, 0, 1, 0 }, new ArraySegment<byte>(first.data, 0, 4));
				Assert.Equal(170, first.data.Length);
				Assert.Equal(PacketType.PKT_KEYFRAME | PacketType.PKT_STARTOFFRAME, first.type);
				Assert.Equal(3600UL, second.ts - first.ts);
				Assert.Equal(MediaMinorType.MMT_AUDIO_MPEG2, acc.GetMediaSource(target.Replace("video/source/257", "audio/source/258")).Description.MinorType);
				src.DetachMediaSink(sink);
			}
			finally
			{
				fStop = true;
				sender.Join();
			}
		}

		[Fact]
		public void FileExportWritesMediaButNotFormatChangeOrControlPackets()
		{
			string file = "calder-export-" + Guid.NewGuid().ToString("N") + ".mp4";
			string target = "/fileexport/sink/mp4/" + file;
			CalderAccess acc = new CalderAccess();
			try
			{
				Assert.True(acc.SendCommand(Cmd("start", target)).Success);
				IMediaSink sink = acc.GetMediaSink(target);
				PushSource src = new PushSource(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_H264, MediaFamilyType.MFT_CALDER));
				src.AttachMediaSink(sink);
				Assert.True(File.Exists(file));

				PacketType[] types = { PacketType.PKT_KEYFRAME, PacketType.FormatChange, PacketType.PKT_RTPCTRL, PacketType.PKT_PFRAME };
				for (int n = 0; n < types.Length; n++)
				{
					MediaPacket p = new MediaPacket(new SrcProfInfo(src.Description, (ulong)n * 3600), Encoding.ASCII.GetBytes("frame" + n + ";"));
					p.Type = types[n];
					src.Push(p);
				}
				Assert.True(acc.SendCommand(Cmd("stop", target)).Success);
				Assert.Equal("frame0;frame3;", File.ReadAllText(file));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void TransportStreamFileGoesOnPastAPacketWithoutSyncByte()
		{
			string file = "calder-" + Guid.NewGuid().ToString("N") + ".mpg";
			byte[] head = Encoding.ASCII.GetBytes("vpenc=mpeg\ndata_offset=64\n\n".PadRight(64, ' '));
			MemoryStream ms = new MemoryStream();
			ms.Write(head, 0, 64);
			ms.Write(Pat, 0, 188);
			ms.Write(Pmt, 0, 188);
			ms.Write(new byte[188], 0, 188);		// a packet that lost its sync byte
			for (int n = 0; n < 3; n++)
				ms.Write(VideoPes(n, 3600L * n), 0, 188);
			File.WriteAllBytes(file, ms.ToArray());
			try
			{
				CalderAccess acc = new CalderAccess();
				string target = "/h222Transport/file/" + file + "/program/source/1/video/source/257";
				Assert.True(acc.SendCommand(Cmd("start", target)).Success);
				Sink sink = new Sink();
				acc.GetMediaSource(target).AttachMediaSink(sink);
				Assert.Equal(new byte[] { 0, 0, 1, 0 }, new ArraySegment<byte>(sink.Next().data, 0, 4));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void MjpegFileDeliversEachFrameOfTheFile()
		{
			string file = "calder-" + Guid.NewGuid().ToString("N") + ".mjp";
			byte[] jpeg = TestMedia.Jpeg;
			byte[] head = Encoding.ASCII.GetBytes("vpenc=mjpeg\ndata_offset=64\nvpinterlaced=no\n\n".PadRight(64, ' '));
			MemoryStream ms = new MemoryStream();
			ms.Write(head, 0, 64);
			for (int n = 0; n < 3; n++)
			{
				ms.Write(new byte[] { 0xFD, 0xFF, (byte)(12 + jpeg.Length), (byte)((12 + jpeg.Length) >> 8), 12, 0, (byte)n, 0, 0, 0, 0, 0 }, 0, 12);
				ms.Write(jpeg, 0, jpeg.Length);
			}
			File.WriteAllBytes(file, ms.ToArray());
			try
			{
				CalderAccess acc = new CalderAccess();
				string target = "/mjpeg/file/" + file;
				Assert.True(acc.SendCommand(Cmd("start", target)).Success);
				Sink sink = new Sink();
				acc.GetMediaSource(target).AttachMediaSink(sink);
				for (int n = 0; n < 3; n++)
				{
					var frame = sink.Next();
					Assert.Equal(jpeg, frame.data);
					Assert.Equal(MediaMinorType.MMT_VIDEO_MJPEG, frame.desc.MinorType);
					Assert.True((frame.type & PacketType.PKT_KEYFRAME) != 0);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
