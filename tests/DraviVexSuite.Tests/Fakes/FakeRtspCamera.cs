// Test helper: stands in for an IP camera's RTSP server on 127.0.0.1 (picked port): answers OPTIONS,
// DESCRIBE, SETUP, PLAY, PAUSE, GET_PARAMETER, SET_PARAMETER and TEARDOWN for any URI, describes one video
// stream (JPEG/26 or H264/96) and after PLAY sends FrameCount frames as RTP, interleaved on the RTSP
// connection or over UDP as SETUP's Transport asks; records every request.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DraviVexSuite.Tests.Fakes
{
	public sealed class FakeRtspCamera : FakeServer
	{
		public int PayloadType = 26;
		/// <summary>The a=rtpmap value after the payload type; null = no rtpmap line.</summary>
		public string RtpMap = "JPEG/90000";
		/// <summary>The a=fmtp value after the payload type; null = no fmtp line.</summary>
		public string Fmtp;
		/// <summary>The a=control value; null = none (the stream is set up on the request URI).</summary>
		public string Control;
		/// <summary>The whole SDP, used as given when set.</summary>
		public string Sdp;
		public string Public = "OPTIONS, DESCRIBE, SETUP, PLAY, PAUSE, GET_PARAMETER, SET_PARAMETER, TEARDOWN";
		/// <summary>Body of GET_PARAMETER replies, e.g. "endtime: 5\r\n".</summary>
		public string ParameterReply = "";
		/// <summary>Frames sent after each PLAY, FrameIntervalMs apart (the first after one interval).</summary>
		public int FrameCount = 5;
		public int FrameIntervalMs = 50;
		public uint TimestampStep = 3600;
		/// <summary>RTP payloads of frame n; the last one carries the marker bit.</summary>
		public Func<int, byte[][]> FramePayloads = n => TestMedia.JpegRtpPayloads(TestMedia.Jpeg);
		private int m_nFramesSent;

		/// <summary>A JPEG camera: JPEG/90000 on payload type 26, frames as RFC 2435 packets of TestMedia.Jpeg.</summary>
		public FakeRtspCamera()
		{
		}

		/// <summary>An H.264 camera: H264/90000 on 96 with TestMedia.H264Fmtp; each frame is SPS, PPS, IDR.</summary>
		public static FakeRtspCamera H264()
		{
			FakeRtspCamera cam = new FakeRtspCamera();
			cam.PayloadType = 96;
			cam.RtpMap = "H264/90000";
			cam.Fmtp = TestMedia.H264Fmtp;
			cam.FramePayloads = n => new byte[][] { TestMedia.H264Sps, TestMedia.H264Pps, TestMedia.H264Idr };
			return cam;
		}

		public string Url(string strPath) { return "rtsp://" + Address + strPath; }
		/// <summary>Frames sent so far, over all sessions.</summary>
		public int FramesSent { get { return m_nFramesSent; } }

		private string BuildSdp()
		{
			return Sdp ?? "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Fake camera\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\nm=video 0 RTP/AVP " + PayloadType + "\r\n" +
				(RtpMap == null ? "" : "a=rtpmap:" + PayloadType + " " + RtpMap + "\r\n") +
				(Fmtp == null ? "" : "a=fmtp:" + PayloadType + " " + Fmtp + "\r\n") +
				(Control == null ? "" : "a=control:" + Control + "\r\n");
		}

		private static string Param(string strTransport, string strName)
		{
			foreach (string strPart in strTransport.Split(';'))
			{
				if (strPart.Trim().StartsWith(strName + "="))
					return strPart.Trim().Substring(strName.Length + 1).Split('-')[0];
			}
			return null;
		}

		protected override void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			// Where media goes: an interleaved channel, or a UDP socket and the client's RTP port.
			int nChannel = -1;
			UdpClient udp = null;
			IPEndPoint ipepDest = null;
			// Counts PLAY, PAUSE and TEARDOWN; a sender stops when it changes.
			int nPlay = 0;
			try
			{
				FakeRequest req;
				while (!m_fStopped && (req = FakeRequest.Read(stream)) != null)
				{
					Record(req);
					StringBuilder head = new StringBuilder("RTSP/1.0 200 OK\r\nCSeq: " + req.Header("CSeq") + "\r\n");
					byte[] abBody = new byte[0];
					switch (req.Method)
					{
						case "OPTIONS":
							head.Append("Public: " + Public + "\r\n");
							break;
						case "DESCRIBE":
							abBody = Encoding.ASCII.GetBytes(BuildSdp());
							head.Append("Content-Type: application/sdp\r\n");
							break;
						case "SETUP":
							string strTransport = req.Header("Transport") ?? "";
							head.Append("Transport: " + strTransport);
							if (Param(strTransport, "interleaved") != null)
								nChannel = int.Parse(Param(strTransport, "interleaved"));
							else if (Param(strTransport, "client_port") != null)
							{
								udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
								Track(udp);
								ipepDest = new IPEndPoint(((IPEndPoint)client.Client.RemoteEndPoint).Address, int.Parse(Param(strTransport, "client_port")));
								int nServerPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
								head.Append(";server_port=" + nServerPort + "-" + (nServerPort + 1));
							}
							head.Append("\r\n");
							break;
						case "GET_PARAMETER":
							abBody = Encoding.ASCII.GetBytes(ParameterReply);
							head.Append("Content-Type: text/parameters\r\n");
							break;
						case "PAUSE":
						case "TEARDOWN":
							nPlay++;
							break;
					}
					if (req.Method != "OPTIONS" && req.Method != "DESCRIBE")
						head.Append("Session: 12345678;timeout=60\r\n");
					if (abBody.Length > 0)
						head.Append("Content-Length: " + abBody.Length + "\r\n");
					byte[] abHead = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
					lock (stream)
					{
						stream.Write(abHead, 0, abHead.Length);
						stream.Write(abBody, 0, abBody.Length);
					}
					if (req.Method == "PLAY")
					{
						int nThisPlay = ++nPlay;
						Thread sender = new Thread(() => SendFrames(stream, nChannel, udp, ipepDest, () => nPlay != nThisPlay));
						sender.IsBackground = true;
						sender.Start();
					}
				}
			}
			finally
			{
				nPlay++;
			}
		}

		private void SendFrames(Stream stream, int nChannel, UdpClient udp, IPEndPoint ipepDest, Func<bool> fnStopped)
		{
			ushort nSeq = 1000;
			try
			{
				for (int nFrame = 0; nFrame < FrameCount; nFrame++)
				{
					Thread.Sleep(FrameIntervalMs);
					if (m_fStopped || fnStopped())
						return;
					byte[][] aabPayloads = FramePayloads(nFrame);
					uint nTimestamp = (uint)nFrame * TimestampStep;
					for (int n = 0; n < aabPayloads.Length; n++)
					{
						// RTP header: V=2, marker on the last packet of the frame, sequence, timestamp, SSRC.
						byte[] abRtp = new byte[16 + aabPayloads[n].Length];
						byte[] abHead = { (byte)'$', (byte)nChannel, (byte)((abRtp.Length - 4) >> 8), (byte)(abRtp.Length - 4),
							0x80, (byte)(PayloadType | (n == aabPayloads.Length - 1 ? 0x80 : 0)), (byte)(nSeq >> 8), (byte)nSeq++,
							(byte)(nTimestamp >> 24), (byte)(nTimestamp >> 16), (byte)(nTimestamp >> 8), (byte)nTimestamp, 0x12, 0x34, 0x56, 0x78 };
						abHead.CopyTo(abRtp, 0);
						aabPayloads[n].CopyTo(abRtp, 16);
						if (udp != null)
							udp.Client.SendTo(abRtp, 4, abRtp.Length - 4, SocketFlags.None, ipepDest);
						else if (nChannel >= 0)
						{
							lock (stream)
							{
								stream.Write(abRtp, 0, abRtp.Length);
							}
						}
					}
					Interlocked.Increment(ref m_nFramesSent);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
