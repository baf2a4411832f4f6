using System;
using System.Collections.Concurrent;
using DraviVexSuite.Tests.Fakes;
using DraviVexSuite.Tests.HttpLayers;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Mivitro;
using Xunit;

namespace DraviVexSuite.Tests.Mivitro
{
	/// <summary>
	/// The Mivitro layer against a fake camera: JPEG snapshots and MJPEG push from the CGI paths,
	/// and pan/tilt/zoom sent as the PTZ CGI through the source's control.
	/// </summary>
	public class MivitroTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>> Frames = new BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>>();
			public Sink() : base("/test/mivitro/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				Frames.Add(Tuple.Create(mPacket.ProfileInformation.Description, mPacket.Type, mPacket.PayLoadDataCopy));
			}
		}

		[Theory]
		[InlineData("jpeg", "/mpjg/snapshot.cgi?camera=3")]
		[InlineData("mjpeg", "/mpjg/video.cgi?camera=3")]
		public void LiveSourceDeliversJpegFrames(string strKind, string strRequest)
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddJpeg("/mpjg/snapshot.cgi");
				cam.AddMjpeg("/mpjg/video.cgi");
				MivitroAccess access = new MivitroAccess();
				string strTarget = "/" + cam.Address + "/video/source/" + strKind + "/3";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);

				Sink sink = new Sink();
				IMediaSource src = access.GetMediaSource(strTarget);
				src.AttachMediaSink(sink);
				try
				{
					Tuple<MediaDescription, PacketType, byte[]> frame;
					Assert.True(sink.Frames.TryTake(out frame, Wait));
					Assert.Equal(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_MIVITRO), frame.Item1);
					Assert.Equal(PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, frame.Item2);
					Assert.Equal(TestMedia.Jpeg, frame.Item3);
					Assert.True(sink.Frames.TryTake(out frame, Wait));
					Assert.Equal(strRequest, cam.Requests[0].Path);
				}
				finally
				{
					src.DetachMediaSink(sink);
				}
			}
		}

		[Fact]
		public void PtzDirectionIsSentAsPtzCgi()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			// The PTZ control always talks to port 80 of the camera.
			using (PortRelay relay = new PortRelay(80, cam.Port))
			{
				cam.AddMjpeg("/mpjg/video.cgi");
				cam.AddText("/com/ptz.cgi", "OK");
				MivitroAccess access = new MivitroAccess();
				string strTarget = "/" + cam.Address + "/video/source/mjpeg/3";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				IMediaSource src = access.GetMediaSource(strTarget);
				try
				{
					IMediaSourceControl ctrl = src.SourceControl;
					Assert.Equal(true, ctrl.Control("PTZ_SetProtocol", "direct"));
					// Pan left is positive on the camera; zoom in is a negative rate.
					Assert.Equal(true, ctrl.Control("PTZ_SetDirection", new double[] { 0.456, -0.5, 1 }));
					FakeRequest req = cam.WaitForRequest("/com/ptz.cgi");
					Assert.NotNull(req);
					Assert.Equal("/com/ptz.cgi?camera=3&type=persec&movemode=pzoom&rpan=-0.46&rtilt=-0.5&rzoom=-5000.0", req.Path);
				}
				finally
				{
					((IDisposable)src).Dispose();
				}
			}
		}
	}
}
