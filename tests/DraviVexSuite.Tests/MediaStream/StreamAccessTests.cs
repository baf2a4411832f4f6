using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.MediaStream;
using Xunit;

namespace DraviVexSuite.Tests.MediaStream
{
	/// <summary>
	/// The /mediastream layer: an RTSP client source against a fake camera, and the RTSP and HTTP
	/// servers it starts on listen.
	/// </summary>
	public class StreamAccessTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>> Frames = new BlockingCollection<Tuple<MediaDescription, PacketType, byte[]>>();
			public Sink() : base("/test/mediastream/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				Frames.Add(Tuple.Create(mPacket.ProfileInformation.Description, mPacket.Type, mPacket.PayLoadDataCopy));
			}
		}

		private static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return nPort;
		}

		/// <summary>The first line the server answers to an RTSP OPTIONS, or null while nothing listens (bounded wait).</summary>
		private static string Options(int nPort, bool fWaitListening)
		{
			for (int n = 0; n < 50; n++)
			{
				try
				{
					using (TcpClient probe = new TcpClient())
					{
						probe.Connect(IPAddress.Loopback, nPort);
						probe.ReceiveTimeout = 5000;
						NetworkStream stream = probe.GetStream();
						byte[] abReq = Encoding.ASCII.GetBytes("OPTIONS * RTSP/1.0\r\nCSeq: 1\r\n\r\n");
						stream.Write(abReq, 0, abReq.Length);
						byte[] abRsp = new byte[1024];
						int nRead = stream.Read(abRsp, 0, abRsp.Length);
						return Encoding.ASCII.GetString(abRsp, 0, nRead).Split('\r')[0];
					}
				}
				catch (SocketException)
				{
					if (!fWaitListening)
						return null;
					Thread.Sleep(100);
				}
			}
			return null;
		}

		[Fact]
		public void RtspClientSourceDeliversTheCamerasFrames()
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			using (StreamAccess access = new StreamAccess())
			{
				string strTarget = "/RTSP/TCP/" + cam.Address + "/video/source/live.sdp";
				AccCmd cmd = new AccCmd("start", strTarget);
				cmd.AddParam("username", "user");
				cmd.AddParam("password", "secret");
				Assert.True(access.SendCommand(cmd).Success);

				Sink sink = new Sink();
				IMediaSource src = access.GetMediaSource(strTarget);
				src.AttachMediaSink(sink);
				Assert.True(access.SendCommand(new AccCmd("startstream", strTarget)).Success);

				Tuple<MediaDescription, PacketType, byte[]> frame;
				Assert.True(sink.Frames.TryTake(out frame, Wait));
				Assert.Equal(MediaMajorType.MMT_VIDEO, frame.Item1.MajorType);
				Assert.Equal(MediaMinorType.MMT_VIDEO_JPEG, frame.Item1.MinorType);
				Assert.Equal("/live.sdp", cam.WaitForRequest("DESCRIBE").Path);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void RtspListenServesOnThePortAskedAndStopCloses()
		{
			int nPort = FreePort();
			using (StreamAccess access = new StreamAccess())
			{
				string strTarget = "/RTSP/TCP/127.0.0.1:" + nPort + "/Server";
				AccResp resp = access.SendCommand(new AccCmd("listen", strTarget));
				Assert.True(resp.Success);
				Assert.Equal(nPort, Convert.ToInt32(resp["rtspport"]));
				Assert.Equal("RTSP/1.0 200 OK", Options(nPort, true));

				Assert.True(access.SendCommand(new AccCmd("stop", strTarget)).Success);
				Assert.Equal("No such sink", access.SendCommand(new AccCmd("stop", "/RTP/UDP/127.0.0.1:5004/video/sink/0")).Message);
				string strAnswer = "";
				for (int n = 0; n < 50 && strAnswer != null; n++)
				{
					Thread.Sleep(100);
					strAnswer = Options(nPort, false);
				}
				Assert.Null(strAnswer);
			}
		}

		[Fact]
		public void HttpListenServesAnHtmlSiteFromAUnixFolderAndStopCloses()
		{
			string strDir = Path.Combine(Path.GetTempPath(), "mediastream-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(strDir);
			File.WriteAllText(Path.Combine(strDir, "index.html"), "<html>site</html>");
			int nPort = FreePort();
			try
			{
				using (StreamAccess access = new StreamAccess())
				{
					// As JaldeMex.CCTV.Server builds it: site type, physical path (escaped), virtual path.
					string strTarget = "/HTTP/TCP/127.0.0.1:" + nPort + "/Server/HTML/" + Uri.EscapeDataString(strDir) + "/site";
					AccResp resp = access.SendCommand(new AccCmd("listen", strTarget));
					Assert.True(resp.Success, resp.Message);
					Assert.Equal(nPort, Convert.ToInt32(resp["httpport"]));
					using (WebClient web = new WebClient())
					{
						Assert.Equal("<html>site</html>", web.DownloadString("http://127.0.0.1:" + nPort + "/site/index.html"));
					}

					Assert.True(access.SendCommand(new AccCmd("stop", strTarget)).Success);
					using (WebClient web = new WebClient())
					{
						Assert.Throws<WebException>(() => web.DownloadString("http://127.0.0.1:" + nPort + "/site/index.html"));
					}
				}
			}
			finally
			{
				Directory.Delete(strDir, true);
			}
		}
	}
}
