using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Concurrent;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// The data connections the layers talk through: TCP (with its listener), UDP, TPKT framing
	/// and file playback, all on 127.0.0.1 with ports the system picks.
	/// </summary>
	public class ConnTests
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		/// <summary>Received chunks; Take waits a bounded time.</summary>
		private sealed class Rx
		{
			private readonly BlockingCollection<byte[]> m_chunks = new BlockingCollection<byte[]>();

			public void OnData(byte[] buffer, int count, DateTime utc)
			{
				byte[] copy = new byte[count];
				Array.Copy(buffer, copy, count);
				m_chunks.Add(copy);
			}

			public byte[] Take()
			{
				byte[] chunk;
				Assert.True(m_chunks.TryTake(out chunk, Wait), "nothing received");
				return chunk;
			}

			/// <summary>Reads chunks until count bytes have come.</summary>
			public byte[] TakeBytes(int count)
			{
				MemoryStream ms = new MemoryStream();
				while (ms.Length < count)
				{
					byte[] chunk = Take();
					ms.Write(chunk, 0, chunk.Length);
				}
				return ms.ToArray();
			}
		}

		/// <summary>A connection whose subclass queues chunks itself, with a small receive buffer cap.</summary>
		private sealed class SmallBufferConn : BaseConn
		{
			public SmallBufferConn() : base("small buffer") { }

			public override int RxBufferLength
			{
				get { return 16; }
			}

			public void Push(byte[] data)
			{
				QueueData(data, data.Length, null);
			}

			public void End()
			{
				AddQueueEndMarker(false);
			}
		}

		/// <summary>A listener on 127.0.0.1 and a client connected to it; returns the accepted side.</summary>
		private static TcpConn Connect(TcpConnListener listener, TcpConn client)
		{
			BlockingCollection<TcpConn> accepted = new BlockingCollection<TcpConn>();
			listener.StartListening(delegate(TcpConn c) { accepted.Add(c); }, 5);
			client.Connect(new NetNode((IPEndPoint)listener.LocalAddr));
			TcpConn server;
			Assert.True(accepted.TryTake(out server, Wait), "no connection accepted");
			return server;
		}

		[Fact]
		public void TcpConnSendsAndReceivesBothWays()
		{
			using (TcpConnListener listener = new TcpConnListener(new NetNode("127.0.0.1", 0), "test listener"))
			{
				TcpConn client = new TcpConn("test client");
				TcpConn server = Connect(listener, client);
				try
				{
					Rx atServer = new Rx();
					Rx atClient = new Rx();
					server.StartReceive(atServer.OnData);
					client.StartReceive(atClient.OnData);

					client.Send(new byte[] { 1, 2, 3, 4, 5 });
					Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, atServer.TakeBytes(5));
					server.Send(new byte[] { 9, 8, 7 });
					Assert.Equal(new byte[] { 9, 8, 7 }, atClient.TakeBytes(3));
				}
				finally
				{
					client.Close();
					server.Close();
				}
			}
		}

		[Fact]
		public void TcpConnReportsLostConnection()
		{
			using (TcpConnListener listener = new TcpConnListener(new NetNode("127.0.0.1", 0), "test listener"))
			{
				TcpConn client = new TcpConn("test client");
				TcpConn server = Connect(listener, client);
				ManualResetEvent lost = new ManualResetEvent(false);
				server.ConnectionLost += delegate { lost.Set(); };
				server.StartReceive(new Rx().OnData);

				client.Close();

				Assert.True(lost.WaitOne(Wait), "connection loss not reported");
			}
		}

		[Fact]
		public void UdpConnSendsDatagramsToItsPeer()
		{
			UdpConn receiver = new UdpConn(new NetNode("127.0.0.1", 0), "test udp rx");
			UdpConn sender = new UdpConn(new NetNode("127.0.0.1", 0), "test udp tx");
			try
			{
				Rx rx = new Rx();
				receiver.StartReceive(rx.OnData);
				NetNode dest = new NetNode((IPEndPoint)receiver.LocalAddr);

				sender.SendTo(new byte[] { 0x10, 0x20 }, dest);
				sender.SendTo(new byte[] { 0x30 }, dest);

				Assert.Equal(new byte[] { 0x10, 0x20 }, rx.Take());
				Assert.Equal(new byte[] { 0x30 }, rx.Take());
			}
			finally
			{
				sender.Close();
				receiver.Close();
			}
		}

		[Fact]
		public void TpktConnFramesEachMessage()
		{
			using (TcpConnListener listener = new TcpConnListener(new NetNode("127.0.0.1", 0), "test listener"))
			{
				TpktConn client = new TpktConn("test tpkt");
				TcpConn server = Connect(listener, client);
				try
				{
					Rx atServer = new Rx();
					Rx atClient = new Rx();
					server.StartReceive(atServer.OnData);
					client.StartReceive(atClient.OnData);

					// Sent: a 03 00 00 07 header before the 3 bytes.
					client.Send(new byte[] { 0xA1, 0xA2, 0xA3 });
					Assert.Equal(new byte[] { 0x03, 0x00, 0x00, 0x07, 0xA1, 0xA2, 0xA3 }, atServer.TakeBytes(7));

					// Received: two messages split across writes, with a stray byte before the
					// first header, come out as the two bodies.
					server.Send(new byte[] { 0xFF, 0x03, 0x00, 0x00, 0x06, 0x11 });
					server.Send(new byte[] { 0x22, 0x03, 0x00, 0x00, 0x05, 0x33 });
					Assert.Equal(new byte[] { 0x11, 0x22 }, atClient.Take());
					Assert.Equal(new byte[] { 0x33 }, atClient.Take());
				}
				finally
				{
					client.Close();
					server.Close();
				}
			}
		}

		[Fact]
		public void FileConnDeliversWholeFileThenCompletes()
		{
			string path = Path.GetTempFileName();
			byte[] content = new byte[10000];
			new Random(7).NextBytes(content);
			File.WriteAllBytes(path, content);
			try
			{
				FileConn conn = new FileConn(path, 4096);
				ManualResetEvent done = new ManualResetEvent(false);
				MemoryStream received = new MemoryStream();
				conn.ReceiveComplete += delegate { done.Set(); };
				conn.StartReceive(delegate(byte[] buffer, int count, DateTime utc)
				{
					lock (received)
						received.Write(buffer, 0, count);
				});

				Assert.True(done.WaitOne(Wait), "file receive not completed");
				lock (received)
					Assert.Equal(content, received.ToArray());
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ChunkOverBufferCapIsQueuedWithoutHandler()
		{
			SmallBufferConn conn = new SmallBufferConn();
			byte[] chunk = new byte[100];
			new Random(3).NextBytes(chunk);
			Thread pusher = new Thread(delegate() { conn.Push(chunk); });
			pusher.IsBackground = true;
			pusher.Start();
			Assert.True(pusher.Join(Wait), "queueing a large chunk hung");

			Rx rx = new Rx();
			conn.StartReceive(rx.OnData);
			Assert.Equal(chunk, rx.Take());
			conn.Close();
		}

		[Fact]
		public void ReceiveStartsAgainAfterTheStreamEnded()
		{
			SmallBufferConn conn = new SmallBufferConn();
			ManualResetEvent done = new ManualResetEvent(false);
			conn.ReceiveComplete += delegate { done.Set(); };
			conn.StartReceive(new Rx().OnData);
			conn.End();
			Assert.True(done.WaitOne(Wait), "receive not completed");

			Rx rx = new Rx();
			conn.StartReceive(rx.OnData);
			conn.Push(new byte[] { 1, 2, 3 });
			Assert.Equal(new byte[] { 1, 2, 3 }, rx.Take());
			conn.Close();
		}

		[Fact]
		public void FileConnRepeatingEmptyFileEnds()
		{
			string path = Path.GetTempFileName();
			try
			{
				FileConn conn = new FileConn(path, true, 4096);
				ManualResetEvent done = new ManualResetEvent(false);
				conn.ReceiveComplete += delegate { done.Set(); };
				conn.StartReceive(delegate(byte[] buffer, int count, DateTime utc) { });
				bool ended = done.WaitOne(Wait);
				conn.Close();
				Assert.True(ended, "empty repeating file never ended");
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
