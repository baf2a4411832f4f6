using System;
using System.Collections.Concurrent;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Ptz;
using Galvoza.Welvara;
using Xunit;

namespace DraviVexSuite.Tests.Welvara
{
	/// <summary>
	/// WelvaraAccess against a camera stand-in (WelvaraCamera: SOAP control on 127.0.0.1:49152,
	/// MPEG-4 over RTP/UDP): the live stream, its PTZ control, the PTZ sink and a camera offering no
	/// stream.
	/// </summary>
	public class WelvaraTests
	{
		private const string TARGET = "/127.0.0.1/video/source/mpeg4/0";

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, PacketType type, byte[] data)> Packets =
				new BlockingCollection<(MediaDescription, PacketType, byte[])>();
			public Sink() : base("/test/welvara/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p) { Packets.Add((p.ProfileInformation.Description, p.Type, p.PayLoadDataCopy)); }
			public (MediaDescription desc, PacketType type, byte[] data) Next()
			{
				(MediaDescription, PacketType, byte[]) pkt;
				Assert.True(Packets.TryTake(out pkt, 10000), "no media arrived");
				return pkt;
			}
		}

		[Fact]
		public void LiveMpeg4StreamIsSetUpOverSoapAndPtzMovesTheCamera()
		{
			using (WelvaraCamera cam = new WelvaraCamera())
			{
				WelvaraAccess acc = new WelvaraAccess();
				AccResp resp = acc.SendCommand(new AccCmd("start", TARGET));
				Assert.True(resp.Success);
				Assert.True(resp.StartRequired);
				IMediaSource src = acc.GetMediaSource(TARGET);
				Sink sink = new Sink();
				src.AttachMediaSink(sink);
				try
				{
					Assert.True(acc.SendCommand(new AccCmd("startstream", TARGET)).Success);
					Assert.Contains("<transportURL>rtp://", cam.WaitForCall("Connect").BodyText);

					var first = sink.Next();
					Assert.Equal(cam.Frame(0), first.data);
					Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG4, first.desc.MinorType);
					Assert.Equal(MediaFamilyType.MFT_WELVARA, first.desc.MediaFamily);
					Assert.Equal(PacketType.PKT_KEYFRAME, first.type & PacketType.PKT_KEYFRAME);
					Assert.Equal(PacketType.PKT_PFRAME, sink.Next().type & (PacketType.PKT_KEYFRAME | PacketType.PKT_PFRAME));

					IMediaSourceControl ctrl = src.SourceControl;
					Assert.Equal(true, ctrl.Control("PTZ_EnablePTZ", true));
					Assert.Equal(new string[] { "direct" }, (string[])ctrl.Control("PTZ_GetProtocols", null));
					Assert.Equal(true, ctrl.Control("PTZ_SetProtocol", "direct"));
					Assert.Equal(true, ctrl.Control("PTZ_SetDirection", new double[] { 10, -20, 0 }));
					AssertCall(cam.WaitForCall("SetVelocity"), "/control/PositioningControl-1", "<x>10</x>", "<y>-20</y>", "<z>0</z>");

					// A key frame request pauses and replays the session, so the camera starts again on an I-VOP.
					ctrl.KeyFrame();
					AssertCall(cam.WaitForCall("Pause"), "/control/StreamControl-1", ">session-1</sessionId>");
				}
				finally
				{
					src.DetachMediaSink(sink);
					((IDisposable)src).Dispose();
				}
				Assert.Contains(">session-1</sessionId>", cam.WaitForCall("Disconnect").BodyText);
			}
		}

		[Fact]
		public void PtzSinkStartsAndTurnsDirectionCommandsIntoSetVelocity()
		{
			using (WelvaraCamera cam = new WelvaraCamera())
			{
				WelvaraAccess acc = new WelvaraAccess();
				const string PTZ = "/127.0.0.1/ptz/sink/0";
				Assert.True(acc.SendCommand(new AccCmd("start", PTZ)).Success);
				IMediaSink sink = acc.GetMediaSink(PTZ);
				MediaDescription desc = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_WELVARA);
				Assert.True(sink.CanHandle(desc));
				// The command as the client's IP PTZ protocol sends it.
				PTZXMLCommand cmd = new PTZXMLCommand();
				cmd.Command = PTZXMLType.SetDirection;
				cmd.Pan = 5;
				cmd.Tilt = -3;
				cmd.Zoom = 1;
				sink.SendMedia(new MediaPacket(new SrcProfInfo(desc, 0), cmd.Serialise()));
				AssertCall(cam.WaitForCall("SetVelocity"), "/control/PositioningControl-1", "<x>5</x>", "<y>-3</y>", "<z>1</z>");
				Assert.True(acc.SendCommand(new AccCmd("stop", PTZ)).Success);
				Assert.Null(acc.GetMediaSink(PTZ));
			}
		}

		private static void AssertCall(FakeRequest req, string path, params string[] parts)
		{
			Assert.NotNull(req);
			Assert.Equal(path, req.Path);
			foreach (string part in parts)
				Assert.Contains(part, req.BodyText);
		}

		[Fact]
		public void CameraWithoutStreamsFailsTheStart()
		{
			using (WelvaraCamera cam = new WelvaraCamera())
			{
				cam.EmptyCatalog = true;
				WelvaraAccess acc = new WelvaraAccess();
				Assert.True(acc.SendCommand(new AccCmd("start", TARGET)).Success);
				Assert.False(acc.SendCommand(new AccCmd("startstream", TARGET)).Success);
				Assert.NotNull(cam.WaitForCall("Query", 0));
				Assert.Null(cam.WaitForCall("Play", 0));
			}
		}
	}
}
