using System;
using System.IO;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Daldalia;
using Xunit;

namespace DraviVexSuite.Tests.Daldalia
{
	/// <summary>
	/// The capture card layer (/westwood) on a machine with no capture device (the DirectShow
	/// stand-in), and its csrec file export sink over the codec stand-in.
	/// </summary>
	public class DaldaliaTests
	{
		/// <summary>A source that hands the test's packets to its sinks, as the recorder's segment source does.</summary>
		private sealed class PacketSource : BaseMedSrc
		{
			public PacketSource(MediaDescription desc) : base("/test/daldalia/source", desc) { }
			public void Send(MediaPacket packet) { SendMediaToSinks(packet); }
		}

		[Fact]
		public void VideoStartFailsWhereNoCaptureDeviceIsFound()
		{
			WestwoodAccess access = new WestwoodAccess();
			Assert.Equal("/westwood", access.AccName);
			Assert.Equal(0, access.CaptureCount);

			// As 054 starts input 0; the source is built, finds no device and is dropped.
			string strTarget = "/localhost/video/source/mpeg4/0";
			AccResp resp = access.SendCommand(new AccCmd("start", strTarget));
			Assert.False(resp.Success);
			Assert.Equal("Failed to start source", resp.Message);
			Assert.Null(access.GetMediaSource(strTarget));
		}

		[Fact]
		public void CsrecSinkWritesTheMediaOfItsSourceToTheFile()
		{
			// A file name relative to the working directory: a path's separators would be hops of the target.
			string strFile = "daldalia-" + Guid.NewGuid().ToString("N") + ".csrec";
			string strTarget = "/fileexport/sink/csrec/" + strFile;
			WestwoodAccess access = new WestwoodAccess();
			try
			{
				AccCmd cmd = new AccCmd("start", strTarget);
				cmd.AddParam("fileSignalFormat", 0);
				Assert.True(access.SendCommand(cmd).Success);
				IMediaSink sink = access.GetMediaSink(strTarget);
				Assert.NotNull(sink);

				PacketSource src = new PacketSource(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MJPEG, MediaFamilyType.MFT_WESTWOOD));
				src.AttachMediaSink(sink);
				MediaPacket packet = new MediaPacket(new SrcProfInfo(src.Description, 3600), new byte[] { 0xFF, 0xD8, 1, 2, 0xFF, 0xD9 });
				packet.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;
				src.Send(packet);

				// Stop disposes the sink, which closes the file.
				Assert.True(access.SendCommand(new AccCmd("stop", strTarget)).Success);
				Assert.Null(access.GetMediaSink(strTarget));
				Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2, 0xFF, 0xD9 }, File.ReadAllBytes(strFile));
				src.Dispose();
			}
			finally
			{
				File.Delete(strFile);
			}
		}
	}
}
