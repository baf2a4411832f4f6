using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Ptz;
using Galvoza.SDKs.NMClientSDK;
using Xunit;

namespace DraviVexSuite.Tests.ClientSdk
{
	/// <summary>
	/// The PTZ protocols that PTZProvider.SetProtocol picks by name, each made as SetProtocol makes it
	/// but over a fake data channel (the IDataProvider/IDataClient pair the protocols are given), so
	/// the bytes each command puts on the line can be read back.
	/// </summary>
	public class PtzProtocolTests
	{
		/// <summary>
		/// The data channel of a dome: keeps what is sent and answers it with Reply (if set).
		/// </summary>
		internal sealed class FakeChannel : IDataProvider, IDataClient
		{
			public readonly List<byte[]> Sent = new List<byte[]>();
			public Func<byte[], byte[]> Reply;

			public event DataEventHandler DataReceived;

			public void SendData(byte[] data) { SendData(data, 0, data.Length); }

			public void SendData(byte[] buffer, int offset, int count)
			{
				byte[] copy = new byte[count];
				Buffer.BlockCopy(buffer, offset, copy, 0, count);
				Sent.Add(copy);
				byte[] reply = Reply == null ? null : Reply(copy);
				if (reply != null && DataReceived != null)
				{
					DataEventArgs e = (DataEventArgs)Activator.CreateInstance(typeof(DataEventArgs),
						BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { reply, "dome" }, null);
					DataReceived(this, e);
				}
			}

			public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState) { throw new NotSupportedException(); }
			public void EndConnect(IAsyncResult result) { throw new NotSupportedException(); }
			public bool IsConnecting { get { return false; } }
			public void Connect(string target) { }
			public void Connect(string target, params NamedValue[] options) { }
			public bool IsConnected { get { return true; } }
			public string Target { get { return "/dome/ptz/sink/2"; } }
			public void Disconnect() { }
			public void Disconnect(string target) { }
			public string[] Targets { get { return new string[] { Target }; } }
		}

		private const string SinkTarget = "/dome/ptz/sink/2";

