using System.Collections.Concurrent;
using System.Reflection;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Dalmeny;
using Galvoza.MediaStream;
using Xunit;

namespace DraviVexSuite.Tests.Dalmeny
{
	/// <summary>
	/// DalmenyAccess rewrites camera targets into /mediastream RTSP targets and forwards them
	/// through the router, which refuses here; the rewritten target is then started on the
	/// mediastream layer (Galvoza.MediaStream) against a fake RTSP camera, as the router would hand it on.
	/// </summary>
	public class DalmenyTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, byte[] data)> Frames = new BlockingCollection<(MediaDescription, byte[])>();
			public Sink() : base("/test/dalmeny/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p) { Frames.Add((p.ProfileInformation.Description, p.PayLoadDataCopy)); }
		}

		/// <summary>The target the layer forwards (the router that would carry it refuses here).</summary>
		private static string Rewrite(DalmenyAccess acc, string target)
		{
			return (string)typeof(DalmenyAccess).GetMethod("GetModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(acc, new object[] { target, true });
		}

		[Fact]
		public void StartForwardsAnRtspTargetWithTheExtraHopsAsQuery()
		{
			using (FakeRtspCamera cam = FakeRtspCamera.H264())
			{
				DalmenyAccess acc = new DalmenyAccess();
				string target = "/" + cam.Address + "/video/source/h264/0/res=cif";
				AccResp resp = acc.SendCommand(new AccCmd("start", target));
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);
				string forwarded = Rewrite(acc, target);
				Assert.Equal("/mediastream/RTSP/UDP/" + cam.Address + "/video/source/h264?res=cif", forwarded);

				forwarded = forwarded.Substring("/mediastream".Length);
				using (StreamAccess ms = new StreamAccess())
				{
					AccCmd start = new AccCmd("start", forwarded);
					start.AddParam("srcType", "dalmenysrc");
					Assert.True(ms.SendCommand(start).Success);
					Sink sink = new Sink();
					IMediaSource src = ms.GetMediaSource(forwarded);
					src.AttachMediaSink(sink);
					Assert.True(ms.SendCommand(new AccCmd("startstream", forwarded)).Success);

					Assert.True(sink.Frames.TryTake(out var frame, 5000));
					Assert.Equal("/h264?res=cif", cam.WaitForRequest("DESCRIBE").Path);
					Assert.Equal(MediaMinorType.MMT_VIDEO_H264, frame.desc.MinorType);
					src.DetachMediaSink(sink);
				}
			}
		}
	}
}
