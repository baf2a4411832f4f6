using System;
using System.IO;
using Galvoza.Core.Messaging;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media.RTP;

namespace Galvoza.Core.Media.MpegPS
{
	internal class PSPackMessage :  IMessage, IDisposable 
	{
		private const int MIN_HEADER_LEN = 4;
		private const int RTP_HEADER_LEN = 12;
		private const int MAX_PK_HEADER_LEN = 27;
		private const int FIXED_PK_HEADER_LEN = 14;
		private static readonly byte[] PACK_SC_BYTES = {0x00,0x00,0x01, 0xBA};
		private static readonly byte[] SYS_SC_BYTES = {0x00,0x00,0x01, 0xBB};

		private MemoryStream m_abContent;
		private bool m_fDisposed;
		private PSPack m_packMsg;
		private uint m_ContentLength;
		private RTPDataHeader m_rtpHeader;
		private bool m_fRTPHeader;
		private int m_nCustomHeaderLen;

		internal PSPackMessage()
		{
		}

		internal PSPackMessage(bool fRTPHeader, int nCustomLen)
		{
			m_fRTPHeader = fRTPHeader;
			m_nCustomHeaderLen = nCustomLen;
		}

		#region IMessage Members

		public object SyncRoot
		{
			get { return this;}
		}
		
		public PSPack PackHeader
		{
			get { return m_packMsg; }
		}

		public RTPDataHeader RTPDataHeader
		{
			get { return m_rtpHeader; }
			set { m_rtpHeader = value; }
		}
	

		public byte[] Serialise(bool fContent)
		{
			return null;
		}

		public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
		{
			using (MemoryStream msHeader = new MemoryStream(arrBytes,(int)nOffset,(int)nSize))
			{
				if (m_fRTPHeader) m_rtpHeader = new RTPDataHeader(msHeader);
				// At the start of the pack header we may have bytes dumped by a previous packet -- so we skip.
				if (m_nCustomHeaderLen > 0) msHeader.Position+= m_nCustomHeaderLen;
				m_packMsg = new PSPack(msHeader);
				nHeaderSize = (uint)msHeader.Position;	// Number of bytes read from buffer to create header.
				// We do not have content. nHeaderSize should equal nSize
				
				nContentSize = m_ContentLength = 0;
			}
		}

		public MemoryStream Content
		{
			get { return m_abContent;  }
			set { m_abContent = value; }
		}

		public uint ContentSize
		{
			get { return m_ContentLength; }
			set { m_ContentLength = value; }
		}

		public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign)
		{
			fRealign = false;

			// Pack headers MUST be large enough to account for boundary markers.
			if (nSize < MIN_HEADER_LEN)
				return false;

			if (m_fRTPHeader)
			{
				if (nSize < MIN_HEADER_LEN + RTP_HEADER_LEN)
					return false;

				nOffset+= RTP_HEADER_LEN;
				nSize-= RTP_HEADER_LEN;
			}


			int nSeekOffset = (int)(nOffset + nSize - MIN_HEADER_LEN + 1);
			int nTempOffset = nOffset;

			while(nTempOffset < nSeekOffset)
			{
				// START CODE - 0x000001BA for PACK HEADER
				if (arrBytes[nTempOffset]   == PACK_SC_BYTES[0] &&
					arrBytes[nTempOffset+1] == PACK_SC_BYTES[1] &&
					arrBytes[nTempOffset+2] == PACK_SC_BYTES[2] &&
					arrBytes[nTempOffset+3] == PACK_SC_BYTES[3])
				{
					if (nSize < MAX_PK_HEADER_LEN)
						return false;  // We need the System Header start code 0xbb to realign / not at 16 byte boundarie

					// Determine the offset for the next START CODE - 0x000001BB for SYSTEM HEADER
					int nPackStuffingLength = arrBytes[nTempOffset+FIXED_PK_HEADER_LEN-1] & 0x07;	// Last 3 bits of 14 byte PACK header
					
					if (arrBytes[nTempOffset+FIXED_PK_HEADER_LEN+nPackStuffingLength+3] == SYS_SC_BYTES[3])
					{
						ushort nHeaderLength;
						Sys.NetBytesToHost(arrBytes, nTempOffset+FIXED_PK_HEADER_LEN+nPackStuffingLength+4, out nHeaderLength);

						if (nSize < (FIXED_PK_HEADER_LEN+nPackStuffingLength+nHeaderLength+6))
							return false;
					}

	
					m_nCustomHeaderLen = nTempOffset - nOffset;

					return true;

				}

				nTempOffset++;
				nSize--;
			}

			return false;
		}

		protected void InternalDispose(bool fDisposing)
		{
			lock(SyncRoot)
			{
				if (!m_fDisposed)
				{
					if (fDisposing)
					{
						if (m_abContent != null)
						{
							m_abContent.Close();
							m_abContent = null;
						}

					}
					m_fDisposed = true;
				}
			}		
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// IDisposable implementation
		/// Call Dispose to free resources
		/// </summary>
		public void Dispose()
		{
			//Use SupressFinalize in case a subclass
			//of this type implements a finalizer.
			GC.SuppressFinalize(this);
			
			InternalDispose(true);
		}
		
		/// <summary>
		/// Finalizer to free unmanaged resources
		/// </summary>
		~PSPackMessage()
		{
			InternalDispose(false);
		}

		#endregion
	}
}
