using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Utilities;
using Galvoza.Sytator;
using Xunit;

namespace DraviVexSuite.Tests.Sytator
{
	/// <summary>
	/// The Sytator layer: NVE/NVC sources handed to the router as RTSP targets, and the NVC HTTP
	/// source reading the encoder's framed stream.
	/// </summary>
	public class SytatorTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaPacket> Frames = new BlockingCollection<MediaPacket>();
			public Sink() : base("/test/sytator/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Frames.Add(mPacket); }
		}

		[Theory]
		[InlineData("/NVE/TCP/{0}/video/source/mpeg4/0", "/mediastream/RTSP/TCP/{0}/video/source", "/")]
		[InlineData("/NVC/UDP/{0}/video/source/h264/1", "/mediastream/RTSP/UDP/{0}/video/source/ch0_unicast_secondstream", "/ch0_unicast_secondstream")]
		[InlineData("/NVE/TCP/{0}/data/source/event/0", "/mediastream/RTSP/TCP/{0}/data/source", "/")]
		public void RtspSourcesAreForwardedToTheRouter(string strFormat, string strExpected, string strUri)
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				SytatorAccess access = new SytatorAccess();
				AccCmd cmd = new AccCmd("start", string.Format(strFormat, cam.Address));

				// The router holds the RTSP client layer; with the licence refused the command fails.
				AccResp resp = access.SendCommand(cmd);
				Assert.False(resp.Success);
				Assert.Contains("LicenseException", resp.Message);

				// The target the layer hands on, opened as the media stream layer opens it.
				string strMethod = strFormat.StartsWith("/NVC") ? "GetNVCModifiedTarget" : "GetNVEModifiedTarget";
				string strTarget = (string)typeof(SytatorAccess).GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic, null,
					new Type[] { typeof(string), typeof(bool), typeof(bool), typeof(string), typeof(string) }, null)
					.Invoke(access, new object[] { cmd.AccessTarget, true, true, "root", "pass" });
				Assert.Equal(string.Format(strExpected, cam.Address), strTarget);
				string strSource = strTarget.Substring("/mediastream".Length);
				ResPath path = new ResPath(strSource);
				RtspClientSession client = new RtspClientSession(path[1] == "UDP" ? ConnectionProtocol.UDP : ConnectionProtocol.TCP, path[2],
					path.HopCount >= 6 ? path.SubPath(5) : "", strTarget, strSource, null, "root", "pass", "sytatorsrc", false);
				try
				{
					Sink sink = new Sink();
					((IMediaContainer)client)[0].AttachMediaSink(sink);
					((IMediaSourceControl)client).Start();

					MediaPacket packet;
					Assert.True(sink.Frames.TryTake(out packet, Wait));
					Assert.Equal(MediaFamilyType.MFT_SYTATOR, packet.ProfileInformation.Description.MediaFamily);
					Assert.Equal(strUri, cam.WaitForRequest("DESCRIBE").Path);
				}
				finally
				{
					client.Dispose();
				}
			}
		}

		[Fact]
		public void NveMjpegWithoutTransportHopIsForwardedToTheHttpCameraLayer()
		{
			// As JaldeMex.CCTV.NetDevice addresses an NVE's MJPEG over HTTP: no transport hop.
			SytatorAccess access = new SytatorAccess();
			AccCmd cmd = new AccCmd("start", "/NVE/127.0.0.1:8081/video/source/mjpeg/0");
			AccResp resp = access.SendCommand(cmd);
			Assert.False(resp.Success);
			Assert.Contains("LicenseException", resp.Message);

			string strTarget = (string)typeof(SytatorAccess).GetMethod("GetNVEModifiedTarget", BindingFlags.Instance | BindingFlags.NonPublic, null,
				new Type[] { typeof(string), typeof(bool) }, null).Invoke(access, new object[] { cmd.AccessTarget, true });
			Assert.Equal("/valvitro/127.0.0.1:8081/video/source/mjpeg/enc-cgi/mjpg/video.cgi?camera=1", strTarget);
		}

		/// <summary>One frame of the encoder's HTTP stream: the 64-byte little-endian header, then the data.</summary>
		private static byte[] Frame(byte nFrameType, uint nSeconds, uint nMicros, byte[] abData)
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms))
			{
				w.Write(64u);
				w.Write(0x11C40669u);
				w.Write(0xEE067A05u);
				w.Write((uint)abData.Length);
				w.Write(16);
				w.Write(16);
				w.Write(new byte[] { 1, 0, nFrameType, 0, 7, 0, 0, 0 });	// type, subtype, frame, sequence (BE), reserved
				w.Write(nSeconds);
				w.Write(nMicros);
				w.Write(0u);
				w.Write(0u);
				w.Write(new byte[16]);
				w.Write(abData);
				return ms.ToArray();
			}
		}

		[Fact]
		public void NvcHttpSourceSetsTheCodecAndDeliversTheStreamsFrames()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddText("/nvc-cgi/admin/param.cgi", "OK");
				cam.AddBody("/nvc-cgi/viewer/avstream.cgi", Frame(1, 1000000000u, 500000u, TestMedia.Jpeg), "application/octet-stream");
				SytatorAccess access = new SytatorAccess();
				string strTarget = "/NVC/HTTP/" + cam.Address + "/video/source/mjpeg/0";
				AccCmd cmd = new AccCmd("start", strTarget);
				cmd.AddParam("username", "root");
				cmd.AddParam("password", "pass");
				Assert.True(access.SendCommand(cmd).Success);
				Assert.Equal("action=update&group=VideoCodec.Ch0.St0&standard=mjpeg", cam.WaitForRequest("/nvc-cgi/admin/param.cgi").Query);

				Sink sink = new Sink();
				IMediaSource src = access.GetMediaSource(strTarget);
				src.AttachMediaSink(sink);
				try
				{
					Assert.True(access.SendCommand(new AccCmd("startstream", strTarget)).Success);

					MediaPacket packet;
					Assert.True(sink.Frames.TryTake(out packet, Wait));
					Assert.Equal(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MJPEG, MediaFamilyType.MFT_SYTATOR), packet.ProfileInformation.Description);
					Assert.Equal(TestMedia.Jpeg, packet.PayLoadDataCopy);
					Assert.NotEqual((PacketType)0, packet.Type & PacketType.PKT_KEYFRAME);
					Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40, 500), packet.MediaParameters["absDateTime"]);
					Assert.NotNull(cam.WaitForRequest("/nvc-cgi/viewer/avstream.cgi"));
				}
				finally
				{
					src.DetachMediaSink(sink);
				}
			}
		}
	}
}
