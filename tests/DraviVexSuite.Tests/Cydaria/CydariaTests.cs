using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using DraviVexSuite.Tests.HttpLayers;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Cydaria;
using Xunit;

namespace DraviVexSuite.Tests.Cydaria
{
	/// <summary>
	/// The Cydaria layer against a fake camera: MJPEG from the CGI its hardware id selects, PTZ as
	/// CGI requests through the source's control, and a refused login.
	/// </summary>
	public class CydariaTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>> Frames = new BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>>();
			public Sink() : base("/test/cydaria/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				Frames.Add(Tuple.Create(mPacket.ProfileInformation.Description, mPacket.Type, mPacket.PayLoadDataCopy));
			}
		}

		private static FakeHttpCamera Camera(string strHardwareID)
		{
			FakeHttpCamera cam = new FakeHttpCamera();
			cam.AddText("/admin-bin/paramtool", strHardwareID + " 000000000001\r\n");
			cam.AddMjpeg("/axis-cgi/mjpg/video.cgi");
			cam.AddMjpeg("/comm-cgi/mjpg/video.cgi");
			return cam;
		}

		[Theory]
		[InlineData("bx001", "/comm-cgi/mjpg/video.cgi?camera=2")]
		[InlineData("cam01", "/axis-cgi/mjpg/video.cgi?camera=2")]
		public void LiveSourceReceivesMjpegFromTheHardwaresCgi(string strHardwareID, string strRequest)
		{
			using (FakeHttpCamera cam = Camera(strHardwareID))
			{
				CydariaAccess access = new CydariaAccess();
				string strTarget = "/" + cam.Address + "/video/source/mjpeg/1";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				Sink sink = new Sink();
				IMediaSource src = access.GetMediaSource(strTarget);
				src.AttachMediaSink(sink);
				try
				{
					Tuple<MediaDescription, PacketType, byte[]> frame;
					Assert.True(sink.Frames.TryTake(out frame, TimeSpan.FromSeconds(10)));
					Assert.Equal(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_CYDARIA), frame.Item1);
					Assert.Equal(PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, frame.Item2);
					Assert.Equal(TestMedia.Jpeg, frame.Item3);
					Assert.True(sink.Frames.TryTake(out frame, TimeSpan.FromSeconds(10)));
					Assert.Equal(strRequest, cam.WaitForRequest(strRequest.Split('?')[0]).Path);
				}
				finally
				{
					((IDisposable)src).Dispose();
				}
			}
		}

		[Fact]
		public void PtzControlsAreSentAsCgiRequests()
		{
			using (FakeHttpCamera cam = Camera("cam01"))
			using (ClosingHttpCamera ptz = new ClosingHttpCamera())
			// The PTZ control always talks to port 80 of the camera.
			using (PortRelay relay = new PortRelay(80, ptz.Port))
			{
				ptz.Add("/axis-cgi/admin/param.cgi", "text/plain", Encoding.ASCII.GetBytes("Properties.API.HTTP.Version=2"));
				ptz.Add("/axis-cgi/com/ptz.cgi", "text/plain", new byte[0]);
				ptz.Add("/axis-cgi/com/ptzconfig.cgi", "text/plain", new byte[0]);
				CydariaAccess access = new CydariaAccess();
				string strTarget = "/" + cam.Address + "/video/source/1";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				IMediaSource src = access.GetMediaSource(strTarget);
				try
				{
					IMediaSourceControl ctrl = src.SourceControl;
					Assert.Equal(true, ctrl.Control("PTZ_SetProtocol", "direct"));
					Assert.Equal(true, ctrl.Control("PTZ_EnablePTZ", true));
					// Pan, tilt and zoom rates are clamped to +-100.
					Assert.Equal(true, ctrl.Control("PTZ_SetDirection", new double[] { 150, -20.5, 30 }));
					Assert.Equal(true, ctrl.Control("PTZ_MenuDisplayMenu", null));
					Assert.Equal(new string[] {
						"/axis-cgi/admin/param.cgi?action=list&group=Properties.API.HTTP.Version",
						"/axis-cgi/com/ptz.cgi?camera=2&continuouspantiltmove=100,-20&continuouszoommove=30",
						"/axis-cgi/com/ptzconfig.cgi?camera=2&osdmenu=open" }, Array.ConvertAll(ptz.Requests, r => r.Path));
				}
				finally
				{
					((IDisposable)src).Dispose();
				}
			}
		}

		[Theory]
		[InlineData("Content-Length: 100000")]
		[InlineData("Content-Length: 0")]
		public void StreamClosedMidFrameByTheCameraEndsTheReaderThread(string strLength)
		{
			using (FakeHttpCamera cam = Camera("cam01"))
			{
				// The part's second Content-Length (the one the reader keeps) announces more bytes than the camera sends
				// before it closes, or none (0), when the reader looks for the JPEG's end, which the half frame lacks.
				byte[] abHalf = new byte[TestMedia.Jpeg.Length / 2];
				Array.Copy(TestMedia.Jpeg, abHalf, abHalf.Length);
				cam.AddPush("/axis-cgi/mjpg/video.cgi", n => (abHalf, "image/jpeg", new string[] { strLength }), 1);
				CydariaAccess access = new CydariaAccess();
				string strTarget = "/" + cam.Address + "/video/source/0";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				IMediaSource src = access.GetMediaSource(strTarget);
				try
				{
					Thread thread = (Thread)src.GetType().GetField("m_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(src);
					for (int i = 0; i < 250 && cam.PartsSent == 0; i++)
						Thread.Sleep(20);
					cam.Dispose();
					Assert.True(thread.Join(TimeSpan.FromSeconds(5)));
				}
				finally
				{
					((IDisposable)src).Dispose();
				}
			}
		}

		[Fact]
		public void RefusedLoginFailsTheStart()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera("root", "secret"))
			{
				cam.AddText("/admin-bin/paramtool", "cam01 000000000001\r\n");
				cam.AddMjpeg("/axis-cgi/mjpg/video.cgi");
				CydariaAccess access = new CydariaAccess();
				string strTarget = "/" + cam.Address + "/video/source/mjpeg/0";
				AccCmd cmd = new AccCmd("start", strTarget);
				cmd.AddParam("password", "wrong");

				AccResp resp = access.SendCommand(cmd);
				Assert.False(resp.Success);
				Assert.StartsWith("Failed to contact device", resp.Message);
				Assert.Null(access.GetMediaSource(strTarget));
			}
		}
	}
}
