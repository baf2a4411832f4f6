using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// RtspClientSession against RtspServer on 127.0.0.1, as Galvoza.MediaStream StreamAccess starts the server
	/// and the RTSP layers open their sources, and against an H.264 camera.
	/// </summary>
	public class RtspExchangeTests
	{
		internal static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int nPort = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return nPort;
		}

		/// <summary>
		/// RtspServer.Start only queues the start on the server's thread; wait until it answers an
		/// OPTIONS. A bare connect-and-close probe is avoided: BaseConn starts the socket receive
		/// before its receive thread, and a close seen in between crashes Mono in Thread.Join.
		/// </summary>
		internal static void WaitListening(int nPort)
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
						byte[] abReq = System.Text.Encoding.ASCII.GetBytes("OPTIONS * RTSP/1.0\r\nCSeq: 1\r\n\r\n");
						stream.Write(abReq, 0, abReq.Length);
						Assert.True(stream.Read(new byte[1024], 0, 1024) > 0);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// A client that leaves makes its server session post SE_ABORT, and the server drops it on
		/// its own thread; wait for that before the server is disposed.
		/// </summary>
		internal static void WaitNoSessions(RtspServer server)
		{
			for (int n = 0; n < 50; n++)
			{
				int nCount = 0;
				foreach (object session in server)
				{
					nCount++;
				}
				if (nCount == 0)
					return;
				Thread.Sleep(100);
			}
		}

		[Fact]
		public void ServerAnswersOptionsButDescribeStopsAtTheLicensedRouter()
		{
			int nPort = FreePort();
			RtspServer server = new RtspServer("RTSP Test Server", new IPEndPoint(IPAddress.Loopback, nPort), 0);
			server.Start();
			WaitListening(nPort);
			try
			{
				// OPTIONS is answered by the server session itself. DESCRIBE looks the source up
				// through AccRouter, whose licence is refused, so no description comes back.
				InvalidOperationException ex = Assert.Throws<InvalidOperationException>(() =>
					new RtspClientSession(ConnectionProtocol.TCP, "127.0.0.1:" + nPort, "/cam1?target=/dev/cam1",
						"/mediastream/RTSP/test/source", "/test", null, null, null, null, false));
				Assert.Contains("media description", ex.Message);
				Assert.Throws<LicenseException>(() => AccRouter.GetInstance());
			}
			finally
			{
				WaitNoSessions(server);
				server.Dispose();
			}
		}
	
		/// <summary>
		/// A live source the test feeds by hand.
		/// </summary>
		private class PushSource : BaseMedSrc
		{
			public PushSource(MediaDescription desc) : base("/test/push/video", desc)
			{
			}

			public void Push(MediaPacket mPacket)
			{
				SendMediaToSinks(mPacket);
			}
		}

		/// <summary>
		/// The same source as a recording of 10 s: it reports its length, so the server describes
		/// a range and the client plays it as a recording.
		/// </summary>
		private sealed class RecordingSource : PushSource, IMediaSourceControl
		{
			private bool m_fRunning;

			public RecordingSource(MediaDescription desc) : base(desc)
			{
				SetControlInterface(this);
			}

			public MedSrcCaps GetCapabilities() { return MedSrcCaps.CAN_GET_LENGTH | MedSrcCaps.CAN_START | MedSrcCaps.CAN_STOP; }
			public bool IsCapable(MedSrcCaps cap) { return (GetCapabilities() & cap) == cap; }
			public void Start() { m_fRunning = true; }
			public void Start(double speed) { m_fRunning = true; }
			public void Stop() { m_fRunning = false; }
			public bool Stopped { get { return !m_fRunning; } }
			public bool Running { get { return m_fRunning; } }
			public TimeSpan TotalLength { get { return TimeSpan.FromSeconds(10); } }
			public TimeSpan AbsPosition { get { return TimeSpan.Zero; } set { } }
			public TimeSpan RelPosition { set { } }
			public int IFrameOffset { set { } }
			public bool Paused { get { return false; } set { } }
			public double Speed { get { return 1.0; } set { } }
			public double MaxSpeed { get { return 1.0; } }
			public double MinSpeed { get { return 1.0; } }
			public void KeyFrame() { }
			public string[] ListParameters() { return new string[0]; }
			public string[] ListControls() { return new string[0]; }
			public object GetParameter(string name) { return null; }
			public void SetParameter(string name, object value) { }
			public object Control(string name, object value) { return null; }
		}

		/// <summary>
		/// Keeps the payload and type of every packet the client session delivers.
		/// </summary>
		private sealed class CollectSink : IMediaSink
		{
			public readonly List<byte[]> Payloads = new List<byte[]>();
			public readonly List<PacketType> Types = new List<PacketType>();
			public readonly AutoResetEvent Received = new AutoResetEvent(false);
			private IMediaSource m_src;

			public IStatHandler[] StatHandlers { get { return new IStatHandler[0]; } }
			public string SinkName { get { return "/test/collect"; } }
			public IMediaSource Source { get { return m_src; } }
			public bool CanHandle(MediaDescription desc) { return true; }
			public void ControlSink(MediaSnkCtrl ctrl, object data) { }
			public void RegisterSource(IMediaSource src) { m_src = src; }
			public void UnregisterSource(IMediaSource src) { m_src = null; }

			public void SendMedia(MediaPacket mPacket)
			{
				byte[] abPayload = new byte[mPacket.PayLoadLength];
				Array.Copy(mPacket.MediaData, (int)mPacket.PayloadOffset, abPayload, 0, abPayload.Length);
				lock (Payloads)
				{
					Payloads.Add(abPayload);
					Types.Add(mPacket.Type);
				}
				Received.Set();
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void DescribeSetupPlayTeardownBehindTheRouter(bool fRecording)
		{
			// The server session is given its media session directly, as RtspServerSession does
			// when it re-creates itself after TEARDOWN with SE_STOP; the source is a multiplex of
			// one live video channel, as the router hands out for a camera.
			MediaDescription desc = new MediaDescription(MediaMajorType.MMT_VIDEO,
				MediaMinorType.MMT_VIDEO_MPEG2, MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_RTP_AVP);
			PushSource camera = fRecording ? new RecordingSource(desc) : new PushSource(desc);
			MultiSession mux = new MultiSession(new KeyValuePair<string, IMediaSource>[] {
				new KeyValuePair<string, IMediaSource>("video", camera) }, "1", false);

			RtspServer server = new RtspServer("RTSP Test Server", new IPEndPoint(IPAddress.Loopback, FreePort()), 0);
			server.Start();
			int nPort = FreePort();
			TcpConnListener listener = new TcpConnListener(new NetNode(IPAddress.Loopback, nPort), "RTSP Test");
			listener.StartListening(delegate(TcpConn conn)
			{
				MessageTransport transport = new MessageTransport(conn, typeof(WebMessage));
				server.AddSession(new RtspServerSession(transport,
					new ServerMediaSession(mux, true, "rtsp://127.0.0.1:" + nPort + "/cam1"), "/cam1", server));
			}, 5);

			RtspClientSession client = null;
			try
			{
				// OPTIONS and DESCRIBE
				client = new RtspClientSession(ConnectionProtocol.TCP, "127.0.0.1:" + nPort, "/cam1",
					"/mediastream/RTSP/TCP/test/multiplex/source", "/test", null, null, null, null, false);
				IMediaContainer container = client;
				Assert.Equal(1, container.MediaDescriptions.Length);
				Assert.Equal(MediaMajorType.MMT_VIDEO, container.MediaDescriptions[0].MajorType);
				Assert.Equal(fRecording ? MediaSourceType.MST_COMPLETE_RECORDING : MediaSourceType.MST_LIVE, client.SessionSourceType);

				CollectSink sink = new CollectSink();
				container[0].AttachMediaSink(sink);

				// SETUP (interleaved on the RTSP connection) and PLAY
				((IMediaSourceControl)client).Start();

				byte[] abFrame = new byte[3000];
				for (int i = 0; i < abFrame.Length; i++)
				{
					abFrame[i] = (byte)i;
				}
				MediaPacket frame = new MediaPacket(new SrcProfInfo(camera.Description, 9000, 1, 0), abFrame, 0);
				frame.Type = PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;
				for (int n = 0; n < 50 && sink.Payloads.Count == 0; n++)
				{
					camera.Push(frame);
					sink.Received.WaitOne(200);
				}
				Assert.NotEmpty(sink.Payloads);
				Assert.Equal(abFrame, sink.Payloads[0]);

				// TEARDOWN
				((IMediaSourceControl)client).Stop();
			}
			finally
			{
				if (client != null)
				{
					client.Dispose();
				}
				listener.Dispose();
				WaitNoSessions(server);
				server.Dispose();
			}
		}

		[Fact]
		public void H264CameraIdrFramesAreKeyFrames()
		{
			using (FakeRtspCamera cam = FakeRtspCamera.H264())
			{
				cam.FrameCount = 2;
				RtspClientSession client = new RtspClientSession(ConnectionProtocol.TCP, cam.Address, "/live",
					"/mediastream/RTSP/TCP/" + cam.Address + "/live", "/test", null, null, null, null, false);
				try
				{
					CollectSink sink = new CollectSink();
					((IMediaContainer)client)[0].AttachMediaSink(sink);
					((IMediaSourceControl)client).Start();
					for (int n = 0; n < 50 && sink.Payloads.Count < 3; n++)
					{
						sink.Received.WaitOne(100);
					}

					// SPS, PPS and IDR, each behind a start code, all marked as key frame data.
					lock (sink.Payloads)
					{
						Assert.True(sink.Payloads.Count >= 3);
						Assert.Equal(0x65, sink.Payloads[2][3]);
						for (int n = 0; n < 3; n++)
						{
							Assert.Equal(PacketType.PKT_KEYFRAME, sink.Types[n] & PacketType.PKT_KEYFRAME);
						}
					}
				}
				finally
				{
					client.Dispose();
				}
			}
		}

		[Fact]
		public void JpegFramesFollowAFirstFrameWithoutTables()
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				// Frame 0 announces in-band tables (Q 255) but sends none (length 0).
				cam.FramePayloads = n =>
				{
					byte[][] aab = TestMedia.JpegRtpPayloads(TestMedia.Jpeg);
					if (n == 0)
					{
						byte[] ab = new byte[aab[0].Length - 128];
						Array.Copy(aab[0], ab, 10);
						Array.Copy(aab[0], 140, ab, 12, ab.Length - 12);
						aab[0] = ab;
					}
					return aab;
				};
				cam.FrameCount = 3;
				RtspClientSession client = new RtspClientSession(ConnectionProtocol.TCP, cam.Address, "/live",
					"/mediastream/RTSP/TCP/" + cam.Address + "/live", "/test", null, null, null, null, false);
				try
				{
					CollectSink sink = new CollectSink();
					((IMediaContainer)client)[0].AttachMediaSink(sink);
					((IMediaSourceControl)client).Start();
					Assert.True(sink.Received.WaitOne(5000), "no frame after one with tables");
					lock (sink.Payloads)
					{
						Assert.Equal(0xD8, sink.Payloads[0][1]);
					}
				}
				finally
				{
					client.Dispose();
				}
			}
		}

		/// <summary>Port pairs taken in the clients' shared allocation bitmap.</summary>
		private static int PortPairsTaken()
		{
			uint[] awAllocs = (uint[])typeof(RtspClientSession).GetField("sg_awPortAllocs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			int nCount = 0;
			foreach (uint w in awAllocs)
			{
				for (uint b = w; b != 0; b &= b - 1)
				{
					nCount++;
				}
			}
			return nCount;
		}

		[Theory]
		[InlineData(ConnectionProtocol.TCP)]
		[InlineData(ConnectionProtocol.UDP)]
		public void SetupPortPairIsFreeAgainAfterTheSession(ConnectionProtocol protocol)
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				int nTaken = PortPairsTaken();
				RtspClientSession client = new RtspClientSession(protocol, cam.Address, "/live",
					"/mediastream/RTSP/" + protocol + "/" + cam.Address + "/live", "/test", null, null, null, null, false);
				try
				{
					((IMediaSourceControl)client).Start();
				}
				finally
				{
					client.Dispose();
				}
				Assert.Equal(nTaken, PortPairsTaken());
			}
		}

		[Fact]
		public void StaticPayloadTypeWithoutKnownNameStillDescribed()
		{
			using (FakeRtspCamera cam = new FakeRtspCamera())
			{
				// PCMA has static payload type 8, which the client has no name for.
				cam.PayloadType = 8;
				cam.RtpMap = "PCMA/8000";
				RtspClientSession client = new RtspClientSession(ConnectionProtocol.TCP, cam.Address, "/live",
					"/mediastream/RTSP/TCP/" + cam.Address + "/live", "/test", null, null, null, null, false);
				try
				{
					Assert.Equal(1, ((IMediaContainer)client).Sources.Count);
				}
				finally
				{
					client.Dispose();
				}
			}
		}
	}
}
