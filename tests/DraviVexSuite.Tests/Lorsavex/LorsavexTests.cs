using System.Collections.Concurrent;
using System.Reflection;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Lorsavex;
using Galvoza.MediaStream;
using Xunit;

namespace DraviVexSuite.Tests.Lorsavex
{
	/// <summary>
	/// LorsavexAccess rewrites camera targets into /mediastream RTSP multiplex targets and forwards
	/// them through the router, which refuses here; the rewritten target is then started on the
	/// mediastream layer (Galvoza.MediaStream) against a fake RTSP camera, as the router would hand it on.
	/// </summary>
	public class LorsavexTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, byte[] data)> Frames = new BlockingCollection<(MediaDescription, byte[])>();
			public Sink() : base("/test/lorsavex/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p) { Frames.Add((p.ProfileInformation.Description, p.PayLoadDataCopy)); }
		}

		/// <summary>The target the layer forwards (the router that would carry it refuses here).</summary>
		private static string Rewrite(LorsavexAccess acc, string target)
		{
			return (string)typeof(LorsavexAccess).GetMethod("GetModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(acc, new object[] { target, true });
		}

		[Fact]
		public void StartForwardsAnRtspMultiplexTargetThatStreamsFromTheChannelPort()
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				LorsavexAccess acc = new LorsavexAccess();
				// channel 1 is served two ports above the base port
				string target = "/127.0.0.1:" + (cam.Port - 2) + "/video/source/mjpeg/1";
				AccResp resp = acc.SendCommand(new AccCmd("start", target));
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);
				Assert.Equal("/mediastream/RTSP/UDP/" + cam.Address + "/multiplex/source/video1", Rewrite(acc, target));
				Assert.Equal("/mediastream/RTSP/multicast/10.0.0.5:7070/multiplex/source/video0", Rewrite(acc, "/multicast/10.0.0.5/video/source/mpeg4/0"));

				// Galvoza.MediaStream opens the session on the multiplex root; its first video is this camera's stream
				string forwarded = Rewrite(acc, "/127.0.0.1:" + cam.Port + "/video/source/mjpeg/0").Substring("/mediastream".Length);
				using (StreamAccess ms = new StreamAccess())
				{
					AccCmd start = new AccCmd("start", forwarded);
					start.AddParam("srcType", "lorsavexsrc");
					Assert.True(ms.SendCommand(start).Success);
					Sink sink = new Sink();
					IMediaSource src = ms.GetMediaSource(forwarded);
					src.AttachMediaSink(sink);
					Assert.True(ms.SendCommand(new AccCmd("startstream", forwarded)).Success);

					Assert.True(sink.Frames.TryTake(out var frame, 5000));
					Assert.Equal("/", cam.WaitForRequest("DESCRIBE").Path);
					Assert.Contains("client_port=", cam.WaitForRequest("SETUP").Header("Transport"));
					Assert.Equal(MediaMajorType.MMT_VIDEO, frame.desc.MajorType);
					src.DetachMediaSink(sink);
				}
			}
		}
	}
}
