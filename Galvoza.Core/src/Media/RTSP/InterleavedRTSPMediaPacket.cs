using System;
using System.IO;
using Galvoza.Core.Messaging;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Media interleaved on the RTSP connection (RFC 2326 10.12): '$', the one byte channel id,
	/// the 16-bit big-endian length, then that many bytes of RTP or RTCP data.
	/// </summary>
	internal class InterleavedRTSPMediaPacket : IMessage, IDisposable
	{
		public const byte MAGIC = 0x24;		// '$'
		public const int HEADER_LEN = 4;

		private bool m_fDisposed;
		private uint m_nChannelID;
		private uint m_nContentSize;
		private MemoryStream m_content;

		public InterleavedRTSPMediaPacket()
		{
		}

		/// <summary>
		/// The interleaved channel the data came on.
		/// </summary>
		public uint ChannelID
		{
			get { return m_nChannelID; }
		}

		#region IMessage Members

		public MemoryStream Content
		{
			get { return m_content; }
			set { m_content = value; }
		}

		public uint ContentSize
		{
			get { return m_nContentSize; }
			set { m_nContentSize = value; }
		}

		public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign)
		{
			fRealign = false;

			if (nSize < HEADER_LEN)
				return false;

			if (arrBytes[nOffset] != MAGIC)
			{
				fRealign = true;
				return false;
			}
			return true;
		}

		public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
		{
			m_nChannelID = arrBytes[nOffset + 1];
			m_nContentSize = (uint)((arrBytes[nOffset + 2] << 8) | arrBytes[nOffset + 3]);

			nHeaderSize = HEADER_LEN;
			nContentSize = m_nContentSize;
		}

		public byte[] Serialise(bool fContent)
		{
			int nLength = (fContent && m_content != null) ? (int)m_content.Length : 0;
			byte[] abMsg = new byte[HEADER_LEN + nLength];

			abMsg[0] = MAGIC;
			abMsg[1] = (byte)m_nChannelID;
			abMsg[2] = (byte)(nLength >> 8);
			abMsg[3] = (byte)nLength;
			if (nLength > 0)
			{
				Buffer.BlockCopy(m_content.ToArray(), 0, abMsg, HEADER_LEN, nLength);
			}
			return abMsg;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			GC.SuppressFinalize(this);

			lock(this)
			{
				if (!m_fDisposed)
				{
					if (m_content != null)
					{
						m_content.Close();
						m_content = null;
					}
					m_fDisposed = true;
				}
			}
		}

		#endregion
	}
}
