using System;
using System.Collections.Concurrent;
using System.Reflection;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Utilities;
using Galvoza.Drabevex;
using Xunit;

namespace DraviVexSuite.Tests.Drabevex
{
	/// <summary>
	/// The Drabevex layer hands its MPEG-4 sources to the router as RTSP over UDP targets.
	/// </summary>
	public class DrabevexTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaDescription> Frames = new BlockingCollection<MediaDescription>();
			public Sink() : base("/test/drabevex/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Frames.Add(mPacket.ProfileInformation.Description); }
		}

		[Fact]
		public void VideoIsForwardedToTheRouterAsAnRtspUdpTarget()
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				DrabevexAccess access = new DrabevexAccess();
				AccCmd cmd = new AccCmd("start", "/" + cam.Address + "/video/source/mpeg4/1");

				// The router holds the RTSP client layer; with the licence refused the command fails.
				AccResp resp = access.SendCommand(cmd);
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);

				// The target the layer hands on, opened as the media stream layer opens it.
				string strTarget = (string)typeof(DrabevexAccess).GetMethod("GetModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(access, new object[] { cmd.AccessTarget });
				Assert.Equal("/mediastream/RTSP/UDP/" + cam.Address + "/video/source/mpeg4/media.amp", strTarget);
				string strSource = strTarget.Substring("/mediastream".Length);
				ResPath path = new ResPath(strSource);
				RtspClientSession client = new RtspClientSession(ConnectionProtocol.UDP, path[2], path.SubPath(5), strTarget, strSource,
					null, "admin", "password", "drabevexsrc", false);
				try
				{
					Sink sink = new Sink();
					((IMediaContainer)client)[0].AttachMediaSink(sink);
					((IMediaSourceControl)client).Start();

					MediaDescription desc;
					Assert.True(sink.Frames.TryTake(out desc, TimeSpan.FromSeconds(10)));
					Assert.Equal(MediaMajorType.MMT_VIDEO, desc.MajorType);
					Assert.Equal("/mpeg4/media.amp", cam.WaitForRequest("DESCRIBE").Path);
					Assert.Contains("client_port=", cam.WaitForRequest("SETUP").Header("Transport"));
				}
				finally
				{
					client.Dispose();
				}
			}
		}
	}
}
