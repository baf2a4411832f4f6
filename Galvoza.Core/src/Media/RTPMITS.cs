using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media
{
    /// <summary>
    /// Class <see cref="SrcProfInfo" /> specifies profile info
    /// which is common to all packets.
    /// </summary>
    public class SrcProfInfo
    {
        private MediaDescription m_mdiaDescription;
        private ulong            m_nTimestamp;
        private ushort           m_nSequenceNbr;
        private uint             m_nFlags;
        private ulong            m_nTimestampUnits;
        
        // Holds the duration in terms of m_nTimestampUnits of frames in a packet.
        // This is required to calculate timestamps of frames in a packet.
        private ulong            m_nFrameDuration;

        /// <summary>
	    /// Empty Constructor
	    /// </summary>
        public SrcProfInfo()
        {
        }

        /// <summary>
        /// Constructor specifying everything but sequence number.
        /// This happens to be usefull for audio packets, which require no sequence number.
        /// </summary>
        public SrcProfInfo(MediaDescription mdiaDesc, ulong nTimeStamp, uint nFlags)
        {
            m_mdiaDescription  = mdiaDesc;
            m_nTimestamp       = nTimeStamp;
            m_nFlags           = nFlags;
            // Timestamps default to a 90000-unit clock, so 3000 units is one frame at 30 fps.
            m_nTimestampUnits  = 90000;
        }

        /// <summary>
        /// Constructor specifying the description and timestamp only; the flags are 0.
        /// </summary>
        public SrcProfInfo(MediaDescription mdiaDesc, ulong nTimeStamp)
            : this(mdiaDesc, nTimeStamp, 0)
        {
        }

        /// <summary>
        /// Constructor specifying everything including sequence numbers (needed for video packets)
        /// </summary>
        public SrcProfInfo(MediaDescription mdiaDesc, ulong nTimeStamp, ushort nSequenceNbr, uint nFlags)
        {
            m_mdiaDescription  = mdiaDesc;
            m_nTimestamp       = nTimeStamp;
            m_nFlags           = nFlags;
            m_nSequenceNbr     = nSequenceNbr;
            m_nTimestampUnits  = 90000;
        }

        /// <summary>
        /// Returns the time units used for the timestamps of this profile.
        /// </summary>
        public ulong TimestampUnits
        {
            get { return m_nTimestampUnits; }
            set { m_nTimestampUnits = value; }
        }

        /// <summary>
        /// Returns an object encapasulating parameters relevant to the payload,
        /// specified by a <see cref="MediaDescription" /> object
        /// </summary>
        public MediaDescription Description
        {
            get { return m_mdiaDescription; }
            set { m_mdiaDescription = value; }
        }
        
        /// <summary>
        /// In respect to the time unit specified in the <see cref="TimestampUnits" /> property,
        /// this corresponds to the duration of the frame in a packet.
        /// </summary>
        public ulong PacketFrameDuration
        {
            get { return m_nFrameDuration; }
            set { m_nFrameDuration = value; }
        }

        /// <summary>
        /// If this is a video <see cref="MediaPacket" /> it will return the calculated
        /// sequence number else it will return 0.
        /// </summary>
        /// <remarks>
        /// For audio packets sequence number is irrelevant, and therefore
        /// <see cref="AudioSession" /> will always return 0.
        /// </remarks>
        public ushort SequenceNumber
        {
            get { return m_nSequenceNbr; }
            set { m_nSequenceNbr = value; }
        }

        /// <summary>
        /// Corresponds to the RTP standard usage, as stated by <see href="draft-ietf-avt-rtp-new0-02.txt" />
        /// Section 4.1
        /// </summary>
        /// <example>
        /// Returns a timestamp representing the sampling instant of the first octet of the RTP data in the packet
        /// </example>
        public ulong Timestamp
        {
            get { return m_nTimestamp; }
            set { m_nTimestamp = value;}
        }

        /// <summary>
        /// Corresponds to the RTP header <see href="draft-ietf-avt-rtp-new0-02.txt" />
        /// </summary>
        public uint Flags
        {
            get { return m_nFlags; }
            set { m_nFlags = value;}
        }
    }

    /// <summary>
    /// Class <see cref="MediaPacket" /> specifies a media packet.
    /// Media packets are taken from the media capturers/decoders
    /// and placed into any media client receiving media.
    /// I/O to these packets is performed using <see cref="IMediaSource" />/
    /// <see cref="IMediaDestination" /> inhertited classes.
    /// </summary>
    public class MediaPacket  : IEnumerable, IComparable
    {
        #region Watermarking Data
        private byte[] m_watermark = null;
        #endregion

        #region Private Data Members
        /// <summary>This is the buffer that holds the actual media data.</summary>
        protected byte[]		m_aMediaData;

        /// <summary>This is the length of the payload</summary>
        protected uint			m_nDataSize;
        /// <summary>This is the Payload offset. i.e. The header size.</summary>
        protected uint			m_nPayloadOffset;

        /// <summary>Holds the type of the packet as defined in the enum <see cref="PacketType"/></summary>
        protected PacketType	m_pktType;
        /// <summary>Holds the profile info containing the Rtp Header.</summary>
        protected SrcProfInfo	m_ProfileInfo;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new <see cref="MediaPacket"/> object explicitly providing
        /// a buffer size and a header size.
        /// </summary>
        /// <param name="SourceInfo">Holds profile info containing RTPHeader.</param>
        /// <param name="nSize">Payload length.</param>
        /// <param name="nHeaderSize">Header Size.</param>
        public MediaPacket(SrcProfInfo SourceInfo, uint nSize, uint nHeaderSize)
        {
            // A null profile is replaced with an empty one so later timestamp reads do not hit
            // null.
            m_ProfileInfo = (SourceInfo==null)?new SrcProfInfo():SourceInfo;
            // One buffer holds the header followed by the payload; for example a 12-byte header
            // and 100-byte payload give 112 bytes.
            m_aMediaData  = new byte[nSize+nHeaderSize];
            m_nPayloadOffset = nHeaderSize;
            m_nDataSize = nSize;
            // Only this constructor sets the packet type explicitly; the others leave the enum
            // default.
            m_pktType = PacketType.PKT_DEFAULT;
        }

        /// <summary>
        /// Constructs a new <see cref="MediaPacket"/> object explicitly providing
        /// a buffer size and a header size and giving this class jurisdiction to
        /// take ownership.
        /// </summary>
        /// <param name="SourceInfo">Holds profile info containing RTPHeader.</param>
        /// <param name="mediaData">Buffer.</param>
        /// <param name="nPayloadOffset">Header Size.</param>
        public MediaPacket(SrcProfInfo SourceInfo, byte[] mediaData, uint nPayloadOffset)
        {
            // Takes the given array without copying it, so changes made by the caller show through
            // this packet.
            m_ProfileInfo = (SourceInfo==null)?new SrcProfInfo():SourceInfo;
            m_aMediaData = mediaData;
            m_nPayloadOffset = nPayloadOffset;
            // Everything after the header counts as payload, so the offset must not exceed the
            // array length or the size wraps around.
            m_nDataSize = (uint)(mediaData.Length - nPayloadOffset);
        }

        /// <summary>
        /// Constructs a new <see cref="MediaPacket"/> object whose payload is the whole buffer,
        /// taking ownership of it.
        /// </summary>
        /// <param name="SourceInfo">Holds profile info containing RTPHeader.</param>
        /// <param name="mediaData">Buffer.</param>
        public MediaPacket(SrcProfInfo SourceInfo, byte[] mediaData)
            : this(SourceInfo, mediaData, 0)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="MediaPacket"/> object explicitly providing
        /// a buffer size and a header size and giving this class jurisdiction to
        /// take ownership.
        /// </summary>
        /// <param name="SourceInfo">Holds profile info containing RTPHeader.</param>
        /// <param name="mediaData">Buffer.</param>
        /// <param name="nBufferOffset">Header Size.</param>
        /// <param name="nDataSize">Length of the Payload.</param>
        /// <param name="objUseDataSize">Don't care <see cref="System.Object"/> only here as a flag.</param>
        public MediaPacket(SrcProfInfo SourceInfo, byte[] mediaData, uint nBufferOffset, 
                           uint nDataSize, Object objUseDataSize)
        {
            m_ProfileInfo = (SourceInfo==null)?new SrcProfInfo():SourceInfo;
            m_aMediaData = mediaData;
            // The extra object argument only selects this overload; it gives the payload size
            // directly and it is stored without checking against the buffer length.
            m_nPayloadOffset = nBufferOffset;
            m_nDataSize = nDataSize;
        }

        /// <summary>
        /// Constructs a new <see cref="MediaPacket"/> object explicitly providing
        /// a buffer size and a header size and giving this class jurisdiction to
        /// take ownership.
        /// </summary>
        /// <param name="SourceInfo">Holds profile info containing RTPHeader.</param>
        /// <param name="mediaData">Buffer.</param>
        /// <param name="nPayloadOffset">Header Size.</param>
        /// <param name="nDataLen">Length of the Header+Payload.</param>
        public MediaPacket(SrcProfInfo SourceInfo, byte[] mediaData, uint nPayloadOffset, 
                           uint nDataLen)
        {
            m_ProfileInfo = (SourceInfo==null)?new SrcProfInfo():SourceInfo;
            m_aMediaData = mediaData;
            m_nPayloadOffset = nPayloadOffset;
            // Here the given length includes the header and the header is subtracted; if it is
            // shorter than the header it is taken as the payload size itself.
            if(nDataLen >= nPayloadOffset)
            {
                m_nDataSize = nDataLen - nPayloadOffset;
            }
            else
            {
                m_nDataSize = nDataLen;
            }
        }
        #endregion

        #region Media Parameters - API for Sessions.
        /// <summary>Holds ancillary information about the clip being captured and/or converted.</summary>
        protected Hashtable	m_mediaParamerters = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Any additional parameters associated with the packet. <br />
        /// 1. The class <see cref="MEDIA_PKT_PARAMS" /> specifies a set of enums to be
        ///    used with the index param which has to be a string.  <br />
        /// 2. The class <see cref="MEDIA_SESSION_PARAMS" /> specifies a set of enums to be
        ///    used with the index param which has to be a string.  <br />
        /// </summary>
        public Hashtable    MediaParameters
        {
            get { return m_mediaParamerters; }
            set { m_mediaParamerters = value; }
        }
        /// <summary>
        /// Use this function to add additional ancillary information about capture and/or conversion.
        /// </summary>
        /// <param name="strName">Name of the parameter. <see cref="MEDIA_PKT_PARAMS" />.</param>
        /// <param name="objVal">Value for the parameter.</param>
        public void AddMediaParameter(string strName, object objVal)
        {
            m_mediaParamerters[strName] = objVal;
        }
        /// <summary>
        /// Use this function to remove additional ancillary information about capture and/or conversion.
        /// </summary>
        /// <param name="strName">Name of the parameter. <see cref="MEDIA_PKT_PARAMS" />.</param>
        public void RemoveMediaParameter(string strName)
        {
            m_mediaParamerters.Remove(strName);
        }
        /// <summary>
        /// Use this function to get ancillary information about capture and/or conversion.
        /// </summary>
        /// <param name="strName">Name of the parameter. <see cref="MEDIA_PKT_PARAMS" />.</param>
        public object GetMediaParameter(string strName)
        {
            return m_mediaParamerters[strName];
        }
        #endregion

        #region Watermarking

        /// <summary>
        /// If the source packet was watermarked then by calling this function   
        /// we can retrieve the watermark. The watermark can only be set once.
        /// </summary>
        public byte[] Watermark 
        {
            set 
            { 
                // The watermark can be set once; a second set throws, even with the same value.
                if (m_watermark == null)
                {
                    m_watermark = value;
                }
                else
                {
                    throw new InvalidOperationException("Cannot change watermark");
                }
            }

            get { return m_watermark; }
        }

        #endregion
        
        #region MediaPacket Access API

        /// <summary>
        /// Steam of compressed media data for that given time.
        /// </summary>
        public byte this[ulong nIndex]
        {
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
            get
            {
                if((nIndex < 0) || (nIndex >= m_nDataSize))
                {
                    return m_aMediaData[PacketLength];
                }
                else
                {
                    return m_aMediaData[m_nPayloadOffset + nIndex];
                }
            }
        }

        /// <summary>
        /// Corresponds to the type of the media packet. <see cref="PacketType" /> 
        /// </summary>
        public PacketType Type
        {
            get { return m_pktType; }

            set 
			{
				m_pktType = value;
				if( ((m_pktType & PacketType.PKT_STARTOFFRAME) != 0) &&
					((m_pktType & PacketType.PKT_ENDOFFRAME) != 0) )
				{
					// Setting both start and end of frame also marks the packet as a whole frame.
					m_pktType = m_pktType | PacketType.PKT_WHOLEFRAME;
				}
			}
        }
        /// <summary>
        /// Buffer containing media.
        /// </summary>
        public byte[] MediaData
        {
            get { return m_aMediaData; }
            set { m_aMediaData = value; }
        }
        /// <summary>
        /// This property will return a profile containing info like payload specification,
        /// rtp header, timestamp etc. (regarding the Sessions etc.)
        /// </summary>
        public SrcProfInfo ProfileInformation
        {
            get { return m_ProfileInfo; }
            set { m_ProfileInfo = value; }
        }
        /// <summary>
        /// This function will give the exact length of the media which skipping the header.
        /// If the client needs a payload without the header, use this function to extract the payload.
        /// </summary>
        public byte[] PayLoadDataCopy
        {
            get
            {
                byte[] aPayloadData=null;
                // Locks on the array itself, so the lock changes once the buffer is replaced by a
                // resize or by the MediaData setter.
                lock(m_aMediaData)
                {
                    aPayloadData = new byte[m_nDataSize];
                    ArrayHelper.Copy(m_aMediaData, m_nPayloadOffset, aPayloadData, 0, m_nDataSize);
                }
                return aPayloadData;
            }
        }
        /// <summary>
        /// Corresponding header length of the media specific data which can be ignored
        /// by the client (i.e. sessions of any kind).
        /// </summary>
        public uint PayloadOffset
        {
            get { return m_nPayloadOffset; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			set 
			{
				// Keeps the header-plus-payload total fixed, so moving the offset by n shrinks the
				// payload by n; an offset past the total wraps the size.
				uint temp = m_nDataSize + m_nPayloadOffset;
			
				m_nPayloadOffset = value; 
				m_nDataSize = temp - m_nPayloadOffset;
			}
        }
        
        /// <summary>
        /// Corresponding header length of the media specific data which can be ignored
        /// by the client (i.e. sessions of any kind).
        /// </summary>
        public uint HeaderLength
        {
            get { return m_nPayloadOffset; }
            // Unlike PayloadOffset, this changes only the offset, so the payload size stays and
            // the packet length grows or shrinks with the header.
            set { m_nPayloadOffset = value; }
        }
        /// <summary>
        /// Whole packet length consisting of header+payload
        /// </summary>
        public ulong PacketLength
        {
            get { return (m_nDataSize + (ulong)m_nPayloadOffset); }
        }
        /// <summary>
        /// Payload Length - if this is a filled with compressed video data the user might want to
        /// use the payload length instead of the total length, because the RTP header would be
        /// included in the calculation - so this gives more explicit point of adding bitrates on a per second
        /// basis.
        /// </summary>
        public uint PayLoadLength
        {
	        [MethodImplAttribute(MethodImplOptions.Synchronized)]
            get { return m_nDataSize; }
	        [MethodImplAttribute(MethodImplOptions.Synchronized)]
            set 
            {
                // Growing the payload copies header and old payload into a new, larger array;
                // shrinking keeps the same array and only lowers the size.
                if(m_nDataSize<value)
                {
                    byte[] aCopy = new byte[value + m_nPayloadOffset];
                    ArrayHelper.Copy (m_aMediaData, 0, aCopy, 0, m_nDataSize + m_nPayloadOffset);
                    m_aMediaData = aCopy;
                    m_nDataSize = value;
                }
                else
                {
                    m_nDataSize = value;
                }
            }
        }
        /// <summary>
        /// Implements the IEmnumerable API. (Probably won't ever use it,
        /// but if you needed a quick read through stream of compressed video this
        /// would be the way to go.)
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new MediaPacketEnumerator(this);
        }
        #endregion

        #region IEnumerable Implementors
        /// <summary>
        /// Enumerator class for <see cref="MediaPacket" />.
        /// </summary>
        private class MediaPacketEnumerator : IEnumerator
        {
            private MediaPacket m_Pckt = null;
            private long        m_nIndex = -1;

            public MediaPacketEnumerator(MediaPacket Pckt)
            {
                m_Pckt = Pckt;
                m_nIndex = -1;
            }

            public bool MoveNext()
            {
                m_nIndex++;
                // The enumerator walks the whole packet from index 0, header bytes included, not
                // just the payload.
                if(m_nIndex>=Convert.ToInt64(m_Pckt.PacketLength))
                {
                    return false;
                }
                return true;
            }

            public void Reset()
            {
                m_nIndex = -1;
            }

            public Object Current
            {
                get { return m_Pckt.m_aMediaData[m_nIndex]; }
            }
        }
		#endregion

        #region IComparable Members

        public int CompareTo(object obj) 
        {
            MediaPacket mp = (MediaPacket) obj;

            // Packets order by profile timestamp only, so sorting a list puts them in presentation
            // time order; the argument must be a MediaPacket.
            return ProfileInformation.Timestamp.CompareTo(mp.ProfileInformation.Timestamp);
        }

        #endregion
    }
}
