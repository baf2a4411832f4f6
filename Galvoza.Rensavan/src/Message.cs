/*
 * Recognises and parses packets made of an optional 12-byte RTP header followed by a 14-byte
 * header whose first two bytes are 0xff 0xff. GEMessage is a wrapper: its first successful
 * FindMessageHeader call classifies the packet by the header's fourth byte and creates a
 * GEBaseMsg, and from then on every IMessage member is forwarded to that inner object. GEBaseMsg
 * repeats the marker checks and, in ReadHeader, decodes the header fields into its own state and
 * reports the header and content sizes. FindMessageHeader must succeed on a GEMessage before
 * ReadHeader, Content, ContentSize or Serialise are used, since those reach the inner message.
 * GEChunkHeader separately decodes a timestamp from a byte buffer.
 */
#define RTP
using System;
using System.IO;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Rensavan
{
    /// <summary>
    /// Wraps one GEBaseMsg that is created during header detection; the RTP flag chosen at
    /// construction (true by default) is handed on to it.
    /// </summary>
    internal class GEMessage : IMessage, IDisposable
    {
        private const Byte START_OF_CHUNK = 0x08;
        private const Byte DATA_CHUNK = 0x02;
        private const Byte END_OF_CHUNK = 0x09;
        private const Byte DATA_CHUNK_TWO = 0x05;
        /// <summary>
        /// Fourteen bytes: a 2-byte prefix, then class, type, flags and header-size bytes, then a
        /// 4-byte fragment offset and a 4-byte payload length, as ReadHeader decodes them.
        /// </summary>
        private const Int32 GE_HEADER_LENGTH = 14;
        private const Int32 RTP_HEADER_LENGTH = 12;
        /// <summary>
        /// Only the first two entries are compared during detection.
        /// </summary>
        private static readonly Byte[] GE_START_BYTES = new Byte[] { 255, 255, 1 };

        bool m_fDisposed;
        /// <summary>
        /// Stays GEST_UNKNOWN until detection succeeds; once it is set, FindMessageHeader skips
        /// classification and goes straight to the inner message.
        /// </summary>
        GEMsgType m_msgType;
        /// <summary>
        /// Null until the first successful classification, and again after Dispose.
        /// </summary>
        IMessage m_geMessage;

        bool m_fRTP = true;
        public GEMessage() { }
        public GEMessage(bool fRTP) { m_fRTP = fRTP; }
        public IMessage GEMsg
        {
            get { return m_geMessage; }
        }

        public GEMsgType GEMessageType
        {
            get { return m_msgType; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Forwards to the inner message, whose Serialise returns null.
        /// </summary>
        public byte[] Serialise(bool fContent)
        {
            return m_geMessage.Serialise(fContent);
        }

        public void ReadHeader(byte[] arrBytes, UInt32 nOffset, UInt32 nSize, ref UInt32 nHeaderSize, ref UInt32 nContentSize, ref Byte[] abBoundary)
        {
            m_geMessage.ReadHeader(arrBytes, nOffset, nSize, ref nHeaderSize, ref nContentSize, ref abBoundary);
        }

        public MemoryStream Content
        {
            get
            {
                return m_geMessage.Content;
            }
            set
            {
                m_geMessage.Content = value;
            }
        }

        public UInt32 ContentSize
        {
            get
            {
                return m_geMessage.ContentSize;
            }
            set
            {
                m_geMessage.ContentSize = value;
            }
        }

        /// <summary>
        /// Returns false with fRealign clear when fewer bytes than one header are available, and
        /// false with fRealign set when the marker bytes at nOffset do not match, so the caller can
        /// tell waiting for more data apart from moving the offset.
        /// </summary>
        public bool FindMessageHeader(byte[] arrBytes, int nOffset, UInt32 nSize, byte[] abBoundary, out bool fRealign)
        {
            fRealign = false;

            if (m_msgType == GEMsgType.GEST_UNKNOWN)
            {
                // They will keep this at this size I hope or this will track diff constants.
                int nHdrLen = m_fRTP ? (GEMessage.RTP_HEADER_LENGTH + GEMessage.GE_HEADER_LENGTH) : GEMessage.GE_HEADER_LENGTH;
                // Example with RTP: nSize 20 is below 12 + 14 = 26, so this returns false,
                // m_msgType stays unknown, and detection runs again on the next call.
                if (nSize < nHdrLen)
                {
                    return false;
                }

                int nStart = 0;
                if (m_fRTP)
                {
                    // Look for the recurring rtp start bytes 0x80 
                    if (arrBytes[nOffset] != 0x80)
                    {
                        fRealign = true;
                        return false;
                    }
                    // The GE header starts right after the fixed 12-byte RTP header, so all
                    // following reads are shifted by 12.
                    nStart = GEMessage.RTP_HEADER_LENGTH;
                }

                if (arrBytes[nStart + nOffset] == GEMessage.GE_START_BYTES[0]
                    && arrBytes[nStart + nOffset + 1] == GEMessage.GE_START_BYTES[1])
                {
                    // Offset 3 of the GE header is the data-type byte (after the two prefix bytes
                    // and the class byte), read here as a GEMsgType.
                    switch ((GEMsgType)(int)arrBytes[nStart + nOffset + 3])
                    {
                        case GEMsgType.GEST_STARTOFCHUNK:
                            {
                                m_msgType = GEMsgType.GEST_STARTOFCHUNK;
                            }
                            break;

                        case GEMsgType.GEST_CHUNKDATA:
                            {
                                m_msgType = GEMsgType.GEST_CHUNKDATA;
                            }
                            break;

                        case GEMsgType.GEST_ENDOFCHUNK:
                            {
                                m_msgType = GEMsgType.GEST_ENDOFCHUNK;
                            }
                            break;

                        case GEMsgType.GEST_CHUNKDATATWO:
                            {
                                m_msgType = GEMsgType.GEST_CHUNKDATATWO;
                            }
                            break;

                        case GEMsgType.GEST_CHUNKDATATHREE:
                            {
                                m_msgType = GEMsgType.GEST_CHUNKDATATHREE;
                            }
                            break;

                        case GEMsgType.GEST_CHUNKDATAFOUR:
                            {
                                m_msgType = GEMsgType.GEST_CHUNKDATAFOUR;
                            }
                            break;

                        case GEMsgType.GEST_FRAMEHEADER:
                            {
                                m_msgType = GEMsgType.GEST_FRAMEHEADER;
                            }
                            break;

                        case GEMsgType.GEST_FRAMEHEADERTWO:
                            {
                                m_msgType = GEMsgType.GEST_FRAMEHEADERTWO;
                            }
                            break;


                        //assume it's data
                        default:
                            {
                                // Any other type value is classified as chunk data rather than
                                // rejected.
                                m_msgType = GEMsgType.GEST_CHUNKDATA;
                            }
                            break;
                    }

                    // The inner message gets the same RTP flag, so it applies the same offsets in
                    // its own checks and in ReadHeader.
                    m_geMessage = new GEBaseMsg(m_fRTP);

                }
                else
                {
                    fRealign = true;
                    return false;
                }
            }
            // Runs on every call, including the one that just classified the packet, so the inner
            // message re-checks the markers and its result is the one returned.
            return m_geMessage.FindMessageHeader(arrBytes, nOffset, nSize, abBoundary, out fRealign);
        }

        /// <summary>
        /// The m_fDisposed guard makes repeated calls do nothing; the inner message is disposed
        /// only on the Dispose path, not from the finalizer.
        /// </summary>
        protected void InternalDispose(bool fDisposing)
        {
            lock (this.SyncRoot)
            {
                if (!m_fDisposed)
                {
                    if (fDisposing)
                    {
                        if (m_geMessage != null)
                        {
                            m_geMessage.Dispose();
                            m_geMessage = null;
                        }
                    }
                    m_fDisposed = true;
                }
            }
        }
        public void Dispose()
        {
            // Finalization is suppressed first so the finalizer will not run InternalDispose again
            // for this object.
            GC.SuppressFinalize(this);
            this.InternalDispose(true);
        }

        ~GEMessage()
        {
            this.InternalDispose(false);
        }
    }

    /// <summary>
    /// Holds the decoded fields of one GE header, plus an RTP header when the RTP flag is set and a
    /// content stream; ReadHeader fills the fields and the setters can overwrite them.
    /// </summary>
    public class GEBaseMsg : IMessage, IDisposable
    {
        protected bool m_fRTP = true;
        protected const Byte GEMSG_HEADER_LENGTH = 14;
        protected const Int32 RTP_HEADER_LENGTH = 12;

        //There is an RTP header that is seen by vlc?
        protected RTPDataHeader m_rtpHeader;

        /// <summary>
        /// Filled from the first two header bytes, which FindMessageHeader requires to be 0xff.
        /// </summary>
        protected UInt16 m_nPrefix;
        protected Byte m_nDataClass;
        protected Byte m_nDataType;
        protected Byte m_nFlags;
        /// <summary>
        /// Stored as read; ReadHeader reports the header size from the constants instead of this
        /// byte.
        /// </summary>
        protected Byte m_nHeaderSize;
        protected UInt32 m_nFragmentOffset;
        protected UInt32 m_nPayloadLength;
        protected MemoryStream m_abContent;
        protected bool m_fDisposed;

        public UInt16 Prefix
        {//The prefix 0xffff
            get { return m_nPrefix; }
        }

        public Byte DataClass
        {
            get { return m_nDataClass; }
            set { m_nDataClass = value; }
        }

        public RTPDataHeader RTPHeader
        {
            get { return m_rtpHeader; }
        }

        public Byte DataType
        {
            get { return m_nDataType; }
            set { m_nDataType = value; }
        }

        public UInt32 PayloadLength
        {
            get { return m_nPayloadLength; }
            set { m_nPayloadLength = value; }
        }

        public UInt32 FragmentOffset
        {
            get { return m_nFragmentOffset; }
            set { m_nFragmentOffset = value; }
        }

        public Byte HeaderLength
        {
            get { return m_nHeaderSize; }
        }

        public Byte Flags
        {
            get { return m_nFlags; }
            set { m_nFlags = value; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public GEBaseMsg() { }
        public GEBaseMsg(bool fRTP) { m_fRTP = fRTP; }
        /// <summary>
        /// Returns null at this level, so GEMessage.Serialise returns null as well.
        /// </summary>
        public virtual byte[] Serialise(bool fContent)
        {
            return null;
        }

        //in this implementation we need to do something
        //for decoding the header and throwing it away.
        public virtual void ReadHeader(byte[] arrBytes, UInt32 nOffset, UInt32 nSize, ref UInt32 nHeaderSize, ref UInt32 nContentSize, ref Byte[] abBoundary)
        {
            // The stream covers only the nSize-byte window starting at nOffset, so RTPDataHeader
            // reads from the start of the packet.
            MemoryStream msTmp = new MemoryStream(arrBytes, (int)nOffset, (int)nSize);
            if (m_fRTP)
            {
                m_rtpHeader = new RTPDataHeader(msTmp);
                msTmp.Dispose();
                // The offset is moved on by a fixed 12 bytes, whatever RTPDataHeader consumed from
                // the stream.
                nOffset += RTP_HEADER_LENGTH;
            }

            // Each field is read at the running offset, which then advances by the field's width:
            // 2 + 1 + 1 + 1 + 1 + 4 + 4 = 14 bytes.
            Sys.NetBytesToHost(arrBytes, (Int32)nOffset, out m_nPrefix);
            nOffset += sizeof(UInt16);
            m_nDataClass = arrBytes[nOffset++];
            m_nDataType = arrBytes[nOffset++];
            m_nFlags = arrBytes[nOffset++];
            m_nHeaderSize = arrBytes[nOffset++];
            Sys.NetBytesToHost(arrBytes, (Int32)nOffset, out m_nFragmentOffset);
            nOffset += sizeof(UInt32);
            Sys.NetBytesToHost(arrBytes, (Int32)nOffset, out m_nPayloadLength);
            nOffset += sizeof(UInt32);

            //These may not be the same???.
            nContentSize = m_nPayloadLength;
            // Example: with RTP the caller gets a header size of 26 and a content size equal to
            // the payload-length field; without RTP the header size is 14.
            nHeaderSize = (UInt32)(m_fRTP ? (GEBaseMsg.RTP_HEADER_LENGTH + GEBaseMsg.GEMSG_HEADER_LENGTH) : GEBaseMsg.GEMSG_HEADER_LENGTH);
        }

        //dispose of the memory stream.
        protected virtual void InternalDispose(bool fDisposing)
        {
            // Locks on the object itself, since SyncRoot returns this; only the content stream is
            // released, and only on the Dispose path.
            lock (this.SyncRoot)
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
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.InternalDispose(true);
        }

        ~GEBaseMsg()
        {
            this.InternalDispose(false);
        }
        #region IMessage Members

        public MemoryStream Content
        {
            get
            {
                return m_abContent;
            }
            set
            {
                m_abContent = value;
            }
        }

        //which is it? is it payload or total msg size?
        public UInt32 ContentSize
        {
            // Shares m_nPayloadLength with PayloadLength, so setting either changes both, and
            // ReadHeader overwrites it.
            get
            {
                return m_nPayloadLength;
            }
            set
            {
                m_nPayloadLength = value;
            }
        }

        //We are looking for 0xffff at pos 0 nOffset here.
        public virtual bool FindMessageHeader(byte[] arrBytes, int nOffset, UInt32 nSize, byte[] abBoundary, out bool fRealign)
        {
            // Unlike GEMessage, this checks for a null buffer and returns false without asking for
            // a realign.
            fRealign = false;
            if (arrBytes == null)
            {
                return false;
            }

            // They will keep this at this size I hope or this will track diff constants.
            int nHdrLen = m_fRTP ? (RTP_HEADER_LENGTH + GEMSG_HEADER_LENGTH) : GEMSG_HEADER_LENGTH;
            if (nSize < nHdrLen)
            {
                return false;
            }

            int nStart = 0;
            if (m_fRTP)
            {
                // Look for the recurring rtp start bytes 0x80 
                if (arrBytes[nOffset] != 0x80)
                {
                    fRealign = true;
                    return false;
                }
                nStart = RTP_HEADER_LENGTH;
            }

            // Example without RTP at nOffset 4: bytes 4 and 5 must both be 0xff, otherwise the
            // caller is asked to realign.
            if (arrBytes[nStart + nOffset] != 0xff
                || arrBytes[nStart + nOffset + 1] != 0xff)
            {
                fRealign = true;
                return false;
            }

            // Success means only that the markers matched; the header fields are not decoded until
            // ReadHeader.
            return true;
        }
        #endregion
    }

    //I believe this is only for prepping the head of video stream.
    //not used.
    internal class GEChunkHeader
    {
        Byte[] m_abTitles = new Byte[16];
        Byte[] m_abPad = new Byte[14];
        UInt32 m_nTimeSec;
        UInt16 m_nTimeMS;
        Byte m_nCAEActivity;
        Byte[] m_abFrameLog = new Byte[386];
        Byte[] m_abUnitTitle = new Byte[32];
        Byte[] m_abActivityGrid = new Byte[32];
        Byte m_nTextSectors;
        // <= 16;
        UInt32 m_nWatermark;
        UInt32 m_nMark;  //very last field

        public UInt32 TimeSeconds
        {
            get { return m_nTimeSec; }
            set { m_nTimeSec = value; }
        }

        public UInt16 TimeMS
        {
            get { return m_nTimeMS; }
            set { m_nTimeMS = value; }
        }

        public Byte CAEActivity
        {
            get { return m_nCAEActivity; }
            set { m_nCAEActivity = value; }
        }

        public Byte TextSectors
        {
            get { return m_nTextSectors; }
            set { m_nTextSectors = value; }
        }

        public UInt32 Watermark
        {
            get { return m_nWatermark; }
            set { m_nWatermark = value; }
        }

        /// <summary>
        /// Has no access modifier, so unlike the other properties it is private to this class.
        /// </summary>
        Byte[] CameraTitles
        {
            get { return m_abTitles; }
            set { m_abTitles = value; }
        }

        public UInt32 Mark
        {
            get { return m_nMark; }
            set { m_nMark = value; }
        }

        /// <summary>
        /// Reads the seconds (4 bytes) and then the milliseconds (2 bytes) from nOffset; nDataLen
        /// is not consulted, and every other field keeps its default.
        /// </summary>
        internal GEChunkHeader(byte[] abData, Int32 nOffset, Int32 nDataLen)
        {
            Sys.NetBytesToHost(abData, nOffset, out m_nTimeSec);
            nOffset += 4;
            Sys.NetBytesToHost(abData, nOffset, out m_nTimeMS);
            nOffset += 2;
        }
    }
}
