/*
 * Conducts media from one source to one client. The constructor attaches an AsyncMediaSink buffer
 * to the source. TransportParameters and then CreateMediaStream must be set up before SendMedia
 * will emit anything. SendMedia waits for a keyframe, fills one reusable RTP header per packet and
 * splits the payload into chunks. It sends them interleaved on the RTSP control connection for
 * TCP, or through a UdpRTPMChan for UDP and multicast. ResetMediaStream starts a new SSRC and
 * sequence, and Dispose releases the port, buffer and transport. Public operations lock on the
 * instance itself, so SendMedia never runs alongside a reset or dispose.
 */
namespace Galvoza.Core.Media.RTSP
{
    using Galvoza.Core.Media.RTP;
    using Galvoza.Core.Utilities;
    using Galvoza.Core.DataConn;
    using Galvoza.Core.Logging;
    using System;
    using Galvoza.NetMedEx.Utility;
    using System.Net;
    /// <summary>
    /// MediaStream represents the stream defined by a combination of media source and media sink.
    /// Essentially a conduit between a media source and a media sink. At present does not deal
    /// with multiple media sinks
    /// </summary>
    public class MediaStream : IMediaSink, IDisposable
    {
        /// <summary>
        /// Room kept for the RTP header when sizing an interleaved chunk, so header plus payload
        /// still fits the 16-bit length field.
        /// </summary>
        private static readonly int MAX_RTP_SIZE = 60;
        /// <summary>
        /// Size of the interleave prefix written before each RTP packet on TCP: the '$' marker, a
        /// channel byte and a two-byte big-endian length.
        /// </summary>
        private static readonly ushort RTSP_INTER_LEN = 4;
        /// <summary>
        /// Largest payload per interleaved chunk: 65535 - 60 = 65475 bytes.
        /// </summary>
        private static readonly int RTSP_MAX_DATA = ushort.MaxValue - MAX_RTP_SIZE;
        /// <summary>
        /// Largest payload per UDP chunk; a 3000-byte payload goes out as 1200, 1200 and 600 bytes.
        /// </summary>
        private static readonly int MAX_PDU_SIZE = 1200;

        #region Class Members
        /// <summary>
        /// Last RTP sequence number used; SendMedia increments it before each chunk, so the first
        /// chunk sent uses this value plus one.
        /// </summary>
        private ushort m_nSeqSend = 0;
        /// <summary>
        /// RTP start time recorded by GetRTPMediaInfo; -1 means none recorded since construction or
        /// the last reset.
        /// </summary>
        private long m_nNextRTPTime = -1L;
        /// <summary>
        /// Header reused for every outgoing chunk; its fields are rewritten per packet and per
        /// chunk rather than reallocated.
        /// </summary>
        private BaseRTPDataHeader m_csfHeader = null;
        /// <summary>
        /// Buffer registered with the source in place of this object; Dispose detaches and disposes
        /// it.
        /// </summary>
        private AsyncMediaSink m_buffer = null;
        /// <summary>
        /// When true the header carries the extension fields (frame flags, media types, absolute
        /// timestamp, watermark).
        /// </summary>
        private bool m_fCSRTPExt = false;
        /// <summary>
        /// The source's stat handlers followed by this stream's own OutputStats; null after
        /// Dispose.
        /// </summary>
        private System.Collections.ArrayList m_aStatHandlers = new System.Collections.ArrayList();
        /// <summary>
        /// Set by CreateMediaStream; until then SendMedia drops every packet.
        /// </summary>
        private bool m_fCreated = false;
        private IMediaSource m_medSrc = null;
        private OutputStats m_outStats = null;
        /// <summary>
        /// Time at which the current frame's timestamp was first seen by SendMedia.
        /// </summary>
        private DateTime m_startBlockTime;
        private DateTime m_lastUpdateTime = DateTime.UtcNow;
        private BaseRTPMChan m_rtpTransport = null;
        private RtspServerSession m_controlChannel = null;
        private MediaTransportParams m_MediaTransportParams = null;
        private SessionDescription m_sessionDesc = null;
        private bool m_fIsDisposed = false;
        /// <summary>
        /// While true SendMedia drops packets until a keyframe at a frame boundary arrives, so a
        /// client never starts mid-frame or on a delta frame.
        /// </summary>
        private bool m_fWaitForIFrame = true;
        private string m_strURI = null;
        private string m_strTrackID = null;
        /// <summary>
        /// Timestamp of the last packet seen by SendMedia; 0 means none since the last wait reset.
        /// </summary>
        private uint m_nLastFrameTimeStamp = 0;
        #endregion
        #region Constructor

