using System.Collections.Concurrent;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Lanririx;
using Xunit;

namespace DraviVexSuite.Tests.Lanririx
{
	/// <summary>
	/// LanririxAccess against a fake camera pushing multipart MJPEG, MPEG-4 or u-law parts from
	/// /ipcam/*.cgi. On a port other than 80 the layer does not probe or set the codec.
	/// </summary>
	public class LanririxTests
	{
		private const PacketType Whole = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME;

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, PacketType type, byte[] data)> Frames =
				new BlockingCollection<(MediaDescription, PacketType, byte[])>();
			public Sink() : base("/test/lanririx/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p) { Frames.Add((p.ProfileInformation.Description, p.Type, p.PayLoadDataCopy)); }
		}

		/// <summary>start, attach, startstream, as the router's clients do when start asks for it.</summary>
		private static IMediaSource Start(LanririxAccess acc, string target, Sink sink)
		{
			AccResp resp = acc.SendCommand(new AccCmd("start", target));
			Assert.True(resp.Success);
			IMediaSource src = acc.GetMediaSource(target);
			src.AttachMediaSink(sink);
			Assert.True(acc.SendCommand(new AccCmd("startstream", target)).Success);
			return src;
		}

		[Fact]
		public void LiveMjpegDeliversJpegKeyFrames()
		{
			// byte 35 is read as the alarm mask: 0x04 = no input alarm, no motion
			byte[] abJpeg = (byte[])TestMedia.Jpeg.Clone();
			abJpeg[35] = 0x04;
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/ipcam/mjpeg.cgi", 0, 40, abJpeg);
				Sink sink = new Sink();
				Start(new LanririxAccess(), "/" + cam.Address + "/video/source/mjpeg/0", sink);

				Assert.True(sink.Frames.TryTake(out var frame, 5000));
				Assert.Equal("/ipcam/mjpeg.cgi?audiostream=1", cam.WaitForRequest("/ipcam/").Path);
				Assert.Equal(abJpeg, frame.data);
				Assert.Equal(MediaMinorType.MMT_VIDEO_JPEG, frame.desc.MinorType);
				Assert.Equal(MediaFamilyType.MFT_LANRIRIX, frame.desc.MediaFamily);
				Assert.Equal(Whole | PacketType.PKT_KEYFRAME, frame.type);
			}
		}

		[Fact]
		public void SubscribeKeepsAnMpeg4SourceThatStartDeliversVopsOn()
		{
			byte[] abIVop = { 0, 0, 1, 0xB6, 0x00, 0x11, 0x22, 0x33 };
			byte[] abPVop = { 0, 0, 1, 0xB6, 0x40, 0x11, 0x22, 0x33 };
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddPush("/ipcam/mpeg4.cgi", n => (n % 2 == 0 ? abIVop : abPVop, "video/mpeg4", null));
				LanririxAccess acc = new LanririxAccess();
				string target = "/" + cam.Address + "/video/source/mpeg4/0";
				Assert.True(acc.SendCommand(new AccCmd("subscribe", "/" + cam.Address)).Success);
				IMediaSource src = acc.GetMediaSource(target);
				Assert.Equal(1, src.SinkCount);

				Sink sink = new Sink();
				Assert.Same(src, Start(acc, target, sink));
				// start reopens the stream, so VOPs of two connections may interleave
				(MediaDescription desc, PacketType type, byte[] data) frame;
				do
				{
					Assert.True(sink.Frames.TryTake(out frame, 5000));
					Assert.Equal(frame.data[4] == 0x00 ? Whole | PacketType.PKT_KEYFRAME : Whole, frame.type);
					Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG4, frame.desc.MinorType);
					Assert.Equal(MediaFamilyType.MFT_LANRIRIX, frame.desc.MediaFamily);
				} while (frame.data[4] == 0x00);
				Assert.Equal(abPVop, frame.data);

				Assert.True(acc.SendCommand(new AccCmd("unsubscribe", "/" + cam.Address)).Success);
				Assert.Equal(1, src.SinkCount);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void Mpeg4StartOnAnMjpegSourceSwitchesItToMpeg4()
		{
			byte[] abIVop = { 0, 0, 1, 0xB6, 0x00, 0x11, 0x22, 0x33 };
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/ipcam/mjpeg.cgi");
				cam.AddPush("/ipcam/mpeg4.cgi", n => (abIVop, "video/mpeg4", null));
				LanririxAccess acc = new LanririxAccess();
				Sink sink = new Sink();
				Start(acc, "/" + cam.Address + "/video/source/mjpeg/0", sink);
				Assert.True(sink.Frames.TryTake(out var frame, 5000));

				Assert.True(acc.SendCommand(new AccCmd("start", "/" + cam.Address + "/video/source/mpeg4/0")).Success);
				// frames of the old MJPEG connection may still be queued
				System.DateTime dtEnd = System.DateTime.UtcNow.AddSeconds(5);
				do
				{
					Assert.True(System.DateTime.UtcNow < dtEnd, "no MPEG-4 frame arrived");
					Assert.True(sink.Frames.TryTake(out frame, 5000));
				} while (frame.desc.MinorType != MediaMinorType.MMT_VIDEO_MPEG4);
				Assert.Equal(abIVop, frame.data);
			}
		}

		[Fact]
		public void UlawSourceDeliversAudioFromTheMpeg4Stream()
		{
			byte[] abUlaw = { 0xFF, 0x7F, 0x00, 0x80, 0x55, 0xD5 };
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddPush("/ipcam/mpeg4.cgi", n => (abUlaw, "audio/basic", null));
				Sink sink = new Sink();
				Start(new LanririxAccess(), "/" + cam.Address + "/audio/source/ulaw/0", sink);

				Assert.True(sink.Frames.TryTake(out var frame, 5000));
				Assert.Equal("/ipcam/mpeg4.cgi?audiostream=1", cam.WaitForRequest("/ipcam/").Path);
				Assert.Equal(abUlaw, frame.data);
				Assert.Equal(MediaMajorType.MMT_AUDIO, frame.desc.MajorType);
				Assert.Equal(MediaMinorType.MMT_AUDIO_G711_ULAW, frame.desc.MinorType);
				Assert.Equal(MediaFamilyType.MFT_LANRIRIX, frame.desc.MediaFamily);
			}
		}
	}
}
