/*
 * Turns RTP packets carrying MPEG-2 video into media packets for the sinks. ProcessData locks onto
 * the first SSRC it sees, drops packets from any other source, checks sequence continuity and asks
 * the sinks to resync when packets go backwards. It measures the average timestamp step per frame
 * over one full GOP between two I-frames, then builds its own output timestamp from that step.
 * Nothing is sent until the first GOP has been measured.
 */
using System;
using System.IO;

using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

using Galvoza.Core.Media;
using Galvoza.Core.Media.RTP;

namespace Galvoza.Calder
{
	internal class Rfc2250Mpeg2VidSrc : CalderSrcBase
	{
		/// <summary>
		/// -1 means no source is locked yet; a long holds any 32-bit SSRC as well as this sentinel.
		/// </summary>
		private long	m_synSource = -1;
		private bool	m_fStart = false;
		private bool	m_fGOPComlete = false;
		private uint	m_nPrevSequence = 0;
		private uint	m_nPrevTimestamp = 0;
		private ushort	m_nGOPFrameCount = 0;
		private uint	m_nGOPStartTime = 0;
		private long	m_nCurTimestamp = 0;
		private bool    m_fInitialIFrame = true; // Is the initial frame an
												// I-frame or have we started
												// getting frames in the middle
												// of GOP.
		
		private bool    m_fInitial = true;
		/// <summary>
		/// Average RTP ticks per frame over the last complete GOP; stays -1 until the first GOP is
		/// measured.
		/// </summary>
		private long    m_nLastGOPFrameTime = -1;
		private bool    m_fInitialGOPComplete = false;
		
		public Rfc2250Mpeg2VidSrc(string name, NetNode localAddr, NetNode remAddr) 
			: base(name, new MediaDescription(MediaMajorType.MMT_VIDEO, 
											  MediaMinorType.MMT_VIDEO_MPEG2, 
											  MediaFamilyType.MFT_CALDER,
											  ProfileType.PFL_RTP_AVP), 
				   localAddr, remAddr)
		{
			SetControlInterface(new BaseLiveSrcCtrl(null));
		}

		/// <summary>
		/// Sink failures are only logged; the given timestamp and sequence become the baseline for
		/// the next delta, and GOP state is left as is.
		/// </summary>
		private void PerformResync(uint nTimeStamp, ushort nSequenceNbr)
		{
			try
			{
				//tell sinks to reset
				ControlSinks(MediaSnkCtrl.RESYNC, null);
			}
			catch(Exception e)
			{
				LOG.WARN("Rfc2250MpegVidSrc::PerformResync - Failed to Resync " + e.ToString());
			}

			m_nPrevTimestamp = nTimeStamp;
			m_nPrevSequence = nSequenceNbr;
		}

