using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Galvoza.Core.Access;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Lorvalia;
using Xunit;

namespace DraviVexSuite.Tests.Lorvalia
{
	/// <summary>
	/// The RCP+ layer against an RCP+ device stand-in (RcpDevice): message framing, the live sources,
	/// the BIO, serial and PTZ controls, the audio back channel, alarm subscriptions and the RCP+
	/// server, driven through LorvaliaAccess.SendCommand as the router would.
	/// </summary>
	public class LorvaliaTests
	{
		private const string USER = "operator";
		private const string PASS = "secret";

		/// <summary>Keeps copies of the packets a source delivers.</summary>
		private sealed class CollectSink : BaseMedSink
		{
			public readonly BlockingCollection<MediaPacket> Packets = new BlockingCollection<MediaPacket>();
			public CollectSink() : base("test") { }
			protected override bool ImplCanHandle(MediaDescription desc) { return true; }
			protected override void ImplControlSink(MediaSnkCtrl ctrl, object data) { }
			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				MediaPacket copy = new MediaPacket(mPacket.ProfileInformation, mPacket.PayLoadDataCopy);
				copy.Type = mPacket.Type;
				Packets.Add(copy);
			}
			public MediaPacket Next()
			{
				MediaPacket pkt;
				Assert.True(Packets.TryTake(out pkt, 5000), "no media arrived");
				return pkt;
			}
		}

		private static AccCmd Cmd(string name, string target)
		{
			AccCmd cmd = new AccCmd(name, target);
			cmd.AddParam("username", USER);
			cmd.AddParam("password", PASS);
			return cmd;
		}

