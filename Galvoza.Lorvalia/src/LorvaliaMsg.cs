using System;
using System.IO;
using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
	/// <summary>
	/// A TPKT framed message on a media transport: 03, 00, the 16-bit big-endian length of the
	/// whole frame, then the content.
	/// </summary>
	internal class LorvaliaMsg : IMessage
	{
		public const int TPKT_HEADERLEN = 4;

		private uint m_nContentSize;
		private MemoryStream m_content;
		private bool m_fDisposed;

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

			if (nSize < TPKT_HEADERLEN)
				return false;

			if (arrBytes[nOffset] != 0x03 || arrBytes[nOffset + 1] != 0x00)
			{
				fRealign = true;
				return false;
			}
			return true;
		}

		public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
		{
			uint nLength = (uint)((arrBytes[nOffset + 2] << 8) | arrBytes[nOffset + 3]);
			m_nContentSize = nLength > TPKT_HEADERLEN ? nLength - TPKT_HEADERLEN : 0;

			nHeaderSize = TPKT_HEADERLEN;
			nContentSize = m_nContentSize;
		}

		public byte[] Serialise(bool fContent)
		{
			int nLength = (fContent && m_content != null) ? (int)m_content.Length : 0;
			byte[] abMsg = new byte[TPKT_HEADERLEN + nLength];

			abMsg[0] = 0x03;
			abMsg[1] = 0x00;
			abMsg[2] = (byte)((TPKT_HEADERLEN + nLength) >> 8);
			abMsg[3] = (byte)(TPKT_HEADERLEN + nLength);
			if (nLength > 0)
			{
				Buffer.BlockCopy(m_content.ToArray(), 0, abMsg, TPKT_HEADERLEN, nLength);
			}
			return abMsg;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			GC.SuppressFinalize(this);

			lock (this)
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
