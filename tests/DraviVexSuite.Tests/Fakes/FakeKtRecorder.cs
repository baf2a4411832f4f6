// Test helper: stands in for a recorder speaking KT on TCP (frame: FF FF, u16 type, u32 length, big-endian, then
// content): answers each request through fnReply and records it; with the KT framing and time helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DraviVexSuite.Tests.Fakes
{
	public sealed class FakeKtRecorder : IDisposable
	{
		public readonly FakeTcpDevice Device;
		private readonly List<KeyValuePair<int, byte[]>> m_requests = new List<KeyValuePair<int, byte[]>>();

		public FakeKtRecorder(Func<int, byte[], byte[]> fnReply)
		{
			Device = new FakeTcpDevice(ab =>
			{
				if (ab.Length < 8)
					return (0, null);
				int nLen = (ab[4] << 24) | (ab[5] << 16) | (ab[6] << 8) | ab[7];
				if (ab.Length < 8 + nLen)
					return (0, null);
				int nType = (ab[2] << 8) | ab[3];
				byte[] abContent = new byte[nLen];
				Array.Copy(ab, 8, abContent, 0, nLen);
				lock (m_requests)
					m_requests.Add(new KeyValuePair<int, byte[]>(nType, abContent));
				return (8 + nLen, fnReply(nType, abContent));
			});
		}

		public int Count(int nType)
		{
			lock (m_requests)
				return m_requests.FindAll(kv => kv.Key == nType).Count;
		}

		/// <summary>Content of the n-th (0-based) request of a type, waiting up to 5 s; null if none.</summary>
		public byte[] Request(int nType, int n = 0)
		{
			for (int i = 0; i < 250; i++)
			{
				lock (m_requests)
				{
					List<byte[]> found = m_requests.FindAll(kv => kv.Key == nType).ConvertAll(kv => kv.Value);
					if (found.Count > n)
						return found[n];
				}
				Thread.Sleep(20);
			}
			return null;
		}

		public void Dispose()
		{
			Device.Dispose();
		}

		/// <summary>KT times count seconds from this epoch.</summary>
		public static readonly DateTime KtEpoch = new DateTime(1960, 1, 1);

		public static byte[] Frame(int nType, params byte[] abContent)
		{
			byte[] ab = new byte[8 + abContent.Length];
			ab[0] = ab[1] = 0xFF;
			ab[2] = (byte)(nType >> 8);
			ab[3] = (byte)nType;
			ab[4] = (byte)(abContent.Length >> 24);
			ab[5] = (byte)(abContent.Length >> 16);
			ab[6] = (byte)(abContent.Length >> 8);
			ab[7] = (byte)abContent.Length;
			Array.Copy(abContent, 0, ab, 8, abContent.Length);
			return ab;
		}

		public static byte[] Concat(params byte[][] parts)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] p in parts)
				ms.Write(p, 0, p.Length);
			return ms.ToArray();
		}

		public static byte[] Be32(long n)
		{
			return new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n };
		}

		public static byte[] KtTime(DateTime dt)
		{
			return Be32((long)(dt - KtEpoch).TotalSeconds);
		}
	}
}
