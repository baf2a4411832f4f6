using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Addiewell;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Xunit;

namespace DraviVexSuite.Tests.Addiewell
{
	/// <summary>
	/// AddiewellAccess against a fake HTTP camera (multipart push of JPEG / MxPEG parts) and
	/// against an .mxg file in the working directory.
	/// </summary>
	public class AddiewellTests
	{
		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<(MediaDescription desc, PacketType type, byte[] data)> Frames =
				new BlockingCollection<(MediaDescription, PacketType, byte[])>();
			public Sink() : base("/test/addiewell/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket p) { Frames.Add((p.ProfileInformation.Description, p.Type, p.PayLoadDataCopy)); }
		}

		/// <summary>start, attach, startstream: the order the router's clients use when start asks for it.</summary>
		private static IMediaSource Start(AddiewellAccess acc, string target, Sink sink)
		{
			AccResp resp = acc.SendCommand(new AccCmd("start", target));
			Assert.True(resp.Success);
			Assert.True(resp.StartRequired);
			IMediaSource src = acc.GetMediaSource(target);
			src.AttachMediaSink(sink);
			Assert.True(acc.SendCommand(new AccCmd("startstream", target)).Success);
			return src;
		}

		/// <summary>TestMedia.Jpeg with an extra segment (FF FE, length, body) right after APP0.</summary>
		private static byte[] WithSegment(byte[] abBody)
		{
			byte[] abJpeg = TestMedia.Jpeg;
			int nApp0End = 4 + ((abJpeg[4] << 8) | abJpeg[5]);
			MemoryStream ms = new MemoryStream();
			ms.Write(abJpeg, 0, nApp0End);
			ms.Write(new byte[] { 0xFF, 0xFE, (byte)((abBody.Length + 2) >> 8), (byte)(abBody.Length + 2) }, 0, 4);
			ms.Write(abBody, 0, abBody.Length);
			ms.Write(abJpeg, nApp0End, abJpeg.Length - nApp0End);
			return ms.ToArray();
		}

		[Fact]
		public void LiveMjpegRequestsFullStreamAndDeliversJpegKeyFrames()
		{
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddMjpeg("/control/faststream.jpg");
				AddiewellAccess acc = new AddiewellAccess();
				Sink sink = new Sink();
				IMediaSource src = Start(acc, "/" + cam.Address + "/video/source/mjpeg/0", sink);

				Assert.True(sink.Frames.TryTake(out var frame, 5000));
				Assert.Equal("/control/faststream.jpg?stream=full&needlength&fps=0&jpheaderupdate=1&jpheaderrefresh=1",
					cam.Requests[0].Path);
				Assert.Equal(TestMedia.Jpeg, frame.data);
				Assert.Equal(MediaMajorType.MMT_VIDEO, frame.desc.MajorType);
				Assert.Equal(MediaMinorType.MMT_VIDEO_MJPEG, frame.desc.MinorType);
				Assert.Equal(MediaFamilyType.MFT_ADDIEWELL, frame.desc.MediaFamily);
				Assert.Equal(PacketType.PKT_KEYFRAME, frame.type & PacketType.PKT_KEYFRAME);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void LiveMxpegFlagsOnlyFullFramesAsKey()
		{
			// key: an "#:M1IMG" image block; delta: an MXM motion mask (4x4 MCUs) that is not all ones
			byte[] abKey = WithSegment(Encoding.ASCII.GetBytes("#:M1IMG"));
			byte[] abDelta = WithSegment(new byte[] { (byte)'M', (byte)'X', (byte)'M', 0, 4, 0, 4, 0, 0, 0, 0, 0, 0x00, 0xFF });
			using (FakeHttpCamera cam = new FakeHttpCamera())
			{
				cam.AddPush("/control/faststream.jpg", n => (n % 2 == 0 ? abKey : abDelta, "video/x-mxpeg", null), 2);
				AddiewellAccess acc = new AddiewellAccess();
				Sink sink = new Sink();
				IMediaSource src = Start(acc, "/" + cam.Address + "/video/source/mxpeg/0", sink);

				Assert.True(sink.Frames.TryTake(out var key, 5000));
				Assert.True(sink.Frames.TryTake(out var delta, 5000));
				Assert.Equal(abKey, key.data);
				Assert.Equal(PacketType.PKT_KEYFRAME, key.type & PacketType.PKT_KEYFRAME);
				Assert.Equal(abDelta, delta.data);
				Assert.Equal((PacketType)0, delta.type & PacketType.PKT_KEYFRAME);
				Assert.Equal("/control/faststream.jpg?stream=MxPEG&needlength&fps=0&jpheaderupdate=1&jpheaderrefresh=1", cam.Requests[0].Path);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void FileSourceReadsEachJpegOfARelativeMxgFile()
		{
			string strFile = "addiewell-" + Guid.NewGuid().ToString("N") + ".mxg";
			byte[] abJpeg = TestMedia.Jpeg;
			byte[] abFile = new byte[abJpeg.Length * 2];
			abJpeg.CopyTo(abFile, 0);
			abJpeg.CopyTo(abFile, abJpeg.Length);
			File.WriteAllBytes(strFile, abFile);
			try
			{
				AddiewellAccess acc = new AddiewellAccess();
				Sink sink = new Sink();
				Start(acc, "/file/" + strFile + "/video/source/mxpeg/0/once", sink);
				for (int n = 0; n < 2; n++)
				{
					Assert.True(sink.Frames.TryTake(out var frame, 5000));
					Assert.Equal(abJpeg, frame.data);
					Assert.Equal(MediaFamilyType.MFT_ADDIEWELL, frame.desc.MediaFamily);
				}
			}
			finally
			{
				File.Delete(strFile);
			}
		}
	}
}
