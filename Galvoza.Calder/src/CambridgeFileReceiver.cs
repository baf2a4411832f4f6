/*
 * Turns a recorded media file, handed over chunk by chunk to the ProcessData override of FileConn,
 * into media units for SendToHandler. The first chunk starts with key=value text lines that set
 * the encoder format and the byte offset where media data begins. MPEG-2 data is cut into 188-byte
 * transport packets that start with the sync byte 0x47. MJPEG data is read as a 12-byte scan
 * header followed by the rest of its PDU. G711 chunks are forwarded unchanged. Buffer, offset and
 * parse state persist between calls, so a unit split across two chunks is completed by the next
 * call.
 */
namespace Galvoza.Calder
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Text;
	using Galvoza.Core.DataConn;

	internal class CambridgeFileReceiver : FileConn
	{
		private EncoderFormat m_encFormat;

		/* MPEG-2 state variables */
		private const int MPTS_PKTLEN = 188;		// mpeg-2 TS packet size
		private byte[] m_pkt;
		/// <summary>
		/// Count of bytes already held in m_pkt for the unit currently being assembled.
		/// </summary>
		private int m_pktOffset;

		/* MJPEG state variables */
		private const int MJPEG_HEADER_LEN = 12;
		private const int MJPEG_BUF_LEN = 5120;

		private enum ParseState { HEADER = 0, CONTENT };
		private ParseState m_nParseState;
		private bool	m_first = true;
		private int		m_nDataOffset;
		/// <summary>
		/// Number of bytes m_pkt must hold before the current MJPEG unit is complete: the header
		/// length in HEADER state, the PDU length in CONTENT state.
		/// </summary>
		private int		m_nLength = MJPEG_HEADER_LEN;

		public CambridgeFileReceiver(string filePath) : base(filePath)
		{
		}

		public CambridgeFileReceiver(int rxBufLen, string filePath) : base(filePath, rxBufLen)
		{
		}

		protected void ExtractFileHeaderInfo(MemoryStream stream)
		{
			string[] equalVal = null;
			string recLine = null;
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			// Splitting an empty line gives a single empty key, which ends the loop, so the text
			// header ends at the first blank line or at the end of the stream.
			do 
			{
				recLine = reader.ReadLine();
				if(recLine != null)
					equalVal = recLine.Split('=');
			
				if(equalVal != null)
				{
					switch (equalVal[0])
					{
						case "vpenc":
							switch (equalVal[1])
							{
								case "mpeg":
									m_encFormat = EncoderFormat.MPEG2;
									m_pkt = new byte[MPTS_PKTLEN];
									break;
								case "mjpeg":
									m_encFormat = EncoderFormat.MJPEG;
									m_pkt = new byte[MJPEG_BUF_LEN];
									break;
								default:
									break;
							}
							break;
						case "data_offset":
							m_nDataOffset = Convert.ToInt32(equalVal[1], 10);
							break;
						default:
							break;
					}
				}
			} while(recLine != null && (equalVal != null && equalVal[0] != ""));
		}

		protected override void ProcessData(byte[] fileData, int count, DateTime utcTimestamp, object remoteObject)
		{
			MemoryStream stream = null;
			int nBytesRead = 0;

			if (m_encFormat != EncoderFormat.G711) 
			{
				stream = new MemoryStream(fileData, 0, count, false);
			}

			try
			{
				if(m_first)
				{
					m_first = false;
					ExtractFileHeaderInfo(stream);

					if (m_encFormat == EncoderFormat.NONE)
					{
						throw new IOException("The file format is incompatible");
					}

					// Skip to the start of the media data
					if (stream != null)
					{
						// An absolute seek, so bytes the StreamReader read ahead into its buffer
						// do not shift where media data starts.
						stream.Seek(m_nDataOffset, SeekOrigin.Begin);
					}
					nBytesRead = m_nDataOffset;
				}
			
				if(m_encFormat == EncoderFormat.MPEG2)
				{									
					while(stream.Position < count)
					{
						int nCount = stream.Read(m_pkt, m_pktOffset, MPTS_PKTLEN - m_pktOffset);

						// A packet is done when it starts with 0x47 and this read filled the
						// remaining space, e.g. offset 100 plus 88 bytes read gives 188.
						if(((m_pkt[0] == 0x47) && (nCount == MPTS_PKTLEN - m_pktOffset)) == true)
						{						
							SendToHandler(m_pkt, utcTimestamp, remoteObject);
							m_pkt = new byte [MPTS_PKTLEN];		
							m_pktOffset = 0;							
						}
						else if(((m_pkt[0] == 0x47) && (m_pktOffset == 0)) == true)
						{
							// A packet whose start is correct but which the chunk ran out before
							// finishing is kept, and the next call completes it.
							m_pktOffset += nCount;
						}
						else
						{
							// Resynchronise: find the next 0x47 after index 0 and move it to the
							// front. With 188 bytes available and 0x47 at index 5, 183 bytes move
							// and the offset becomes 183.
							int avail = m_pktOffset + nCount;
							m_pktOffset = 0;
							for(int i = 1 ; i < avail ; i++)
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
				else if (m_encFormat == EncoderFormat.MJPEG)
				{
					while(nBytesRead < count)
					{
						// Reads at most the bytes still missing, so m_pkt fills exactly to the
						// header length or to the PDU length.
						int nCount = stream.Read(m_pkt, m_pktOffset, m_nLength - m_pktOffset);
						if (nCount <= 0)
						{
							break;
						}

						m_pktOffset += nCount;
						nBytesRead += nCount;

						if (m_pktOffset == m_nLength)
						{
							switch (m_nParseState)
							{
								case ParseState.HEADER:
									MJpegScanHeader scanHdr;
									scanHdr = new MJpegScanHeader();
									// Header fields are decoded in the machine's byte order.
									scanHdr.nSOS = BitConverter.ToUInt16(m_pkt,0);
									scanHdr.nPduLen = BitConverter.ToUInt16(m_pkt,2);
									scanHdr.nHeaderLen = BitConverter.ToUInt16(m_pkt,4);
									scanHdr.nSequence = BitConverter.ToUInt16(m_pkt,6);
									scanHdr.nTimestamp = BitConverter.ToUInt32(m_pkt,8);

									// On a wrong marker, parsing resets to expect a header and
									// returns, so the rest of this chunk is not read.
									if (scanHdr.nSOS != 0xFFFD)
									{
										m_pktOffset = 0;
										m_nLength = MJPEG_HEADER_LEN;
										return;
									}

									m_pktOffset = MJPEG_HEADER_LEN;
									// The PDU length includes the 12 header bytes already held,
									// e.g. 1000 means 988 more bytes.
									m_nLength = scanHdr.nPduLen;
									m_nParseState = ParseState.CONTENT;
									if (m_nLength > MJPEG_BUF_LEN)
									{
										throw new InvalidOperationException("Buffer not big enough");
									}
									break;

								case ParseState.CONTENT:
									// Sends the header together with the payload.
									SendToHandler(m_pkt, m_nLength, utcTimestamp, remoteObject);
									m_pktOffset = 0;
									m_nLength = MJPEG_HEADER_LEN;
									m_nParseState = ParseState.HEADER;										
									break;

								default:
									break;
							}
						}
					}
				}
				else if(m_encFormat == EncoderFormat.G711)
				{
					SendToHandler(fileData, count, utcTimestamp, remoteObject);
				}
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}
	}
}
