using System;
using System.Collections.Concurrent;
using DraviVexSuite.Tests.Fakes;
using DraviVexSuite.Tests.HttpLayers;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Fenbedex;
using Xunit;

namespace DraviVexSuite.Tests.Fenbedex
{
	/// <summary>
	/// The Fenbedex layer against a camera that hands out a session cookie and then live JPEGs.
	/// </summary>
	public class FenbedexTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>> Frames = new BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>>();
			public Sink() : base("/test/fenbedex/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				Frames.Add(Tuple.Create(mPacket.ProfileInformation.Description, mPacket.Type, mPacket.PayLoadDataCopy));
			}
		}

		[Theory]
		[InlineData("jpeg")]
		[InlineData("mjpeg")]
		public void LiveSourcePullsJpegsWithTheSessionCookie(string strKind)
		{
			using (ClosingHttpCamera cam = new ClosingHttpCamera())
			{
				cam.Add("/cgi-bin/lang.cgi", "text/html", new byte[] { 0x20 }, "Set-Cookie: sid=7F3A; path=/");
				cam.Add("/liveimg.cgi", "image/jpeg", TestMedia.Jpeg);
				FenbedexAccess access = new FenbedexAccess();
				string strTarget = "/" + cam.Address + "/video/source/" + strKind + "/0";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				Sink sink = new Sink();
				IMediaSource src = access.GetMediaSource(strTarget);
				src.AttachMediaSink(sink);
				try
				{
					Tuple<MediaDescription, PacketType, byte[]> frame;
					Assert.True(sink.Frames.TryTake(out frame, TimeSpan.FromSeconds(10)));
					Assert.Equal(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_FENBEDEX), frame.Item1);
					Assert.Equal(PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, frame.Item2);
					Assert.Equal(TestMedia.Jpeg, frame.Item3);
					Assert.True(sink.Frames.TryTake(out frame, TimeSpan.FromSeconds(10)));

					Assert.Equal("/cgi-bin/lang.cgi", cam.Requests[0].Path);
					Assert.Equal("/liveimg.cgi?9345983475", cam.Requests[1].Path);
					Assert.Equal("sid=7F3A", cam.Requests[1].Header("Cookie"));
				}
				finally
				{
					Assert.True(cam.HoldReplies());
					src.DetachMediaSink(sink);
				}
			}
		}
	}
}
