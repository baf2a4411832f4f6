using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// KT (TCP 1024) and IL (TCP 6100) DVR messages through MessageTransport, as the Rensavan,
	/// Ixravel and Velmevex sessions use it: requests serialised onto the connection, replies
	/// framed by the transport and read from Content.GetBuffer() at ContentOffset/ContentSize.
	/// </summary>
	public class BinaryMessageTests
	{
		/// <summary>
		/// The session side: keeps every message the transport delivers, with its content.
		/// </summary>
		private sealed class Session : ITransportUser
		{
			public readonly List<KeyValuePair<IMessage, byte[]>> Received = new List<KeyValuePair<IMessage, byte[]>>();
			public readonly AutoResetEvent Arrived = new AutoResetEvent(false);
			/// <summary>Runs on each message while the transport's content offset and size hold.</summary>
			public Action<MessageTransport, IMessage> OnMessage;
			private readonly Func<IMessage> m_factory;

			public Session(Func<IMessage> factory)
			{
				m_factory = factory;
			}

			public IMessage CreateMessage()
			{
				return m_factory();
			}

			public void OnTransportMessage(MessageTransport transport, IMessage msg)
			{
				if (OnMessage != null)
					OnMessage(transport, msg);
				byte[] abContent = new byte[transport.ContentSize];
				if (abContent.Length > 0)
					Array.Copy(msg.Content.GetBuffer(), transport.ContentOffset, abContent, 0, abContent.Length);
				lock (Received)
				{
					Received.Add(new KeyValuePair<IMessage, byte[]>(msg, abContent));
				}
				Arrived.Set();
			}

			public void OnTransportEvent(MessageTransport transport, TransportEvent ev)
			{
			}

			public void WaitFor(int nCount)
			{
				for (int n = 0; n < 50 && Received.Count < nCount; n++)
					Arrived.WaitOne(100);
				Assert.Equal(nCount, Received.Count);
			}
		}

		private static byte[] ReadExactly(NetworkStream stream, int nCount)
		{
			byte[] ab = new byte[nCount];
			for (int nRead = 0; nRead < nCount; )
			{
				int n = stream.Read(ab, nRead, nCount - nRead);
				Assert.True(n > 0, "connection closed");
				nRead += n;
			}
			return ab;
		}

		/// <summary>
		/// Connects a MessageTransport for the session to a device listener on 127.0.0.1.
		/// </summary>
		private static MessageTransport Connect(Session session, TcpListener device, out TcpClient deviceSide)
		{
			TcpConn conn = new TcpConn("DVR test");
			conn.Connect(new NetNode(IPAddress.Loopback, ((IPEndPoint)device.LocalEndpoint).Port));
			deviceSide = device.AcceptTcpClient();
			deviceSide.ReceiveTimeout = 5000;
			MessageTransport transport = new MessageTransport(conn, session);
			transport.IsEnabled = true;
			return transport;
		}

		[Fact]
		public void KtConnectionRequestAndSplitReplies()
		{
			TcpListener device = new TcpListener(IPAddress.Loopback, 0);
			device.Start();
			Session session = new Session(() => new KTMessage());
			TcpClient deviceSide;
			MessageTransport transport = Connect(session, device, out deviceSide);
			try
			{
				KTConnectionRequest req = new KTConnectionRequest();
				req.ConnectionType = KTConnectionType.LIVE_LOOKIN_HIGH_PRIORITY;
				req.Password = new byte[] { 1, 2, 3, 4 };
				transport.SendMessage(req, true);

				NetworkStream stream = deviceSide.GetStream();
				Assert.Equal(new byte[] { 0xFF, 0xFF, 0x05, 0x00, 0, 0, 0, 5, 12, 1, 2, 3, 4 }, ReadExactly(stream, 13));

				// The connection reply, then a keep-alive reply whose header arrives in two parts.
				byte[] abReply = { 0xFF, 0xFF, 0x69, 0x00, 0, 0, 0, 4, 1, 1, 3, 133,
				                   0xFF, 0xFF, 0x74 };
				stream.Write(abReply, 0, abReply.Length);
				stream.Flush();
				session.WaitFor(1);
				Thread.Sleep(100);
				byte[] abRest = { 0x11, 0, 0, 0, 2, 0xAB, 0xCD };
				stream.Write(abRest, 0, abRest.Length);
				session.WaitFor(2);

				KTMessage first = (KTMessage)session.Received[0].Key;
				Assert.Equal(KTMsgType.CONNECTION_REQUEST_REPLY, first.MessageType);
				Assert.True(KTMessage.IsResponse(first));
				byte[] abConn = session.Received[0].Value;
				KTConnectionRequestReply reply = new KTConnectionRequestReply(abConn, 0, abConn.Length);
				Assert.Equal(KTConnectionResult.ACCEPTED, reply.ConnectionResult);
				Assert.Equal(KTConnectionStatus.MEDIUM_PRIORITY, reply.NormalConnectionStatus);
				Assert.Equal(KTConnectionStatus.NOT_CONNECTED, reply.LiveLookInConnectionStatus);
				Assert.Equal(KTUnitID.VSR16, reply.UnitID);

				Assert.Equal(KTMsgType.KEEPALIVE_REPLY, ((KTMessage)session.Received[1].Key).MessageType);
				Assert.Equal(new byte[] { 0xAB, 0xCD }, session.Received[1].Value);
			}
			finally
			{
				transport.Dispose();
				deviceSide.Close();
				device.Stop();
			}
		}

		[Fact]
		public void KtBlockRepliesInOneReadGiveTheWholeBlock()
		{
			TcpListener device = new TcpListener(IPAddress.Loopback, 0);
			device.Start();
			Session session = new Session(() => new KTMessage());
			List<KeyValuePair<uint, byte[]>> blocks = new List<KeyValuePair<uint, byte[]>>();
			// The replies are built as the Rensavan and Ixravel sessions build them; the packet holds
			// the block data from BlockDataOffset for BlockDataLen bytes (the length constructor).
			session.OnMessage = (trans, msg) =>
			{
				KTMessage ktMsg = (KTMessage)msg;
				MediaPacket packet;
				uint nBlock;
				if (ktMsg.MessageType == KTMsgType.SEND_BLOCK_REQUEST)
				{
					KTRawDataBlock block = new KTRawDataBlock(ktMsg.Content.GetBuffer(), trans.ContentOffset, trans.ContentSize);
					nBlock = block.BlockNumber;
					packet = new MediaPacket(null, block.BlockData, (uint)block.BlockDataOffset, (uint)block.BlockDataLen, null);
				}
				else
				{
					KTMultiVolume2MBMessage block = new KTMultiVolume2MBMessage(ktMsg.Content.GetBuffer(), trans.ContentOffset, trans.ContentSize);
					nBlock = block.BlockNumber;
					packet = new MediaPacket(null, block.BlockData, (uint)block.BlockDataOffset, (uint)block.BlockDataLen, null);
				}
				blocks.Add(new KeyValuePair<uint, byte[]>(nBlock, packet.PayLoadDataCopy));
			};
			TcpClient deviceSide;
			MessageTransport transport = Connect(session, device, out deviceSide);
			try
			{
				// Both replies in one write, so their contents start inside the received buffer.
				byte[] abReplies = { 0xFF, 0xFF, 0x10, 0x03, 0, 0, 0, 7, 0, 0, 0, 7, 0xA1, 0xA2, 0xA3,
				                     0xFF, 0xFF, 0x0A, 0x02, 0, 0, 0, 8, 0, 0, 0, 8, 0x55, 0xB1, 0xB2, 0xB3 };
				NetworkStream stream = deviceSide.GetStream();
				stream.Write(abReplies, 0, abReplies.Length);
				session.WaitFor(2);

				Assert.Equal(7u, blocks[0].Key);
				Assert.Equal(new byte[] { 0xA1, 0xA2, 0xA3 }, blocks[0].Value);
				Assert.Equal(8u, blocks[1].Key);
				Assert.Equal(new byte[] { 0xB1, 0xB2, 0xB3 }, blocks[1].Value);
			}
			finally
			{
				transport.Dispose();
				deviceSide.Close();
				device.Stop();
			}
		}

		[Fact]
		public void IlConnectRequestAndReply()
		{
			TcpListener device = new TcpListener(IPAddress.Loopback, 0);
			device.Start();
			Session session = new Session(() => new ILMessage(ILProductVersion.UNKNOWN));
			TcpClient deviceSide;
			MessageTransport transport = Connect(session, device, out deviceSide);
			try
			{
				transport.SendMessage(new ILConnectionRequest(0x01020304), true);

				NetworkStream stream = deviceSide.GetStream();
				Assert.Equal(new byte[] { 0x01, 0x01, 0x00, 0x04, 1, 2, 3, 4 }, ReadExactly(stream, 8));

				// Response, no error, 8 bytes: key (network order), product and protocol versions.
				byte[] abReply = { 0x02, 0x00, 0x00, 0x08, 0x0A, 0x0B, 0x0C, 0x0D, 0x07, 0x00, 0x02, 0x00 };
				stream.Write(abReply, 0, abReply.Length);
				session.WaitFor(1);

				ILMessage msg = (ILMessage)session.Received[0].Key;
				Assert.True(ILMessage.IsResponse(msg));
				Assert.Equal(ILMsgError.NOERROR, msg.MessageError);
				byte[] abConn = session.Received[0].Value;
				ILConnectionRequestReply reply = new ILConnectionRequestReply(abConn, 0, abConn.Length);
				Assert.Equal(0x0A0B0C0Du, reply.ConnectionKey);
				Assert.Equal(ILProductVersion.HTL0812, reply.ProductVersion);
				Assert.Equal((ushort)2, reply.ProtocolVersion);

				// A disabled transport delivers nothing; enabled again, it reads the next reply.
				transport.IsEnabled = false;
				stream.Write(abReply, 0, abReply.Length);
				Thread.Sleep(300);
				Assert.Single(session.Received);
				transport.IsEnabled = true;
				stream.Write(abReply, 0, abReply.Length);
				session.WaitFor(2);
			}
			finally
			{
				transport.Dispose();
				deviceSide.Close();
				device.Stop();
			}
		}

		/// <summary>A BinaryTcpConnection over a connection made elsewhere, as LorvaliaTcpConnection adopts an accepted one.</summary>
		private sealed class Adopted : BinaryTcpConnection
		{
			private sealed class Info : IBinaryMessageInfo
			{
				public bool DecodeMessageHeader(byte[] abHeader, out int nMsgLength, out object msgTypeKey)
				{
					nMsgLength = 0;
					msgTypeKey = null;
					return false;
				}

				public string GetMessagingModuleName()
				{
					return "adopted";
				}

				public int GetDefaultHeaderSize()
				{
					return 4;
				}
			}

			public Adopted(TcpConn conn) : base(null, new Info())
			{
				AdoptConnection(conn, true);
			}

			public override void OnMessage(BinaryMessage msg)
			{
			}
		}

		[Fact]
		public void AdoptedConnectionHasItsEndPoint()
		{
			TcpListener device = new TcpListener(IPAddress.Loopback, 0);
			device.Start();
			TcpConn conn = new TcpConn("adopted");
			conn.Connect(new NetNode(IPAddress.Loopback, ((IPEndPoint)device.LocalEndpoint).Port));
			TcpClient deviceSide = device.AcceptTcpClient();
			Adopted adopted = new Adopted(conn);
			try
			{
				Assert.Equal(device.LocalEndpoint, adopted.ConnectionEndPoint);
			}
			finally
			{
				adopted.Dispose();
				deviceSide.Close();
				device.Stop();
			}
		}

		/// <summary>A count, then that many names, each after a one-byte length.</summary>
		private sealed class NameList : BinaryMessage
		{
			private byte m_count;
			[NetworkLayoutAttrib(typeof(string), "m_count")]
			[StringLayoutAttrib(StringEncoding.ASCII, LengthEncodingFormat.OneByteEncoded, false)]
			private string[] m_names;

			public string[] Names
			{
				get { return m_names; }
				set { m_names = value; m_count = (byte)value.Length; }
			}

			public override int GetMessageID()
			{
				return 1;
			}
		}

		/// <summary>A width, then two names each in a field of that width.</summary>
		private sealed class WidthNames : BinaryMessage
		{
			private byte m_width = 4;
			[NetworkLayoutAttrib(typeof(string), 2u)]
			[StringLayoutAttrib(StringEncoding.ASCII, LengthEncodingFormat.NoEncoding, false, "m_width")]
			private string[] m_names = { "cam1", "door" };

			public string[] Names { get { return m_names; } }

			public override int GetMessageID()
			{
				return 3;
			}
		}

		/// <summary>A name in an 8-byte field, then one byte.</summary>
		private sealed class FixedName : BinaryMessage
		{
			[StringLayoutAttrib(StringEncoding.ASCII, LengthEncodingFormat.NoEncoding, false, 8)]
			private string m_name;
			private byte m_tail;

			public FixedName(string strName, byte nTail)
			{
				m_name = strName;
				m_tail = nTail;
			}

			public override int GetMessageID()
			{
				return 2;
			}
		}

		[Fact]
		public void StringArrayReadsBack()
		{
			BinaryMessage.RegisterMessage(typeof(NameList));
			NameList msg = new NameList();
			msg.Names = new string[] { "cam1", "door" };
			NameList copy = new NameList();
			copy.Deserialise(new MemoryStream(msg.Serialise()));
			Assert.Equal(new string[] { "cam1", "door" }, copy.Names);

			// Each name's width comes from the message's own field.
			BinaryMessage.RegisterMessage(typeof(WidthNames));
			byte[] abWide = new WidthNames().Serialise();
			Assert.Equal(Encoding.ASCII.GetBytes("\u0004cam1door"), abWide);
			WidthNames wide = new WidthNames();
			wide.Deserialise(new MemoryStream(abWide));
			Assert.Equal(new string[] { "cam1", "door" }, wide.Names);
		}

		[Fact]
		public void FixedLengthStringFillsItsField()
		{
			BinaryMessage.RegisterMessage(typeof(FixedName));
			Assert.Equal(new byte[] { (byte)'c', (byte)'a', (byte)'m', 0, 0, 0, 0, 0, 7 }, new FixedName("cam", 7).Serialise());
		}
	}
}
