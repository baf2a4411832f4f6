using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Taldazo;
using Xunit;

namespace DraviVexSuite.Tests.Taldazo
{
	/// <summary>
	/// Drives TaldazoAccess against a fake unit speaking LGR (20-byte little-endian header: signature,
	/// reserved, header size, body size, code, result, reserved; then the body) on the port the layer
	/// always dials, 12000.
	/// </summary>
	public class TaldazoTests
	{
		private const uint RSP = 0x01000000;
		private const uint START = 0x00010003, STOP = 0x00010004, STEP = 0x00010006, GOTO = 0x00010007;

		private sealed class Request
		{
			public byte Sig;
			public uint Code;
			public byte[] Body;
		}

		/// <summary>The fake unit on 127.0.0.1:12000: records each request and answers it through fnReply.</summary>
		private sealed class LgrUnit : IDisposable
		{
			private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 12000);
			private readonly Func<Request, byte[]> m_fnReply;
			private readonly List<Request> m_requests = new List<Request>();
			private readonly List<TcpClient> m_clients = new List<TcpClient>();

			public LgrUnit(Func<Request, byte[]> fnReply)
			{
				m_fnReply = fnReply;
				m_listener.Start();
				Thread thread = new Thread(Accept);
				thread.IsBackground = true;
				thread.Start();
			}