		private static int FreePort(bool udp)
		{
			if (udp)
			{
				using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
					return ((IPEndPoint)client.Client.LocalEndPoint).Port;
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static byte[] Rtp(int payloadType, ushort seq, uint ts, bool marker, params byte[] payload)
		{
			byte[] ab = new byte[12 + payload.Length];
			ab[0] = 0x80;
			ab[1] = (byte)(payloadType | (marker ? 0x80 : 0));
			ab[2] = (byte)(seq >> 8); ab[3] = (byte)seq;
			ab[4] = (byte)(ts >> 24); ab[5] = (byte)(ts >> 16); ab[6] = (byte)(ts >> 8); ab[7] = (byte)ts;
			payload.CopyTo(ab, 12);
			return ab;
		}

		private static void SendUdp(int port, params byte[][] datagrams)
		{
			using (UdpClient client = new UdpClient())
			{
				foreach (byte[] ab in datagrams)
					client.Send(ab, ab.Length, new IPEndPoint(IPAddress.Loopback, port));
			}
		}

		private static BaseMedSrc StartSource(LorvaliaAccess acc, string target, CollectSink sink)
		{
			Assert.True(acc.SendCommand(Cmd("start", target)).Success);
			BaseMedSrc src = (BaseMedSrc)acc.GetMediaSource(target);
			src.AttachMediaSink(sink);
			Assert.True(src.Start());
			return src;
		}

		[Fact]
		public void RegisterRequestIsFramedAsTpktThenRcpHeaderThenPayload()
		{
			LorvaliaMessRegisterReq req = new LorvaliaMessRegisterReq();
			req.RegistrationType = RCP_REGISTER_TYPE.NORMAL;
			req.Encryption = RCP_ENCRYPTION.PLAIN_TEXT;
			req.Password = "+u:pw+";
			req.EventTags = new RCP_MESS_TAG[] { RCP_MESS_TAG.ST_INPUT_PIN, RCP_MESS_TAG.TIMEOUT_WARNING };
			req.CommitMessage();
			byte[] ab = req.Serialise();

			// TPKT 03 00 length, tag, data type, version 3 with the write bit, action, sequence
			Assert.Equal(20 + 8 + 4 + 6, ab.Length);
			Assert.Equal(new byte[] { 3, 0, 0, (byte)ab.Length }, ab.Take(4).ToArray());
			Assert.Equal((ushort)RCP_MESS_TAG.REGISTER, RcpDevice.Tag(ab));
			Assert.Equal((byte)RCP_DATA_TYPE.P_OCTET, ab[6]);
			Assert.Equal(0x31, ab[7]);
			Assert.Equal((byte)RCP_ACTION.REQUEST, ab[8]);
			Assert.Equal(req.Sequence, ab[9]);
			Assert.Equal(18, (ab[18] << 8) | ab[19]);
			// type, reserved, hook client id, encryption, password length, tag count, tags, password
			byte[] payload = RcpDevice.Payload(ab);
			Assert.Equal(6, payload[5]);
			Assert.Equal(2, (payload[6] << 8) | payload[7]);
			Assert.Equal((ushort)RCP_MESS_TAG.ST_INPUT_PIN, (payload[8] << 8) | payload[9]);
			Assert.Equal((ushort)RCP_MESS_TAG.TIMEOUT_WARNING, (payload[10] << 8) | payload[11]);
			Assert.Equal("+u:pw+", Encoding.ASCII.GetString(payload, 12, 6));
		}

		[Fact]
		public void HeaderDecodingPicksTheReplyClassTreatsErrorsAlikeAndDropsUnknownTags()
		{
			IBinaryMessageInfo info = new LorvaliaMessageInfo("test");
			LorvaliaMessConnectPrimReply reply = new LorvaliaMessConnectPrimReply();
			reply.MediaDescriptions = new RcpMediaDesc[] { new RcpMediaDesc() };
			byte[] ab = RcpDevice.Reply(new byte[20], reply);

			int len;
			object key;
			Assert.True(info.DecodeMessageHeader(ab.Take(20).ToArray(), out len, out key));
			Assert.Equal(ab.Length, len);
			Assert.Equal(typeof(LorvaliaMessConnectPrimReply), BinaryMessage.GetMessageType(key));

			byte[] abError = (byte[])ab.Clone();
			abError[8] = (byte)RCP_ACTION.ERROR;
			Assert.True(info.DecodeMessageHeader(abError.Take(20).ToArray(), out len, out key));
			Assert.Equal(typeof(LorvaliaMessError), BinaryMessage.GetMessageType(key));

			byte[] abUnknown = (byte[])ab.Clone();
			abUnknown[4] = 0xFF;
			abUnknown[5] = 0xFF;
			Assert.False(info.DecodeMessageHeader(abUnknown.Take(20).ToArray(), out len, out key));
		}

		[Fact]
		public void Mpeg2SourceDeliversKeyframeAndFrameTimesFromTheSequenceHeader()
		{
			int port = FreePort(true);
			string target = "/udp/127.0.0.1:" + port + "/video/source/mpeg2/0";
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				CollectSink sink = new CollectSink();
				StartSource(acc, target, sink);

				// RFC 2250 header, sequence header 352x288 at 25 frame/s, GOP, I picture; then a P picture
				byte[] first = { 0, 0, 0, 0, 0, 0, 1, 0xB3, 0x16, 0x01, 0x20, 0x13, 0xFF, 0xFF, 0xE0, 0x18,
					0, 0, 1, 0xB8, 0, 8, 0, 0, 0, 0, 1, 0, 0x00, 0x08, 0xAA, 0xBB };
				byte[] second = { 0, 0, 0, 0, 0, 0, 1, 0, 0x00, 0x50, 0xCC, 0xDD };
				SendUdp(port, Rtp(32, 100, 9000, true, first), Rtp(32, 101, 12600, true, second));

				MediaPacket key = sink.Next();
				Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG2, key.ProfileInformation.Description.MinorType);
				Assert.True((key.Type & PacketType.PKT_KEYFRAME) != 0);
				// the bytes before the P picture go out on their own under the old time
				MediaPacket next;
				do
				{
					next = sink.Next();
				} while (next.ProfileInformation.Timestamp == key.ProfileInformation.Timestamp);
				Assert.True((next.Type & PacketType.PKT_KEYFRAME) == 0);
				Assert.Equal(3600UL, next.ProfileInformation.Timestamp - key.ProfileInformation.Timestamp);
			}
		}

