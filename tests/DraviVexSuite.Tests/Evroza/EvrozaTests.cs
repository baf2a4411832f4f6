using System;
using System.Collections.Concurrent;
using System.Linq;
using DraviVexSuite.Tests.Fakes;
using DraviVexSuite.Tests.HttpLayers;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Evroza;
using Xunit;

namespace DraviVexSuite.Tests.Evroza
{
	/// <summary>
	/// The "HH" recorder layer against fakes: live and playback MJPEG over HTTP, and PTZ bytes
	/// written to the recorder's control port.
	/// </summary>
	public class EvrozaTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>> Frames = new BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>>();
			public Sink() : base("/test/evroza/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				Frames.Add(Tuple.Create(mPacket.ProfileInformation.Description, mPacket.Type, mPacket.PayLoadDataCopy));
			}
		}

		/// <summary>
		/// Starts strTarget (below the camera's address), checks a frame and the request, then
		/// detaches; returns the layer.
		/// </summary>
		private static HHAccess AssertFrames(FakeHttpCamera cam, string strTarget, AccCmd cmd, string strRequest)
		{
			HHAccess access = new HHAccess();
			Assert.True(access.SendCommand(cmd).Success);
			Sink sink = new Sink();
			IMediaSource src = access.GetMediaSource(strTarget);
			src.AttachMediaSink(sink);
			try
			{
				Tuple<MediaDescription, PacketType, byte[]> frame;
				Assert.True(sink.Frames.TryTake(out frame, Wait));
				Assert.Equal(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_EVROZA), frame.Item1);
				Assert.Equal(PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, frame.Item2);
				Assert.Equal(TestMedia.Jpeg, frame.Item3);
				Assert.Equal(strRequest, cam.Requests[0].Path);
			}
			finally
			{
				src.DetachMediaSink(sink);
			}
			return access;
		}

		[Fact]
		public void LiveCameraIsReceivedAsMjpeg()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/mjpeg.cgi");
				string strTarget = "/" + cam.Address + "/video/source/mjpeg/0";
				AccCmd cmd = new AccCmd("start", strTarget);
				cmd.AddParam("framerate", 5.0);
				AssertFrames(cam, strTarget, cmd, "/mjpeg.cgi?camera=1&resolution=high&fps=5");
			}
		}

		[Fact]
		public void PlaybackRequestsTheRecordedSpanAndLeavesTheTableWhenDone()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/mjpeg.cgi");
				// Times go in the target as local ticks, and to the recorder as POSIX seconds.
				DateTime dtStart = new DateTime(2010, 3, 11, 18, 27, 12, DateTimeKind.Utc);
				long nPosix = (long)(dtStart - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
				string strTarget = "/" + cam.Address + "/video/source/mjpeg/2/" + dtStart.ToLocalTime().Ticks + "/" +
					dtStart.AddMinutes(10).ToLocalTime().Ticks + "/jAjb";
				AccCmd cmd = new AccCmd("start", strTarget);
				cmd.AddParam(HHAccess.EVROZA_RESOLUTION, "low");

				HHAccess access = AssertFrames(cam, strTarget, cmd, "/mjpeg.cgi?camera=3&resolution=low&time=" + nPosix + "&range=600");
				// With its last sink gone the playback is disposed and taken out of the layer's table.
				Assert.Null(access.GetMediaSource(strTarget));
			}
		}

		[Fact]
		public void PtzSinkWritesCommandsToControlPort()
		{
			using (FakeTcpDevice dvr = new FakeTcpDevice(ab => (ab.Length, null)))
			// The layer always uses port 1025 of the recorder.
			using (PortRelay relay = new PortRelay(1025, dvr.Port))
			{
				HHAccess access = new HHAccess();
				string strTarget = "/127.0.0.1/ptz/sink/0";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				IMediaSink sink = access.GetMediaSink(strTarget);
				byte[] abCommand = { 0xA0, 0x01, 0x02, 0x03 };
				MediaDescription desc = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_UNKNOWN);
				Assert.True(sink.CanHandle(desc));
				sink.SendMedia(new MediaPacket(new SrcProfInfo(desc, 0), abCommand));
				sink.SendMedia(new MediaPacket(new SrcProfInfo(desc, 0), abCommand));

				Assert.True(dvr.WaitReceived(8));
				Assert.Equal(abCommand.Concat(abCommand).ToArray(), dvr.Received);
				Assert.Equal(1, dvr.Connections);
				Assert.True(access.SendCommand(new AccCmd("stop", strTarget)).Success);
				Assert.False(access.SendCommand(new AccCmd("stop", strTarget)).Success);
			}
		}
	}
}