        /// <summary>
        /// Constructor for the Media Stream.
        /// </summary>
        /// <param name="medSrc">The MediaSource used to supply the media buffers</param>
        /// <param name="sd">The SessionDescription for the Session Media Track</param>
        /// <param name="fRTPExt">Galvoza RTP Extensions supported </param>
        /// <param name="strURI">The URI of the stream track</param>
        /// <param name="ctrlSession">The RTSP control session of the stream</param>
        public MediaStream(IMediaSource medSrc, SessionDescription sd,
                           bool fRTPExt, string strURI, RtspServerSession ctrlSession)
        {
            this.m_fCSRTPExt = fRTPExt;
            this.m_medSrc = medSrc;
            this.m_sessionDesc = sd;
            this.m_strURI = strURI;
            // Stats are named after the source plus the stream URI, so they can be told apart per
            // track.
            this.m_outStats = new OutputStats(medSrc.SourceName + "/" + strURI);

            m_controlChannel = ctrlSession;

            int nIndex = this.m_strURI.LastIndexOf("/");
            this.m_strTrackID = this.m_strURI.Substring(nIndex + 1);

            // Both branches create a CDSFRtpDataHeader, so SendMedia's casts to that type hold
            // whether or not extensions are on.
            if (this.m_fCSRTPExt)
            {
                m_csfHeader = new CDSFRtpDataHeader();
            }
            else
            {
                m_csfHeader = new CDSFRtpDataHeader(false);
            }
            // Select a random SSRC for this generation
            Random ranGen = new Random(DateTime.UtcNow.Second);
            // Random.Next never returns a negative value, so the SSRC lies in 1..int.MaxValue once
            // 0 is rejected.
            do
            {
                m_csfHeader.SSRC = (uint)ranGen.Next();
            } while (m_csfHeader.SSRC == 0);

            // A second generator, seeded from the first one's output, picks the starting sequence
            // number.
            ranGen = new Random(ranGen.Next());
            m_nSeqSend = (ushort)(ranGen.Next() & 0xFFFF);

            m_csfHeader.Version = 2;

            // Create and register buffer
            this.m_buffer = new AsyncMediaSink(this);

            // cannot have a null media source to attach to ............
            if (m_medSrc == null)
            {
                throw new InvalidOperationException("CreateMediaStream: No valid media source specified!");
            }

            // Register ourselves with the provided source
            m_medSrc.AttachMediaSink(this.m_buffer);

            // The source's handlers are copied at construction; handlers the source adds later are
            // not picked up.
            m_aStatHandlers.AddRange(m_medSrc.StatHandlers);
            m_aStatHandlers.Add(m_outStats);
        }
        #endregion

        #region MediaStream Properties
        public SessionDescription SessionMediaDescription
        {
            get { return this.m_sessionDesc; }
            set { this.m_sessionDesc = value; }
        }
        /// <summary>
        /// Null until CreateMediaStream runs for UDP or multicast; TCP transports never set it.
        /// </summary>
        public BaseRTPMChan RTPTransport
        {
            get { return this.m_rtpTransport; }
        }

        public RtspServerSession ControlConnection
        {
            get { return this.m_controlChannel; }
        }


