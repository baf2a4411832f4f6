/*
 * Parses one program stream message. FindMessageHeader looks at the leading bytes, decides whether
 * a pack header or a PES packet starts there, and creates the matching inner message; every other
 * IMessage member delegates to that inner message. Once chosen, the type stays fixed for the
 * object's life, so later calls go straight to the inner parser. m_progMessage is null until that
 * first decision, so the delegating members need FindMessageHeader to have succeeded in choosing a
 * type first.
 */
using System;
using System.IO;
using Galvoza.Core.Messaging;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.MpegPS
{
	internal class PSMessage :  IMessage, IDisposable 
	{
		private const int MIN_HEADER_LEN = 4;
		private const int RTP_HEADER_LENGTH = 12;
		/// <summary>
		/// The three-byte start code prefix; the fourth byte tells a pack header from a PES packet.
		/// </summary>
		private static readonly byte[] SC_BYTES = {0,0,1};
		private const byte PACK_START_CODE = 0xBA;
		private const byte SYS_START_CODE = 0xBB;

		private readonly int m_nCustomHeaderLen;

		private bool m_fDisposed;
		private PSMsgType m_msgType;
		private IMessage m_progMessage;
		private bool m_fRTPHeader;

		public PSMessage()
		{
		}

		public PSMessage(bool fRTPHeader)
		{
			m_fRTPHeader = fRTPHeader;
			m_nCustomHeaderLen = 0;
		}

		public PSMessage(bool fRTPHeader, int nCustomHeaderLen)
		{
			m_fRTPHeader = fRTPHeader;
			m_nCustomHeaderLen = nCustomHeaderLen;
		}

		public IMessage PSPacket
		{
			get { return m_progMessage; }
		}

		public PSMsgType PSMessageType
		{
			get { return m_msgType; }
		}

		#region IMessage Members

		public object SyncRoot
		{
			get { return this;}
		}

		public byte[] Serialise(bool fContent)
		{
			return m_progMessage.Serialise(fContent);
		}

		public void ReadHeader(byte[] arrBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
		{
			m_progMessage.ReadHeader(arrBytes, nOffset, nSize, ref nHeaderSize, ref nContentSize, ref abBoundary);
		}

		public MemoryStream Content
		{
			get { return m_progMessage.Content; }
			set { m_progMessage.Content = value; }
		}

		public uint ContentSize
		{
			get { return m_progMessage.ContentSize; }
			set { m_progMessage.ContentSize = value; }
		}

		/// <summary>
		/// Example: 00 00 01 BA makes a pack header parser and 00 00 01 E0 a PES parser. Without a
		/// start code, and with RTP headers enabled, at least 16 bytes are needed and the first
		/// must be 0x80; otherwise fRealign asks the caller to shift.
		/// </summary>
		public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nSize, byte[] abBoundary, out bool fRealign)
		{
			fRealign = false;

			if (m_msgType == PSMsgType.PGST_UNKNOWN)
			{
				if (nSize < MIN_HEADER_LEN)
					return false;
				
				if (arrBytes[nOffset] == SC_BYTES[0] && arrBytes[nOffset+1] == SC_BYTES[1] && arrBytes[nOffset+2] == SC_BYTES[2])
				{
					byte bHdrByte = arrBytes[nOffset+3];
					if (bHdrByte == PACK_START_CODE)
					{
						m_msgType = PSMsgType.PGST_PACK_HEADER;
						// The start code sits at the offset itself, so the pack parser is told
						// there is no RTP header to skip, even when m_fRTPHeader is set.
						m_progMessage = new PSPackMessage(false, m_nCustomHeaderLen);
					}
					else
					{
						LOG.DEBUG_SDK("Found PES");

						m_msgType = PSMsgType.PGST_PES_PACKET;
						m_progMessage = new PSPESMessage();
					}
				}
				else if (m_fRTPHeader)
				{
					// 4 start code bytes plus 12 RTP header bytes, 16 in all.
					if (nSize < MIN_HEADER_LEN+RTP_HEADER_LENGTH)
						return false;

					if (arrBytes[nOffset] != 0x80) //Header byte of Payload+RTP header for RTP V2
					{
						fRealign = true;
						return false;
					}
					
					LOG.DEBUG_SDK("Found PACK HEADER with RTP Header");
					m_msgType = PSMsgType.PGST_PACK_HEADER;
					m_progMessage = new PSPackMessage(m_fRTPHeader, m_nCustomHeaderLen);
				}
				else  
				{
					fRealign = true;
					return false;
				}
			}

			// fRealign is overwritten with the inner parser's own answer.
			return m_progMessage.FindMessageHeader(arrBytes, nOffset, nSize, abBoundary, out fRealign);
		}


		/// <summary>
		/// The m_fDisposed check makes a repeated Dispose a no-op; the finalizer path passes false
		/// and leaves the inner message alone.
		/// </summary>
		protected void InternalDispose(bool fDisposing)
		{
			lock(SyncRoot)
			{
				if (!m_fDisposed)
				{
					if (fDisposing)
					{
						if (m_progMessage != null)
						{
							m_progMessage.Dispose();
							m_progMessage = null;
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
		~PSMessage()
		{
			InternalDispose(false);
		}

		#endregion
	}
}
