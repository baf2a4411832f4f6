using System;
using System.Collections.Concurrent;
using System.IO;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Valvitro;
using Xunit;

namespace DraviVexSuite.Tests.Valvitro
{
	/// <summary>
	/// ValvitroAccess against a fake camera serving the CGI path the target names (JPEG pull or
	/// MJPEG push), and against a JPEG file in the working directory.
	/// </summary>
	public class ValvitroTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, PacketType type, byte[] data)> Frames =
				new BlockingCollection<(MediaDescription, PacketType, byte[])>();
			public Sink() : base("/test/valvitro/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p) { Frames.Add((p.ProfileInformation.Description, p.Type, p.PayLoadDataCopy)); }
		}

		private static IMediaSource Start(ValvitroAccess acc, string target, Sink sink)
		{
			Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
			IMediaSource src = acc.GetMediaSource(target);
			src.AttachMediaSink(sink);
			return src;
		}

		private static void AssertJpegKeyFrame(Sink sink)
		{
			Assert.True(sink.Frames.TryTake(out var frame, 5000));
			Assert.Equal(TestMedia.Jpeg, frame.data);
			Assert.Equal(MediaMajorType.MMT_VIDEO, frame.desc.MajorType);
			Assert.Equal(MediaMinorType.MMT_VIDEO_JPEG, frame.desc.MinorType);
			Assert.Equal(MediaFamilyType.MFT_VALVITRO, frame.desc.MediaFamily);
			Assert.Equal(PacketType.PKT_KEYFRAME, frame.type);
		}

		[Fact]
		public void JpegPullRequestsTheNextSnapshotAfterEachReply()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddJpeg("/cgi-bin/snap.jpg");
				Sink sink = new Sink();
				IMediaSource src = Start(new ValvitroAccess(), "/" + cam.Address + "/video/source/jpeg/cgi-bin/snap.jpg?res=2", sink);
				AssertJpegKeyFrame(sink);
				AssertJpegKeyFrame(sink);
				Assert.Equal("/cgi-bin/snap.jpg?res=2", cam.Requests[1].Path);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void MjpegPushRequestsTheTargetsCgiOnce()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/now.jpg");
				Sink sink = new Sink();
				IMediaSource src = Start(new ValvitroAccess(), "/" + cam.Address + "/video/source/mjpeg/now.jpg?snap=spush", sink);
				AssertJpegKeyFrame(sink);
				AssertJpegKeyFrame(sink);
				Assert.Single(cam.Requests);
				Assert.Equal("/now.jpg?snap=spush", cam.Requests[0].Path);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void FileSourceRepeatsARelativeJpegFile()
		{
			string strFile = "valvitro-" + Guid.NewGuid().ToString("N") + ".jpg";
			File.WriteAllBytes(strFile, TestMedia.Jpeg);
			IMediaSource src = null;
			try
			{
				Sink sink = new Sink();
				src = Start(new ValvitroAccess(), "/file/" + strFile + "/video/source/jpeg/0/repeat", sink);
				AssertJpegKeyFrame(sink);
				AssertJpegKeyFrame(sink);
			}
			finally
			{
				((IDisposable)src)?.Dispose();
				File.Delete(strFile);
			}
		}
	}
}
