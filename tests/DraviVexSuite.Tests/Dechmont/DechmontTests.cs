using System;
using System.Collections.Concurrent;
using System.Reflection;
using DraviVexSuite.Tests.Fakes;
using DraviVexSuite.Tests.HttpLayers;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Utilities;
using Galvoza.Dechmont;
using Xunit;

namespace DraviVexSuite.Tests.Dechmont
{
	/// <summary>
	/// The Dechmont layer against fake cameras: JPEG pull, throttled pull and MJPEG push over
	/// HTTP, and H.264 over RTSP through the router target it rewrites.
	/// </summary>
	public class DechmontTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>> Frames = new BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>>();
			public Sink() : base("/test/dechmont/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				Frames.Add(Tuple.Create(mPacket.ProfileInformation.Description, mPacket.Type, mPacket.PayLoadDataCopy));
			}
		}

		/// <summary>
		/// Starts strKind on cam (an unknown resolution falls back to half, quality is clamped to
		/// 21) and checks the first frame, the request it came from and that a second frame follows;
		/// fnBeforeStop runs before the sink leaves and the source stops.
		/// </summary>
		private static void AssertLiveFrames(FakeServer cam, string strKind, bool fFramerate, string strRequest, Func<bool> fnBeforeStop)
		{
			DechmontAccess access = new DechmontAccess();
			string strTarget = "/" + cam.Address + "/video/source/" + strKind + "/1";
			AccCmd cmd = new AccCmd("start", strTarget);
			cmd.AddParam(DechmontAccess.DECHMONT_RESOLUTION, "quarter");
			cmd.AddParam(DechmontAccess.DECHMONT_QUALITY, 30);
			cmd.AddParam(DechmontAccess.DECHMONT_DOUBLESCAN, 1);
			if (fFramerate)
				cmd.AddParam("framerate", 5.0);

			Assert.True(access.SendCommand(cmd).Success);
			Sink sink = new Sink();
			IMediaSource src = access.GetMediaSource(strTarget);
			src.AttachMediaSink(sink);
			try
			{
				Tuple<MediaDescription, PacketType, byte[]> frame;
				Assert.True(sink.Frames.TryTake(out frame, Wait));
				Assert.Equal(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_DECHMONT), frame.Item1);
				Assert.Equal(PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, frame.Item2);
				Assert.Equal(TestMedia.Jpeg, frame.Item3);
				Assert.Equal(strRequest, cam.Requests[0].Path);
				// The stream goes on.
				Assert.True(sink.Frames.TryTake(out frame, Wait));
			}
			finally
			{
				Assert.True(fnBeforeStop());
				src.DetachMediaSink(sink);
			}
		}

		[Theory]
		[InlineData(false, "/img.jpg")]
		[InlineData(true, "/image?res=half&x0=0&y0=0&x1=-1&y1=-1&quality=21&doublescan=1")]
		public void JpegSourcePullsFrames(bool fFramerate, string strRequest)
		{
			using (ClosingHttpCamera cam = new ClosingHttpCamera())
			{
				cam.Add("/img.jpg", "image/jpeg", TestMedia.Jpeg);
				cam.Add("/image", "image/jpeg", TestMedia.Jpeg);
				AssertLiveFrames(cam, "jpeg", fFramerate, strRequest, cam.HoldReplies);
				// Each frame was pulled with a request of its own.
				Assert.Equal(strRequest, cam.Requests[1].Path);
			}
		}

		[Fact]
		public void MjpegSourceReceivesPushedFrames()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/mjpeg");
				AssertLiveFrames(cam, "mjpeg", false, "/mjpeg?res=half&x0=0&y0=0&x1=-1&y1=-1&quality=21&doublescan=1", () => true);
			}
		}

		[Fact]
		public void H264StreamIsForwardedToTheRouterAsAnRtspTarget()
		{
			using (FakeRtspCamera cam = FakeRtspCamera.H264())
			{
				DechmontAccess access = new DechmontAccess();
				AccCmd cmd = new AccCmd("start", "/" + cam.Address + "/TCP/video/source/h264/0");
				cmd.AddParam(DechmontAccess.DECHMONT_QUALITY, 20);

				// The router holds the RTSP client layer; with the licence refused the command fails.
				AccResp resp = access.SendCommand(cmd);
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);

				// The target the layer hands on, opened as the media stream layer opens it.
				string strTarget = (string)typeof(DechmontAccess).GetMethod("GetModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(access, new object[] { cmd.AccessTarget });
				Assert.StartsWith("/mediastream/RTSP/TCP/" + cam.Address + "/video/source/h264.sdp?", strTarget);
				string strSource = strTarget.Substring("/mediastream".Length);
				ResPath path = new ResPath(strSource);
				RtspClientSession client = new RtspClientSession(ConnectionProtocol.TCP, path[2], path.SubPath(5), strTarget, strSource,
					null, "Admin", "secret", "dechmontsrc", false);
				try
				{
					IMediaContainer container = client;
					Sink sink = new Sink();
					container[0].AttachMediaSink(sink);
					((IMediaSourceControl)client).Start();

					Tuple<MediaDescription, PacketType, byte[]> frame;
					Assert.True(sink.Frames.TryTake(out frame, Wait));
					Assert.Equal(MediaMajorType.MMT_VIDEO, frame.Item1.MajorType);
					Assert.Equal(MediaMinorType.MMT_VIDEO_H264, frame.Item1.MinorType);
					Assert.Equal("/h264.sdp?res=full&x0=0&y0=0&x1=1280&y1=1024&qp=20&ssn=32000&doublescan=0", cam.WaitForRequest("DESCRIBE").Path);
					// Basic credentials go with the first request for this source type.
					Assert.StartsWith("Basic ", cam.Requests[0].Header("Authorization"));
				}
				finally
				{
					client.Dispose();
				}
			}
		}
	}
}
