using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.MpegPS;
using Galvoza.Core.Utilities;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// An MPEG program stream received over UDP: MPProgSource reads the program stream map,
	/// creates one source per elementary stream and feeds it the PES packets.
	/// </summary>
	public class MpegPsTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private sealed class SourceTable : ISourceTable
		{
			public readonly ConcurrentDictionary<string, IMediaSource> Sources = new ConcurrentDictionary<string, IMediaSource>();
			public IMediaSource GetSource(string name) { IMediaSource s; Sources.TryGetValue(name, out s); return s; }
			public ICollection GetSources() { return new ArrayList(Sources.Values.ToArray()); }
			public void AddSource(string name, IMediaSource source) { Sources[name] = source; }
			public void RemoveSource(string name) { IMediaSource s; Sources.TryRemove(name, out s); }
		}

		private sealed class RefCounter : IRefCounter
		{
			public int Count;
			public void Addref() { Interlocked.Increment(ref Count); }
			public void Release() { Interlocked.Decrement(ref Count); }
		}

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaPacket> Packets = new BlockingCollection<MediaPacket>();
			public Sink() : base("/test/ps/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Packets.Add(mPacket); }
		}

		[Fact]
		public void ProgramStreamFeedsElementaryVideoSource()
		{
			SourceTable table = new SourceTable();
			RefCounter refs = new RefCounter();
			UdpConn rx = new UdpConn(new NetNode("127.0.0.1", 0), "test ps rx");
			UdpConn tx = new UdpConn(new NetNode("127.0.0.1", 0), "test ps tx");
			NetNode dest = new NetNode((IPEndPoint)rx.LocalAddr);
			MPProgSource prog = new MPProgSource("/test/ps", refs, rx, table, false, 0);
			try
			{
				tx.SendTo(MpegStreamBuilder.Concat(
					MpegStreamBuilder.PackHeader(),
					MpegStreamBuilder.ProgramStreamMap(0x02, 0xE0),
					MpegStreamBuilder.Pes(0xE0, 90000, MpegStreamBuilder.Mpeg2Video(1))), dest);

				IMediaSource video = null;
				for (int i = 0; i < 100 && video == null; i++)
				{
					Thread.Sleep(50);
					video = table.GetSource("/test/ps/video/source/0");
				}
				Assert.NotNull(video);
				Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG2_ES, video.Description.MinorType);

				Sink sink = new Sink();
				video.AttachMediaSink(sink);
				Assert.Equal(1, refs.Count);

				byte[] es = MpegStreamBuilder.Mpeg2Video(2);
				tx.SendTo(MpegStreamBuilder.Concat(
					MpegStreamBuilder.PackHeader(),
					MpegStreamBuilder.Pes(0xE0, 93600, es)), dest);

				MediaPacket pkt;
				Assert.True(sink.Packets.TryTake(out pkt, Wait), "no video packet");
				Assert.Equal(93600ul, pkt.ProfileInformation.Timestamp);
				Assert.Equal(PacketType.PKT_PFRAME, pkt.Type & (PacketType.PKT_PFRAME | PacketType.PKT_KEYFRAME));
				Assert.Equal(es, pkt.MediaData);
			}
			finally
			{
				prog.Dispose();
				tx.Close();
				rx.Close();
			}
		}

		[Fact]
		public void ResentMapAddsNewAudioStream()
		{
			SourceTable table = new SourceTable();
			UdpConn rx = new UdpConn(new NetNode("127.0.0.1", 0), "test ps rx");
			UdpConn tx = new UdpConn(new NetNode("127.0.0.1", 0), "test ps tx");
			NetNode dest = new NetNode((IPEndPoint)rx.LocalAddr);
			MPProgSource prog = new MPProgSource("/test/ps", new RefCounter(), rx, table, false, 0);
			// The map sent again lists the known video stream 0xE0 first, then audio 0xC0 (type 3).
			byte[] map2 = {
				0x00, 0x00, 0x01, 0xBC, 0x00, 0x12, 0x80, 0x01, 0x00, 0x00, 0x00, 0x08,
				0x02, 0xE0, 0x00, 0x00, 0x03, 0xC0, 0x00, 0x00, 0, 0, 0, 0 };
			try
			{
				tx.SendTo(MpegStreamBuilder.Concat(MpegStreamBuilder.PackHeader(),
					MpegStreamBuilder.ProgramStreamMap(0x02, 0xE0)), dest);
				for (int i = 0; i < 100 && table.GetSource("/test/ps/video/source/0") == null; i++)
					Thread.Sleep(50);
				Assert.NotNull(table.GetSource("/test/ps/video/source/0"));

				tx.SendTo(MpegStreamBuilder.Concat(MpegStreamBuilder.PackHeader(), map2), dest);
				IMediaSource audio = null;
				for (int i = 0; i < 100 && audio == null; i++)
				{
					Thread.Sleep(50);
					audio = table.GetSource("/test/ps/audio/source/0");
				}
				Assert.NotNull(audio);
				Assert.Equal(MediaMajorType.MMT_AUDIO, audio.Description.MajorType);
			}
			finally
			{
				prog.Dispose();
				tx.Close();
				rx.Close();
			}
		}
	}
}
