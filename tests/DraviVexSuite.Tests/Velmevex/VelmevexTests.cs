using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Velmevex;
using Xunit;

namespace DraviVexSuite.Tests.Velmevex
{
	/// <summary>
	/// Drives VelmevexAccess against a fake recorder speaking IL on TCP ([direction][type or error]
	/// [u16 length, big-endian][content]); a second connection, opened with the connection key,
	/// carries frames with a 24-byte little-endian header.
	/// </summary>
	public class VelmevexTests
	{
		private const byte REQUEST = 1, RESPONSE = 2;
		private const byte CONNECT = 0x01, LOGIN = 0x20, STARTLIVE = 0x22, STARTPLAY = 0x24, STOPPLAY = 0x25, PTZ = 0x2B, SENDEVENT = 0x66;
		private static readonly byte[] Key = { 0x12, 0x34, 0x56, 0x78 };
		private static readonly byte[] Data = Enumerable.Range(0, 300).Select(n => (byte)n).ToArray();

		/// <summary>
		/// The fake recorder: answers the control connection through fnReply and records every message
		/// (requests and the layer's answers); the media connection gets Frames once Release is called.
		/// </summary>
		private sealed class IlRecorder : IDisposable
		{
			public readonly FakeTcpDevice Device;
			public byte[] Frames = new byte[0];
			private readonly ManualResetEvent m_evRelease = new ManualResetEvent(false);
			private readonly List<byte[]> m_messages = new List<byte[]>();

			public IlRecorder(Func<byte, byte[], byte[]> fnReply)
			{
				Device = new FakeTcpDevice(ab =>
				{
					if (ab.Length < 4 || ab.Length < 4 + ((ab[2] << 8) | ab[3]))
						return (0, null);
					byte[] abMsg = ab.Take(4 + ((ab[2] << 8) | ab[3])).ToArray();
					lock (m_messages)
						m_messages.Add(abMsg);
					if (abMsg[0] == RESPONSE)
						return (abMsg.Length, null);
					if (abMsg[1] == CONNECT && abMsg.Length == 8)		// the media connection
					{
						m_evRelease.WaitOne(5000);
						return (abMsg.Length, Frames);
					}
					return (abMsg.Length, fnReply(abMsg[1], abMsg.Skip(4).ToArray()));
				});
			}

			public void Release()
			{
				m_evRelease.Set();
			}

			/// <summary>The n-th (0-based) message with this direction and type, waiting up to 5 s; null if none.</summary>
			public byte[] Message(byte nDir, byte nType, int n = 0)
			{
				for (int i = 0; i < 250; i++)
				{
					lock (m_messages)
					{
						List<byte[]> found = m_messages.FindAll(m => m[0] == nDir && m[1] == nType);
						if (found.Count > n)
							return found[n];
					}
					Thread.Sleep(20);
				}
				return null;
			}

			public List<byte[]> Messages
			{
				get { lock (m_messages) return new List<byte[]>(m_messages); }
			}

			public void Dispose()
			{
				m_evRelease.Set();
				Device.Dispose();
			}
		}

		private sealed class Sink : BaseMedSink
		{
			public readonly BlockingCollection<MediaPacket> Packets = new BlockingCollection<MediaPacket>();
			public Sink() : base("/test/velmevex/sink") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket) { Packets.Add(mPacket); }
		}

		private static byte[] Il(byte nDir, byte nTypeOrError, params byte[] abContent)
		{
			return Concat(new byte[] { nDir, nTypeOrError, (byte)(abContent.Length >> 8), (byte)abContent.Length }, abContent);
		}

