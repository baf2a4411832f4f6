using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTP
{

    /// <summary>
    /// This class implements the standard RTP Protocol 
    /// </summary>
    public class BaseRTPDataHeader : RTPMsg
    {
        /// <summary>
        /// First RTP byte: from the low bits up, 4 bits CSRC count, 1 extension, 1 padding, 2
        /// version.
        /// </summary>
        protected BitVector32 m_VPXCSRCCount;
        protected BitVector32.Section m_secVersion, m_secPadding, m_secExtension, m_secCSRCCount;

        protected BitVector32 m_MPayLoadTypePI;
        protected BitVector32.Section m_secMarker, m_secPayloadType;

        protected static readonly short ExtensionMask = 0x01;
        protected static readonly short CSRCCountMask = 0x0F;
        protected static readonly short EndFrameMask = 0x01;

        protected UInt16 m_nSequenceNumber;
        protected UInt32 m_nTimeStamp;
        protected UInt32 m_nSSRC;
        
        protected UInt16 m_nExtendedProfile;
        protected UInt16 m_nExtendedLength;
        protected bool m_fExtensionEnabled = true;

        protected ArrayList m_ExtendedData = new ArrayList();
        protected ArrayList m_CSRCList = new ArrayList();

        public BaseRTPDataHeader()
        {
            m_fExtensionEnabled = true; 
            Initialise();
        }

        public BaseRTPDataHeader(bool fExtData)
        {
            m_fExtensionEnabled = fExtData;
            Initialise();
        }

        /// <summary>
        /// This creates the header from a MemoryStream
        /// </summary>
        /// <param name="MediaData">Stream that contains data</param>
        public BaseRTPDataHeader(MemoryStream MediaData)
        {
            Initialise();
            Deserialise(MediaData);
        }

        /// <summary>
        /// Initialise the members for the bit vectors
        /// </summary>
        protected virtual void Initialise()
        {
            // Sections are chained low to high, so this creation order sets the bit layout;
            // reordering moves the fields.
            m_VPXCSRCCount = new BitVector32(0);
            m_secCSRCCount = BitVector32.CreateSection(CSRCCountMask);
            m_secExtension = BitVector32.CreateSection(ExtensionMask, m_secCSRCCount);
            m_secPadding = BitVector32.CreateSection(PaddingMask, m_secExtension);
            m_secVersion = BitVector32.CreateSection(VersionMask, m_secPadding);
            
            m_MPayLoadTypePI = new BitVector32(0);

            m_nExtendedProfile = 0x0;
            m_nExtendedLength = 0x0;
        }

        public UInt32[] CSRCList
        {
            get
            {
                return (UInt32[])m_CSRCList.ToArray(typeof(UInt32)); 
            }
        }

        //Start of bit settings

        /// <summary>
        /// Version of this RTP
        /// </summary>
        public int Version
        {
            get { return m_VPXCSRCCount[m_secVersion]; } 
            set { m_VPXCSRCCount[m_secVersion] = value; }
        }

        /// <summary>
        /// Is padding present - Invalid for CDSF RTP
        /// </summary>
        public bool IsPadding
        {
            get { return m_VPXCSRCCount[m_secPadding] != 0; }
            set { m_VPXCSRCCount[m_secPadding] = (value == true ? 1 : 0); }
        }

        /// <summary>
        /// Is an Extended Profile provided?
        /// </summary>
        public bool IsExtension
        {
            get { return m_VPXCSRCCount[m_secExtension] != 0; }
            set { m_VPXCSRCCount[m_secExtension] = (value == true ? 1 : 0); }
        }

        /// <summary>
        /// This is the number of CSRC items in the header
        /// </summary>
        public int CSRCCount
        {
            get { return m_VPXCSRCCount[m_secCSRCCount]; } 
            set { m_VPXCSRCCount[m_secCSRCCount] = value; }
        }

        /// <summary>
        /// This the payload type of the RTP frame
        /// </summary>
        public virtual int PayLoadType
        {
            get { return m_MPayLoadTypePI[m_secPayloadType]; }
            set { m_MPayLoadTypePI[m_secPayloadType] = value; }
        }

        /// <summary>
        /// Is this packet going to have an extension
        /// </summary>
        public bool IsExtensionEnabled
        {
            get { return m_fExtensionEnabled; }
            set { m_fExtensionEnabled = value; }
        }

        /// <summary>
        /// TimeStamp
        /// </summary>
        public UInt32 TimeStamp
        {
            get { return m_nTimeStamp; }
            set { m_nTimeStamp = value; }
        }

        /// <summary>
        /// Sequence Number
        /// </summary>
        public UInt16 SequenceNumber
        {
            get { return m_nSequenceNumber; }
            set { m_nSequenceNumber = value; }
        }

        /// <summary>
        /// Synchronisation Source
        /// </summary>
        public UInt32 SSRC
        {
            get { return m_nSSRC; }
            set { m_nSSRC = value; }
        }


        /// <summary>
        /// Calculate the message length based on
        /// CSRCCount and Extended Length fields
        /// </summary>
        public override int MessageLength
        {
            // 12 fixed bytes, plus 4 per CSRC, plus 4 per extension word, plus 4 for the extension
            // header. Example: 1 CSRC and 3 extension words with the extension flag set gives
            // 12+4+12+4 = 32.
            get { return 12 + (CSRCCount * 4) + 
                    (ExtendedLength * 4) + 
                    (IsExtension ? 4 : 0)
                   ; }
        }

        /// <summary>
        /// Unique identifier for this Extended profile
        /// </summary>
        public UInt16 ExtendedProfile
        {
            get { return m_nExtendedProfile; }
            set { m_nExtendedProfile = value; }
        }

        /// <summary>
        /// Number of 32-bit words of extension
        /// </summary>
        public UInt16 ExtendedLength
        {
            get { return m_nExtendedLength; }
            set { m_nExtendedLength = value; }
        }

        /// <summary>
        /// List of extended data
        /// </summary>
        public UInt32[] ExtendedData
        {
            get 
            { 
                return (UInt32[])m_ExtendedData.ToArray(typeof(UInt32));
            }
        }

        /// <summary>
        /// This provides the stream with serialised version of this instance
        /// </summary>
        /// <param name="arrData">Pass in a Byte[] if the user wants to avoid an additional byte[] creation!</param>
        /// <returns>byte[]</returns>
        
        public override byte[] Serialise(byte[] arrData)
        {
            // A null or short buffer is replaced; the caller must use the returned array, not the
            // one passed in.
            if (arrData == null || arrData.Length < MessageLength)
            {
                arrData = new byte[MessageLength];
            }

            byte[] buff = arrData;
            int nLen = MessageLength;
            int index = 0;

            // Fields are written in reverse wire order as little-endian values; reversing the
            // whole span at the end gives big-endian in forward order.
            if (IsExtension)
            {
                // Loops over ExtendedLength, not m_ExtendedData.Count, so the list must hold at
                // least that many words.
                for (index = 0; index < ExtendedLength; index++)
                {
                    ArrayHelper.Copy(BitConverter.GetBytes((UInt32)m_ExtendedData[index]), 0, buff,
                        MessageLength - nLen, 4);
                    nLen -= 4;
                }

                // Length is written before profile because the reversal swaps them, putting the
                // profile first on the wire.
                ArrayHelper.Copy(BitConverter.GetBytes(m_nExtendedLength), 0, buff,
                    MessageLength - nLen, 2);
                nLen -= 2;

                ArrayHelper.Copy(BitConverter.GetBytes(m_nExtendedProfile), 0, buff,
                    MessageLength - nLen, 2);
                nLen -= 2;
            }

            // Uses the list count while MessageLength uses CSRCCount; the two must agree or the
            // offsets shift.
            for (index = 0; index < m_CSRCList.Count; index++)
            {
                ArrayHelper.Copy(BitConverter.GetBytes((UInt32)m_CSRCList[index]), 0, buff, MessageLength - nLen, 4);
                nLen -= 4;
            }

            ArrayHelper.Copy(BitConverter.GetBytes(m_nSSRC), 0, buff, MessageLength - nLen, 4);
            nLen -= 4;

            ArrayHelper.Copy(BitConverter.GetBytes(m_nTimeStamp), 0, buff, MessageLength - nLen, 4);
            nLen -= 4;

            ArrayHelper.Copy(BitConverter.GetBytes(m_nSequenceNumber), 0, buff, MessageLength - nLen, 2);
            nLen -= 2;

            // The last two bytes written become the first two after reversal: flags byte, then
            // marker/payload byte.
            buff[MessageLength - (nLen--)] = (byte)m_MPayLoadTypePI.Data;
            buff[MessageLength - nLen]     = (byte)m_VPXCSRCCount.Data;

            // The reversed span runs from 0 to the first header byte, so the whole header ends in
            // network byte order.
            Array.Reverse(buff, 0, MessageLength - nLen + 1);

            return buff;
        }

        /// <summary>
        /// Using the input byte set the internal variables
        /// </summary>
        /// <param name="arrBytes">Byte to use for serialisation</param>
        public override void Deserialise(System.IO.MemoryStream arrBytes)
        {
            byte[] arrData;
            int nPtr = 0;

            // A reused instance starts from empty lists, so words of an earlier packet are not kept.
            m_CSRCList.Clear();
            m_ExtendedData.Clear();

            // ReadByte returns -1 at the end of the stream, and that value becomes an all-ones
            // vector.
            m_VPXCSRCCount = new BitVector32(arrBytes.ReadByte());
            m_MPayLoadTypePI = new BitVector32(arrBytes.ReadByte());

            arrData = new byte[10];
            arrBytes.Read(arrData, 0, 10);
            // Reversing the 10 bytes makes SSRC lie at offset 0, timestamp at 4 and sequence at 8,
            // each little-endian.
            Array.Reverse(arrData, 0, 10);

            m_nSequenceNumber = BitConverter.ToUInt16(arrData, 8);
            m_nTimeStamp = BitConverter.ToUInt32(arrData, 4);
            m_nSSRC = BitConverter.ToUInt32(arrData, 0);

            
            if (CSRCCount > 0)
            {
                int nReadLen = CSRCCount * 4;
                arrData = new byte[nReadLen];
                // Read counts are not checked; a truncated packet leaves zeros in the missing
                // bytes.
                arrBytes.Read(arrData, 0, nReadLen);

                // Reversing the whole block turns both the byte order and the word order around;
                // words are read from the end and the list is reversed again to restore wire
                // order.
                Array.Reverse(arrData, 0, nReadLen);
                nPtr = nReadLen;

                for (int index = 0; index < (nReadLen / 4); index++)
                {
                    m_CSRCList.Add(BitConverter.ToUInt32(arrData, (nPtr -= 4)));
                }

                m_CSRCList.Reverse(0, m_CSRCList.Count);
            }

            if (IsExtension)
            {
                arrData = new byte[4];
                arrBytes.Read(arrData, 0, 4);

                Array.Reverse(arrData, 0, 4);

                // After reversal the profile, first on the wire, sits at offset 2 and the length
                // at offset 0.
                m_nExtendedLength = BitConverter.ToUInt16(arrData, 0);
                m_nExtendedProfile = BitConverter.ToUInt16(arrData, 2);

                if (ExtendedLength > 0)
                {
                    int nExtLen = ExtendedLength * 4;
                    arrData = new byte[nExtLen];
                    arrBytes.Read(arrData, 0, nExtLen);

                    Array.Reverse(arrData, 0, nExtLen);
                    nPtr = nExtLen;

                    for (int index = 0; index < (nExtLen / 4); index++)
                    {
                        m_ExtendedData.Add(BitConverter.ToUInt32(arrData, (nPtr -= 4)));
                    }

                    m_ExtendedData.Reverse(0, m_ExtendedData.Count);
                }
            }
        }

        /// <summary>
        /// Validates that this instance is valid CDSF RTP PAYLOAD
        /// </summary>
        public override bool Validate()
        {
            // Only version 2 should be present
            if (Version != 2) 
            {
                return false;
            }

                return true;
        }
        }
    
    /// <summary>
    /// Standard RTP deals with only PayLoadType
    /// </summary>
    public class RTPDataHeader : BaseRTPDataHeader
    {
        /// <summary>
        /// 7-bit payload type with the marker as the bit above it, matching the standard second
        /// byte.
        /// </summary>
        private static readonly short PayLoadTypeMask = 0x7F;

        

        /// <summary>
        /// Constructs an head
        /// </summary>
        public RTPDataHeader()
            : base() { }

        /// <summary>
        /// Constructs an head from the byte data
        /// </summary>
        public RTPDataHeader(MemoryStream MediaData)
            : base(MediaData) { }

        /// <summary>
        /// Initialise the payload type
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            m_secPayloadType = BitVector32.CreateSection(PayLoadTypeMask);
            // Must come after the payload section so the marker lands on bit 7.
            m_secMarker = BitVector32.CreateSection(BaseRTPDataHeader.EndFrameMask, m_secPayloadType);
        }

        /// <summary>
        /// Is end of Frame?
        /// </summary>
        public bool IsEndOfFrame
        {
            get { return m_MPayLoadTypePI[m_secMarker] != 0; }
            set { m_MPayLoadTypePI[m_secMarker] = (value == true ? 1 : 0); }
        }
    }
}
