using System;
using System.IO;

using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Utilities;

namespace Galvoza.Lorvalia.SourceSink
{
	internal sealed partial class HBMpeg2Source : HBVideoSource
	{
		//Constants
		//
		private const int PAYLOAD_TYPE		=	32;
		private const int HEADER_VER		=	2;
		private const int SEQ_START_CODE	=	0x1B3;
		private const int PICTURE_START_CODE=	0x100;
		public  const int GOP_START_CODE	=	0x1B8;
		public const int SEQ_EXT_CODE				=	0x1B5;

		#region frame rates
		/// <summary>
		/// Index 0 is a placeholder, so entries 1 to 8 line up with the frame-rate code read from
		/// the stream.
		/// </summary>
		public double [] anFrameRates	= new double[]
			{
	Double.MinValue, 23.967, 24, 25, 29.97, 30, 50, 59.94, 60
			};
		#endregion

		//Constructor
		public HBMpeg2Source(string name) : this(name, null, null, 0, "udp", null, null)
		{
		}

		public HBMpeg2Source(string name, CSScheduler sched, NetNode devAddr, int endpoint, string protocol,
								string username, string password)
			: base(name, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG2,
												MediaFamilyType.MFT_LORVALIA, ProfileType.PFL_NONE),
					sched, devAddr, endpoint, protocol, username, password)
		{
			if (endpoint != 0)
			{
				throw new ArgumentException("Can only encode MPEG2 on endpoint 0");
			}
		}

		//Private Member
		//
		int m_nHeight;
		int m_nWidth;
		double m_nFrameRate;
		int m_nAspectRatioCode;
		int m_nFrameDuration90khz;
		int m_nExtStartCodeID;
		int m_nProfileAndLevel;
		int m_nProgSeq;
		int m_nChromaFormat;
		int m_nWidthExt;
		int m_nHeightExt;
		int m_nBitRateExt;
		int m_nVbvBufferExt;
		int m_nLowDelay;
		int m_nFRExtN;
		int	m_nFRExtD;
		bool m_fSeqFound		= true;
		long m_mpeg2Timestamp;

		protected override void ProcessData(byte[] buffer, int count, DateTime utcTimestamp)
		{
			using (MemoryStream istrm = new MemoryStream(buffer, 0, count))
			{
				try
				{
					RTPDataHeader rtpDataHeader = new RTPDataHeader(istrm);
					// The SSRC is reset to 0 before the state check, so a change of SSRC does not
					// count against the packet.
					rtpDataHeader.SSRC = 0;

					// Filter only packets we know about
					if (rtpDataHeader.PayLoadType == PAYLOAD_TYPE && rtpDataHeader.Version == HEADER_VER)
					{
						long extTimeStamp = 0;

						// This is the first packet
						if (m_fInitial)
						{
							m_prevSeqNum = rtpDataHeader.SequenceNumber;
							m_fInitial = false;
						}

						if (!CheckPacketAndState(rtpDataHeader, out extTimeStamp))
						{
							LOG.WARN_SDK("CheckPacketAndState failed on source {0}, dropping packet {1} Timestamp {2}", SourceName,
										rtpDataHeader.SequenceNumber, rtpDataHeader.TimeStamp);
							return;
						}

						int nStartCode			= 0;
						int nPicStartCode		= 0;
						bool fVideoDataFound	= false;
						MediaPacket mediaPacket = null;

						SrcProfInfo info = new SrcProfInfo(Description, (UInt64)m_mpeg2Timestamp, 0);

						//Check the packet for Sequence code.
						nStartCode = GetStartCode(buffer, count, rtpDataHeader.MessageLength + 4, SEQ_START_CODE);
						if (nStartCode >= 0)
						{
							// Before the first sequence header, stream parameters are parsed, and
							// every packet up to and including that one is held back by the return
							// below.
							if (m_startOfSequence)
							{
								bool bFoundVideoData	= false;
								PictureCodingType pct;

								//The get video header method gets video parameters and sends first frame buffer of every GOP to the sink
								ParseVideoES(buffer, count, false, out bFoundVideoData, out pct);

								m_startOfSequence = false;
							}
							else
							{
								// Data before the sequence header belongs to the previous frame
								// and goes out as its own packet, under the old timestamp.
								mediaPacket = new MediaPacket(info, buffer, (uint)rtpDataHeader.MessageLength,
																(uint)(nStartCode - 4 - rtpDataHeader.MessageLength), null);

								SendMediaToSinks(mediaPacket);
							}

							fVideoDataFound = true;
						}

						if (m_startOfSequence)
							return;

						//Check the packet for Picture code.
						int nSearchStartOffset;
						if (nStartCode < 0)
							nSearchStartOffset = rtpDataHeader.MessageLength + 4;
						else
							nSearchStartOffset = rtpDataHeader.MessageLength + 4 + nStartCode;

						nPicStartCode = GetStartCode(buffer, count, nSearchStartOffset, PICTURE_START_CODE);

						//If picture code is not there put only an RTP header and send to the sink
						if (nPicStartCode < 0)
						{
							mediaPacket = new MediaPacket(info, buffer, (uint)rtpDataHeader.MessageLength, (uint)count);
						}
						else if (nStartCode >= 0)
						{
							//This will contain the standard RTP header with single frame of video data. Send to sink.
							m_mpeg2Timestamp += m_nFrameDuration90khz;
							info		= new SrcProfInfo(Description, (UInt64)m_mpeg2Timestamp, 0);
							mediaPacket	= new MediaPacket(info, buffer, (uint)(nStartCode - 8), (uint)(count));
						}
						else
						{
							//Picture code found, so pack a buffer with single frame of video with RTP extra header
							//and a buffer with standard RTP header without Picture code
							mediaPacket = new MediaPacket(info, buffer, (uint)(rtpDataHeader.MessageLength),
															(uint)(nPicStartCode - 4 - rtpDataHeader.MessageLength), null);
							SendMediaToSinks(mediaPacket);

							m_mpeg2Timestamp += m_nFrameDuration90khz;
							info		= new SrcProfInfo(Description, (UInt64)m_mpeg2Timestamp, 0);
							mediaPacket = new MediaPacket(info, buffer, (uint)(nPicStartCode - 8), (uint)(count));
						}

						//Set the type of the packet
						if (fVideoDataFound)
							mediaPacket.Type	= PacketType.PKT_KEYFRAME;
						else
							mediaPacket.Type	= PacketType.PKT_DEFAULT;

						if (rtpDataHeader.IsEndOfFrame)
						{
							mediaPacket.Type	|= PacketType.PKT_ENDOFFRAME;
						}

						// Only the first sink to receive a packet gets a start time; one already
						// set is left alone.
						if (!mediaPacket.MediaParameters.Contains("mediastarttime"))
						{
							mediaPacket.MediaParameters.Add("mediastarttime", DateTime.UtcNow);
						}

						SendMediaToSinks(mediaPacket);
					}
					else if (rtpDataHeader.PayLoadType >= 96)//dynamic packet type
					{
						// Dynamic payload types are built as user-defined packets but are not sent
						// to sinks.
						SrcProfInfo inf = new SrcProfInfo(Description, (UInt64)m_mpeg2Timestamp, 0);
						MediaPacket mPacket = new MediaPacket(inf, buffer, (uint)rtpDataHeader.MessageLength, (uint)count);
						mPacket.Type |= PacketType.UserDefinedData;
					}
				}
				catch(System.Exception e)
				{
					LOG.ERROR("MPEG2 parsing error {0}", e);
				}
			}
		}
	}
}