        /// <summary>
        /// Takes the same lock as every other operation, so the flag is read consistently with
        /// Dispose.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                lock (SyncRoot)
                {
                    return m_fIsDisposed;
                }
            }
        }

        public MediaTransportParams TransportParameters
        {
            get { return m_MediaTransportParams; }
            set { m_MediaTransportParams = value; }
        }
        #endregion

        #region Stream Control

        /// <summary>
        /// The stream itself is the lock object, so outside code that locks the instance is
        /// serialised with SendMedia, reset and dispose.
        /// </summary>
        public object SyncRoot
        {
            get { return this; }
        }
        /// <summary>
        /// Safe to call while already holding SyncRoot, because Monitor locks are re-entrant for
        /// the same thread.
        /// </summary>
        public void CheckDisposed()
        {
            lock (SyncRoot)
            {
                if (this.IsDisposed)
                {
                    throw new System.InvalidOperationException("Stream has been disposed");
                }
            }
        }


        /// <summary>
        /// Nothing is removed from the buffer itself; setting the wait flag makes SendMedia discard
        /// packets until the next keyframe starts a frame.
        /// </summary>
        public void FlushBuffer()
        {
            lock (this.SyncRoot)
            {
                CheckDisposed();
                if (m_buffer != null)
                {
                    m_fWaitForIFrame = true;
                }
            }
        }
        /// <summary>
        /// TransportParameters must be set first; its NetworkProtocol decides which transport, if
        /// any, is built.
        /// </summary>
        public void CreateMediaStream()
        {
            IPEndPoint sce = null;
            IPEndPoint cce = null;
            IPAddress interfaceIP = null;

            lock (this.SyncRoot)
            {
                CheckDisposed();
                if (!m_fCreated)
                {
                    m_fCreated = true;
                }

                // For TCP variants no transport is built, because SendMedia writes those packets
                // straight to the RTSP connection.
                switch (m_MediaTransportParams.NetworkProtocol)
                {
                    // Unicast sends from the server's first port on the control session's local
                    // interface. It sends to the client's first port, at the explicit destination
                    // if one was negotiated or otherwise at the control session's remote address.
                    case ConnectionProtocol.UDP:
                            sce = new IPEndPoint(m_controlChannel.LocalInteface, (int)m_MediaTransportParams.ServerPorts.StartPort);

                            if (m_MediaTransportParams.DestinationAddress != null)
                                interfaceIP = IPAddress.Parse(m_MediaTransportParams.DestinationAddress);
                            else
                                interfaceIP = m_controlChannel.RemoteInterface;

                            cce = new IPEndPoint(interfaceIP, (int)m_MediaTransportParams.ClientPorts.StartPort);
                            m_rtpTransport = new UdpRTPMChan(sce, cce, null, RTPFlags.RTPF_D_SEND | RTPFlags.RTPF_CTRL_SEND, ConnectionProtocol.UDP, false);
                            break;

                    // Multicast binds to any free local port on the control interface and requires
                    // an explicit group address; without one an ArgumentException is thrown.
                    case ConnectionProtocol.UDPM:
                            sce = new IPEndPoint(m_controlChannel.LocalInteface, 0);

                            if (m_MediaTransportParams.DestinationAddress != null)
                                interfaceIP = IPAddress.Parse(m_MediaTransportParams.DestinationAddress);
                            else
                                throw new ArgumentException("MediaTransport: CreateMediaTransport - No multicast address specified");

                            cce = new IPEndPoint(interfaceIP, (int)m_MediaTransportParams.MulticastPorts.StartPort);
                            m_rtpTransport = new UdpRTPMChan(sce, cce, null, RTPFlags.RTPF_D_SEND | RTPFlags.RTPF_CTRL_SEND, ConnectionProtocol.UDPM, false);
                            break;

                    case ConnectionProtocol.TCP:
                        break;
                    case ConnectionProtocol.DEDICATED_TCP:
                        break;

                }// End switch
                return;
            }// End Sync Block

        }

        /// <summary>
        /// A new header is built, so flags such as the watermark do not carry over from before the
        /// reset. Together with the new SSRC and sequence, clients can detect the break. With
        /// fTeardown the port and transport are also released and the transport parameters cleared.
        /// SendMedia then sends nothing until TransportParameters is set again.
        /// </summary>
        public void ResetMediaStream(bool fTeardown)
        {
            lock (this.SyncRoot)
            {
                CheckDisposed();
                // Reset the header so clients can tell desynchronization
                if (m_fCSRTPExt)
                {
                    m_csfHeader = new CDSFRtpDataHeader();
                }
                else
                {
                    m_csfHeader = new CDSFRtpDataHeader(false);
                }

                // Select a random SSRC for this generation
                Random ranGen = new Random(DateTime.UtcNow.Second);
                // Same SSRC and sequence selection as the constructor.
                do
                {
                    m_csfHeader.SSRC = (uint)ranGen.Next();

                } while (m_csfHeader.SSRC == 0);

                ranGen = new Random(ranGen.Next());
                m_nSeqSend = (ushort)(ranGen.Next() & 0xFFFF);

                m_csfHeader.Version = 2;

                // The port handed back depends on the protocol: the server's first port for UDP,
                // the multicast port for UDPM; TCP holds none.
                if (m_MediaTransportParams != null)
                {
                    if (fTeardown == true)
                    {
                        switch (m_MediaTransportParams.NetworkProtocol)
                        {
                            case ConnectionProtocol.UDP:
                                    if (m_MediaTransportParams.ServerPorts != null)
                                    {
                                        this.m_controlChannel.DeallocatePort(m_MediaTransportParams.ServerPorts.StartPort);
                                    }
                                    break;
                            case ConnectionProtocol.UDPM:
                                    if (m_MediaTransportParams.MulticastPorts != null)
                                    {
                                        this.m_controlChannel.DeallocatePort(m_MediaTransportParams.MulticastPorts.StartPort);
                                    }
                                break;
                        }
                    }
                }
                // The transport is detached before disposal so it stops referring back to this
                // stream.
                if (fTeardown == true)
                {
                    if (this.m_rtpTransport != null)
                    {
                        m_rtpTransport.DetachMediaSink(this);
                        m_rtpTransport.Dispose();
                        m_rtpTransport = null;
                    }
                    m_MediaTransportParams = null;
                }
                // After any reset, output resumes only at the next keyframe, and the recorded RTP
                // start time is cleared.
                m_fWaitForIFrame = true;
                m_nNextRTPTime = -1L;
            }
        }

        /// <summary>
        /// Reports what the next packet will carry: this track's ID, the next sequence number and
        /// an RTP time for the position. The time comes from the source's control interface, in 90
        /// kHz units, or 8 kHz for G.711 µ-law. If the source or its control is null, the RTP time
        /// stays 0 and nothing is recorded.
        /// </summary>
        public void GetRTPMediaInfo(TimeSpan tsPos, out string strTrackID, out UInt16 nSequence, out UInt32 nRTPTime)
        {
            strTrackID = null;
            nSequence = 0;
            nRTPTime = 0;
            UInt64 nMediaTime = 0;
            bool fFound = false;


            lock (this.SyncRoot)
            {
                CheckDisposed();
                strTrackID = m_strTrackID;
                // Matches SendMedia's increment, including its wrap: from 65535 the next number is
                // 65535 - 65535 + 1 = 1, not 0.
                nSequence = (ushort)((m_nSeqSend + 1 > ushort.MaxValue) ? m_nSeqSend - ushort.MaxValue + 1 : m_nSeqSend + 1);

                if (m_medSrc != null)
                {
                    if (m_medSrc.SourceControl != null)
                    {
                        TimeSpan tsAbsPos = TimeSpan.Zero;
                        IMediaSource medSrc = null;
                        // A MediaChannel is unwrapped to the source feeding it, since that is
                        // where the seek controls live.
                        if (m_medSrc is MediaChannel)
                        {
                            medSrc = (m_medSrc as MediaChannel).SinkSource;
                        }
                        else
                        {
                            medSrc = m_medSrc;
                        }
                        // A source offering the named generic control picks the keyframe nearest
                        // tsPos itself, already in 90 kHz units.
                        if (medSrc.SourceControl.IsCapable(MedSrcCaps.CAN_USE_GENERIC_CONTROL))
                        {
                            // See if the source can offer us a better playfordward keyframe point ...
                            string[] ctrlList = medSrc.SourceControl.ListControls();
                            for (int nIndex = 0; (ctrlList != null) && (nIndex < ctrlList.Length); nIndex++)
                            {
                                if (ctrlList[nIndex].Equals("playNearestKeyFrame90Khz"))
                                {
                                    nMediaTime = (UInt64)medSrc.SourceControl.Control(
                                            "playNearestKeyFrame90Khz",
                                            tsPos);
                                    fFound = true;
                                    break;
                                }
                            }
                        }
                        // Fallbacks in order: the absolute position rescaled from 100 ns ticks to
                        // 90 kHz (2 s = 20,000,000 ticks gives 180,000), otherwise the last frame
                        // timestamp SendMedia saw.
                        if (!fFound)
                        {
                            if (medSrc.SourceControl.IsCapable(MedSrcCaps.CAN_GET_POS_ABS))
                            {
                                tsAbsPos = medSrc.SourceControl.AbsPosition;
                                nMediaTime = MediaTime.ConvertTime(Convert.ToUInt64(tsAbsPos.Ticks), (uint)TimeSpan.TicksPerSecond, 90000u);
                                m_nNextRTPTime = (long)nMediaTime;
                            }
                            else
                            {
                                // CLOCK HACK: Introduced since RTSP clocks are screwed ...
                                this.m_nNextRTPTime = this.m_nLastFrameTimeStamp;
                                nMediaTime = this.m_nLastFrameTimeStamp;
                            }
                        }
                        else
                        {
                            m_nNextRTPTime = (long)nMediaTime;
                        }

                        // µ-law audio uses an 8 kHz clock, so 180,000 at 90 kHz becomes 16,000;
                        // the result is then cut to the low 32 bits.
                        MediaMinorType minorType = medSrc.Description.MinorType;
                        switch (minorType)
                        {
                            case MediaMinorType.MMT_AUDIO_G711_ULAW:
                                UInt64 time = MediaTime.ConvertTime(nMediaTime, 90000u, 8000u);
                                nMediaTime = Convert.ToUInt32(time);
                                break;
                        }
                        //  nRTPTime =  convert to the timescale of the media (90Khz) for audio/video -- or 8 Khz for ulaw
                        nRTPTime = (uint)(nMediaTime & 0xFFFFFFFF);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Returns a new array on each call, so callers cannot change the internal list.
        /// </summary>
        public IStatHandler[] StatHandlers
        {
            get { return (IStatHandler[])(m_aStatHandlers.ToArray(typeof(IStatHandler))); }
        }

        #endregion

        #region IMediaSink
        public IMediaSource Source
        {
            get { return this.m_medSrc; }
        }

        public bool CanHandle(MediaDescription desc)
        {
            // Server MediaStream is an information sink not a media sink
            // So it can handle stuff which media sinks wont really handle
            return true;
        }

        public string SinkName
        {
            get
            {
                return m_strURI;
            }
        }

        /// <summary>
        /// Sink control requests are forwarded to the RTSP session, which owns the client
        /// connection.
        /// </summary>
        public void ControlSink(MediaSnkCtrl ctrl, object data)
        {
            if (m_controlChannel != null)
            {
                m_controlChannel.ControlSink(ctrl, data);
            }
        }

        /// <summary>
        /// Registering the same source again is accepted; a different one throws while one is held.
        /// </summary>
        public void RegisterSource(IMediaSource src)
        {
            if (this.m_medSrc == null)
            {
                // Register itself with the source
                this.m_medSrc = src;
            }
            else
            {
                if (m_medSrc != src)
                {
                    throw new System.InvalidOperationException("ServerMediaTransport: A source is already registered");
                }
            }
        }

        /// <summary>
        /// Clears the source whatever the argument is.
        /// </summary>
        public void UnregisterSource(IMediaSource src)
        {
            this.m_medSrc = null;
        }
        #endregion

        #region MediaStream Processing

        /// <summary>
        /// Fills the per-packet fields of the shared header; SendMedia then only sets the sequence,
        /// marker, watermark and start-of-frame per chunk.
        /// </summary>
        private void BuildCommonRTPHeader(MediaPacket mPacket)
        {
            MediaMajorType majorType;
            CDSFRtpDataHeader dataHeader;
            UInt64 nAbsTime;

            // Extension fields are copied from the packet type bits and media description. The
            // absolute timestamp comes from the "absTime" media parameter if present, otherwise
            // from the packet timestamp. Either way it is rescaled from 90 kHz to 100 ns ticks.
            if (this.m_fCSRTPExt)
            {
                dataHeader = m_csfHeader as CDSFRtpDataHeader;
                dataHeader.IsOSDData = ((mPacket.Type & PacketType.PKT_OSDTEXTANDWM) == PacketType.PKT_OSDTEXTANDWM) ? true : false;
                dataHeader.IsIFrame = ((mPacket.Type & PacketType.PKT_KEYFRAME) == PacketType.PKT_KEYFRAME) ? true : false;
                dataHeader.IsStartOfFrame = ((mPacket.Type & PacketType.PKT_STARTOFFRAME) == PacketType.PKT_STARTOFFRAME) ? true : false;

                dataHeader.MediaMajor = mPacket.ProfileInformation.Description.MajorType;
                dataHeader.MediaMinor = mPacket.ProfileInformation.Description.MinorType;
                dataHeader.MediaFamily = mPacket.ProfileInformation.Description.MediaFamily;
                dataHeader.CSWaterMark = null;
                if ((mPacket.MediaParameters != null) && (mPacket.MediaParameters["absTime"] != null))
                {
                    nAbsTime = Convert.ToUInt64(mPacket.MediaParameters["absTime"]);
                    dataHeader.AbsoluteTimestamp = new TimeSpan((long)MediaTime.ConvertTime(nAbsTime, 90000u, 10000000u));
                }
                else
                {
                    // Convert from the time base of 90 Khz back to Media Standard of 100Ns + timestamp to timespan
                    dataHeader.AbsoluteTimestamp = new TimeSpan((long)MediaTime.ConvertTime(mPacket.ProfileInformation.Timestamp, 90000u, 10000000u));
                }
            }
            // The RTP timestamp is the low 32 bits of the 90 kHz packet timestamp.
            m_csfHeader.TimeStamp = (uint)(mPacket.ProfileInformation.Timestamp & 0xFFFFFFFF);
            // The payload type comes from the first format of the first media description whose
            // kind matches the packet. Any description that is not video counts as audio. With no
            // match, the previous payload type stays in the header.
            System.Collections.ArrayList al = this.m_sessionDesc.MediaDescriptions;
            for (int nIndex = 0; nIndex < al.Count; nIndex++)
            {
                MediaDesc desc = (MediaDesc)al[nIndex];
                if (desc.MediaType == SessionAttributeType.SAT_MEDIA_VIDEO)
                {
                    majorType = MediaMajorType.MMT_VIDEO;
                }
                else
                {
                    majorType = MediaMajorType.MMT_AUDIO;
                }
                if (majorType == mPacket.ProfileInformation.Description.MajorType)
                {
                    this.m_csfHeader.PayLoadType = (int)(((Format)(desc.MediaFormats[0])).FormatID);
                    break;
                }
            }
            // Rescaled after the 32-bit cut, so µ-law packets carry an 8 kHz timestamp consistent
            // with GetRTPMediaInfo.
            MediaMinorType minorType = mPacket.ProfileInformation.Description.MinorType;
            if (minorType == MediaMinorType.MMT_AUDIO_G711_ULAW)
            {
                UInt64 timeStamp = MediaTime.ConvertTime(this.m_csfHeader.TimeStamp, 90000u, 8000u);
                this.m_csfHeader.TimeStamp = Convert.ToUInt32(timeStamp);
            }
        }

        /// <summary>
        /// The actual packetization and streaming of the RTP enveloped media .. This
        /// is called by the Media Source Thread at present.
        /// </summary>
        /// <param name="mPacket">The incoming media packet from the Media Source</param>
        public void SendMedia(MediaPacket mPacket)
        {
            // The whole method runs under SyncRoot, so a reset or dispose cannot change the
            // header, sequence or transport partway through a packet.
            lock (this.SyncRoot)
            {
            bool fWholeFrame = false;
            uint nNetBytes = 0;

            if (m_fIsDisposed == true)
            {
                return;
            }
            // Check for an interframe
            if ((mPacket.Type & PacketType.PKT_IFRAMEWAIT) != 0)
            {
                // A wait-marker packet carries no media; it rearms the keyframe wait and forgets
                // the last timestamp.
                this.m_fWaitForIFrame = true;
                this.m_nLastFrameTimeStamp = 0;
                return;
            }
            // Check if ready to stream media .................... 
            if (m_fCreated == false)
            {
                // Packets arriving before CreateMediaStream are discarded, not queued.
                return;
            }
            // Unpack the timestamp at the beginning .. 
            uint nPktTimeStamp = (uint)(mPacket.ProfileInformation.Timestamp & 0xFFFFFFFF);

            // The first packet after a wait reset seeds the timestamp, so the "timestamp changed"
            // test below is false for that packet.
            if (this.m_nLastFrameTimeStamp == 0)
            {
                this.m_nLastFrameTimeStamp = nPktTimeStamp;
            }

            // A keyframe ends the wait only when it starts a frame, is a whole frame, or has a new
            // timestamp. For example, the tail of a keyframe seen right after a reset is dropped,
            // but the next keyframe packet with a different timestamp is sent. Dropped packets
            // still update the remembered timestamp.
            if (m_fWaitForIFrame == true)
            {
                // If not a keyframe hold out till it arrives
                if ((mPacket.Type & PacketType.PKT_KEYFRAME) != 0)
                {
                    if (((mPacket.Type & PacketType.PKT_STARTOFFRAME) != 0) || ((mPacket.Type & PacketType.PKT_WHOLEFRAME) != 0) ||
                         m_nLastFrameTimeStamp != nPktTimeStamp)
                    {
                        m_fWaitForIFrame = false;
                        m_startBlockTime = DateTime.UtcNow;
                    }
                    else
                    {
                        this.m_nLastFrameTimeStamp = nPktTimeStamp;
                        return;

                    }
                }
                else
                {
                    this.m_nLastFrameTimeStamp = nPktTimeStamp;
                    return;
                }
            }
            // A new timestamp marks the start of a new frame.
            if (this.m_nLastFrameTimeStamp != nPktTimeStamp)
            {
                m_startBlockTime = DateTime.UtcNow;
            }
            this.m_nLastFrameTimeStamp = nPktTimeStamp;

            // Setup common header fields for all packets
            this.BuildCommonRTPHeader(mPacket);

            // Marker handling applies only if this packet completes a frame, as a whole frame or
            // its end.
            fWholeFrame = (((mPacket.Type & PacketType.PKT_WHOLEFRAME) != 0) || ((mPacket.Type & PacketType.PKT_ENDOFFRAME) != 0));

            // Media bytes run from PayloadOffset to PacketLength; anything before the offset is
            // not sent.
            nNetBytes = mPacket.PayloadOffset;
            MediaPacket outputPacket = null;
            long nBytesLeft = ((long)mPacket.PacketLength - nNetBytes);
            long nOffsetSize = 0;

            // After a teardown reset the parameters are gone, and packets are dropped here.
            if (m_MediaTransportParams == null)
            {
                return;
            }
            switch (m_MediaTransportParams.NetworkProtocol)
            {
                case ConnectionProtocol.TCP:
                case ConnectionProtocol.DEDICATED_TCP:
                    {
                        // Interleaved packets travel on the RTSP session's own connection; without
                        // a session there is nowhere to send.
                        if (m_controlChannel == null)
                        {
                            return;
                        }
                        long nSize = 0;
                        byte[] rtpMediaInterleave = new byte[RTSP_INTER_LEN];
                        byte[] cdsRTPExt = null;
                        // 36 is '$', which marks an interleaved binary frame on an RTSP
                        // connection.
                        rtpMediaInterleave[0] = 36;
                        // Locking the message transport's SyncRoot keeps the three sends of each
                        // chunk together for any other writer that locks it.
                        lock (m_controlChannel.RtspMessageTransport.SyncRoot)
                        {
                            do
                            {
                                // Increment with wrap from 65535 to 1.
                                this.m_csfHeader.SequenceNumber = (m_nSeqSend + 1 > ushort.MaxValue) ? m_nSeqSend = (ushort)(m_nSeqSend - ushort.MaxValue + 1) : m_nSeqSend = (ushort)(m_nSeqSend + 1);

                                // Tested before the remaining count is reduced: a chunk is last
                                // when no more than RTSP_MAX_DATA remains. A 150,000-byte frame
                                // goes as 65,475, 65,475 and 19,050 bytes, with the marker and any
                                // watermark only on the third.
                                if ((nBytesLeft - RTSP_MAX_DATA <= 0) && (fWholeFrame == true))
                                {
                                    if (this.m_fCSRTPExt && ((mPacket.Type & PacketType.PKT_WATERMARKED) != 0))
                                    {
                                        (this.m_csfHeader as CDSFRtpDataHeader).CSWaterMark = mPacket.Watermark;
                                    }
                                    (this.m_csfHeader as CDSFRtpDataHeader).IsMarker = true;
                                }
                                else
                                {
                                    (this.m_csfHeader as CDSFRtpDataHeader).IsMarker = false;
                                }
                                cdsRTPExt = this.m_csfHeader.Serialise(null);
                                // Only the extension header is rebuilt per chunk; the media bytes
                                // are sent straight from the source buffer at the running offset.
                                if (nBytesLeft > RTSP_MAX_DATA)
                                {
                                    nSize = RTSP_MAX_DATA;
                                    nBytesLeft -= RTSP_MAX_DATA;
                                }
                                else
                                {
                                    nSize = nBytesLeft;
                                    nBytesLeft = 0;

                                }
                                // The interleave length counts header plus payload; at most 65,475
                                // plus the header length, which stays within a ushort.
                                ushort nMediaPacketSize = (ushort)(nSize + m_csfHeader.MessageLength);

                                // Packets flagged as RTP control go on the negotiated control
                                // channel, all others on the data channel.
                                if ((mPacket.Type & PacketType.PKT_RTPCTRL) != 0)
                                {
                                    rtpMediaInterleave[1] = Convert.ToByte(m_MediaTransportParams.ControlChannelID);
                                }
                                else
                                {
                                    rtpMediaInterleave[1] = Convert.ToByte(m_MediaTransportParams.DataChannelID);
                                }

                                // The length field is written big-endian into bytes 2 and 3 of the
                                // prefix.
                                ArrayHelper.Copy(Sys.HostToNetBytes(nMediaPacketSize), 0, rtpMediaInterleave, 2, 2);
                                try
                                {
                                    m_controlChannel.RtspMessageTransport.ProtocolConnection.Send(rtpMediaInterleave, 0, RTSP_INTER_LEN);
                                    m_controlChannel.RtspMessageTransport.ProtocolConnection.Send(cdsRTPExt, 0, m_csfHeader.MessageLength);
                                    m_controlChannel.RtspMessageTransport.ProtocolConnection.Send(mPacket.MediaData, (int)(nNetBytes + nOffsetSize), (int)nSize);
                                }
                                catch (Exception)
                                {
                                    // A failed send abandons the rest of this packet without
                                    // reporting it; the sequence numbers already used are not
                                    // reused.
                                    break;
                                }
                                nOffsetSize += nSize;
                                // Only the first chunk of a packet keeps the start-of-frame flag.
                                if (m_fCSRTPExt == true)
                                {
                                    CDSFRtpDataHeader dataHeader = (m_csfHeader as CDSFRtpDataHeader);
                                    dataHeader.IsStartOfFrame = false;
                                }
                            } while (nBytesLeft > 0);
                        }// End lock

                    }
                    break;
                default:
                    {
                        long nSize = 0;
                        if (m_rtpTransport != null)
                        {
                            do
                            {
                                this.m_csfHeader.SequenceNumber = (m_nSeqSend + 1 > ushort.MaxValue) ? m_nSeqSend = (ushort)(m_nSeqSend - ushort.MaxValue + 1) : m_nSeqSend = (ushort)(m_nSeqSend + 1);
                                // Unlike the TCP path, the count is reduced before the marker
                                // test, so here the test is simply "nothing left after this
                                // chunk".
                                if ((nBytesLeft > MAX_PDU_SIZE))
                                {
                                    nSize = MAX_PDU_SIZE;
                                    nBytesLeft -= MAX_PDU_SIZE;
                                }
                                else
                                {
                                    nSize = nBytesLeft;
                                    nBytesLeft = 0;
                                }
                                if ((nBytesLeft <= 0) && (fWholeFrame == true))
                                {
                                    if (this.m_fCSRTPExt && ((mPacket.Type & PacketType.PKT_WATERMARKED) != 0))
                                    {
                                        (this.m_csfHeader as CDSFRtpDataHeader).CSWaterMark = mPacket.Watermark;
                                    }
                                    (this.m_csfHeader as CDSFRtpDataHeader).IsMarker = true;
                                }
                                else
                                {
                                    (this.m_csfHeader as CDSFRtpDataHeader).IsMarker = false;
                                }

                                // Each chunk becomes a new MediaPacket that holds the serialised
                                // header, then the payload at PayloadOffset.
                                byte[] cdsRTPExt = new byte[m_csfHeader.MessageLength];
                                cdsRTPExt = this.m_csfHeader.Serialise(cdsRTPExt);
                                // The header length is passed as the payload offset, so the header
                                // bytes land in front of the media copy below.
                                outputPacket = new MediaPacket(mPacket.ProfileInformation, (uint)nSize, (uint)cdsRTPExt.Length);
                                ArrayHelper.Copy(cdsRTPExt, 0, outputPacket.MediaData, 0, cdsRTPExt.Length);
                                outputPacket.Type = mPacket.Type;
                                ArrayHelper.Copy(mPacket.MediaData, nNetBytes + nOffsetSize, outputPacket.MediaData, outputPacket.PayloadOffset, nSize);

                                // The chunk keeps the original packet's type flags, so the
                                // transport sees the same control and frame bits.
                                m_rtpTransport.SendMedia(outputPacket);
                                nOffsetSize += nSize;
                                if (m_fCSRTPExt == true)
                                {
                                    CDSFRtpDataHeader dataHeader = (m_csfHeader as CDSFRtpDataHeader);
                                    dataHeader.IsStartOfFrame = false;
                                }
                            } while (nBytesLeft > 0);
                        }
                    }// End UDP/UDPM

                    break;
            }// End Switch 
            return;
            }
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Finalisation touches only the disposed flag, never other managed objects.
        /// </summary>
        ~MediaStream()
        {
            InternalDispose(false);
        }

        /// <summary>
        /// Finalisation is suppressed first, so a later collection does not run the finalizer.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }
        private void InternalDispose(bool fDisposing)
        {
            lock (SyncRoot)
            {
                // Repeated calls do nothing once the flag is set; it is set last, so CheckDisposed
                // during cleanup still passes.
                if (!this.m_fIsDisposed)
                {
                    if (fDisposing)
                    {
                        // Same port release as a teardown reset, so a stream disposed without a
                        // reset still gives its port back.
                        if (m_MediaTransportParams != null)
                        {
                            switch (m_MediaTransportParams.NetworkProtocol)
                            {
                                case ConnectionProtocol.UDP :
                                    if (m_MediaTransportParams.ServerPorts != null)
                                    {
                                        this.m_controlChannel.DeallocatePort(m_MediaTransportParams.ServerPorts.StartPort);
                                    }
                                    break;
                                case ConnectionProtocol.UDPM :
                                    if (m_MediaTransportParams.MulticastPorts != null)
                                    {
                                        this.m_controlChannel.DeallocatePort(m_MediaTransportParams.MulticastPorts.StartPort);
                                    }
                                    break;
                            }
                        }
                        if (m_outStats != null)
                        {
                            m_outStats.Dispose();
                        }
                        // Detach input buffer
                        if (m_buffer != null)
                        {
                            // A failing detach is only logged, so the buffer and transport are
                            // still released.
                            try
                            {
                                if (m_medSrc != null)
                                {
                                    m_medSrc.DetachMediaSink(m_buffer);
                                }
                            }
                            catch (Exception ex)
                            {
                                LOG.WARN("Failed to detach media sink buffer", ex);
                            }

                            m_buffer.Dispose();
                            m_buffer = null;
                        }
                        // The buffer is detached before the transport is closed, so the source has
                        // stopped delivering before the transport goes.
                        if (m_rtpTransport != null)
                        {
                            m_rtpTransport.DetachMediaSink(this);
                            m_rtpTransport.Dispose();
                            m_rtpTransport = null;
                        }

                        // After this, StatHandlers and other uses of the handler list are not
                        // expected; the list is null.
                        if (m_aStatHandlers != null)
                        {
                            m_aStatHandlers.Clear();
                            m_aStatHandlers = null;
                        }
                        m_MediaTransportParams = null;
                    }

                    // Signal everyone that we are done ...
                    this.m_fIsDisposed = true;
                }
            }
        }

        #endregion

    }
} // End namespace Galvoza.Core.Media.RTSP