		[Fact]
		public void G711SourceDeliversTheAudioPayloads()
		{
			int port = FreePort(true);
			string target = "/udp/127.0.0.1:" + port + "/audio/source/g711/0";
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				CollectSink sink = new CollectSink();
				StartSource(acc, target, sink);

				// the first packet only gives the reference time
				SendUdp(port, Rtp(0, 1, 160, false, 1, 2), Rtp(0, 2, 320, false, 3, 4), Rtp(0, 3, 480, false, 5, 6));

				MediaPacket a = sink.Next();
				MediaPacket b = sink.Next();
				Assert.Equal(MediaMinorType.MMT_AUDIO_G711_ULAW, a.ProfileInformation.Description.MinorType);
				Assert.Equal(new byte[] { 3, 4 }, a.PayLoadDataCopy);
				Assert.Equal(new byte[] { 5, 6 }, b.PayLoadDataCopy);
				Assert.Equal(160UL, b.ProfileInformation.Timestamp - a.ProfileInformation.Timestamp);
			}
		}

		[Fact]
		public void TcpMpeg4SourceOpensASessionThenReceivesRtpThroughTheMediaTunnel()
		{
			const uint SESSION = 0x1234ABCD;
			byte[] vop = { 0, 0, 1, 0x20, 0x08, 0, 0, 1, 0xB6, 0x10, 0x20 };
			using (RcpDevice dev = new RcpDevice())
			{
				dev.OnFrame = frame =>
				{
					if (RcpDevice.Tag(frame) != (ushort)RCP_MESS_TAG.CONNECT_PRIM)
						return null;
					LorvaliaMessConnectPrimReply reply = new LorvaliaMessConnectPrimReply();
					reply.SessionID = SESSION;
					reply.MediaDescriptions = new RcpMediaDesc[] { new RcpMediaDesc() };
					return RcpDevice.Reply(frame, reply);
				};
				dev.OnGet = get =>
				{
					byte[] rtp = Rtp(96, 7, 3000, true, vop);
					return new byte[] { 3, 0, 0, (byte)(rtp.Length + 4) }.Concat(rtp).ToArray();
				};

				// as LorvaliaAccess.CreateSource builds a TCP source for a remote device, endpoint 10
				Assembly layer = typeof(LorvaliaAccess).Assembly;
				object conn = Activator.CreateInstance(layer.GetType("Galvoza.Lorvalia.HbTpktConn"),
					BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "test", new NetNode(dev.Address) }, null);
				CSScheduler sched = new CSScheduler(500);
				BaseMedSrc src = (BaseMedSrc)Activator.CreateInstance(layer.GetType("Galvoza.Lorvalia.SourceSink.HBMpeg4Source"),
					"test", sched, new NetNode(dev.Address), 10, "tcp", USER, PASS);
				src.GetType().GetMethod("SetConnection").Invoke(src, new object[] { conn });
				CollectSink sink = new CollectSink();
				src.AttachMediaSink(sink);
				try
				{
					Assert.True(src.Start());

					// media descriptor: GET video over RTP/TCP, coder 1 of line 2, MPEG-4 at 1000 kbit/s
					byte[] desc = RcpDevice.Payload(dev.WaitFrame(RCP_MESS_TAG.CONNECT_PRIM));
					Assert.Equal(32, desc.Length);
					Assert.Equal((byte)RCP_METHOD.GET, desc[0]);
					Assert.Equal((byte)RCP_MEDIA.VIDEO, desc[1]);
					Assert.Equal((byte)RCP_MEP.RTP_TCP, desc[8]);
					Assert.Equal(new byte[] { 1, 2 }, new[] { desc[16], desc[17] });
					Assert.Equal((ushort)RCP_MEDIA_ENCODING.MPEG4, (desc[24] << 8) | desc[25]);
					Assert.Equal(1000, (desc[30] << 8) | desc[31]);

					Assert.NotNull(dev.WaitForRequest("/media_tunnel/1234ABCD/01/00"));
					MediaPacket pkt = sink.Next();
					Assert.Equal(MediaMinorType.MMT_VIDEO_MPEG4, pkt.ProfileInformation.Description.MinorType);
					Assert.Equal(vop, pkt.PayLoadDataCopy);
					Assert.Equal(PacketType.PKT_KEYFRAME | PacketType.PKT_ENDOFFRAME, pkt.Type);
					Assert.Equal(SESSION, RcpDevice.Session(dev.WaitFrame(RCP_MESS_TAG.KEEPALIVE)));
				}
				finally
				{
					src.Dispose();
					sched.Shutdown();
				}
				Assert.Equal(SESSION, RcpDevice.Session(dev.WaitFrame(RCP_MESS_TAG.DISCONNECT_PRIM)));
			}
		}

		[Fact]
		public void BioSetSendsTheRelayStateAndDeviceInputsReachTheBioSource()
		{
			using (RcpDevice dev = new RcpDevice())
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				AccCmd set = Cmd("set", "/" + dev.Address + "/bio/sink/2");
				set.AddParam("state", true);
				Assert.True(acc.SendCommand(set).Success);

				byte[] reg = RcpDevice.Payload(dev.WaitFrame(RCP_MESS_TAG.REGISTER));
				Assert.Equal("+operator:secret+", Encoding.ASCII.GetString(reg, reg.Length - 17, 17));
				byte[] relay = dev.WaitFrame(RCP_MESS_TAG.ST_OUTPUT_RELAY);
				Assert.Equal(3, RcpDevice.Descriptor(relay));
				Assert.Equal(new byte[] { 1 }, RcpDevice.Payload(relay));

				string source = "/" + dev.Address + "/bio/source/0";
				Assert.True(acc.SendCommand(Cmd("start", source)).Success);
				CollectSink sink = new CollectSink();
				acc.GetMediaSource(source).AttachMediaSink(sink);
				LorvaliaMessInputPinStateMess pin = new LorvaliaMessInputPinStateMess();
				pin.NumericDescriptor = 2;
				pin.Value = true;
				dev.Push(RcpDevice.Bytes(pin, 1));
				// pin, state, not an output
				Assert.Equal(new byte[] { 2, 1, 0 }, sink.Next().PayLoadDataCopy);
			}
		}

		[Fact]
		public void SerialSinkSendsTransparentDataAndDeviceDataReachesTheSerialSource()
		{
			using (RcpDevice dev = new RcpDevice())
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				string sinkPath = "/" + dev.Address + "/serial/sink/0";
				Assert.True(acc.SendCommand(Cmd("start", sinkPath)).Success);
				MediaDescription serial = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_DATA_SERIAL, MediaFamilyType.MFT_LORVALIA);
				acc.GetMediaSink(sinkPath).SendMedia(new MediaPacket(new SrcProfInfo(serial, 0), new byte[] { 0xA0, 0x01 }));

				// serial port 1, options, reserved, lease time 0xFFFF, then the bytes
				byte[] data = dev.WaitFrame(RCP_MESS_TAG.TRANSDATA);
				Assert.Equal(1, RcpDevice.Descriptor(data));
				Assert.Equal(new byte[] { 0, 0, 0xFF, 0xFF, 0xA0, 0x01 }, RcpDevice.Payload(data));

				CollectSink sink = new CollectSink();
				acc.GetMediaSource("/" + dev.Address + "/serial/source/0").AttachMediaSink(sink);
				LorvaliaMessTransparentDataMess mess = new LorvaliaMessTransparentDataMess();
				mess.Data = new byte[] { 0x55, 0x66 };
				dev.Push(RcpDevice.Bytes(mess, 2));
				Assert.Equal(new byte[] { 0x55, 0x66 }, sink.Next().PayLoadDataCopy);

				// With the device gone the reconnect 2 s later fails; data sent then is dropped, not thrown.
				dev.Dispose();
				System.Threading.Thread.Sleep(3000);
				acc.GetMediaSink(sinkPath).SendMedia(new MediaPacket(new SrcProfInfo(serial, 0), new byte[] { 0xA0, 0x02 }));
			}
		}

		[Fact]
		public void PtzSinkSendsBicomCommandsAndBicomRepliesReachThePtzSource()
		{
			using (RcpDevice dev = new RcpDevice())
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				dev.OnFrame = frame =>
				{
					if (RcpDevice.Tag(frame) != (ushort)RCP_MESS_TAG.BICOM_COMMAND)
						return null;
					LorvaliaMessBicomReply reply = new LorvaliaMessBicomReply();
					reply.Data = new byte[] { 0x77 };
					return RcpDevice.Reply(frame, reply);
				};
				string sinkPath = "/" + dev.Address + "/ptz/sink/0";
				Assert.True(acc.SendCommand(Cmd("start", sinkPath)).Success);
				CollectSink sink = new CollectSink();
				acc.GetMediaSource("/" + dev.Address + "/ptz/source/0").AttachMediaSink(sink);
				MediaDescription ptz = new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_LORVALIA);
				acc.GetMediaSink(sinkPath).SendMedia(new MediaPacket(new SrcProfInfo(ptz, 0), new byte[] { 0x10, 0x20, 0x30 }));

				byte[] bicom = dev.WaitFrame(RCP_MESS_TAG.BICOM_COMMAND);
				Assert.Equal(0x31, bicom[7]);
				Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, RcpDevice.Payload(bicom));
				Assert.Equal(new byte[] { 0x77 }, sink.Next().PayLoadDataCopy);
			}
		}

		[Fact]
		public void UdpAudioSinkConnectsAnAudioSessionAndSendsRtpToThePortTheDeviceGives()
		{
			using (UdpClient media = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			using (RcpDevice dev = new RcpDevice())
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				media.Client.ReceiveTimeout = 5000;
				dev.OnFrame = frame =>
				{
					if (RcpDevice.Tag(frame) != (ushort)RCP_MESS_TAG.CONNECT_PRIM)
						return null;
					RcpMediaDesc desc = new RcpMediaDesc();
					desc.Status = RCP_STATUS.SUCCESS;
					desc.MTAPort = (ushort)((IPEndPoint)media.Client.LocalEndPoint).Port;
					LorvaliaMessConnectPrimReply reply = new LorvaliaMessConnectPrimReply();
					reply.SessionID = 9;
					reply.MediaDescriptions = new RcpMediaDesc[] { desc };
					return RcpDevice.Reply(frame, reply);
				};
				string target = "/udp/" + dev.Address + "/audio/sink/g711/0";
				Assert.True(acc.SendCommand(Cmd("start", target)).Success);

				// PUT audio over RTP/UDP, G.711, line 1
				byte[] desc0 = RcpDevice.Payload(dev.WaitFrame(RCP_MESS_TAG.CONNECT_PRIM));
				Assert.Equal(new byte[] { (byte)RCP_METHOD.PUT, (byte)RCP_MEDIA.AUDIO }, desc0.Take(2).ToArray());
				Assert.Equal((byte)RCP_MEP.RTP_UDP, desc0[8]);
				Assert.Equal((ushort)RCP_MEDIA_ENCODING.G711, (desc0[24] << 8) | desc0[25]);

				MediaDescription pcmu = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ULAW, MediaFamilyType.MFT_LORVALIA);
				acc.GetMediaSink(target).SendMedia(new MediaPacket(new SrcProfInfo(pcmu, 800), new byte[] { 0xFF, 0x7F }));
				IPEndPoint from = null;
				byte[] rtp = media.Receive(ref from);
				Assert.Equal(0x80, rtp[0]);
				Assert.Equal(0, rtp[1] & 0x7F);
				Assert.Equal(new byte[] { 0xFF, 0x7F }, rtp.Skip(12).ToArray());
				Assert.Equal(9u, RcpDevice.Session(dev.WaitFrame(RCP_MESS_TAG.KEEPALIVE)));
			}
		}

		[Fact]
		public void AudioSinkFailsWhenTheDeviceRefusesTheAudioSession()
		{
			using (RcpDevice dev = new RcpDevice())
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				dev.OnFrame = frame =>
				{
					if (RcpDevice.Tag(frame) != (ushort)RCP_MESS_TAG.CONNECT_PRIM)
						return null;
					RcpMediaDesc desc = new RcpMediaDesc();
					desc.Status = (RCP_STATUS)1;
					LorvaliaMessConnectPrimReply reply = new LorvaliaMessConnectPrimReply();
					reply.SessionID = 9;
					reply.MediaDescriptions = new RcpMediaDesc[] { desc };
					return RcpDevice.Reply(frame, reply);
				};
				Assert.False(acc.SendCommand(Cmd("start", "/udp/" + dev.Address + "/audio/sink/g711/0")).Success);
			}
		}

		[Fact]
		public void AudioSinkToAnotherDevicesTargetAsksTheRouterWhichRefuses()
		{
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				AccCmd cmd = Cmd("start", "/udp/127.0.0.1:1756/audio/sink/g711/0");
				cmd.AddParam("destinationtarget", "/lorvalia/udp/10.0.0.9/audio/source/g711/0");
				Exception e = Assert.ThrowsAny<Exception>(() => acc.SendCommand(cmd));
				Assert.IsType<LicenseException>(e.InnerException);
			}
		}

		[Fact]
		public void SubscribeRegistersForTheAlarmMessagesAndFailsWhenTheDeviceRefuses()
		{
			using (RcpDevice dev = new RcpDevice())
			using (RcpDevice refusing = new RcpDevice { RegisterResult = RCP_RESULT.FAILURE })
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				Assert.True(acc.SendCommand(Cmd("subscribe", "/" + dev.Address)).Success);
				byte[] reg = RcpDevice.Payload(dev.WaitFrame(RCP_MESS_TAG.REGISTER));
				ushort[] tags = Enumerable.Range(0, (reg[6] << 8) | reg[7]).Select(i => (ushort)((reg[8 + 2 * i] << 8) | reg[9 + 2 * i])).ToArray();
				Assert.Contains((ushort)RCP_MESS_TAG.ST_MOTION_ALARM, tags);
				Assert.Contains((ushort)RCP_MESS_TAG.ST_INPUT_PIN, tags);

				Assert.False(acc.SendCommand(Cmd("subscribe", "/" + refusing.Address)).Success);
				Assert.True(acc.SendCommand(Cmd("unsubscribe", "/" + dev.Address)).Success);
				Assert.False(acc.SendCommand(Cmd("unsubscribe", "/" + dev.Address)).Success);
			}
		}

		[Fact]
		public void RcpServerRegistersOnlyItsCredentialsAndTellsLayoutsToItsClients()
		{
			int port = FreePort(false);
			string target = "/RCP/127.0.0.1:" + port + "/server";
			using (LorvaliaAccess acc = new LorvaliaAccess())
			{
				Assert.True(acc.SendCommand(Cmd("listen", target)).Success);
				try
				{
					using (TcpClient refused = new TcpClient("127.0.0.1", port))
					{
						LorvaliaMessRegisterReq bad = new LorvaliaMessRegisterReq();
						bad.Password = "+operator:wrong+";
						byte[] ab = RcpDevice.Bytes(bad, 1);
						refused.GetStream().Write(ab, 0, ab.Length);
						LorvaliaMessRegisterReply no = new LorvaliaMessRegisterReply();
						no.Deserialise(new MemoryStream(RcpDevice.ReadFrame(refused.GetStream())));
						Assert.Equal(RCP_RESULT.FAILURE, no.Result);
					}

					using (TcpClient client = new TcpClient("127.0.0.1", port))
					{
						NetworkStream stream = client.GetStream();
						stream.ReadTimeout = 5000;
						LorvaliaMessRegisterReq req = new LorvaliaMessRegisterReq();
						req.Password = "+operator:secret+";
						req.EventTags = new RCP_MESS_TAG[] { RCP_MESS_TAG.LAYOUT_CHANGE };
						byte[] ab = RcpDevice.Bytes(req, 2);
						stream.Write(ab, 0, ab.Length);
						LorvaliaMessRegisterReply yes = new LorvaliaMessRegisterReply();
						yes.Deserialise(new MemoryStream(RcpDevice.ReadFrame(stream)));
						Assert.Equal(RCP_RESULT.SUCCESS, yes.Result);
						Assert.Equal(2, yes.Sequence);

						ab = RcpDevice.Bytes(new LorvaliaMessLayoutConfigReq(), 3);
						stream.Write(ab, 0, ab.Length);
						byte[] configs = RcpDevice.ReadFrame(stream);
						Assert.Equal((ushort)RCP_MESS_TAG.LAYOUT_CONFIGS, RcpDevice.Tag(configs));
						Assert.Equal(new byte[] { 0, 1, 0, 2 }, RcpDevice.Payload(configs));

						AccCmd set = new AccCmd("set", target);
						set.AddParam("vidoslayout", (ushort)4);
						Assert.True(acc.SendCommand(set).Success);
						byte[] change = RcpDevice.ReadFrame(stream);
						Assert.Equal((ushort)RCP_MESS_TAG.LAYOUT_CHANGE, RcpDevice.Tag(change));
						Assert.Equal((byte)RCP_ACTION.MESSAGE, change[8]);
						Assert.Equal(new byte[] { 0, 4 }, RcpDevice.Payload(change));
					}
				}
				finally
				{
					Assert.True(acc.SendCommand(new AccCmd("stop", target)).Success);
				}
			}
		}
	}
}