		/// <summary>
		/// The protocol object PTZProvider.SetProtocol makes for a name (send-only ones get the sink target).
		/// </summary>
		internal static IPTZProvider Create(string protocol, FakeChannel ch)
		{
			string cls;
			object second = ch;
			switch (protocol)
			{
				case "cdomev1": cls = "CDomeProtocol"; break;
				case "allviewv1": cls = "AllViewProtocol"; break;
				case "zrdhc1630": cls = "LGRPTZProtocol"; second = SinkTarget; break;
				case "netvuv1": cls = "DS2Protocol"; second = SinkTarget; break;
				case "pelcop": cls = "PelcoPProtocol"; break;
				case "bicomip": cls = "BicomIPProtocol"; break;
				case "ipproxy": cls = "IPBasedProtocol"; break;
				case "welbevel": cls = "WelbevelIPProtocol"; break;
				default: throw new ArgumentException(protocol);
			}
			Type t = typeof(PTZProvider).Assembly.GetType("Galvoza.SDKs.NMClientSDK." + cls, true);
			return (IPTZProvider)Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
				null, new object[] { ch, second, null }, null);
		}

		private static byte[] Hex(string hex)
		{
			return hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
		}

		/// <summary>
		/// AllView/CDome framing: body, checksum (body, checksum and length+1 sum to 0), ESC 0.
		/// </summary>
		private static byte[] Frame(params byte[] body)
		{
			int sum = body.Length + 1 + body.Sum(b => b);
			return body.Concat(new byte[] { (byte)(-sum & 0xFF), 0x1B, 0x00 }).ToArray();
		}

		public static IEnumerable<object[]> Commands()
		{
			PTZXMLCommand xml = new PTZXMLCommand();
			xml.Command = PTZXMLType.SetDirection;
			xml.Pan = 10;
			xml.Tilt = -5;

			// name, command (SetDirection takes pan/tilt/zoom), argument, bytes on the line
			yield return new object[] { "cdomev1", "PTZ_PresetSeekPreset", 2, Hex("41 20 01 40 04 02 00 0A 45 1B 00") };
			yield return new object[] { "allviewv1", "SetDirection", new double[] { 5, 0, 1 }, Hex("41 20 01 40 02 1E 00 40 F5 1B 00") };
			yield return new object[] { "zrdhc1630", "PTZ_PresetSeekPreset", 4, Hex("02 00 00 00 91 01 00 00 05 00 00 00") };
			yield return new object[] { "netvuv1", "PTZ_FocusNear", null, Encoding.ASCII.GetBytes("*203~~7") };
			yield return new object[] { "netvuv1", "PTZ_PresetSeekPreset", 31, Encoding.ASCII.GetBytes("*203~~*932") };
			yield return new object[] { "pelcop", "PTZ_PresetSeekPreset", 2, Hex("A0 00 00 07 00 03 AF 0B") };
			yield return new object[] { "bicomip", "SetDirection", new double[] { 10, 0, 0 }, Hex("81 00 06 01 10 85 81 00 00") };
			yield return new object[] { "ipproxy", "SetDirection", new double[] { 10, -5, 0 }, xml.Serialise() };
			yield return new object[] { "welbevel", "PTZ_PresetSeekPreset", 3, Hex("FF FF 07 00 00 00 00 03 51 03 52") };
		}

		[Theory]
		[MemberData(nameof(Commands))]
		public void EachProtocolPutsItsCommandOnTheLine(string protocol, string command, object arg, byte[] expected)
		{
			FakeChannel ch = new FakeChannel();
			// The bicom head acknowledges a move that asks for a reply by echoing it.
			ch.Reply = sent => protocol == "bicomip" && (sent[0] & 1) != 0 ? sent : null;
			IPTZProvider prov = Create(protocol, ch);

			if (command == "SetDirection")
			{
				double[] ptz = (double[])arg;
				Assert.True(prov.SetDirection(ptz[0], ptz[1], ptz[2]));
			}
			else
			{
				Assert.True(prov.AreControlsSupported(command));
				prov.Control(command, arg);
			}

			Assert.Single(ch.Sent);
			Assert.Equal(expected, ch.Sent[0]);
		}

		[Fact]
		public void Ds2DropsMovesWithinHalfASecondButAlwaysSendsTheStop()
		{
			FakeChannel ch = new FakeChannel();
			IPTZProvider prov = Create("netvuv1", ch);
			System.Threading.Thread.Sleep(600);		// the half second counts from construction

			prov.SetDirection(20, 0, 0);	// camera 3, stop all, pan speed 2 ('k'+2), left
			prov.SetDirection(30, 0, 0);	// within 0.5 s: dropped
			prov.SetDirection(0, 0, 0);		// stop: camera, null, null

			Assert.Equal(new[] { "*203~~#m4", "*203~~##" }, ch.Sent.Select(b => Encoding.ASCII.GetString(b)).ToArray());
		}

		[Fact]
		public void WelbevelStopsOnlyTheMoveThatIsPending()
		{
			FakeChannel ch = new FakeChannel();
			IPTZProvider prov = Create("welbevel", ch);

			prov.Control("PTZ_IrisOpen", null);
			prov.Control("PTZ_IrisStop", null);
			prov.Control("PTZ_IrisStop", null);		// nothing pending: nothing sent

			Assert.Equal(2, ch.Sent.Count);
			Assert.Equal(Hex("38 00 38"), ch.Sent[0].Skip(8).ToArray());	// IRIS_OPEN
			Assert.Equal(Hex("48 00 48"), ch.Sent[1].Skip(8).ToArray());	// IRIS_OPEN_STOP
		}

		[Fact]
		public void AllViewPositionIsReadFromTheDomesReply()
		{
			FakeChannel ch = new FakeChannel();
			// The dome answers a position request to the controller (0x555) with pan 12.34 deg,
			// tilt 1.00 deg and zoom 1480 (2.0).
			ch.Reply = sent => Frame(0xC1, 0xE5, 0x55, 0x20, 0x01, 0x40, 0x0F, 0x04, 0xD2, 0x00, 0x64, 0x05, 0xC8);
			IPTZProvider prov = Create("allviewv1", ch);

			double[] pos = (double[])prov.Control("PTZ_AbsoluteGetPosition", null);

			Assert.Equal(new double[] { 12.34, 1.0, 2.0 }, pos);
		}

		[Fact]
		public void CDomePositionWithAnEscapedByteIsRead()
		{
			FakeChannel ch = new FakeChannel();
			// Pan 70.00 deg (0x1B58): the escape byte goes out as 1B 03, as EncodePacket writes it.
			List<byte> reply = Frame(0xC1, 0xE5, 0x55, 0x20, 0x01, 0x40, 0x0F, 0x1B, 0x58, 0x00, 0x64, 0x05, 0xC8).ToList();
			reply.Insert(8, 0x03);
			ch.Reply = sent => reply.ToArray();
			IPTZProvider prov = Create("cdomev1", ch);

			double[] pos = (double[])prov.Control("PTZ_AbsoluteGetPosition", null);

			Assert.Equal(new double[] { 70.0, 1.0, 2.0 }, pos);
		}

		[Fact]
		public void CDomePositionIsTheRequestsOwnReply()
		{
			FakeChannel ch = new FakeChannel();
			// The dome answers the preset seek too (pan 12.34 deg); the position request then
			// gets its own reply (pan 60.00 deg).
			Queue<byte[]> replies = new Queue<byte[]>(new byte[][] {
				Frame(0xC1, 0xE5, 0x55, 0x20, 0x01, 0x40, 0x0F, 0x04, 0xD2, 0x00, 0x64, 0x05, 0xC8),
				Frame(0xC1, 0xE5, 0x55, 0x20, 0x01, 0x40, 0x0F, 0x17, 0x70, 0x00, 0x64, 0x05, 0xC8) });
			ch.Reply = sent => replies.Dequeue();
			IPTZProvider prov = Create("cdomev1", ch);

			prov.Control("PTZ_PresetSeekPreset", 2);
			double[] pos = (double[])prov.Control("PTZ_AbsoluteGetPosition", null);

			Assert.Equal(new double[] { 60.0, 1.0, 2.0 }, pos);
		}

		[Fact]
		public void WelbevelPanSpeedStopsAtTheTopStep()
		{
			FakeChannel ch = new FakeChannel();
			IPTZProvider prov = Create("welbevel", ch);

			Assert.True(prov.SetDirection(90, 0, 0));

			Assert.Equal(Hex("31 08 39"), ch.Sent[0].Skip(8).ToArray());	// START_RIGHT at speed 8
		}

		[Fact]
		public void IpProxyControlReturnsTheProxysAnswer()
		{
			FakeChannel ch = new FakeChannel();
			ch.Reply = sent =>
			{
				PTZXMLCommand asked = PTZXMLCommand.Deserialise(sent);
				PTZXMLCommand answer = new PTZXMLCommand();
				answer.Command = PTZXMLType.Control;
				answer.Control = asked.Control;
				answer.Args = asked.Control == "PTZ_PresetGetCount" ? 16 : 0;
				return answer.Serialise();
			};
			IPTZProvider prov = Create("ipproxy", ch);

			Assert.Equal(16, prov.Control("PTZ_PresetGetCount", null));
			Assert.Equal("PTZ_PresetGetCount", PTZXMLCommand.Deserialise(ch.Sent[0]).Control);
		}

		[Fact]
		public void IpProxyControlIsNotAnsweredByAnEarlierReply()
		{
			FakeChannel ch = new FakeChannel();
			// The proxy answers every command, the move included.
			ch.Reply = sent =>
			{
				PTZXMLCommand answer = new PTZXMLCommand();
				answer.Command = PTZXMLType.Control;
				answer.Control = PTZXMLCommand.Deserialise(sent).Control;
				answer.Args = answer.Control == "PTZ_PresetGetCount" ? 16 : 0;
				return answer.Serialise();
			};
			IPTZProvider prov = Create("ipproxy", ch);

			Assert.True(prov.SetDirection(10, 0, 0));

			Assert.Equal(16, prov.Control("PTZ_PresetGetCount", null));
		}
	}
}
