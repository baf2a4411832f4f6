using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.NetDevice.Camusteel;
using Xunit;

namespace DraviVexSuite.Tests.NetDevice
{
	/// <summary>
	/// The serial drivers: the Coulags client frames alarms out of the line's bytes; Camusteel frames
	/// are turned into messages by its message factory.
	/// </summary>
	public class SerialDriverTests
	{
		private const string CoulagsGuid = "2AD84AE7DED14f4fB6ED7757DDC49043";

		/// <summary>
		/// Mono's SerialPort cannot open a pseudo-terminal (setting DTR fails), so the received bytes
		/// are handed to the client's receive handler as the serial connection would.
		/// </summary>
		[Fact]
		public void Coulags_AlarmFramedOnTheLine_IsPassedOnWithItsText()
		{
			Type type = typeof(MsgData).Assembly.GetType("JaldeMex.CCTV.NetDevice.Coulags.CoulagsClient");
			object client = Activator.CreateInstance(type, Enum.ToObject(type.GetNestedType("ERole"), 0), "/dev/null", 9600,
				Parity.None, StopBits.One, 8, '*', '#');
			List<KeyValuePair<string, RCDevAlarm>> alarms = new List<KeyValuePair<string, RCDevAlarm>>();
			type.GetEvent("AlarmReceived").AddEventHandler(client, new DevAlarmDelegate((alarm, id) => alarms.Add(new KeyValuePair<string, RCDevAlarm>(id, alarm))));
			MethodInfo received = type.GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic);

			// Bytes outside a frame are dropped; a frame may arrive in pieces.
			foreach (string strPart in new[] { "xx*DOO", "R 3#*", "#" })
			{
				byte[] ab = Encoding.ASCII.GetBytes(strPart);
				received.Invoke(client, new object[] { ab, ab.Length, DateTime.UtcNow });
			}

			KeyValuePair<string, RCDevAlarm> only = Assert.Single(alarms);
			Assert.Equal("DOOR 3", only.Key);
			Assert.Equal("DOOR 3", only.Value.Parameters[0].AsString);
			Assert.Equal(32, only.Value.ID.Length);
		}

		/// <summary>
		/// A binary field takes its whole length as data after its token, token bytes included.
		/// </summary>
		[Fact]
		public void SerialFramer_BinaryField_TakesItsWholeLengthAsData()
		{
			Type type = typeof(MsgData).Assembly.GetType("JaldeMex.CCTV.NetDevice.SerialFramer");
			object framer = Activator.CreateInstance(type, 64);
			type.GetMethod("AddStartToken").Invoke(framer, new object[] { '*' });
			type.GetMethod("AddStopToken").Invoke(framer, new object[] { '#' });
			type.GetMethod("AddFixedField").Invoke(framer, new object[] { '!', 2, true });
			List<string> frames = new List<string>();
			Action<byte[]> add = ab => frames.Add(Encoding.ASCII.GetString(ab));
			EventInfo received = type.GetEvent("FrameReceived");
			received.AddEventHandler(framer, Delegate.CreateDelegate(received.EventHandlerType, add.Target, add.Method));

			byte[] abIn = Encoding.ASCII.GetBytes("*A!#*B#");
			type.GetMethod("ProcessRxBuffer").Invoke(framer, new object[] { abIn, abIn.Length });
			Assert.Equal(new[] { "*A!#*B#" }, frames);
		}

		[Fact]
		public void Coulags_RefusesEqualDelimitersAndAMissingPort()
		{
			Assert.Throws<TargetInvocationException>(() => DriverBed.Create(CoulagsGuid, "serial",
				"PelviVel.Devices.Param.SerialPort.String", "/dev/null",
				"PelviVel.Devices.Param.SerialDelimiterSOM.String", "#"));
			TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => DriverBed.Create(CoulagsGuid, "serial"));
			Assert.IsType<ArgumentException>(ex.InnerException);
		}

		/// <summary>Opens a Coulags panel for a client over remoting, as the server does.</summary>
		public sealed class PanelHost : MarshalByRefObject
		{
			public void Open(string strPort)
			{
				DriverBed.Create(CoulagsGuid, "serial", "PelviVel.Devices.Param.SerialPort.String", strPort);
			}
		}

		[Fact]
		public void Coulags_OpenFailureOfItsPort_CrossesRemotingWithItsMessage()
		{
			Hashtable props = new Hashtable();
			props["name"] = "coulags-test-" + Guid.NewGuid().ToString("N");
			props["port"] = 0;
			props["bindTo"] = "127.0.0.1";
			props["machineName"] = "127.0.0.1";
			TcpChannel channel = new TcpChannel(props, null, null);
			ChannelServices.RegisterChannel(channel, false);
			PanelHost host = new PanelHost();
			try
			{
				string strUri = "panel-" + Guid.NewGuid().ToString("N");
				RemotingServices.Marshal(host, strUri);
				PanelHost panel = (PanelHost)Activator.GetObject(typeof(PanelHost), channel.GetUrlsForUri(strUri)[0]);
				// /dev/null is no serial line, so its open fails (a port that is missing made later tests of the
				// run fail at random under Mono)
				TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => panel.Open("/dev/null"));
				Assert.Equal("Could not initialize device: /dev/null: Reason: Unexpected exception while opening port:/dev/null",
					ex.InnerException.Message);
			}
			finally
			{
				RemotingServices.Disconnect(host);
				ChannelServices.UnregisterChannel(channel);
			}
		}

		private static SerialMsgFactory CamusteelFactory()
		{
			Type type = typeof(MsgData).Assembly.GetType("JaldeMex.CCTV.NetDevice.Camusteel.MsgFactory");
			return (SerialMsgFactory)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new object[] { "Camusteel" }, null);
		}

		/// <summary>STX, the hex fields, the checksum (one's complement of the byte sum), ETX.</summary>
		private static string Frame(string strBody)
		{
			int nSum = 0;
			foreach (char c in strBody)
				nSum += c;
			return "\x02" + strBody + ((0xFF - nSum) & 0xFF).ToString("X2") + "\x03";
		}

		[Fact]
		public void Camusteel_WatchdogFrame_IsAnsweredWithTheWatchdogAck()
		{
			SerialMsgFactory factory = CamusteelFactory();

			// system 01, task 42, initiator 03, param1 0004, param2 0005, type A4 = watchdog
			SerialMsgBase msg = factory.CreateMessage(Frame("014203000400" + "05A4"));
			Assert.IsType<MsgData>(msg);
			Assert.Equal("WATCHDOG", msg.MsgType);

			// The ack is the same message with task 40 and a fresh checksum.
			Assert.Equal(Frame("014003000400" + "05A4"), ((MsgData)msg).GetWatchDogAck().Serialise());

			Assert.Equal("ACK", factory.CreateMessage("\x06").MsgType);
			Assert.Equal("NACK", factory.CreateMessage("\x15").MsgType);
		}

		[Fact]
		public void Camusteel_FrameWithAWrongChecksumOrUnknownType_IsRefused()
		{
			SerialMsgFactory factory = CamusteelFactory();
			string strGood = Frame("0142030004000599");
			Assert.Equal("DATA", factory.CreateMessage(strGood).MsgType);

			string strBad = strGood.Substring(0, strGood.Length - 3) + "00\x03";
			Assert.Throws<SerialMsgBase.MessageException>(() => factory.CreateMessage(strBad));
			Assert.Throws<SerialMsgBase.MessageException>(() => factory.CreateMessage("\x07"));
		}
	}
}
