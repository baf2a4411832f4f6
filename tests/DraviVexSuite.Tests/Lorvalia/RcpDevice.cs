// Test helper: an RCP+ device on 127.0.0.1 (picked port), built on FakeServer. It records the TPKT
// frames and "GET ..." tunnel requests it receives, answers them through callbacks (a REGISTER with
// a success reply by default) and can push messages to its clients at any time. Its messages are
// built with the layer's own message classes, so the codes agree with the layer's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviVexSuite.Tests.Fakes;
using Galvoza.Core.Messaging;
using Galvoza.Lorvalia;

namespace DraviVexSuite.Tests.Lorvalia
{
	public sealed class RcpDevice : FakeServer
	{
		private readonly List<byte[]> m_frames = new List<byte[]>();
		private readonly List<NetworkStream> m_streams = new List<NetworkStream>();

		/// <summary>Reply to a received frame (null = none); a REGISTER left unanswered gets RegisterResult.</summary>
		public Func<byte[], byte[]> OnFrame;
		/// <summary>Bytes sent back for a tunnel request line.</summary>
		public Func<string, byte[]> OnGet;
		public RCP_RESULT RegisterResult = RCP_RESULT.SUCCESS;

		public static ushort Tag(byte[] frame) { return (ushort)((frame[4] << 8) | frame[5]); }
		public static ushort Descriptor(byte[] frame) { return (ushort)((frame[16] << 8) | frame[17]); }
		public static uint Session(byte[] frame) { return (uint)((frame[12] << 24) | (frame[13] << 16) | (frame[14] << 8) | frame[15]); }

		public static byte[] Payload(byte[] frame)
		{
			byte[] ab = new byte[frame.Length - 20];
			Array.Copy(frame, 20, ab, 0, ab.Length);
			return ab;
		}

		/// <summary>
		/// The message's bytes with the given sequence number (a reply answers its request's) and the
		/// write flag that its class is keyed on.
		/// </summary>
		public static byte[] Bytes(LorvaliaMessage msg, byte sequence)
		{
			MessageKey key = (MessageKey)msg.GetType().GetCustomAttributes(typeof(MessageKey), false)[0];
			msg.Write = ((RCP_MESS_TYPE)key.Key & RCP_MESS_TYPE.WRITE) == RCP_MESS_TYPE.WRITE;
			msg.CommitMessage();
			msg.Sequence = sequence;
			return msg.Serialise();
		}

		public static byte[] Reply(byte[] request, LorvaliaMessage reply)
		{
			reply.Action = RCP_ACTION.REPLY;
			return Bytes(reply, request[9]);
		}

		/// <summary>Reads one TPKT frame (RCP+ message) from a stream.</summary>
		public static byte[] ReadFrame(Stream stream)
		{
			byte[] abHead = ReadFull(stream, 4);
			byte[] abFrame = new byte[(abHead[2] << 8) | abHead[3]];
			Array.Copy(abHead, abFrame, 4);
			Array.Copy(ReadFull(stream, abFrame.Length - 4), 0, abFrame, 4, abFrame.Length - 4);
			return abFrame;
		}

		private static byte[] ReadFull(Stream stream, int nCount)
		{
			byte[] ab = new byte[nCount];
			for (int n = 0; n < nCount; )
			{
				int nRead = stream.Read(ab, n, nCount - n);
				if (nRead <= 0)
					throw new EndOfStreamException();
				n += nRead;
			}
			return ab;
		}

		/// <summary>The first frame with this tag, waiting up to nTimeoutMs; null if none came.</summary>
		public byte[] WaitFrame(RCP_MESS_TAG tag, int nTimeoutMs = 5000)
		{
			DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
			do
			{
				lock (m_frames)
				{
					byte[] frame = m_frames.Find(f => Tag(f) == (ushort)tag);
					if (frame != null)
						return frame;
				}
				Thread.Sleep(20);
			} while (DateTime.Now < dtEnd);
			return null;
		}

		/// <summary>Sends bytes to every client connected.</summary>
		public void Push(byte[] ab)
		{
			lock (m_streams)
			{
				foreach (NetworkStream stream in m_streams)
				{
					try
					{
						stream.Write(ab, 0, ab.Length);
					}
					catch (IOException)
					{
					}
				}
			}
		}

		protected override void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			lock (m_streams)
				m_streams.Add(stream);
			try
			{
				Talk(stream);
			}
			finally
			{
				lock (m_streams)
					m_streams.Remove(stream);
			}
		}

		private void Talk(NetworkStream stream)
		{
			while (!m_fStopped)
			{
				int nFirst = stream.ReadByte();
				if (nFirst < 0)
					return;
				byte[] abReply;
				if (nFirst == 'G')
				{
					StringBuilder sb = new StringBuilder("G");
					while (!sb.ToString().EndsWith("\r\n\r\n"))
						sb.Append((char)ReadFull(stream, 1)[0]);
					Record(new FakeRequest { Method = "GET", Target = sb.ToString().Split(' ')[1], Path = sb.ToString().Split(' ')[1] });
					abReply = OnGet == null ? null : OnGet(sb.ToString());
				}
				else if (nFirst == 0x03)
				{
					byte[] abHead = ReadFull(stream, 3);
					byte[] frame = new byte[(abHead[1] << 8) | abHead[2]];
					frame[0] = 0x03;
					Array.Copy(abHead, 0, frame, 1, 3);
					Array.Copy(ReadFull(stream, frame.Length - 4), 0, frame, 4, frame.Length - 4);
					lock (m_frames)
						m_frames.Add(frame);
					abReply = OnFrame == null ? null : OnFrame(frame);
					if (abReply == null && Tag(frame) == (ushort)RCP_MESS_TAG.REGISTER)
						abReply = Reply(frame, new LorvaliaMessRegisterReply { Result = RegisterResult, NewClientID = 5 });
				}
				else
				{
					continue;
				}
				if (abReply != null)
				{
					lock (m_streams)
						stream.Write(abReply, 0, abReply.Length);
				}
			}
		}
	}
}
