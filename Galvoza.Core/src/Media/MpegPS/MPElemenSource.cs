/*
 * A media source fed with PES packets for one elementary stream ID. For video it tracks
 * presentation and decode timestamps and fills in a missing DTS. It finds the frame type from the
 * MPEG-4 VOP header or from a parse of the MPEG-2 picture header. Each payload becomes one
 * MediaPacket with frame flags and the current timestamp, sent to the sinks. Sink attach and
 * detach move a reference counter supplied by the creator. Non-video payloads are forwarded with
 * the default type and the timestamp as it last stood.
 */
using System;

using Galvoza.Core.Media;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.Core.Validate;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Media.RTSP;
using Galvoza.Core.Messaging;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.MpegPS
{
    #region MPElemenSource class

    internal partial class MPElemenSource : BaseMedSrc
    {
        /// <summary>
        /// Indexed by the 4-bit frame-rate code of the MPEG-2 sequence header. Index 0 is a
        /// placeholder that the parser rejects, and code 4, for example, gives 29.97.
        /// </summary>
        public double[] anFrameRates = new double[] { double.MinValue, 23.967, 24d, 25d, 29.97, 30d, 50d, 59.94, 60d };

        private int m_nHeight;
        private int m_nWidth;
        private double m_nFrameRate;
        private int m_nAspectRatioCode;
        private int m_nExtStartCodeID;
        private int m_nProfileAndLevel;
        private int m_nProgSeq;
        private int m_nChromaFormat;
        private int m_nWidthExt;
        private int m_nHeightExt;
        private int m_nBitRateExt;
        private int m_nVbvBufferExt;
        private int m_nLowDelay;
        private int m_nFRExtN;
        private int m_nFRExtD;
        /// <summary>
        /// The frame period in 90 kHz ticks. For example, 25 fps gives 3600 and 29.97 gives 3003.
        /// </summary>
        private int m_nFrameDuration90khz;
        private bool m_fhasBFrames;
        /// <summary>
        /// -1 in these PTS and DTS fields means no value has been seen yet.
        /// </summary>
        private long m_nPacketPTS = -1;
        private long m_nPacketDTS = -1;
        private long m_nLastPTS = -1;
        private bool m_fSeqFound = true;
        /// <summary>
        /// MPEG-4 frame type is parsed only from the first packet of a frame. An RTP end-of-frame
        /// marker sets this again.
        /// </summary>
        private bool m_fIsStartOfFrame = true;
        /// <summary>
        /// Addref on each sink attach and Release on each detach, so the count follows the number
        /// of attached sinks.
        /// </summary>
        private IRefCounter m_refCouter;
        private PictureCodingType m_nLastFrameType;
        /// <summary>
        /// The timestamp stamped on every outgoing packet. It is updated at frame starts, at
        /// picture headers and at RTP end-of-frame.
        /// </summary>
        private ulong m_nCurTimestamp;
        private ushort m_nESID;

        #region MPElemenSource Constructors



        /// <summary>
        /// Values include the 0x100 prefix because the parser ORs 0x100 onto the byte after 00 00
        /// 01.
        /// </summary>
        public const int SEQ_START_CODE = 0x1B3;
        public const int PICTURE_START_CODE = 0x100;
        public const int GOP_START_CODE = 0x1B8;
        public const int SEQ_EXT_CODE = 0x1B5;

        /// <summary>
        /// A null counter throws. Timeouts are disabled with -1 and cleanup is switched off.
        /// </summary>
        public MPElemenSource(string name, MediaDescription desc, ushort esid, IRefCounter refCounter)
            :
                base(name, desc)
        {
            if (refCounter == null)
            {
                throw new ArgumentNullException();
            }
            m_inSTATS.GlobalHandler = false;
            m_refCouter = refCounter;
            m_nESID = esid;
            InitTimeout = -1;
            CleanUp = false;
            RxTimeout = -1;
            // Add the implemented sink attach control
            SetControlInterface(new BaseLiveSrcCtrl(null));

        }

        #endregion


        #region MPElemenSource Private Methods

        /// <summary>
        /// Fills in a DTS when the packet has none. With B frames and a frame period of 3600: last
        /// PTS 3600, P frame PTS 14400 gives DTS 3600 and last PTS 14400; a following B frame with
        /// PTS 7200 gets DTS 7200, and last PTS stays 14400. Without B frames the DTS equals the
        /// PTS.
        /// </summary>
        private void ComputeTimestamps()
        {
            if (m_nPacketPTS != -1)
            {
                // A DTS of 0 or -1 is treated as absent.
                if ((m_nPacketDTS == 0) || (m_nPacketDTS == -1))
                {
                    // In this case, we compute the DTS
                    if (m_fhasBFrames)
                    {
                        if (m_nLastPTS == -1)  // Can happend for the first frame, we pretent there was a previous frame 1 frame before ( to avoid having DTS<0 )
                            m_nLastPTS = -m_nFrameDuration90khz;

                        // IPBBP e.g.
                        if (m_nLastPTS < m_nPacketPTS)
                        {
                            m_nPacketDTS = m_nLastPTS;
                            m_nLastPTS = m_nPacketPTS;
                        }
                        else
                        {
                            m_nPacketDTS = m_nPacketPTS;
                        }
                    }
                    else
                    {
                        m_nPacketDTS = m_nPacketPTS;
                        m_nLastPTS = m_nPacketPTS;
                    }
                }
                else
                    m_nLastPTS = m_nPacketPTS;
            }
            else
                m_nLastPTS = m_nPacketPTS;
        }

        /// <summary>
        /// Scans an MPEG-2 video elementary stream payload for start codes (00 00 01 xx). A
        /// sequence header sets m_fSeqFound and the picture size and frame rate, a sequence
        /// extension its extension fields, a GOP header sets fGOPHeader, and a picture header
        /// gives its coding type (1 I, 2 P, 3 B), which becomes the current frame type, stamped
        /// with the packet DTS. Start codes split across packets are not seen.
        /// </summary>
        private void ParseMP2VideoES(byte[] abData, int nLength, bool fAligned, out bool fGOPHeader, out PictureCodingType pictType)
        {
            fGOPHeader = false;
            pictType = PictureCodingType.PCT_UNKNOWN;

            // n + 3 < nLength keeps all four start-code bytes inside the data.
            for (int n = 0; n + 3 < nLength; n++)
            {
                if ((abData[n] != 0) || (abData[n + 1] != 0) || (abData[n + 2] != 1))
                    continue;

                // For example, 00 00 01 B3 gives 0x1B3, the sequence header.
                int nCode = 0x100 | abData[n + 3];
                int nPos = n + 4;
                switch (nCode)
                {
                    case SEQ_START_CODE:
                        // The header needs four bytes after the code. If the data is shorter, the
                        // code is skipped.
                        if (nPos + 4 > nLength)
                            break;
                        m_fSeqFound = true;
                        // Width and height are 12 bits each. Bytes 2D 01 E0 give width 0x2D0 = 720
                        // and height 0x1E0 = 480.
                        m_nWidth = (abData[nPos] << 4) | (abData[nPos + 1] >> 4);
                        m_nHeight = ((abData[nPos + 1] & 0x0F) << 8) | abData[nPos + 2];
                        m_nAspectRatioCode = abData[nPos + 3] >> 4;
                        int nRateCode = abData[nPos + 3] & 0x0F;
                        // Code 0 and codes past the table leave the rate and frame period
                        // unchanged.
                        if ((nRateCode > 0) && (nRateCode < anFrameRates.Length))
                        {
                            m_nFrameRate = anFrameRates[nRateCode];
                            m_nFrameDuration90khz = (int)(90000 / m_nFrameRate);
                        }
                        break;
                    case SEQ_EXT_CODE:
                        if (nPos + 6 > nLength)
                            break;
                        m_nExtStartCodeID = abData[nPos] >> 4;
                        // Only the sequence extension (ID 1) is read.
                        if (m_nExtStartCodeID != 1)
                            break;
                        // The fields are read bit by bit in MPEG-2 sequence extension order:
                        // profile and level, progressive flag, chroma format, size extensions,
                        // bit-rate extension, VBV extension, low delay and frame-rate extension.
                        m_nProfileAndLevel = ((abData[nPos] & 0x0F) << 4) | (abData[nPos + 1] >> 4);
                        m_nProgSeq = (abData[nPos + 1] >> 3) & 0x01;
                        m_nChromaFormat = (abData[nPos + 1] >> 1) & 0x03;
                        m_nWidthExt = ((abData[nPos + 1] & 0x01) << 1) | (abData[nPos + 2] >> 7);
                        m_nHeightExt = (abData[nPos + 2] >> 5) & 0x03;
                        m_nBitRateExt = ((abData[nPos + 2] & 0x1F) << 7) | (abData[nPos + 3] >> 1);
                        m_nVbvBufferExt = abData[nPos + 4];
                        m_nLowDelay = abData[nPos + 5] >> 7;
                        m_nFRExtN = (abData[nPos + 5] >> 5) & 0x03;
                        m_nFRExtD = abData[nPos + 5] & 0x1F;
                        break;
                    // No header bytes are read, so no length check is needed.
                    case GOP_START_CODE:
                        fGOPHeader = true;
                        break;
                    case PICTURE_START_CODE:
                        // The coding type is bits 5 to 3 of the second byte after the code. 0x08
                        // gives 1 (I) and 0x10 gives 2 (P).
                        if (nPos + 2 > nLength)
                            break;
                        // 10 bits of temporal reference, then 3 bits of picture coding type.
                        int nCodingType = (abData[nPos + 1] >> 3) & 0x07;
                        if ((nCodingType >= 1) && (nCodingType <= 3))
                            pictType = (PictureCodingType)nCodingType;
                        // A type outside 1 to 3 leaves pictType unknown and stores that as the
                        // last frame type, and SendPacket tags an unknown type as a key frame.
                        m_nLastFrameType = pictType;
                        m_nCurTimestamp = (ulong)m_nPacketDTS;
                        break;
                }
                // Together with the loop's n++ this moves past the four start-code bytes. The
                // header bytes read above are still scanned for start codes.
                n += 3;
            }
        }
        #endregion

        #region MPElemenSource Protected Methods


        /// <summary>
        /// Adds nothing of its own and always reaches the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        /// <summary>
        /// The lock and the disposal check stop a disposed source from changing the counter.
        /// </summary>
        protected override void OnSinkAttach()
        {
            lock (SyncRoot)
            {
                if (IsDisposed)
                    return;
                m_refCouter.Addref();
              
            }
        }

        protected override void OnSinkDetach()
        {
            lock (SyncRoot)
            {
                if (IsDisposed)
                    return;
                m_refCouter.Release();
            }
        }
        #endregion

        #region MPElemenSource Members


        /// <summary>
        /// Packets for another stream ID are logged and dropped. For video, the timestamps are
        /// updated first, then the frame type is found, and only then are the packet flags built.
        /// The whole payload is forwarded as one packet.
        /// </summary>
        public void SendPacket(PesPacket pes)
        {
            bool fGOPHeader = false;
            PictureCodingType pictType = PictureCodingType.PCT_UNKNOWN;

            // We are getting packets for different streams
            if (m_nESID != pes.StreamID)
            {
                LOG.WARN(string.Format("Incorrect ES ID for stream {0} {1}", SourceName, m_nESID));
                return;
            }

            PacketType saPacketType = PacketType.PKT_DEFAULT;
            if (Description.MajorType == MediaMajorType.MMT_VIDEO)
            {
                // A PTS that goes backwards marks the stream as having B frames. The flag is never
                // cleared in this method.
                if ((long)pes.PresTimestamp < m_nPacketPTS)   // To determine if the stream has b frames we detect if the current PTS is smaller than the one of the I or P frame
                    m_fhasBFrames = true;

                m_nPacketPTS = (long)pes.PresTimestamp;
                m_nPacketDTS = (long)pes.DecTimestamp;

                ComputeTimestamps();

                switch (Description.MinorType)
                {
                    case MediaMinorType.MMT_VIDEO_MPEG4:
                        if (m_fIsStartOfFrame)
                        {
                            int nproff;
                            nproff = RtspUtils.GetStartCode(pes.Payload, pes.Payload.Length, 0, 0x1B6);
                            // A negative offset means no VOP code was found, and pictType stays
                            // unknown. Otherwise the top two bits give 0 for I, 1 for P and 2 for
                            // B, and 3 leaves the type unknown.
                            if (nproff >= 0)
                            {
                                byte bt = (byte)(pes.Payload[nproff] >> 6);
                                int ncod = bt & 0x3;
                                switch (ncod)
                                {
                                    case 0:
                                        pictType = PictureCodingType.PCT_INTRA;
                                        break;
                                    case 1:
                                        pictType = PictureCodingType.PCT_PREDICTIVE;
                                        break;
                                    case 2:
                                        pictType = PictureCodingType.PCT_BIDIRECTIONALY_PREDICTIVE;
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // The DTS becomes the frame timestamp once, at the frame's first
                            // packet.
                            m_nCurTimestamp = (ulong)m_nPacketDTS;
                            m_nLastFrameType = pictType;
                            saPacketType |= PacketType.PKT_STARTOFFRAME;
                            m_fIsStartOfFrame = false;
                        }
                        break;
                    case MediaMinorType.MMT_VIDEO_MPEG2_ES:
                        ParseMP2VideoES(pes.Payload, pes.Payload.Length, pes.IsDataAligned, out fGOPHeader, out pictType);
                        // Returns without sending while m_fSeqFound is false, so such packets are
                        // dropped.
                        if (!m_fSeqFound)
                            return;
                        break;
                }

                // The flags come from the last frame type seen, so continuation packets inherit
                // the type of the frame they belong to.
                switch (m_nLastFrameType)
                {
                    case PictureCodingType.PCT_INTRA:
                        saPacketType |= PacketType.PKT_KEYFRAME;
                        break;
                    case PictureCodingType.PCT_PREDICTIVE:
                        saPacketType |= PacketType.PKT_PFRAME;
                        break;
                    case PictureCodingType.PCT_BIDIRECTIONALY_PREDICTIVE:
                        saPacketType |= PacketType.PKT_BFRAME;
                        break;
                    default:
                        saPacketType |= PacketType.PKT_KEYFRAME;
                        break;
                }

                // The marker ends the frame, so the next packet starts a new one. This packet
                // carries the RTP timestamp, and later packets keep it until the next frame start
                // or picture header.
                if (pes.RTPHeader != null && pes.RTPHeader.IsEndOfFrame)
                {
                    m_fIsStartOfFrame = true;
                    saPacketType |= PacketType.PKT_ENDOFFRAME;
                    m_nCurTimestamp = pes.RTPHeader.TimeStamp;

                }
            }
            // Wraps the whole payload with the stream description and the current timestamp.
            MediaPacket pack = new MediaPacket(new SrcProfInfo(Description, m_nCurTimestamp, 0, 0), pes.Payload, 0, (uint)pes.Payload.Length);
            pack.Type = saPacketType;
            SendMediaToSinks(pack);
        }
        #endregion

        #region MPElemenSource Private statics
        #endregion
    }
    #endregion
}
