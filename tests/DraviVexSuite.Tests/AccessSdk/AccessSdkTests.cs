using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Galvoza.Core.Media;
using Galvoza.SDKs.NMAccessSDK;
using Galvoza.Shared;
using Xunit;

namespace DraviVexSuite.Tests.AccessSdk
{
	/// <summary>
	/// The access SDK behind its licence: a RAW export fed by a recorded source, the frame sinks of
	/// StreamClient, and the refusing router.
	/// </summary>
	public class AccessSdkTests
	{
		/// <summary>A source the test feeds, as the router hands out a recording or a camera.</summary>
		private sealed class TestSource : BaseMedSrc
		{
			public TestSource(MediaDescription desc) : base("/test/recorder/source/1", desc) { }
			public void Push(MediaDescription desc, ulong ts, PacketType type, string data)
			{
				MediaPacket p = new MediaPacket(new SrcProfInfo(desc, ts), Encoding.ASCII.GetBytes(data));
				p.Type = type;
				Push(p);
			}
			public void Push(MediaPacket p) { SendMediaToSinks(p); }
		}

		private static readonly MediaDescription Jpeg = new MediaDescription(MediaMajorType.MMT_VIDEO,
			MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
		private static readonly MediaDescription H264 = new MediaDescription(MediaMajorType.MMT_VIDEO,
			MediaMinorType.MMT_VIDEO_H264, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
		private static readonly MediaDescription Audio = new MediaDescription(MediaMajorType.MMT_AUDIO,
			MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);
		private static readonly MediaDescription Mux = new MediaDescription(MediaMajorType.MMT_MULTIPLEXED,
			MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);

		private static T Field<T>(object obj, string name)
		{
			return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
		}

		[Fact]
		public void InitialiseAndFormatExportAreRefusedWithoutLicence()
		{
			Assert.Throws<LicenseException>(() => NMAccessLib.Initialise());
			Assert.False(NMAccessLib.IsInitialised);
			// Every format but RAW is written by a file-export sink the router hands out.
			Assert.Throws<LicenseException>(() => new ExportClient("refused.mp4", FileFormat.FFMT_MP4,
				SignalFormat.SIGFMT_NOT_USED, DateTime.Now, TimeSpan.FromMinutes(1), null, null));
		}

		/// <summary>
		/// The recorded source feeds the client (progress, completion) and the RAW sink (the file);
		/// the router's connect and its "stop" stay out.
		/// </summary>
		private static (ExportClient exp, TestSource src, IMediaSink file) RawExport(string file, DateTime start, TimeSpan duration)
		{
			ExportClient exp = new ExportClient(file, FileFormat.FFMT_RAW, SignalFormat.SIGFMT_NOT_USED, start, duration, null, null);
			TestSource src = new TestSource(H264);
			src.AttachMediaSink(Field<IMediaSink>(exp, "m_client"));
			IMediaSink sink = Field<IMediaSink>(exp, "m_fileSink");
			src.AttachMediaSink(sink);
			return (exp, src, sink);
		}

		[Fact]
		public void RawExportWritesFromTheFirstKeyFrameAndCompletes()
		{
			string file = Path.Combine(Path.GetTempPath(), "raw-export-" + Guid.NewGuid().ToString("N") + ".raw");
			var (exp, src, sink) = RawExport(file, DateTime.Now, TimeSpan.Zero);
			List<double> progress = new List<double>();
			ExportStatus? status = null;
			ManualResetEvent done = new ManualResetEvent(false);
			exp.ProgressUpdateEvent += (s, f) => { progress.Add(f); return true; };
			exp.ExportCompletedEvent += (s, st) => { status = st; done.Set(); };
			try
			{
				// 15 s apart at 90 kHz; the export runs the duration plus one minute of media.
				PacketType[] types = {
					PacketType.PKT_STARTOFFRAME | PacketType.PKT_PFRAME, PacketType.PKT_ENDOFFRAME,
					PacketType.PKT_STARTOFFRAME | PacketType.PKT_KEYFRAME, PacketType.PKT_ENDOFFRAME,
					PacketType.PKT_STARTOFFRAME | PacketType.PKT_PFRAME, PacketType.PKT_ENDOFFRAME,
					PacketType.PKT_WHOLEFRAME | PacketType.PKT_PFRAME, PacketType.PKT_WHOLEFRAME | PacketType.PKT_PFRAME };
				for (int n = 0; n < types.Length; n++)
					src.Push(H264, (ulong)n * 15 * 90000, types[n], ((char)('a' + n)).ToString());

				Assert.True(done.WaitOne(10000), "no completion");
				Assert.Equal(ExportStatus.ExportComplete, status);
				Assert.Equal(new[] { 0.75, 1.0 }, progress.ToArray());

				src.DetachMediaSink(sink);
				((IDisposable)sink).Dispose();		// as Disconnect does after the router's "stop"
				Assert.Equal("cdefgh", File.ReadAllText(file));
			}
			finally
			{
				src.Dispose();
				exp.Dispose();
				File.Delete(file);
			}
		}

		[Fact]
		public void RawExportOfMediaOlderThanTheRequestIsDenied()
		{
			string file = Path.Combine(Path.GetTempPath(), "raw-export-" + Guid.NewGuid().ToString("N") + ".raw");
			var (exp, src, sink) = RawExport(file, DateTime.Now, TimeSpan.FromMinutes(5));
			ExportStatus? status = null;
			ManualResetEvent done = new ManualResetEvent(false);
			exp.ExportCompletedEvent += (s, st) => { status = st; done.Set(); };
			try
			{
				MediaPacket p = new MediaPacket(new SrcProfInfo(H264, 0), new byte[] { 1 });
				p.Type = PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;
				p.MediaParameters["mediastarttime"] = DateTime.UtcNow.AddHours(-2);
				src.Push(p);

				Assert.True(done.WaitOne(10000), "no completion");
				Assert.Equal(ExportStatus.ExportInvalidMediaTimes, status);
			}
			finally
			{
				src.Dispose();
				((IDisposable)sink).Dispose();
				exp.Dispose();
				File.Delete(file);
			}
		}

		[Fact]
		public void RawExportGoesOnInTheSameFileWhenTheSourceRegistersAgain()
		{
			string file = Path.Combine(Path.GetTempPath(), "raw-export-" + Guid.NewGuid().ToString("N") + ".raw");
			var (exp, src, sink) = RawExport(file, DateTime.Now, TimeSpan.FromMinutes(5));
			try
			{
				src.Push(H264, 0, PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, "a");
				src.DetachMediaSink(sink);
				src.AttachMediaSink(sink);
				src.Push(H264, 90000, PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, "b");
				src.DetachMediaSink(sink);
				((IDisposable)sink).Dispose();
				Assert.Equal("ab", File.ReadAllText(file));
			}
			finally
			{
				src.Dispose();
				exp.Dispose();
				File.Delete(file);
			}
		}

		[Fact]
		public void StreamClientHandsOnVideoFramesOnly()
		{
			using (StreamClient client = new StreamClient(null, false))
			{
				List<MediaFrame> frames = new List<MediaFrame>();
				client.FrameReceived += (s, f) => frames.Add(f);
				IMediaSink sink = Field<IMediaSink>(client, "m_sink");
				TestSource src = new TestSource(Mux);
				src.AttachMediaSink(sink);
				try
				{
					src.Push(Jpeg, 0, PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, "jpeg1");
					src.Push(Audio, 0, PacketType.PKT_WHOLEFRAME, "audio");
					// Once a type is set, only that type passes.
					client.SetMediaType(H264);
					src.Push(Jpeg, 3600, PacketType.PKT_WHOLEFRAME, "jpeg2");
					src.Push(H264, 3600, PacketType.PKT_WHOLEFRAME, "h264");

					Assert.Equal(new[] { "jpeg1", "h264" }, frames.ConvertAll(f => Encoding.ASCII.GetString(f.Data)).ToArray());
					Assert.Equal(MediaMinorType.MMT_VIDEO_H264, frames[1].Description.MinorType);
				}
				finally
				{
					src.Dispose();
				}
			}
		}

		[Fact]
		public void TranscodingStreamClientRaisesNoFrameWithoutACodec()
		{
			using (StreamClient client = new StreamClient(null, true))
			{
				List<MediaFrame> frames = new List<MediaFrame>();
				client.FrameReceived += (s, f) => frames.Add(f);
				IMediaSink sink = Field<IMediaSink>(client, "m_sink");
				TestSource src = new TestSource(H264);
				src.AttachMediaSink(sink);
				try
				{
					// The codec library gave a transcoder session, which yields no picture.
					Assert.True(Field<int>(sink, "m_transHandle") >= 0);
					src.Push(H264, 0, PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, "h264");
					Assert.Empty(frames);
					Assert.Equal(1, src.SinkCount);		// transcoding threw nothing
					src.DetachMediaSink(sink);
					Assert.Equal(-1, Field<int>(sink, "m_transHandle"));
				}
				finally
				{
					src.Dispose();
				}
			}
		}
	}
}
