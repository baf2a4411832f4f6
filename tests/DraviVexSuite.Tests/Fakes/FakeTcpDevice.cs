// Test helper: stands in for a recorder or camera speaking a binary protocol over TCP on 127.0.0.1
// (picked port): replies through a test callback or a prefix -> reply script; records the bytes received.
using System;
using System.IO;
using System.Net.Sockets;

namespace DraviVexSuite.Tests.Fakes
{
	public sealed class FakeTcpDevice : FakeServer
	{
		private readonly Func<byte[], (int consumed, byte[] reply)> m_fnRespond;
		private readonly MemoryStream m_received = new MemoryStream();

		/// <summary>Bytes sent to each client as soon as it connects (null = none).</summary>
		public byte[] Greeting;

		/// <summary>
		/// fnRespond gets a connection's bytes not consumed yet and returns how many it consumed
		/// (0 = wait for more) and a reply to send (null = none); it is called again while it consumes.
		/// </summary>
		public FakeTcpDevice(Func<byte[], (int consumed, byte[] reply)> fnRespond)
		{
			m_fnRespond = fnRespond;
		}

		/// <summary>
		/// Script: bytes that start with a prefix are consumed (all received so far) and answered with its
		/// reply (null = none); bytes that no prefix can match any more are consumed unanswered.
		/// </summary>
		public FakeTcpDevice(params (byte[] prefix, byte[] reply)[] script) : this(ab => Match(script, ab))
		{
		}

		private static (int consumed, byte[] reply) Match((byte[] prefix, byte[] reply)[] script, byte[] ab)
		{
			bool fMaybe = false;
			foreach ((byte[] prefix, byte[] reply) step in script)
			{
				int n = 0;
				while (n < step.prefix.Length && n < ab.Length && ab[n] == step.prefix[n])
				{
					n++;
				}
				if (n == step.prefix.Length)
					return (ab.Length, step.reply);
				fMaybe |= n == ab.Length;
			}
			return (fMaybe ? 0 : ab.Length, null);
		}

		/// <summary>All bytes received so far, over all connections, in arrival order.</summary>
		public byte[] Received { get { lock (m_received) { return m_received.ToArray(); } } }

		/// <summary>Waits up to nTimeoutMs until at least nCount bytes were received.</summary>
		public bool WaitReceived(int nCount, int nTimeoutMs = 5000)
		{
			DateTime dtEnd = DateTime.Now.AddMilliseconds(nTimeoutMs);
			while (Received.Length < nCount && DateTime.Now < dtEnd)
			{
				System.Threading.Thread.Sleep(20);
			}
			return Received.Length >= nCount;
		}

		protected override void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			if (Greeting != null)
				stream.Write(Greeting, 0, Greeting.Length);
			byte[] abBuf = new byte[65536];
			byte[] abPending = new byte[0];
			int nRead;
			while (!m_fStopped && (nRead = stream.Read(abBuf, 0, abBuf.Length)) > 0)
			{
				lock (m_received)
				{
					m_received.Write(abBuf, 0, nRead);
				}
				int nOld = abPending.Length;
				Array.Resize(ref abPending, nOld + nRead);
				Array.Copy(abBuf, 0, abPending, nOld, nRead);
				while (abPending.Length > 0)
				{
					(int consumed, byte[] reply) = m_fnRespond(abPending);
					if (reply != null)
						stream.Write(reply, 0, reply.Length);
					if (consumed <= 0)
						break;
					byte[] abRest = new byte[Math.Max(abPending.Length - consumed, 0)];
					Array.Copy(abPending, abPending.Length - abRest.Length, abRest, 0, abRest.Length);
					abPending = abRest;
				}
			}
		}
	}
}
