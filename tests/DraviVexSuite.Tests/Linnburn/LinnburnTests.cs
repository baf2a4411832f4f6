using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Linnburn;
using Xunit;

namespace DraviVexSuite.Tests.Linnburn
{
	/// <summary>
	/// The Linnburn layer against a camera pushing JPEGs in its LF-framed multipart stream.
	/// </summary>
	public class LinnburnTests
	{
		/// <summary>
		/// The camera: the boundary as given (no "--" added), LF line ends, parts with Content-Type
		/// and Content-Length, each body followed by one LF.
		/// </summary>
		private sealed class PushCamera : FakeServer
		{
			protected override void Serve(TcpClient client)
			{
				NetworkStream stream = client.GetStream();
				FakeRequest req = FakeRequest.Read(stream);
				Record(req);
				Write(stream, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=--frame\r\n\r\n");
				for (int n = 0; n < 20 && !m_fStopped; n++)
				{
					Write(stream, "--frame\nContent-Type: image/jpeg\nContent-Length: " + TestMedia.Jpeg.Length + "\n\n");
					stream.Write(TestMedia.Jpeg, 0, TestMedia.Jpeg.Length);
					Write(stream, "\n");
					Thread.Sleep(40);
				}
			}

			private static void Write(Stream stream, string str)
			{
				byte[] ab = Encoding.ASCII.GetBytes(str);
				stream.Write(ab, 0, ab.Length);
			}
		}

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>> Frames = new BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>>();
			public Sink() : base("/test/linnburn/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				Frames.Add(Tuple.Create(mPacket.ProfileInformation.Description, mPacket.Type, mPacket.PayLoadDataCopy));
			}
		}

		[Fact]
		public void LiveSourceReceivesPushedJpegs()
		{
			using (PushCamera cam = new PushCamera())
			{
				LBAccess access = new LBAccess();
				string strTarget = "/" + cam.Address + "/video/source/mjpeg/0";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				Sink sink = new Sink();
				IMediaSource src = access.GetMediaSource(strTarget);
				src.AttachMediaSink(sink);
				try
				{
					Tuple<MediaDescription, PacketType, byte[]> frame;
					Assert.True(sink.Frames.TryTake(out frame, TimeSpan.FromSeconds(10)));
					Assert.Equal(new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MJPEG, MediaFamilyType.MFT_LINNBURN), frame.Item1);
					Assert.Equal(PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, frame.Item2);
					Assert.Equal(TestMedia.Jpeg, frame.Item3);
					Assert.True(sink.Frames.TryTake(out frame, TimeSpan.FromSeconds(10)));
					Assert.Equal("/now.jpg?snap=spush", cam.Requests[0].Path);
				}
				finally
				{
					src.DetachMediaSink(sink);
					((IDisposable)src).Dispose();
				}
			}
		}

		[Fact]
		public void LiveSource_StreamClosedByTheCamera_EndsItsParseThread_AndReconnectsOnTheNextStart()
		{
			using (PushCamera cam = new PushCamera())
			{
				LBAccess access = new LBAccess();
				string strTarget = "/" + cam.Address + "/video/source/mjpeg/0";
				Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
				Sink sink = new Sink();
				IMediaSource src = access.GetMediaSource(strTarget);
				src.AttachMediaSink(sink);
				try
				{
					// the camera sends its 20 frames and closes the connection
					Thread thread = null;
					for (int i = 0; i < 200 && thread == null; i++, Thread.Sleep(50))
						thread = (Thread)src.GetType().GetField("m_thread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(src);
					Assert.NotNull(thread);
					Assert.True(thread.Join(TimeSpan.FromSeconds(20)));

					// the next start connects to the camera again
					Assert.True(access.SendCommand(new AccCmd("start", strTarget)).Success);
					for (int i = 0; i < 100 && cam.Requests.Length < 2; i++)
						Thread.Sleep(50);
					Assert.Equal(2, cam.Requests.Length);
				}
				finally
				{
					src.DetachMediaSink(sink);
					((IDisposable)src).Dispose();
				}
			}
		}
	}
}