        protected override void ProcessData(byte[] buffer, int count)
		{
			long nTimeIncrement = 0;

			MemoryStream rtpStream = new MemoryStream(buffer, 0, count);
			
			RTPDataHeader rtpHeader = new RTPDataHeader(rtpStream);
			try
			{
				if(m_synSource < 0)
				{ // FIRST TIME INTO THE LOOP
					// look for all of these to the same if not then reset stream.
					m_synSource = rtpHeader.SSRC;
					PerformResync(rtpHeader.TimeStamp, rtpHeader.SequenceNumber);
					LOG.WARN("ProcessData: New sync source detected\n");
					return;
				}
				else if(rtpHeader.SSRC != m_synSource)
				{//If the sync source is different skip over it.
					LOG.WARN("ProcessData: Different sync source detected\n");
					return;
				}
				if(rtpHeader.Version!=2)
				{
					// A wrong version is only logged, and parsing continues.
					LOG.WARN("Incorrect RTP version detected: "+rtpHeader.Version);
				}
			
				//look for continuous increasing sequence numbers if not reset, and if we didn't
				//skip any leading up to the first I frame.
				int nSeqDelta = (int)(rtpHeader.SequenceNumber - m_nPrevSequence);
				// Only a step from 65535 to 0 counts as a wrap (-65535 + 65536 = 1); any other
				// backward step, including a wrap that also loses packets, resyncs and drops this
				// packet. A delta of 0 is processed normally.
				if(nSeqDelta < 0)
				{
					if(nSeqDelta == -65535)
					{
						nSeqDelta+=65536;
						LOG.WARN(string.Format("Rfc2250Mpeg2VidSrc::ProcessData - Sequence number wrap detected. Prev = {0}, Curr = {1}", m_nPrevSequence, rtpHeader.SequenceNumber));
					}
					//Out of Order Packet
					else
					{
						LOG.WARN(string.Format("Rfc2250Mpeg2VidSrc::ProcessData - Out of sequence packet detected. Prev = {0}, Curr = {1}", m_nPrevSequence, rtpHeader.SequenceNumber));
						PerformResync(rtpHeader.TimeStamp, rtpHeader.SequenceNumber);
						return;
					}
				}
				else if(nSeqDelta > 1)
				{
					// A previous sequence of 10 and a current one of 13 give a delta of 3, which
					// is logged as 2 lost.
					LOG.WARN("Rfc2250Mpeg2VidSrc::ProcessData - Lost " + (--nSeqDelta) + " packets !");
				}

				// A changed timestamp marks a new frame. For a 12-frame GOP at 3003 ticks per
				// frame, the count reaches 12 at the next I-frame, and 36036 / 12 gives 3003.
				if((m_fStart) && ((rtpHeader.TimeStamp-m_nPrevTimestamp) != 0))
				{
					m_nGOPFrameCount++;
					if(!m_fInitial)
					{
						nTimeIncrement = m_nLastGOPFrameTime;
					}
				}

				m_nPrevSequence = rtpHeader.SequenceNumber;
				m_nPrevTimestamp = rtpHeader.TimeStamp;
				m_nCurTimestamp += nTimeIncrement;

			
				//Calculate Packet Type.
				Rfc2250VidHeader vidHeader = new Rfc2250VidHeader(rtpStream);
				MediaPacket mediaPacket = new MediaPacket(
					new SrcProfInfo(Description, (ulong)m_nCurTimestamp, rtpHeader.SequenceNumber, 0), 
					buffer, (uint)rtpHeader.MessageLength, (uint)count);

				switch(vidHeader.P)
				{
					// An I-frame counts only after a P or B frame has cleared m_fInitialIFrame.
					// The next I-frame opens the first GOP, and a later I-frame that follows a P
					// or B frame closes it, using unsigned subtraction that survives timestamp
					// wrap.
					case 0x01: //I-Frame
						mediaPacket.Type = PacketType.PKT_KEYFRAME;
						if(!m_fInitialIFrame)
						{
							if(!m_fStart)
							{
								m_nGOPStartTime = rtpHeader.TimeStamp;
								m_nGOPFrameCount = 0;
								m_fStart = true;
							}
							else
							{
								if(m_fGOPComlete)
								{
									uint nFRDelta = rtpHeader.TimeStamp-m_nGOPStartTime;
									if(m_nGOPFrameCount>0)
									{
										m_nLastGOPFrameTime = nFRDelta/m_nGOPFrameCount;
									}
									else
									{
										m_nLastGOPFrameTime = nFRDelta;
									}
									m_nGOPFrameCount = 0;
									m_nGOPStartTime = rtpHeader.TimeStamp;
									m_fGOPComlete = false;
									m_fInitial = false;
									m_fInitialGOPComplete = true;
								}
							}
						}
						break;

					case 0x02: //P-Q-Frame
						mediaPacket.Type = PacketType.PKT_DEFAULT;
						if(m_fInitialIFrame)
						{
							m_fInitialIFrame = false;
						}
						else
						{
							if(m_fStart)
							{
								m_fGOPComlete = true ;
							}
						}
						break;

					case 0x03: //B-Frame
						mediaPacket.Type = PacketType.PKT_BFRAME;
						if(m_fInitialIFrame)
						{
							m_fInitialIFrame = false;
						}
						else
						{
							if(m_fStart)
							{
								m_fGOPComlete = true ;
							}
						}
						break;
				}
				// The RTP marker bit flags the last packet of a frame.
				if(rtpHeader.IsEndOfFrame)
				{
					mediaPacket.Type |= PacketType.PKT_ENDOFFRAME;
				}

				// Packets that arrive before the first GOP is measured are parsed for timing but
				// discarded.
				if(m_fStart && m_fInitialGOPComplete)
				{
					SendMediaToSinks(mediaPacket);
				}
			}
			finally
			{
				rtpStream.Close();
				rtpStream = null;
				rtpHeader = null;
			}
		}

	}
}