			private void Accept()
			{
				try
				{
					while (true)
					{
						TcpClient client = m_listener.AcceptTcpClient();
						lock (m_clients)
							m_clients.Add(client);
						Thread thread = new Thread(() => Serve(client.GetStream()));
						thread.IsBackground = true;
						thread.Start();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			}

			private void Serve(NetworkStream stream)
			{
				try
				{
					byte[] abHeader = new byte[20];
					while (ReadFull(stream, abHeader))
					{
						Request req = new Request { Sig = abHeader[0], Code = BitConverter.ToUInt32(abHeader, 8), Body = new byte[BitConverter.ToInt32(abHeader, 4)] };
						if (!ReadFull(stream, req.Body))
							break;
						lock (m_requests)
							m_requests.Add(req);
						byte[] abReply = m_fnReply(req);
						if (abReply != null)
							stream.Write(abReply, 0, abReply.Length);
					}
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
			}

			private static bool ReadFull(NetworkStream stream, byte[] ab)
			{
				for (int n = 0, nRead; n < ab.Length; n += nRead)
				{
					if ((nRead = stream.Read(ab, n, ab.Length - n)) <= 0)
						return false;
				}
				return true;
			}

			/// <summary>Body of the n-th (0-based) request with a code, waiting up to 5 s; null if none.</summary>
			public byte[] Body(uint nCode, int n = 0)
			{
				for (int i = 0; i < 250; i++)
				{
					lock (m_requests)
					{
						List<Request> found = m_requests.FindAll(r => r.Code == nCode);
						if (found.Count > n)
							return found[n].Body;
					}
					Thread.Sleep(20);
				}
				return null;
			}

			public int Count(uint nCode)
			{
				lock (m_requests)
					return m_requests.FindAll(r => r.Code == nCode).Count;
			}

			public void Dispose()
			{
				m_listener.Stop();
				lock (m_clients)
					m_clients.ForEach(c => c.Close());
			}
		}

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaPacket> Packets = new BlockingCollection<MediaPacket>();
			public Sink() : base("/test/taldazo/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Packets.Add(mPacket); }
		}

		private static byte[] Message(byte nSig, uint nCode, uint nResult, byte[] abBody)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(nSig);
			w.Write((byte)0);
			w.Write((ushort)20);
			w.Write((uint)abBody.Length);
			w.Write(nCode);
			w.Write(nResult);
			w.Write(0u);
			w.Write(abBody);
			return ms.ToArray();
		}

		private static byte[] Response(Request req, uint nResult = 0, byte[] abBody = null)
		{
			return Message(req.Sig, req.Code | RSP, nResult, abBody ?? new byte[0]);
		}

		/// <summary>Image packet: 104-byte media header (time at 60, footer length at 76, MCU count at 100), then the JPEG.</summary>
		private static byte[] Image(DateTime dtTime, uint nMcuCount)
		{
			byte[] abBody = new byte[104 + TestMedia.Jpeg.Length];
			BitConverter.GetBytes(new UTime(dtTime).TimeVal).CopyTo(abBody, 60);
			BitConverter.GetBytes(nMcuCount).CopyTo(abBody, 100);
			TestMedia.Jpeg.CopyTo(abBody, 104);
			return Message(0xCF, 0x0A010005, 0, abBody);
		}

		private static byte[] Concat(params byte[][] parts)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] p in parts)
				ms.Write(p, 0, p.Length);
			return ms.ToArray();
		}

		/// <summary>Login answer: a 16-byte passport, then permission and an 8-byte mask.</summary>
		private static readonly byte[] Passport = Enumerable.Range(1, 25).Select(n => (byte)n).ToArray();

		/// <summary>
		/// Default answers: login accepted (16-byte passport, permission, mask), recordings on the first
		/// day of each month queried, the timeline ending at dtRecEnd, every other request OK.
		/// </summary>
		private static byte[] Reply(Request req, DateTime dtRecEnd)
		{
			switch (req.Code)
			{
				case 0:
					return Response(req, 0, req.Sig == 0xBF ? Passport : null);
				case 0xFB:
					byte[] abDays = new byte[24 + 35];
					abDays[24] = 1;
					return Response(req, 0, abDays);
				case 0xFA:
					MemoryStream ms = new MemoryStream();
					BinaryWriter w = new BinaryWriter(ms);
					w.Write(1u); w.Write(0u); w.Write(1u);									// one camera, one interval
					w.Write(new UTime(dtRecEnd.AddHours(-1)).TimeVal); w.Write(new UTime(dtRecEnd).TimeVal);
					w.Write(1u); w.Write((uint)CMS_CMASTATE.NOSIGANL); w.Write(0UL);		// one event
					return Response(req, 0, ms.ToArray());
			}
			return Response(req);
		}

		private static MediaPacket Take(Sink sink)
		{
			MediaPacket packet;
			Assert.True(sink.Packets.TryTake(out packet, 5000));
			return packet;
		}

		[Fact]
		public void LiveStreamLogsInStartsTheCameraAndDeliversJpegFrames()
		{
			using (LgrUnit unit = new LgrUnit(req => req.Code == START ? Concat(Response(req), Image(DateTime.UtcNow, 0)) : Reply(req, DateTime.UtcNow)))
			{
				TaldazoAccess acc = new TaldazoAccess();
				string target = "/127.0.0.1/video/source/mjpeg/2";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(target);
				src.AttachMediaSink(sink);
				Assert.True(acc.SendCommand(new AccCmd("startstream", target)).Success);

				byte[] abLogin = unit.Body(0);
				Assert.Equal(32 + 32 + 15, abLogin.Length);		// encoded id and password, permission, versions
				Assert.Equal(1, abLogin[64]);
				byte[] abConnect = unit.Body(0, 1);
				Assert.Equal((uint)CMS_STYPE.LIVE, BitConverter.ToUInt32(abConnect, 0));
				Assert.Equal(Passport.Take(16), abConnect.Skip(4));		// the passport the login answered
				byte[] abStart = unit.Body(START);
				Assert.Equal(1UL << 2, BitConverter.ToUInt64(abStart, 0));
				Assert.Equal((uint)CMS_STRMDIR.FORWARD, BitConverter.ToUInt32(abStart, 24));

				MediaPacket packet = Take(sink);
				Assert.Equal(Concat(new byte[4], TestMedia.Jpeg), packet.PayLoadDataCopy);	// MCU count, then the JPEG
				Assert.NotEqual(0, (int)(packet.Type & PacketType.PKT_KEYFRAME));
				Assert.Equal(MediaMinorType.MMT_VIDEO_JPEG, packet.ProfileInformation.Description.MinorType);
				Assert.Equal(MediaFamilyType.MFT_TALDAZO_LIVE, packet.ProfileInformation.Description.MediaFamily);

				src.DetachMediaSink(sink);
				Assert.Equal(1UL << 2, BitConverter.ToUInt64(unit.Body(STOP), 0));	// the last sink stops the camera
			}
		}

		[Fact]
		public void RefusedLoginLeavesNoLiveSource()
		{
			using (LgrUnit unit = new LgrUnit(req => req.Code == 0 ? Response(req, (uint)CMS_RESULTS.PWD_INVALID) : Response(req)))
			{
				TaldazoAccess acc = new TaldazoAccess();
				string target = "/127.0.0.1/video/source/mjpeg/0";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Assert.False(acc.SendCommand(new AccCmd("startstream", target)).Success);
				Assert.Null(acc.GetMediaSource(target));
				Assert.Equal(1, unit.Count(0));			// no connect after the refusal
			}
		}

		[Fact]
		public void PlaybackStartsAtTheClipStartAndStampsFramesFromIt()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 8, 9);
			using (LgrUnit unit = new LgrUnit(req => req.Code == START ? Concat(Response(req), Image(dtBegin.AddSeconds(5), 3)) : Reply(req, dtBegin.AddHours(1))))
			{
				TaldazoAccess acc = new TaldazoAccess();
				string target = "/127.0.0.1/video/source/mjpeg/1/" + dtBegin.Ticks + "/rec1";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Assert.Equal((uint)CMS_STYPE.QUERY, BitConverter.ToUInt32(unit.Body(0, 1), 0));
				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(target);
				src.AttachMediaSink(sink);
				IMediaSourceControl ctrl = src.SourceControl;
				Assert.Equal(TimeSpan.FromMinutes(58), ctrl.TotalLength);	// recording end from the timeline, less 2 min

				ctrl.Start();
				byte[] abStart = unit.Body(START);
				Assert.Equal(1UL << 1, BitConverter.ToUInt64(abStart, 0));
				Assert.Equal(new UTime(dtBegin).TimeVal, BitConverter.ToUInt64(abStart, 8));
				Assert.Equal((uint)CMS_STRMDIR.FORWARD, BitConverter.ToUInt32(abStart, 24));

				MediaPacket packet = Take(sink);
				Assert.Equal(Concat(BitConverter.GetBytes(3u), TestMedia.Jpeg), packet.PayLoadDataCopy);
				Assert.Equal(0, (int)(packet.Type & PacketType.PKT_KEYFRAME));
				Assert.Equal(5UL * 90000, packet.ProfileInformation.Timestamp);
				Assert.Equal(dtBegin, packet.MediaParameters["mediastarttime"]);
				Assert.Equal(MediaFamilyType.MFT_TALDAZO_RECORD, packet.ProfileInformation.Description.MediaFamily);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void PlaybackWithNoRecordingOnTheTimelineStillDeliversFrames()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 8, 9);
			using (LgrUnit unit = new LgrUnit(req => req.Code == START ? Concat(Response(req), Image(dtBegin.AddSeconds(5), 3)) :
				req.Code == 0xFB ? Response(req, 0, new byte[24 + 35]) : Reply(req, dtBegin.AddHours(1))))
			{
				TaldazoAccess acc = new TaldazoAccess();
				string target = "/127.0.0.1/video/source/mjpeg/1/" + dtBegin.Ticks + "/rec1";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(target);
				src.AttachMediaSink(sink);
				IMediaSourceControl ctrl = src.SourceControl;
				ctrl.Start();
				Assert.Equal(Concat(BitConverter.GetBytes(3u), TestMedia.Jpeg), Take(sink).PayLoadDataCopy);
				Assert.True(ctrl.TotalLength >= TimeSpan.Zero);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void PauseSeekReverseAndSeekAreSentAsStopStepStartAndGoto()
		{
			DateTime dtBegin = new DateTime(2020, 5, 6, 7, 8, 9);
			int nStarts = 0;
			using (LgrUnit unit = new LgrUnit(req => req.Code == START && Interlocked.Increment(ref nStarts) == 1 ?
				Concat(Response(req), Image(dtBegin.AddSeconds(5), 0)) : Reply(req, dtBegin.AddHours(1))))
			{
				TaldazoAccess acc = new TaldazoAccess();
				string target = "/127.0.0.1/video/source/mjpeg/1/" + dtBegin.Ticks + "/rec1";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(target);
				src.AttachMediaSink(sink);
				IMediaSourceControl ctrl = src.SourceControl;
				ctrl.Start();
				Take(sink);

				ctrl.Paused = true;
				Assert.Equal(1UL << 1, BitConverter.ToUInt64(unit.Body(STOP), 0));
				Assert.True(ctrl.Paused);

				ctrl.AbsPosition = TimeSpan.FromMinutes(10);		// paused: one step from the I-frame there
				byte[] abStep = unit.Body(STEP);
				Assert.Equal(new UTime(dtBegin.AddMinutes(10)).TimeVal, BitConverter.ToUInt64(abStep, 8));
				Assert.Equal((uint)CMS_STRMDIR.FORWARD, BitConverter.ToUInt32(abStep, 24));
				Assert.Equal(1u, BitConverter.ToUInt32(abStep, 28));

				ctrl.Speed = -2;		// resumes, then restarts backwards from the last frame to the clip start
				byte[] abBack = unit.Body(START, 2);
				Assert.Equal((uint)CMS_STRMDIR.BACKWARD, BitConverter.ToUInt32(abBack, 24));
				Assert.Equal(new UTime(dtBegin.AddSeconds(5)).TimeVal, BitConverter.ToUInt64(abBack, 8));
				Assert.Equal(new UTime(dtBegin).TimeVal, BitConverter.ToUInt64(abBack, 16));
				Assert.False(ctrl.Paused);

				ctrl.AbsPosition = TimeSpan.FromMinutes(20);		// playing: a goto
				byte[] abGoto = unit.Body(GOTO);
				Assert.Equal(new UTime(dtBegin.AddMinutes(20)).TimeVal, BitConverter.ToUInt64(abGoto, 8));
				Assert.Equal(new byte[8], abGoto.Skip(24));		// not from an I-frame, not exact
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void PtzSinkSendsEachCommandAsAControlPtzRequest()
		{
			using (LgrUnit unit = new LgrUnit(req => Response(req)))
			{
				TaldazoAccess acc = new TaldazoAccess();
				string target = "/127.0.0.1/ptz/sink/3";
				Assert.True(acc.SendCommand(new AccCmd("start", target)).Success);
				byte[] abPtz = Concat(BitConverter.GetBytes(1u << 3), BitConverter.GetBytes(7u), BitConverter.GetBytes(40u));
				MediaDescription desc = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_TALDAZO_LIVE);
				acc.GetMediaSink(target).SendMedia(new MediaPacket(new SrcProfInfo(desc, 0), abPtz));
				Assert.Equal(abPtz, unit.Body((uint)CMS_COMMANDCODE.REQ_RSP_PTZ));
				Assert.True(acc.SendCommand(new AccCmd("stop", target)).Success);
			}
		}
	}
}
