/*
 * Turns a network feed of GE messages into media packets. OnTransportMessage reads wall-clock
 * stream times from header messages and appends chunk payloads to a carry-over buffer, which it
 * scans for MPEG program stream start codes. Pack and system headers are parsed and stepped over,
 * and PES packets of the chosen elementary stream (0xE0 for video, 0xC0 for audio) go to
 * SendPacket. SendPacket derives a 90 kHz timestamp and frame flags, using ComputeTimestamps to
 * fill in a missing DTS, and passes a MediaPacket to the source sink with the last stream time.
 * Bytes of an incomplete packet stay buffered until the next chunk arrives.
 */
using System;
using System.IO;
using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.Core.Media.MpegPS;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// As an ITransportUser it is called back by MessageTransport: CreateMessage supplies each
	/// empty message and OnTransportMessage receives each filled one.
	/// </summary>
	public class TALRELINMediaStream : ITransportUser
	{
		/// <summary>
		/// Start codes are compared with the first four bytes read big-endian, so the 00 00 01
		/// prefix is part of each value.
		/// </summary>
		const int PACK_START_CODE = 0x000001BA;
		const int SYS_START_CODE = 0x000001BB;
		const int MAX_PACK_HEADER_LEN = 21; // 14 + TSHeader Length

		/// <summary>
		/// Only stream ids 0xE0 and 0xC0 match here; other audio or video ids such as 0x000001C1
		/// fall to the default case and are stepped over one byte at a time.
		/// </summary>
		const int VIDEO_PES_PACKET = 0x000001E0;
		const int AUDIO_PES_PACKET = 0x000001C0;
		const int PROGRAM_STREAM_MAP = 0x000001BC;

		MessageTransport m_msgTransport=null;
		BladeBaseSource m_SrcSink=null;

		ProgStreamMap m_streamMap=null;

		PSPack m_currentPack;
		SysHeader m_sysHeader;

		bool m_fVideo;			// is video or audio stream
		bool m_fhasBFrames;
		/// <summary>
		/// 3600 ticks at 90 kHz is 40 ms; it only seeds m_nLastPTS before the first B-frame
		/// reordering.
		/// </summary>
		int  m_nFrameDuration90khz = 3600;
		PictureCodingType m_nLastFrameType;
		ulong m_nCurTimestamp;
		ulong m_nLastTimeStamp;
		/// <summary>
		/// -1 means no timestamp seen yet; ComputeTimestamps also treats a DTS of 0 as missing.
		/// </summary>
		long  m_nPacketPTS = -1;
		long  m_nPacketDTS = -1;
		long  m_nLastPTS = -1;
		/// <summary>
		/// Set when a new PTS arrives or an RTP end-of-frame is seen, so the next video packet is
		/// scanned for a picture header.
		/// </summary>
		bool  m_fIsStartOfFrame = true;
		/// <summary>
		/// Stays true until the first I-frame, so video packets before it are dropped.
		/// </summary>
		bool m_fInitial = true;
		bool m_fIsDisposed=false;

		MediaDescription m_desc;

		/// <summary>
		/// Holds unparsed stream bytes; the range from m_nPos up to m_nLen is still unconsumed.
		/// </summary>
		byte[] m_abDataBuffer=null;
		int m_nPos=0;
		int m_nLen=0;

		private object m_sycRoot = new object();
		private static readonly byte[] SC_BYTES  = { 0, 0, 1 };
		/// <summary>
		/// Wall-clock time from the most recent header message, sent with every media packet.
		/// </summary>
		DateTime  m_dtStreamTime;
		bool m_fRTPHeader=false;

		public object SyncRoot
		{
			get { return m_sycRoot; }
		}

		public bool IsDisposed
		{
			get { return m_fIsDisposed; }
		}

		public TALRELINMediaStream(IpConn netConn, bool fVideo, BladeBaseSource mediaSrc,bool fRTP)
		{
			m_fVideo = fVideo;
			m_SrcSink = mediaSrc;
			m_fRTPHeader = fRTP;
			// fRTP selects the live family, otherwise the record family; video is described as
			// MPEG-4 and audio as MPEG-2.
			if (fVideo)
				m_desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, 
					fRTP?MediaFamilyType.MFT_RENSAVAN_LIVE:MediaFamilyType.MFT_RENSAVAN_RECORD, ProfileType.PFL_NONE);
			else
				m_desc = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_MPEG2, 
					fRTP?MediaFamilyType.MFT_RENSAVAN_LIVE:MediaFamilyType.MFT_RENSAVAN_RECORD, ProfileType.PFL_NONE);

			// The transport is enabled at once, so messages can arrive as soon as the constructor
			// returns.
			m_msgTransport = new MessageTransport(netConn, this);
			m_msgTransport.IsEnabled = true;
		}
		
		#region ITransportObserver Members

		public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
		{
		}

		public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
		{
			GEMessage gemsg = msg as GEMessage;
			GEBaseMsg gemsg2 = gemsg.GEMsg as GEBaseMsg;
			WelbevelDateTime kaldtAbsTime=null;
			int offset=0;
			try
			{
				switch((GEMsgType)gemsg2.DataType)
				{
				case GEMsgType.GEST_FRAMEHEADER:
				{
					// 6 bytes are needed: a 4-byte seconds value and a 2-byte milliseconds value,
					// both in network byte order.
					if(gemsg2.Content.Length < 6)
						break;
					UInt32 streamTimeSec=0;
					UInt16 streamTimeMS=0;
					Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset,out streamTimeSec);
					Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset+4,out streamTimeMS);
					kaldtAbsTime = new WelbevelDateTime(streamTimeSec);
					m_dtStreamTime = kaldtAbsTime.ActualDateTime.AddMilliseconds(streamTimeMS);
					break;
				}
				case GEMsgType.GEST_FRAMEHEADERTWO:
				{
					if(gemsg2.Content.Length < 6)
						break;
					UInt32 streamTimeSec=0;
					UInt16 streamTimeMS=0;
					Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset,out streamTimeSec);
					Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset+4,out streamTimeMS);
					kaldtAbsTime = new WelbevelDateTime(streamTimeSec);
					m_dtStreamTime = kaldtAbsTime.ActualDateTime.AddMilliseconds(streamTimeMS);
					break;
				}
				case GEMsgType.GEST_ENDOFCHUNK:
					gemsg2.Dispose();
					break;
				case GEMsgType.GEST_UNKNOWN:
				case GEMsgType.GEST_STARTOFCHUNK:
				{
					GEChunkHeader header = new GEChunkHeader(gemsg2.Content.GetBuffer(), msgTransport.ContentOffset,(int) gemsg2.Content.Length);
					kaldtAbsTime = new WelbevelDateTime(header.TimeSeconds);
					m_dtStreamTime = kaldtAbsTime.ActualDateTime.AddMilliseconds(header.TimeMS);
					gemsg2.Dispose();
					break;
				}
				case GEMsgType.GEST_CHUNKDATA:
				case GEMsgType.GEST_CHUNKDATATWO:
				case GEMsgType.GEST_CHUNKDATATHREE:
				case GEMsgType.GEST_CHUNKDATAFOUR:
				{
					// These two variants prefix the stream data with a time header of 512 or 52
					// bytes; offset skips it, and a shorter message leaves the buffer untouched.
					if((GEMsgType)gemsg2.DataType==GEMsgType.GEST_CHUNKDATATWO)
					{
						if(gemsg2.Content.Length < 512)
							break;
						UInt32 streamTimeSec=0;
						UInt16 streamTimeMS=0;
						Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset,out streamTimeSec);
						Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset+4,out streamTimeMS);
						kaldtAbsTime = new WelbevelDateTime(streamTimeSec);
						m_dtStreamTime = kaldtAbsTime.ActualDateTime.AddMilliseconds(streamTimeMS);
						offset = 512;
					}
					else if((GEMsgType)gemsg2.DataType==GEMsgType.GEST_CHUNKDATATHREE)
					{
						if(gemsg2.Content.Length < 52)
							break;
						UInt32 streamTimeSec=0;
						UInt16 streamTimeMS=0;
						Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset,out streamTimeSec);
						Sys.NetBytesToHost(msgTransport.ContentData,msgTransport.ContentOffset+4,out streamTimeMS);
						kaldtAbsTime = new WelbevelDateTime(streamTimeSec);
						m_dtStreamTime = kaldtAbsTime.ActualDateTime.AddMilliseconds(streamTimeMS);
						offset = 52;
					}
					// Leftover bytes go first, then the new payload. Example: m_nLen 100, m_nPos
					// 90 and a 200-byte chunk with offset 52 give 10 + 148 = 158 bytes, m_nPos 0.
					if(m_abDataBuffer!=null)
					{
						int pos=m_nLen-m_nPos;
						byte[] data=new byte[pos+((int)gemsg2.Content.Length-offset)];
						Array.Copy(m_abDataBuffer,m_nPos,data,0,pos);
						Array.Copy(msgTransport.ContentData,msgTransport.ContentOffset+offset,data,pos,(int)gemsg2.Content.Length-offset);
						m_abDataBuffer = data;
						m_nPos=0;
						m_nLen=(int)(pos+gemsg2.Content.Length-offset);
					} 
					else
					{
						// With no leftover the payload array is used as is, starting past the time
						// header.
						m_abDataBuffer=gemsg2.Content.ToArray();
						m_nPos=offset;
						m_nLen=m_abDataBuffer.Length;
					}
					while(m_nLen-m_nPos>0)
					{
						int rem = m_nLen-m_nPos;
						// A start code plus a 16-bit length needs 6 bytes; returning keeps the
						// remainder for the next chunk.
						if(rem<6)
							return;
						
						int packid=0;

						Sys.NetBytesToHost(m_abDataBuffer,m_nPos,out packid);

						switch(packid)
						{
						case PACK_START_CODE:
						{
							// Waits until a full pack header could be present before PSPack parses
							// it.
							if(rem<MAX_PACK_HEADER_LEN)
								return;
							using (MemoryStream pack = new MemoryStream(m_abDataBuffer, m_nPos, rem))
							{
								m_currentPack = new PSPack(pack);
								m_nPos += (int)pack.Position;
							}
							break;
						}
						case SYS_START_CODE:
						{
							UInt16 sysHeaderLen = 0;

							Sys.NetBytesToHost(m_abDataBuffer, m_nPos+4, out sysHeaderLen);

							// The 16-bit length counts bytes after the 6-byte prefix. Example:
							// length 1000 needs rem of at least 1006.
							if (rem - 6 < sysHeaderLen)
								return;
							using(MemoryStream sys = new MemoryStream(m_abDataBuffer, m_nPos, rem))
							{
								m_sysHeader = new SysHeader(sys);
								m_nPos += (int)sys.Position;
							}
							break;
						}

						case PROGRAM_STREAM_MAP:
						case AUDIO_PES_PACKET:
						case VIDEO_PES_PACKET:
						{
							UInt16 pesPacketLength = 0;

							Sys.NetBytesToHost(m_abDataBuffer, m_nPos+4, out pesPacketLength);

							if (rem - 6 < pesPacketLength)
								return;
							
							PesPacket pes=null;

							using(MemoryStream ms = new MemoryStream(m_abDataBuffer, m_nPos, rem))
							{
								pes = new PesPacket(ms);
								m_nPos += (int)ms.Position;
							}
							// For the listed system and private ids the method returns with m_nPos
							// already past this packet, so anything after it waits until the next
							// chunk is appended.
							switch (pes.StreamID)
							{
								case 0xBC: //program_stream_map
									m_streamMap = pes.SystemStream as ProgStreamMap; 
									break;
								case 0xBD: //private_stream_1
								case 0xBE: //padding_stream
								case 0xBF: //private_stream_2
								case 0xF0: //ECM
								case 0xF1: //EMM
								case 0xF8: //ITU-T Rec. H.222.1 type E
								case 0xFF: //program_stream_directory
									return;
								default:
								{
									// Each PES packet takes the RTP header of the message that
									// completed it.
									if(!m_fVideo && pes.StreamID==0xc0) // Audio Stream
									{
										pes.RTPHeader = gemsg2.RTPHeader;
										SendPacket(pes);
									}
									else if(m_fVideo && pes.StreamID==0xe0) // Video Stream
									{
										pes.RTPHeader = gemsg2.RTPHeader;
										SendPacket(pes);
									}
									break;
								}
							} // End: switch(pes.StreamID)
							break;
						}
						default:
							// An unrecognised code advances a single byte, resynchronising on the
							// next start code.
							m_nPos++;
							break;
						}
					}
					// Reached only when the loop has consumed every byte, so nothing is carried
					// over.
					m_abDataBuffer = null;
					m_nLen=0;
					m_nPos=0;
					break;
				}
				default:
					break;
				}
			}
			catch (Exception x)
			{
				throw x;
			}
			finally
			{
				// Runs on every path, including the early returns and breaks above.
				gemsg2.Dispose();
			}
		}

		#endregion

		public IMessage CreateMessage()
		{
			return new GEMessage(m_fRTPHeader);
		}

		void ComputeTimestamps()
		{
			// Worked example with B-frames: last PTS 3600 and packet PTS 10800 give DTS 3600 and
			// last 10800; a following PTS of 7200 is lower, so DTS becomes 7200 and last stays
			// 10800.
			if(m_nPacketPTS!=-1)
			{
				if((m_nPacketDTS == 0) || (m_nPacketDTS == -1))
				{
					if (m_fhasBFrames)  // There are B-frames in stream
					{
						// It's possible to lose first frame,thus set PTS of first frame to
						// ReferenceTime if last PTS is not found
						if (m_nLastPTS == -1)
							m_nLastPTS = -m_nFrameDuration90khz;

						if (m_nLastPTS < m_nPacketPTS)
						{
							m_nPacketDTS = m_nLastPTS;
							m_nLastPTS   = m_nPacketPTS;
						} 
						else 
						{
							m_nPacketDTS = m_nPacketPTS;
						}
					}
					else // No B-frames -> DTS==PTS
					{
						m_nPacketDTS = m_nPacketPTS;
						m_nLastPTS   = m_nPacketPTS;
					}
					return;
				} 
			}
			// Reached when there is no PTS or the stream carried its own DTS; either way the
			// current PTS becomes the last.
			m_nLastPTS = m_nPacketPTS;
		}

		// Distribute a packet to the streaming engine
		public void SendPacket(PesPacket pes)
		{
			PacketType nPacketType = 0;
			PictureCodingType nPicType=0;

			if (m_fVideo)
			{
				// Packets with an RTP header ignore PES timestamps and are timed by the fixed step
				// further down.
				if(pes.PresTimestampFlag && pes.RTPHeader==null)
				{
					// A PTS lower than the previous one means pictures are reordered; once set,
					// the B-frame flag is never cleared.
					if ((long)pes.PresTimestamp < m_nPacketPTS)
						m_fhasBFrames = true;

					m_nPacketPTS = (long)pes.PresTimestamp;
					m_nPacketDTS = (long)pes.DecTimestamp;
					ComputeTimestamps();
					m_fIsStartOfFrame = true;     // A picture that starts in this packet
				}

				if (m_fIsStartOfFrame)
				{
					// 0x000001B6 is the MPEG-4 VOP start code; the top two bits of the byte at the
					// returned index are read as the coding type, and the value 3 leaves nPicType
					// at zero.
					int nIndex = RtspUtils.GetStartCode(pes.Payload, pes.Payload.Length, 0, 0x000001B6);
					if (nIndex >= 0)
					{
						byte val = (byte)(pes.Payload[nIndex] >> 6);
						int pic_type = val & 3;
						switch (pic_type)
						{
							case 0: // I frame
								nPicType = PictureCodingType.PCT_INTRA;
								break;
							case 1: // P-frame
								nPicType = PictureCodingType.PCT_PREDICTIVE;
								break;
							case 2: // B-frame
								nPicType = PictureCodingType.PCT_BIDIRECTIONALY_PREDICTIVE;
								break;
						}
					} // End: if (nIndex >= 0) 

					if(m_fInitial)
					{
						// Returning here leaves m_fIsStartOfFrame set, so following packets are
						// scanned again until an I-frame appears.
						if((nPicType!=PictureCodingType.PCT_INTRA))
							return;
						m_fInitial =false;
					}

					if(pes.RTPHeader==null)
					{
						// Without RTP the timestamp is the DTS; with RTP it advances 3600 ticks
						// (40 ms) per frame.
						m_nCurTimestamp = (ulong)m_nPacketDTS;
					}
					else
					{
						m_nCurTimestamp += 3600;
					}
					
					m_nLastFrameType = nPicType;
					nPacketType |= PacketType.PKT_STARTOFFRAME;

					m_fIsStartOfFrame = false;            // Start of frame done
				} 

				// Packets continuing a frame reuse the type found at its start.
				switch(m_nLastFrameType) 
				{
					case PictureCodingType.PCT_INTRA:
						nPacketType |= PacketType.PKT_KEYFRAME;
						break;
					case PictureCodingType.PCT_PREDICTIVE:
						nPacketType |= PacketType.PKT_PFRAME;
						break;
					case PictureCodingType.PCT_BIDIRECTIONALY_PREDICTIVE:
						nPacketType |= PacketType.PKT_BFRAME;
						break;
					default:
						nPacketType |= PacketType.PKT_KEYFRAME;
						break;
				}

				// With RTP the end-of-frame mark, not a new PTS, triggers the next start-of-frame
				// scan.
				if(pes.RTPHeader!=null && pes.RTPHeader.IsEndOfFrame)
				{
					m_fIsStartOfFrame = true;
					nPacketType |= PacketType.PKT_ENDOFFRAME;
				}
			}
			else if(pes.PresTimestampFlag)
			{
				// An audio packet with a PTS takes it as its timestamp, in 90 kHz ticks.
				m_nCurTimestamp = pes.PresTimestamp;
			}

			// Audio packets get no frame flags; one without a PTS keeps the last timestamp.
			MediaPacket pac=new MediaPacket(new SrcProfInfo(m_desc, m_nCurTimestamp, 0, 0),pes.Payload,0,(uint)pes.Payload.Length);
			pac.Type = nPacketType;
			
			m_nLastTimeStamp = m_nCurTimestamp;
			m_SrcSink.SendMediaPacket(pac, m_dtStreamTime);
		}

		~TALRELINMediaStream()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			// The finalizer is suppressed before the transport is released.
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		/// <summary>
		/// Only a disposing call releases the transport; the finally clears the reference even if
		/// its Dispose throws, so a later call skips it.
		/// </summary>
		private void InternalDispose(bool fDisposing)
		{
			lock(SyncRoot)
			{
				try
				{
					if (!IsDisposed)
						if (fDisposing)
						{
							if (m_msgTransport != null)
								try
								{ 
									m_msgTransport.Dispose(); 
								}
								finally
								{ 
									m_msgTransport = null;					
								}
						}
				}
				catch
				{
					m_fIsDisposed = true;
				}
			}
		}
	}
}
