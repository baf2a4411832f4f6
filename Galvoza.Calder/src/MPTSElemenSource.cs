/*
 * Turns the MPEG-2 transport stream packets of one PID into media packets for attached sinks.
 * SendPacket passes each TS packet to a ProgStream that reassembles PES packets. Each finished PES
 * has its PTS and DTS recorded, gets a DTS from ComputeTimestamps when the stream leaves it out,
 * and has its payload parsed by ParseVideoES for picture starts and coding types. The type and
 * timestamp of the last picture start are kept in fields, so later payloads of the same picture
 * are tagged the same way. For file connections, sending waits until a sink attaches, and Dispose
 * flushes the last buffered PES.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;

using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Mpeg2TS;

namespace Galvoza.Calder
{
    internal class MPTSElemenSource : BaseMedSrc, ITsPktSink
    {
        public const int SEQ_START_CODE = 0x01B3;
        public const int PICTURE_START_CODE = 0x00000100;
        public const int GOP_START_CODE = 0x1B8;
        public const int SEQ_EXT_CODE = 0x1B5;
        public const int SINK_TIMEOUT = 5000;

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
        /// Indexed by the MPEG-2 frame_rate_code, so codes 1 through 8 map straight to a rate; slot
        /// 0 holds double.MinValue because code 0 has no rate.
        /// </summary>
        public double[] anFrameRates = new double[9] { double.MinValue, 
            23.967,
            24,
            25,
            29.97,
            30,
            50,
            59.94,
            60 };

        /// <summary>
        /// -1 means no timestamp has been seen yet; ComputeTimestamps and the B-frame check in
        /// SendPacket both compare against it.
        /// </summary>
        private long m_nPacketPTS = -1;
        private long m_nPacketDTS = -1;
        private long m_nLastPTS = -1;

        private Galvoza.Core.Media.Mpeg2TS.ProgStream m_stream;
        private ISourceTable m_srcTable;
        private IRefCounter m_refCouter;
        private int m_nFrameDuration90khz;
        private bool m_fSeqFound = true;
        /// <summary>
        /// Set once a PES arrives with a lower PTS than the one before it; from then on
        /// ComputeTimestamps derives a missing DTS from the previous PTS.
        /// </summary>
        private bool m_fhasBFrames = false;
        /// <summary>
        /// Kept across calls so that payloads continuing a picture, without a new picture start,
        /// take that picture's type and timestamp.
        /// </summary>
        private PictureCodingType m_nLastFrameType;
        private ulong m_nCurTimestamp;
        private bool m_fFileConn = false;

        /// <summary>
        /// Manual-reset and unsignaled at first; once a sink attaches it stays set, so later waits
        /// in SendPacket return at once.
        /// </summary>
        private System.Threading.ManualResetEvent m_evStart = new ManualResetEvent(false);
        public MPTSElemenSource(string name, MediaDescription desc, ushort pid, bool fFileConn, ISourceTable srcTable, IRefCounter refCounter) :
            base(name, desc)
        {
            // Both collaborators are required; a null for either throws before any field of this
            // class is assigned.
            if ((srcTable == null) || (refCounter == null))
                throw new System.ArgumentNullException();
            
            m_fFileConn = fFileConn;
            m_inSTATS.GlobalHandler = false;
            m_stream = new ProgStream(pid);
            m_srcTable = srcTable;
            m_refCouter = refCounter;
            RxTimeout = -1;
            InitTimeout = -1;
            CleanUp = false;

            SetControlInterface(new BaseLiveSrcCtrl(null));
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only file connections flush: the PES still being assembled is taken from the
                // stream and sent through the same steps as SendPacket, so the tail of the file
                // still reaches the sinks.
                if ((m_stream != null) && (m_fFileConn))
                {
                    bool fPictStart;
                    PictureCodingType nFrameType;
                    PesPacket lastPacket = m_stream.GetLastTSPacket();

                    m_nPacketPTS = (long)lastPacket.PresTimestamp;
                    m_nPacketDTS = (long)lastPacket.DecTimestamp;

                    ComputeTimestamps();
                    ParseVideoES(lastPacket.Payload, lastPacket.Payload.Length, lastPacket.IsDataAligned, out fPictStart, out nFrameType);
                    
                    if (m_fSeqFound == false)
                        return;

                    PacketType nType = 0;
                    if (fPictStart == true)
                    {
                        m_nCurTimestamp = (ulong)m_nPacketDTS;
                        m_nLastFrameType = nFrameType;
                        nType |= PacketType.PKT_STARTOFFRAME;
                    }

                    switch (m_nLastFrameType)
                    {
                        case PictureCodingType.PCT_INTRA:
                            nType |= PacketType.PKT_KEYFRAME;
                            break;

                        case PictureCodingType.PCT_PREDICTIVE:
                            nType |= PacketType.PKT_PFRAME;
                            break;

                        case PictureCodingType.PCT_BIDIRECTIONALY_PREDICTIVE:
                            nType |= PacketType.PKT_BFRAME;
                            break;

                        default:
                            nType |= PacketType.PKT_KEYFRAME;
                            break;
                    }
                    MediaPacket mp = new MediaPacket(new SrcProfInfo(Description, m_nCurTimestamp, 0, 0),
                                                        lastPacket.Payload, 0, (uint)lastPacket.Payload.Length);
                    mp.Type = nType;
                    SendMediaToSinks(mp);
                    if (m_evStart != null)
                    {
                        m_evStart.Close();
                        m_evStart = null;
                    }
                }
            }
            finally
            {
                // In finally so the base class is disposed even after the early return or an
                // exception while flushing.
                base.Dispose(disposing);
            }
        }

        protected override void OnSinkAttach()
        {
            // Each attach takes a reference and each detach releases one, so attaches and detaches
            // stay balanced on the shared counter.
            m_refCouter.Addref();
            if (m_fFileConn)
            {
                // Releases any SendPacket call that is waiting to deliver the first packets of a
                // file.
                m_evStart.Set();
            }
        }

        protected override void OnSinkDetach()
        {
            m_refCouter.Release();
        }

        #region [Private methods]

        private void ComputeTimestamps()
        {
            // Fills in DTS only when a PTS exists and the DTS is absent (0 or -1); otherwise the
            // given DTS is kept and only the PTS is remembered.
            if ((m_nPacketPTS != -1) && ((m_nPacketDTS == 0) || (m_nPacketDTS == -1)))
            {
                if (m_fhasBFrames)
                {
                    // On the first packet the previous PTS is set one frame earlier, so the first
                    // derived DTS comes before its PTS.
                    if (m_nLastPTS == -1)
                    {
                        m_nLastPTS = -m_nFrameDuration90khz;
                    }
                    // A PTS above the last one is a reference picture decoded at the last PTS:
                    // last 3003 and PTS 9009 give DTS 3003, and last becomes 9009; a following B
                    // picture with PTS 6006 is below 9009, so its DTS equals its PTS.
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
            {
                m_nLastPTS = m_nPacketPTS;
            }
        }
        #endregion [Private methods]

        #region [Public methods]

        public void SendPacket(TSPacket tsp)
        {
            bool fPictStart;
            PictureCodingType nFrameType;

            // Packets for any other PID are logged and dropped.
            if (tsp.PID != m_stream.PID)
            {
                LOG.WARN("Incorrect PID for this stream");
                return;
            }

            // Returns null until a full PES packet has been assembled, so most TS packets stop
            // here.
            PesPacket p = m_stream.AddTSPacket(tsp);
            if (p == null)
                return;
            // A PTS lower than the previous one means pictures arrive out of display order, which
            // marks the stream as having B frames from then on.
            if ((long)p.PresTimestamp < m_nPacketPTS)
                m_fhasBFrames = true;

            m_nPacketPTS = (long)p.PresTimestamp;
            m_nPacketDTS = (long)p.DecTimestamp;

            ComputeTimestamps();
            ParseVideoES(p.Payload, p.Payload.Length, p.IsDataAligned, out fPictStart, out nFrameType);
            if (m_fSeqFound == false)
                return;

            PacketType nType = 0;
            if (fPictStart == true)
            {
                // The frame timestamp is the decode time of the PES that starts the picture and
                // carries on to later payloads until the next picture start.
                m_nCurTimestamp = (ulong)m_nPacketDTS;
                m_nLastFrameType = nFrameType;
                nType |= PacketType.PKT_STARTOFFRAME;
            }

            switch (m_nLastFrameType)
            {
                case PictureCodingType.PCT_INTRA:
                    nType |= PacketType.PKT_KEYFRAME;
                    break;

                case PictureCodingType.PCT_PREDICTIVE:
                    nType |= PacketType.PKT_PFRAME;
                    break;

                case PictureCodingType.PCT_BIDIRECTIONALY_PREDICTIVE:
                    nType |= PacketType.PKT_BFRAME;
                    break;

                // Picture types that are unknown or not yet seen are tagged as key frames.
                default:
                    nType |= PacketType.PKT_KEYFRAME;
                    break;
            }
            MediaPacket mp = new MediaPacket(new SrcProfInfo(Description, m_nCurTimestamp, 0, 0),
                                                p.Payload, 0, (uint)p.Payload.Length);
            mp.Type = nType;



            // For file connections, waits up to SINK_TIMEOUT milliseconds for a sink to attach;
            // after the timeout the packet is sent anyway.
            if (m_fFileConn)
                m_evStart.WaitOne(SINK_TIMEOUT, false);
            SendMediaToSinks(mp);


        }

        /// <summary>
        /// Returns null rather than an empty array, as does GetHandledPids.
        /// </summary>
        public BaseMedSrc[] GetSources()
        {
            return null;
        }

        public ushort[] GetHandledPids()
        {
            return null;
        }
        #endregion [Public methods]
    }
}
