using System.Collections.Concurrent;
using System.Reflection;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Drarenex;
using Galvoza.MediaStream;
using Galvoza.Valvitro;
using Xunit;

namespace DraviVexSuite.Tests.Drarenex
{
	/// <summary>
	/// DrarenexAccess: its own HTTP source (MPEG-4 parts from getstreammpeg4.cgi, u-law from
	/// getstreamaudio.cgi) against a fake camera; RTSP video and MJPEG targets are rewritten and
	/// forwarded through the router, which refuses here, and then started on the layers the router
	/// would hand them to (Galvoza.MediaStream, Galvoza.Valvitro).
	/// </summary>
	public class DrarenexTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, PacketType type, byte[] data)> Frames =
				new BlockingCollection<(MediaDescription, PacketType, byte[])>();
			public Sink() : base("/test/drarenex/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p) { Frames.Add((p.ProfileInformation.Description, p.Type, p.PayLoadDataCopy)); }
		}

		/// <summary>The target the layer forwards (the router that would carry it refuses here).</summary>
		private static string Rewrite(DrarenexAccess acc, string target)
		{
			return (string)typeof(DrarenexAccess).GetMethod("GetModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(acc, new object[] { target });
		}

		[Fact]
		public void SubscribeStreamsMpeg4WithTheStoredHeaderAsConfig()
		{
			byte[] abHeader = { 0, 0, 1, 0xB0, 0x01, 0, 0, 1, 0xB5, 0x09 };
			byte[] abIFrame = { 0, 0, 1, 0xB6, 0x10, 0x20 };
			byte[] abPFrame = { 0, 0, 1, 0xB6, 0x50, 0x60 };
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				// header, I, P, repeated (the first part after the response head can be lost)
				cam.AddPush("/cgi-bin/getstreammpeg4.cgi", n => n % 3 == 0
					? (abHeader, "video/mpeg4", new[] { "X-IP-CAM-MPEG4: 1", "Content-Description: mpeg4 header" })
					: (n % 3 == 1 ? abIFrame : abPFrame, "video/mpeg4", new[] { "X-IP-CAM-MPEG4: 1", "Content-Description: mpeg4 " + (n % 3 == 1 ? "I" : "P") + " frame" }));
				DrarenexAccess acc = new DrarenexAccess();
				Assert.True(acc.SendCommand(new AccCmd("subscribe", "/" + cam.Address)).Success);
				// A forwarded start for another stream of the layer leaves this source found.
				acc.SendCommand(new AccCmd("start", "/UDP/" + cam.Address + "/video/source/mpeg4/1"));
				IMediaSource src = acc.GetMediaSource("/" + cam.Address + "/video/source/mpeg4/0");
				Sink sink = new Sink();
				src.AttachMediaSink(sink);

				(MediaDescription desc, PacketType type, byte[] data) frame;
				do
				{
					Assert.True(sink.Frames.TryTake(out frame, 5000));
				} while (frame.data[4] != 0x10);
				Assert.Equal("no-cache", cam.WaitForRequest("/cgi-bin/").Header("Pragma"));
				Assert.Equal(PacketType.PKT_KEYFRAME, frame.type & (PacketType.PKT_KEYFRAME | PacketType.PKT_PFRAME));
				Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG4, frame.desc.MinorType);
				Assert.Equal(MediaFamilyType.MFT_DRARENEX, frame.desc.MediaFamily);
				Assert.Equal("000001B001000001B509", ((string)frame.desc.GetFormatParameter("config")).ToUpper());
				Assert.True(sink.Frames.TryTake(out frame, 5000));
				Assert.Equal(abPFrame, frame.data);
				Assert.Equal(PacketType.PKT_PFRAME, frame.type & (PacketType.PKT_KEYFRAME | PacketType.PKT_PFRAME));

				Assert.True(acc.SendCommand(new AccCmd("unsubscribe", "/" + cam.Address)).Success);
				Assert.Equal(1, src.SinkCount);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void UlawSourceDeliversAudioParts()
		{
			byte[] abUlaw = { 0xFF, 0x7F, 0x00, 0x80 };
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddPush("/cgi-bin/getstreamaudio.cgi", n => (abUlaw, "audio/basic", null));
				DrarenexAccess acc = new DrarenexAccess();
				string target = "/" + cam.Address + "/audio/source/ulaw/0";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Sink sink = new Sink();
				acc.GetMediaSource(target).AttachMediaSink(sink);

				Assert.True(sink.Frames.TryTake(out var frame, 5000));
				Assert.Equal(abUlaw, frame.data);
				Assert.Equal(MediaMajorType.MMT_AUDIO, frame.desc.MajorType);
				Assert.Equal(MediaMinorType.MMT_AUDIO_G711_ULAW, frame.desc.MinorType);
				Assert.Equal(MediaFamilyType.MFT_DRARENEX, frame.desc.MediaFamily);
			}
		}

		[Fact]
		public void RtspVideoIsForwardedToTheCamerasLivestream()
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				DrarenexAccess acc = new DrarenexAccess();
				string target = "/UDP/" + cam.Address + "/video/source/mpeg4/0";
				AccResp resp = acc.SendCommand(new AccCmd("start", target));
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);
				string forwarded = Rewrite(acc, target);
				Assert.Equal("/mediastream/RTSP/UDP/" + cam.Address + "/video/source/livestream", forwarded);

				forwarded = forwarded.Substring("/mediastream".Length);
				using (StreamAccess ms = new StreamAccess())
				{
					AccCmd start = new AccCmd("start", forwarded);
					start.AddParam("srcType", "drarenexsrc");
					Assert.True(ms.SendCommand(start).Success);
					Sink sink = new Sink();
					IMediaSource src = ms.GetMediaSource(forwarded);
					src.AttachMediaSink(sink);
					Assert.True(ms.SendCommand(new AccCmd("startstream", forwarded)).Success);

					Assert.True(sink.Frames.TryTake(out var frame, 5000));
					Assert.Equal("/livestream", cam.WaitForRequest("DESCRIBE").Path);
					src.DetachMediaSink(sink);
				}
			}
		}

		[Fact]
		public void MjpegIsForwardedToAValvitroPushOfGetstream()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/cgi-bin/getstream.cgi");
				DrarenexAccess acc = new DrarenexAccess();
				string target = "/" + cam.Address + "/video/source/mjpeg/0";
				AccResp resp = acc.SendCommand(new AccCmd("start", target));
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);
				string forwarded = Rewrite(acc, target);
				Assert.Equal("/valvitro/" + cam.Address + "/video/source/mjpeg/cgi-bin/getstream.cgi", forwarded);

				forwarded = forwarded.Substring("/valvitro".Length);
				ValvitroAccess valvitro = new ValvitroAccess();
				Assert.True(valvitro.SendCommand(new AccCmd("start", forwarded)).Success);
				Sink sink = new Sink();
				IMediaSource src = valvitro.GetMediaSource(forwarded);
				src.AttachMediaSink(sink);
				Assert.True(sink.Frames.TryTake(out var frame, 5000));
				Assert.Equal(TestMedia.Jpeg, frame.data);
				src.DetachMediaSink(sink);
			}
		}
	}
}
