using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Xunit;

namespace DraviVexSuite.Tests.Deerpark
{
	/// <summary>
	/// DeerparkAccess (internal, built as the router's loader would): MJPEG over UDP on
	/// 127.0.0.1 and from a file, the encoded-file container, and the TS targets it forwards to
	/// /calder through the router.
	/// </summary>
	public class DeerparkTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, PacketType type, ulong ts, byte[] data)> Packets =
				new BlockingCollection<(MediaDescription, PacketType, ulong, byte[])>();
			public Sink() : base("/test/deerpark/sink") { }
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

		private static AccLayerBase NewAccess()
		{
			Type t = Type.GetType("Galvoza.Deerpark.DeerparkAccess, Galvoza.Deerpark", true);
			return (AccLayerBase)Activator.CreateInstance(t, true);
		}

		/// <summary>A command as the router hands it on: "/deerpark" + target, split into layer and target.</summary>
		private static AccCmd Cmd(string name, string target)
		{
			AccCmd cmd = new AccCmd(name, "/deerpark" + target);
			typeof(AccCmd).GetMethod("SetAccessTarget", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cmd, new object[] { "/deerpark", target });
			return cmd;
		}

		/// <summary>One PDU: the 12-byte little-endian scan header (marker, PDU length, 12, sequence, timestamp) and the JPEG.</summary>
		private static byte[] Pdu(ushort marker, ushort seq, byte[] jpeg)
		{
			byte[] ab = new byte[12 + jpeg.Length];
			BitConverter.GetBytes(marker).CopyTo(ab, 0);
			BitConverter.GetBytes((ushort)ab.Length).CopyTo(ab, 2);
			BitConverter.GetBytes((ushort)12).CopyTo(ab, 4);
			BitConverter.GetBytes(seq).CopyTo(ab, 6);
			jpeg.CopyTo(ab, 12);
			return ab;
		}

		[Fact]
		public void UnicastMjpegDeliversJpegOfEachValidPdu()
		{
			int port;
			using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
			string target = "/unicast/127.0.0.1:" + port + "/video/source/mjpeg";
			AccLayerBase acc = NewAccess();
			AccCmd cmd = Cmd("start", target);
			cmd.AddParam("Deerpark_vpinterlaced", "no");
			Assert.True(acc.SendCommand(cmd).Success);
			IMediaSource src = acc.GetMediaSource(target);
			Sink sink = new Sink();
			src.AttachMediaSink(sink);
			try
			{
				byte[] jpeg = TestMedia.Jpeg;
				using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				{
					byte[] bad = Pdu(0x0000, 1, new byte[] { 1, 2, 3 });
					byte[] good = Pdu(0xFFFD, 2, jpeg);
					udp.Send(bad, bad.Length, new IPEndPoint(IPAddress.Loopback, port));
					udp.Send(good, good.Length, new IPEndPoint(IPAddress.Loopback, port));
				}
				var frame = sink.Next();
				Assert.Equal(jpeg, frame.data);
				Assert.Equal(MediaMinorType.MMT_VIDEO_MJPEG, frame.desc.MinorType);
				Assert.Equal(MediaFamilyType.MFT_DEERPARK, frame.desc.MediaFamily);
				PacketType whole = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_KEYFRAME;
				Assert.Equal(whole, frame.type & whole);
			}
			finally
			{
				((IDisposable)src).Dispose();
			}
		}

		[Fact]
		public void MjpegFileIsReadFromItsDataOffset()
		{
			string file = "deerpark-" + Guid.NewGuid().ToString("N") + ".mjp";
			byte[] jpeg = TestMedia.Jpeg;
			MemoryStream ms = new MemoryStream();
			byte[] head = Encoding.ASCII.GetBytes("vpenc=mjpeg\ndata_offset=48\n\n".PadRight(48, ' '));
			ms.Write(head, 0, head.Length);
			for (ushort n = 0; n < 2; n++)
			{
				byte[] pdu = Pdu(0xFFFD, n, jpeg);
				ms.Write(pdu, 0, pdu.Length);
			}
			File.WriteAllBytes(file, ms.ToArray());
			try
			{
				AccLayerBase acc = NewAccess();
				string target = "/mjpeg/file/" + file;
				Assert.True(acc.SendCommand(Cmd("start", target)).Success);
				Sink sink = new Sink();
				acc.GetMediaSource(target).AttachMediaSink(sink);
				Assert.Equal(jpeg, sink.Next().data);
				var second = sink.Next();
				Assert.Equal(jpeg, second.data);
				Assert.Equal(MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED, second.desc.MinorType);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void EncodedFileContainerHandsCodecFramesToItsVideoSourceUntilFileEnd()
		{
			string file = "deerpark-" + Guid.NewGuid().ToString("N") + ".mp4";
			File.WriteAllBytes(file, new byte[16]);
			try
			{
				AccLayerBase acc = NewAccess();
				Assert.ThrowsAny<Exception>(() => acc.SendCommand(Cmd("start", "/mp4/file/missing-" + file + "/1")));

				string container = "/mp4/file/" + file + "/1";
				Assert.True(acc.SendCommand(Cmd("start", container)).Success);
				IMediaSource src = acc.GetMediaSource(container);
				Assert.True(src is IMediaContainer);
				Assert.Equal(MediaMajorType.MMT_MULTIPLEXED, src.Description.MajorType);

				// The codec library's frame callback, as it reads a key frame (KEY | END | START) at 1 s.
				MethodInfo onFrame = src.GetType().GetMethod("OnEncodedFrameRead", BindingFlags.Instance | BindingFlags.NonPublic);
				byte[] frame = { 0, 0, 1, 0xB6, 0x10, 0x20 };
				Thread codec = new Thread(() => onFrame.Invoke(src, new object[] { 0, null, 1000000UL, 0UL, 25u, frame.Length, frame,
					(int)MediaMajorType.MMT_VIDEO, (int)MediaMinorType.MMT_VIDEO_MPEG4 }));
				codec.IsBackground = true;
				codec.Start();

				IMediaSource video = null;
				for (int n = 0; n < 100 && (video = acc.GetMediaSource(container + "/video/source/0")) == null; n++)
					Thread.Sleep(50);
				Assert.NotNull(video);
				Sink sink = new Sink();
				video.AttachMediaSink(sink);
				var pkt = sink.Next();
				Assert.Equal(frame, pkt.data);
				Assert.Equal(90000UL, pkt.ts);
				Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG4, pkt.desc.MinorType);
				Assert.Equal(PacketType.PKT_KEYFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_STARTOFFRAME | PacketType.PKT_WHOLEFRAME, pkt.type);
				codec.Join();

				onFrame.Invoke(src, new object[] { 0, null, 0UL, 0UL, 32u, 0, new byte[0], 0, 0 });
				for (int n = 0; n < 100 && (acc.GetMediaSource(container) != null || acc.GetMediaSource(container + "/video/source/0") != null); n++)
					Thread.Sleep(50);
				Assert.Null(acc.GetMediaSource(container));
				Assert.Null(acc.GetMediaSource(container + "/video/source/0"));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void EncodedFileContainerKeepsAudioFramesOffItsVideoSource()
		{
			string file = "deerpark-" + Guid.NewGuid().ToString("N") + ".mp4";
			File.WriteAllBytes(file, new byte[16]);
			try
			{
				AccLayerBase acc = NewAccess();
				string container = "/mp4/file/" + file + "/1";
				Assert.True(acc.SendCommand(Cmd("start", container)).Success);
				IMediaSource src = acc.GetMediaSource(container);

				// The codec library's frame callback: a video frame, an audio frame, a video frame, file end.
				MethodInfo onFrame = src.GetType().GetMethod("OnEncodedFrameRead", BindingFlags.Instance | BindingFlags.NonPublic);
				byte[] video = { 0, 0, 1, 0xB6, 0x10, 0x20 };
				byte[] audio = { 0xFF, 0x7F, 0x00, 0x80 };
				Thread codec = new Thread(() =>
				{
					for (int n = 0; n < 3; n++)
					{
						bool fAudio = n == 1;
						byte[] frame = fAudio ? audio : video;
						onFrame.Invoke(src, new object[] { 0, null, 1000000UL * (ulong)(n + 1), 0UL, 25u, frame.Length, frame,
							(int)(fAudio ? MediaMajorType.MMT_AUDIO : MediaMajorType.MMT_VIDEO),
							(int)(fAudio ? MediaMinorType.MMT_AUDIO_G711_ULAW : MediaMinorType.MMT_VIDEO_MPEG4) });
					}
					onFrame.Invoke(src, new object[] { 0, null, 0UL, 0UL, 32u, 0, new byte[0], 0, 0 });
				});
				codec.IsBackground = true;
				codec.Start();

				Sink videoSink = new Sink();
				Sink audioSink = new Sink();
				foreach (var (path, sink) in new[] { ("/video/source/0", videoSink), ("/audio/source/0", audioSink) })
				{
					IMediaSource stream = null;
					for (int n = 0; n < 100 && (stream = acc.GetMediaSource(container + path)) == null; n++)
						Thread.Sleep(50);
					Assert.NotNull(stream);
					stream.AttachMediaSink(sink);
				}
				Assert.Equal(audio, audioSink.Next().data);
				Assert.Equal(video, videoSink.Next().data);
				Assert.Equal(video, videoSink.Next().data);
				codec.Join();
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void TransportStreamTargetsGoToCalderThroughTheLicensedRouter()
		{
			AccLayerBase acc = NewAccess();
			Exception ex = Record.Exception(() => acc.SendCommand(Cmd("start", "/h222Transport/unicast/127.0.0.1:5000")));
			while (ex != null && !(ex is LicenseException))
				ex = ex.InnerException;
			Assert.NotNull(ex);
		}
	}
}
