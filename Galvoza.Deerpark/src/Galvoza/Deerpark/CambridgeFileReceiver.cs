/*
 * Splits raw file data from the FileConn base into media units and forwards each unit with
 * SendToHandler. The encoder format chosen at construction sets the splitting rule. MPEG2 data is
 * cut into 188-byte packets that must begin with 0x47. MJPEG data is cut into PDUs whose 12-byte
 * header gives the total length. G711 chunks are passed through whole. Partial packets, the
 * expected length and the parse state live in fields between ProcessData calls, so the chunks of
 * one file must arrive in order. The configured data offset is skipped only on the first call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;

namespace Galvoza.Deerpark
{
	class CambridgeFileReceiver : FileConn
	{
		protected const int MPTS_PKTLEN = 188;
		protected const int MJPEG_HEADER_LEN = 12;
		protected const int MJPEG_BUF_LEN = 5 * 1024;

		protected EncoderFormat	m_encFormat;
		protected byte[] m_pkt;
		/// <summary>
		/// Number of bytes already held in m_pkt for the packet or PDU being assembled. It is
		/// carried over from one ProcessData call to the next.
		/// </summary>
		protected int m_pktOffset;

		// MJPEG Related
		protected bool m_fInitial = true;
		/// <summary>
		/// Bytes the current MJPEG unit needs. In the HEADER state this is the header length; in
		/// the CONTENT state it is the PDU length taken from the header.
		/// </summary>
		protected int m_nLength = MJPEG_HEADER_LEN;
		protected ParseState m_nParseState;

		protected int	m_nDataOffset;

		public CambridgeFileReceiver(string filePath, EncoderFormat encFormat, int nDataOffset) : base(filePath)
		{
			m_encFormat		= encFormat;

			switch(m_encFormat)
			{
				case EncoderFormat.MPEG2:
					m_pkt = new byte[MPTS_PKTLEN];
					break;

				case EncoderFormat.MJPEG:
					m_pkt = new byte[MJPEG_BUF_LEN];
					break;

                // This constructor maps NONE to G711, so such data is passed through unparsed and
                // no packet buffer is allocated.
                case EncoderFormat.NONE:
                    m_encFormat = EncoderFormat.G711;
                    break;
			}

			m_nDataOffset = nDataOffset;
		}

		/// <summary>
		/// This constructor keeps NONE unchanged, so the first ProcessData call throws IOException.
		/// G711 allocates no buffer, because that path sends fileData directly.
		/// </summary>
		public CambridgeFileReceiver(int rxBufLen, string filePath, EncoderFormat encFormat, int nDataOffset) : base(filePath, rxBufLen)
		{
			m_encFormat		= encFormat;

			switch(m_encFormat)
			{
				case EncoderFormat.MPEG2:
					m_pkt = new byte[MPTS_PKTLEN];
					break;

				case EncoderFormat.MJPEG:
					m_pkt = new byte[MJPEG_BUF_LEN];
					break;
			}

			m_nDataOffset = nDataOffset;
		}

		protected override void ProcessData(byte[] fileData, int count, DateTime utcTimestamp, object remoteObject)
		{
			MemoryStream	fileStream	= null;			
			int				readCount	= 0;

			// G711 never reads through a stream, so no MemoryStream is created for it and the null
			// checks below cover that case.
			if(m_encFormat != EncoderFormat.G711)
			{
				fileStream = new MemoryStream(fileData, 0, count, false);
			}

			try
			{
				// Do Initial Processing
				if(m_fInitial)
				{
					m_fInitial = false;

					if(m_encFormat == EncoderFormat.NONE)
					{
						throw new System.IO.IOException("The file format is incompatible");
					}

					if(fileStream != null)
					{
						fileStream.Seek(m_nDataOffset, SeekOrigin.Begin);
					}
					// On the first call, counting the skipped bytes as read keeps the MJPEG
					// readCount equal to the stream position. Later calls start both at 0.
					readCount = m_nDataOffset;
				}

				// Main Loop
				if(m_encFormat == EncoderFormat.MPEG2)
				{
					// Each read asks only for the bytes still missing from the current 188-byte
					// packet. A short read at the end of the chunk leaves the rest of the packet
					// for the next call.
					while(fileStream.Position < count)
					{
						int len = fileStream.Read(m_pkt, m_pktOffset, (MPTS_PKTLEN - m_pktOffset));

						// A packet is complete when it starts with 0x47 and the read filled it.
						// After sending, a fresh buffer is allocated instead of reusing the one
						// just handed to the handler.
						if(m_pkt[0] == 0x47 && len == (MPTS_PKTLEN - m_pktOffset))
						{
							SendToHandler(m_pkt, utcTimestamp, remoteObject);
							m_pkt = new byte[MPTS_PKTLEN];
							m_pktOffset = 0;
						}
						else if(m_pkt[0] == 0x47 && m_pktOffset == 0)
						{
							// This packet started in sync but was cut short by the end of the
							// chunk. Its bytes are kept and completed on the next call.
							m_pktOffset += len;
						}
						else
						{
							// Out of sync
							int avail = m_pktOffset + len;
							// The search for the next 0x47 starts after index 0, and that byte is
							// moved to the front. Example: avail 188 with 0x47 at index 5 copies
							// 183 bytes down and sets the offset to 183, so the next read asks for
							// 5. If no 0x47 is found, the held bytes are dropped.
							m_pktOffset = 0;

							// Sync the packet again
							for(int i = 1; i < avail; i++)
							{
								if(m_pkt[i] == 0x47)
								{
									Array.Copy(m_pkt, i, m_pkt, 0, avail - i);
									m_pktOffset = avail - i;
									break;
								}
							}
						}
					}
				}
				else if(m_encFormat == EncoderFormat.MJPEG)
				{
					while(readCount < count)
					{
						// The read is capped at m_nLength, so it never runs past the current
						// header or PDU.
						int readLen = fileStream.Read(m_pkt, m_pktOffset, m_nLength - m_pktOffset);

						if(readLen <= 0)
						{
							break;
						}

						m_pktOffset += readLen;
						readCount += readLen;
						
						if(m_pktOffset == m_nLength)
						{
							switch(m_nParseState)
							{
								case ParseState.HEADER:
									MJpegScanHeader scanHeader;
									scanHeader = new MJpegScanHeader();
									// BitConverter decodes the header fields in the machine's byte
									// order, at offsets 0, 2, 4, 6 and 8.
									scanHeader.nSOS = BitConverter.ToUInt16(m_pkt, 0);
									scanHeader.nPduLen = BitConverter.ToUInt16(m_pkt, 2);
									scanHeader.nHeaderLen = BitConverter.ToUInt16(m_pkt, 4);
									scanHeader.nSequence = BitConverter.ToUInt16(m_pkt, 6);
									scanHeader.nTimestamp = BitConverter.ToUInt32(m_pkt, 8);

									// A first field other than 0xFFFD resets to header parsing and
									// abandons the rest of this chunk, not just the current unit.
									if(scanHeader.nSOS != 0xFFFD)
									{
										m_pktOffset = 0;
										m_nLength = MJPEG_HEADER_LEN;
										return;
									}

									// Parse the MJPEG Header
									m_pktOffset	= MJPEG_HEADER_LEN;
									// The header bytes stay at the front of the buffer, and
									// nPduLen counts them. For nPduLen 1000, reads ask for 988
									// more bytes, and then 1000 bytes including the header are
									// sent.
									m_nLength = scanHeader.nPduLen;
									m_nParseState = ParseState.CONTENT;

									// A PDU longer than the 5120-byte buffer throws, even though
									// the state has already moved to CONTENT.
									if(m_nLength > MJPEG_BUF_LEN)
									{
										throw new System.InvalidOperationException("Buffer not big enough");
									}
									break;

								case ParseState.CONTENT:
									// Only the first m_nLength bytes of the buffer are sent. The
									// same buffer is then refilled from offset 0 with the next
									// header.
									SendToHandler(m_pkt, m_nLength, utcTimestamp, remoteObject);
									m_pktOffset = 0;
									m_nLength = MJPEG_HEADER_LEN;
									m_nParseState = ParseState.HEADER;
									break;
							}
						}
					}
				}
				else if(m_encFormat == EncoderFormat.G711)
				{
					// The whole chunk goes out as it arrived, without using the data offset.
					SendToHandler(fileData, count, utcTimestamp, remoteObject);
				}
			}
			finally
			{
				if(fileStream != null)
				{
					fileStream.Close();
				}
			}
		}
	}
}