		private static byte[] Concat(params byte[][] parts)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] p in parts)
				ms.Write(p, 0, p.Length);
			return ms.ToArray();
		}

		private static uint UnixSeconds(DateTime dt)
		{
			return (uint)(dt - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		/// <summary>A frame: camera, codec, flags, version, u32 size, type, subsecond, resolution, rate, u32 seconds, u64 sequence.</summary>
		private static byte[] Frame(byte nCamera, DigimasterFrameType type, DateTime dtTime)
		{
			return Concat(new byte[] { nCamera, 0, 0, 0 }, BitConverter.GetBytes(Data.Length),
				new byte[] { (byte)type, 0, (byte)DigimasterResolution.NTSC_4CIF, 25 }, BitConverter.GetBytes(UnixSeconds(dtTime)),
				BitConverter.GetBytes(1UL), Data);
		}

		/// <summary>Default answers: key and an HTR1648 unit, login accepted, GMT without DST, everything else NOERROR.</summary>
		private static byte[] Reply(byte nType, byte[] abContent)
		{
			switch (nType)
			{
				case CONNECT: return Il(RESPONSE, 0, Concat(Key, BitConverter.GetBytes((ushort)ILProductVersion.HTR1648), BitConverter.GetBytes((ushort)1)));
				case LOGIN: return Il(RESPONSE, 0, 0, 0, 0, 1);
				case 0x3D: return Il(RESPONSE, 0, Concat(BitConverter.GetBytes(0), BitConverter.GetBytes((int)ILTimeZone.EUROPE_EDINBURGH)));
			}
			return Il(RESPONSE, 0);
		}

		private static MediaPacket Take(Sink sink, int nTimeoutMs = 5000)
		{
			MediaPacket packet;
			sink.Packets.TryTake(out packet, nTimeoutMs);
			return packet;
		}

		private static AccCmd Start(IlRecorder rec, string strPath)
		{
			AccCmd cmd = new AccCmd("start", "/" + rec.Device.Address + strPath);
			cmd.AddParam("username", "op");
			cmd.AddParam("password", "pw");
			return cmd;
		}

		[Fact]
		public void LiveStreamLogsInOnBothConnectionsAndDeliversTheCamerasFrames()
		{
			DateTime dtFrame = DateTime.UtcNow.Date.AddHours(-1);
			using (IlRecorder rec = new IlRecorder(Reply))
			{
				rec.Frames = Concat(Frame(0, DigimasterFrameType.FRAME_TYPE_IFRAME, dtFrame), Frame(1, DigimasterFrameType.FRAME_TYPE_IFRAME, dtFrame));
				VelmevexAccess acc = new VelmevexAccess();
				AccCmd cmd = Start(rec, "/video/source/mpeg4/1");
				Assert.True(acc.SendCommand(cmd).Success);
				Assert.Equal(Il(REQUEST, CONNECT, Key), rec.Message(REQUEST, CONNECT, 1));	// media connection names the key
				byte[] abLogin = rec.Message(REQUEST, LOGIN);
				Assert.Equal("op", Encoding.ASCII.GetString(abLogin, 4, 32).TrimEnd('\0'));
				Assert.Equal("pw", Encoding.ASCII.GetString(abLogin, 36, 32).TrimEnd('\0'));

				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(cmd.AccessTarget);
				src.AttachMediaSink(sink);
				Assert.True(acc.SendCommand(new AccCmd("startstream", cmd.AccessTarget)).Success);
				Assert.Equal(Il(REQUEST, STARTLIVE, 2, 0, 0, 0, 0, 0, 1, 0), rec.Message(REQUEST, STARTLIVE));	// camera 1's bit, audio muted
				rec.Release();

				MediaPacket packet = Take(sink);
				Assert.NotNull(packet);
				Assert.Equal(Data, packet.PayLoadDataCopy);		// camera 1's frame; camera 0 has no source
				Assert.Equal(PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME, packet.Type);
				Assert.Equal(dtFrame, packet.MediaParameters["absDateTime"]);
				Assert.Equal((ulong)UnixSeconds(dtFrame) * 90000, packet.ProfileInformation.Timestamp);	// 90 kHz media time
				Assert.Equal(704, packet.MediaParameters["StreamWidth"]);
				Assert.Equal(480, packet.MediaParameters["StreamHeight"]);
				Assert.Equal(MediaMinorType.MMT_VIDEO_DIGIMASTER, packet.ProfileInformation.Description.MinorType);
				Assert.Equal(MediaFamilyType.MFT_VELMEVEX, packet.ProfileInformation.Description.MediaFamily);
				Assert.Null(Take(sink, 300));

				src.DetachMediaSink(sink);
				Assert.NotNull(rec.Message(REQUEST, 0x23));		// the last camera stops live video
			}
		}

		[Fact]
		public void RefusedLoginLeavesNoSource()
		{
			using (IlRecorder rec = new IlRecorder((nType, ab) => nType == LOGIN ? Il(RESPONSE, (byte)ILMsgError.ERROR_PASSWD) : Reply(nType, ab)))
			{
				VelmevexAccess acc = new VelmevexAccess();
				AccCmd cmd = Start(rec, "/video/source/mpeg4/1");
				Assert.False(acc.SendCommand(cmd).Success);
				Assert.Null(acc.GetMediaSource(cmd.AccessTarget));
			}
		}

		[Fact]
		public void PlaybackRequestsCarryTimeDirectionAndCameraAndPauseHoldsFrames()
		{
			DateTime dtBegin = DateTime.UtcNow.Date.AddDays(-1).AddHours(7);
			using (IlRecorder rec = new IlRecorder(Reply))
			{
				rec.Frames = Frame(1, DigimasterFrameType.FRAME_TYPE_PFRAME, dtBegin.AddSeconds(5));
				VelmevexAccess acc = new VelmevexAccess();
				AccCmd cmd = Start(rec, "/video/source/mpeg4/1/" + dtBegin.Ticks + "/rec1");
				Assert.True(acc.SendCommand(cmd).Success);
				Sink sink = new Sink();
				IMediaSource src = acc.GetMediaSource(cmd.AccessTarget);
				src.AttachMediaSink(sink);
				Assert.True(acc.SendCommand(new AccCmd("startstream", cmd.AccessTarget)).Success);
				IMediaSourceControl ctrl = src.SourceControl;
				ctrl.Start();

				byte[] abPlay = rec.Message(REQUEST, STARTPLAY);
				Assert.NotNull(rec.Message(REQUEST, STOPPLAY));		// any play is stopped first
				Assert.Equal(UnixSeconds(dtBegin), BitConverter.ToUInt32(abPlay, 4));
				Assert.Equal(new byte[] { (byte)ILDirection.FORWARD, 1 }, abPlay.Skip(14).Take(2));	// direction, speed
				Assert.Equal(2u, BitConverter.ToUInt32(abPlay, 16));

				ctrl.Paused = true;
				rec.Release();
				Assert.Null(Take(sink, 500));
				ctrl.Paused = false;
				MediaPacket packet = Take(sink);
				Assert.NotNull(packet);
				Assert.Equal(dtBegin.AddSeconds(5), packet.MediaParameters["absDateTime"]);

				ctrl.AbsPosition = TimeSpan.FromMinutes(10);
				abPlay = rec.Message(REQUEST, STARTPLAY, 2);
				Assert.Equal(UnixSeconds(dtBegin.AddMinutes(10)), BitConverter.ToUInt32(abPlay, 4));
				ctrl.Speed = -2;		// backwards from the clip start to the last frame shown
				abPlay = rec.Message(REQUEST, STARTPLAY, 3);
				Assert.Equal(UnixSeconds(dtBegin), BitConverter.ToUInt32(abPlay, 4));
				Assert.Equal(UnixSeconds(dtBegin.AddSeconds(5)), BitConverter.ToUInt32(abPlay, 8));
				Assert.Equal((byte)ILDirection.BACKWARD, abPlay[14]);
				src.DetachMediaSink(sink);
			}
		}

		[Fact]
		public void PtzControlsAreSentAsPtzRequestsForTheCamera()
		{
			using (IlRecorder rec = new IlRecorder(Reply))
			{
				VelmevexAccess acc = new VelmevexAccess();
				AccCmd cmd = Start(rec, "/video/source/mpeg4/1");
				Assert.True(acc.SendCommand(cmd).Success);
				IMediaSourceControl ctrl = acc.GetMediaSource(cmd.AccessTarget).SourceControl;
				Assert.Equal(true, ctrl.Control("PTZ_SetProtocol", "direct"));
				ctrl.Control("PTZ_SetDirection", new double[] { 40, 0, 0 });
				ctrl.Control("PTZ_SetDirection", new double[] { 0, 0, 0 });
				ctrl.Control("PTZ_PresetSeekPreset", 5);
				Assert.Equal(Il(REQUEST, PTZ, 1, (byte)ILPTZCommand.PTZ_RIGHT, 3, 0), rec.Message(REQUEST, PTZ, 0));	// speed 40/120 of 9
				Assert.Equal(Il(REQUEST, PTZ, 1, (byte)ILPTZCommand.PTZ_STOP, 0, 0), rec.Message(REQUEST, PTZ, 1));
				Assert.Equal(Il(REQUEST, PTZ, 1, (byte)ILPTZCommand.PTZ_PRESET_RUN, 5, 0), rec.Message(REQUEST, PTZ, 2));
				((IDisposable)acc.GetMediaSource(cmd.AccessTarget)).Dispose();
			}
		}

		[Fact]
		public void AlarmPushIsAnsweredOnlyWhileACameraIsOpen()
		{
			byte[] abEvent = Il(REQUEST, SENDEVENT, 1, 2, 3, 4, 5, 6, 7, 8);
			using (IlRecorder rec = new IlRecorder((nType, ab) => nType == LOGIN || nType == STARTLIVE ? Concat(Reply(nType, ab), abEvent) : Reply(nType, ab)))
			{
				VelmevexAccess acc = new VelmevexAccess();
				AccCmd cmd = Start(rec, "/video/source/mpeg4/1");
				Assert.True(acc.SendCommand(cmd).Success);
				Assert.True(acc.SendCommand(new AccCmd("startstream", cmd.AccessTarget)).Success);
				Assert.NotNull(rec.Message(RESPONSE, 0));
				List<byte[]> messages = rec.Messages;
				int nAnswer = messages.FindIndex(m => m[0] == RESPONSE);
				Assert.Equal(Il(RESPONSE, 0), messages[nAnswer]);
				Assert.True(nAnswer > messages.FindIndex(m => m[1] == STARTLIVE));	// the push after login went unanswered
				Thread.Sleep(200);
				Assert.Single(rec.Messages.FindAll(m => m[0] == RESPONSE));
				((IDisposable)acc.GetMediaSource(cmd.AccessTarget)).Dispose();
			}
		}
	}
}
