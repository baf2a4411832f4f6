using System;
using System.Collections.Concurrent;
using System.Reflection;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Utilities;
using Galvoza.Uphall;
using Xunit;

namespace DraviVexSuite.Tests.Uphall
{
	/// <summary>
	/// The Uphall layer hands its video sources to the router as RTSP over TCP targets
	/// (live.sdp for channel 0, live2.sdp for channel 1).
	/// </summary>
	public class UphallTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaDescription> Frames = new BlockingCollection<MediaDescription>();
			public Sink() : base("/test/uphall/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Frames.Add(mPacket.ProfileInformation.Description); }
		}

		[Theory]
		[InlineData("0", "/live.sdp")]
		[InlineData("1", "/live2.sdp")]
		public void VideoIsForwardedToTheRouterAsAnRtspTcpTarget(string strChannel, string strUri)
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				UphallAccess access = new UphallAccess();
				AccCmd cmd = new AccCmd("start", "/" + cam.Address + "/video/source/mpeg4/" + strChannel);
				cmd.AddParam("username", "root");
				cmd.AddParam("password", "secret");

				// The router holds the RTSP client layer; with the licence refused the command fails.
				AccResp resp = access.SendCommand(cmd);
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);

				// The target the layer hands on, opened as the media stream layer opens it (a camera
				// off the RTSP port counts as field mode).
				string strTarget = (string)typeof(UphallAccess).GetMethod("GetModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(access, new object[] { cmd.AccessTarget, true });
				Assert.Equal("/mediastream/RTSP/TCP/" + cam.Address + "/video/source" + strUri, strTarget);
				string strSource = strTarget.Substring("/mediastream".Length);
				ResPath path = new ResPath(strSource);
				RtspClientSession client = new RtspClientSession(ConnectionProtocol.TCP, path[2], path.SubPath(5), strTarget, strSource,
					null, "root", "secret", "uphallsrc", true);
				try
				{
					Sink sink = new Sink();
					((IMediaContainer)client)[0].AttachMediaSink(sink);
					((IMediaSourceControl)client).Start();

					MediaDescription desc;
					Assert.True(sink.Frames.TryTake(out desc, TimeSpan.FromSeconds(10)));
					Assert.Equal(MediaMajorType.MMT_VIDEO, desc.MajorType);
					Assert.Equal(MediaFamilyType.MFT_UPHALL, desc.MediaFamily);
					Assert.Equal(strUri, cam.WaitForRequest("DESCRIBE").Path);
				}
				finally
				{
					client.Dispose();
				}
			}
		}
	}
}
