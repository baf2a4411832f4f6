/*
 * Extends the RTP data header with a custom extension block. Serialise packs the frame flags and
 * media family into the extension profile word, and packs the major and minor types, an absolute
 * timestamp and an optional watermark into extension words; it then lets the base class write the
 * whole header. Deserialise lets the base class read the raw words first, then decodes them only
 * when the marker bits appear in the profile's high byte; otherwise IsCSRTPHeader is cleared.
 * Initialise runs from the base constructors and defines the payload-type and marker bit sections.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTP
{
    /// <summary>
    /// RTP data header for CDSF
    /// </summary>
    public class CDSFRtpDataHeader : BaseRTPDataHeader
    {
        /// <summary>
        /// The payload type takes the seven low bits of the second header byte, and Initialise
        /// places the marker section in the bit above.
        /// </summary>
        private static readonly short PayLoadTypeMask = 0x7F;

        /// <summary>
        /// Serialise shifts this left by 10, so 0x15 lands in bits 10–14 of the profile word
        /// (0x5400); Deserialise looks for it two bits up from the high byte.
        /// </summary>
        private static readonly byte CSMarker = 0x15;

        //Extended Header Masks
        private static readonly UInt16 IFrameMask = 0x01;
        /// <summary>
        /// These masks are shifted left by 8, so the I-frame, start-of-frame and OSD flags occupy
        /// bits 8, 9 and 15 of the profile word, beside the marker bits.
        /// </summary>
        private static readonly UInt16 StartFrameMask = 0x02;
        private static readonly UInt16 OSDDataMask = 0x80;

        //This flags exist to indicate next data is Cycstream specific marked by sensor server.
        private MediaFamilyType m_nFamilyType;
        private MediaMinorType m_nMinorType;
        private MediaMajorType m_nMajorType;
        private bool m_fIsIFrame;
        private bool m_fIsCSRTPHeader;
        private bool m_fIsStartOfFrame;
        private bool m_fIsOSDData;

        //WaterMark based
        private byte[] m_abWaterMark;
        /// <summary>
        /// Tracks CSWaterMark for callers; Serialise decides by the array itself, not by this flag.
        /// </summary>
        private bool m_fIsWaterMarked;
        /// <summary>
        /// Bit 0 of the flags word that follows the two timestamp words.
        /// </summary>
        protected static readonly UInt16 WATERMARK_PRESENT = 0x0001;

        /// <summary>
        /// Held in ticks but sent as whole microseconds, so sub-microsecond parts do not survive a
        /// round trip.
        /// </summary>
        private TimeSpan m_tsAbsTime = TimeSpan.Zero;

        /// <summary>
        /// default constructor
        /// </summary>
        public CDSFRtpDataHeader()
            : base() { }

        public CDSFRtpDataHeader(bool fExtEnabled)
            : base(fExtEnabled) { }

        /// <summary>
        /// Construct a CDSF data header from the media data
        /// </summary>
        public CDSFRtpDataHeader(MemoryStream MediaData)
            : base(MediaData) { ;}

        /// <summary>
        /// Is Marker? Generally this means EndOfFrame
        /// </summary>
        public bool IsMarker
        {
            // Bit 7 of the second header byte, reached through the section Initialise builds after
            // the seven payload-type bits.
            get { return m_MPayLoadTypePI[m_secMarker] != 0; }
            set { m_MPayLoadTypePI[m_secMarker] = (value == true ? 1 : 0); }
        }

        /// <summary>
        /// Does this data header have a water mark data
        /// </summary>
        public bool IsWaterMarked
        {
            get { return m_fIsWaterMarked; }
            set { m_fIsWaterMarked = value; }
        }

        /// <summary>
        /// Is this data packet a CDSS
        /// </summary>
        public bool IsCSRTPHeader
        {
            get { return m_fIsCSRTPHeader; }
        }

        /// <summary>
        /// Is this a copy of an IFrame
        /// headers will be added to every frame
        /// from an I frame.
        /// </summary>
        public bool IsIFrame
        {
            get { return m_fIsIFrame; }
            set { m_fIsIFrame = value; }
        }

        /// <summary>
        /// See if the packet represents OSD Data
        /// As opposed to overdubbed OSD 
        /// </summary>
        public bool IsOSDData
        {
            get { return m_fIsOSDData; }
            set { m_fIsOSDData = value; }
        }

        /// <summary>
        /// Is this the starting packet of the frame
        /// </summary>
        public bool IsStartOfFrame
        {
            get { return m_fIsStartOfFrame; }
            set { m_fIsStartOfFrame = value; }
        }

        /// <summary>
        /// Get or Set Absolute Time Stamp if attached
        /// </summary>
		public TimeSpan AbsoluteTimestamp
		{
			get { return m_tsAbsTime; }
			set { m_tsAbsTime = value; }
		}

        /// <summary>
        /// Get or Set Media Major Type
        /// </summary>
        public MediaMajorType MediaMajor
        {
            get { return m_nMajorType; }
            set { m_nMajorType = value; }
        }

        /// <summary>
        /// Get or Set Media Type
        /// </summary>
        public MediaFamilyType MediaFamily
        {
            get { return m_nFamilyType; }
            set { m_nFamilyType = value; }
        }

        /// <summary>
        /// Get or Set the Media Minor type
        /// </summary>
        public MediaMinorType MediaMinor
        {
            get { return m_nMinorType; }
            set { m_nMinorType = value; }
        }

        public byte[] CSWaterMark
        {
            get { return m_abWaterMark; }
            set 
            { 
                m_abWaterMark = value;
                // Assigning null clears the flag and stops Serialise from writing the flags,
                // length and watermark words.
                m_fIsWaterMarked = (value != null); 
            }
        }

        /// <summary>
        /// Serialise it to the packet
        /// </summary>
        public override byte[] Serialise(byte[] arrData)
        {
            // When the extension is disabled, none of this class's fields reach the output and
            // only the base header is written.
            if (m_fExtensionEnabled)
            {
                // For example, with I-frame and OSD set and family 3, the profile becomes 0x5400 |
                // 0x0100 | 0x8000 | 0x03 = 0xD503.
                m_nExtendedProfile = (UInt16)(CSMarker << 10);
                if (m_fIsIFrame)
                    m_nExtendedProfile |= (UInt16)(IFrameMask << 8);

                if (m_fIsStartOfFrame)
                    m_nExtendedProfile |= (UInt16)(StartFrameMask << 8);

                if (m_fIsOSDData)
                    m_nExtendedProfile |= (UInt16)(OSDDataMask << 8);

                // By Datatype bind the family type
                m_nExtendedProfile |= (byte)m_nFamilyType;

                // The words are laid out as major, minor, time high, time low and then, only with
                // a watermark, flags, byte length and padded data words. Deserialise reads them
                // back by these positions, and clearing first keeps repeated calls from appending.
                m_ExtendedData.Clear();

                m_ExtendedData.Add((UInt32)m_nMajorType);
                m_ExtendedData.Add((UInt32)m_nMinorType);

                // A tick is 100 ns, so dividing by 10 gives microseconds: one second is 10,000,000
                // ticks, which gives high word 0 and low word 1,000,000.
                ulong timestamp = (ulong)(m_tsAbsTime.Ticks / 10);
                UInt32 high = Convert.ToUInt32((timestamp >> 32) & 0xFFFFFFFF);
                UInt32 low = Convert.ToUInt32(timestamp & 0xFFFFFFFF);

                m_ExtendedData.Add(high);
                m_ExtendedData.Add(low);

                // by signature decide the waterMark presence in the data
                UInt32 uiWaterMarkFlags = 0;
                if (m_abWaterMark != null)
                {
                    uiWaterMarkFlags |= WATERMARK_PRESENT;

                    m_ExtendedData.Add(uiWaterMarkFlags);

                    UInt32 uiLength = (UInt32)m_abWaterMark.Length;

                    byte[] paddedArray = null;
                    int iCount = (int)(uiLength / 4);

                    // A partial trailing word is zero-padded: a 5-byte watermark gives iCount 2
                    // and an 8-byte copy whose last 3 bytes are zero.
                    if (uiLength % 4 != 0)
                    {
                        iCount++;
                        paddedArray = new byte[iCount * 4];
                        Array.Copy(m_abWaterMark, 0, paddedArray, 0, uiLength);
                    }
                    else
                    {
                        paddedArray = m_abWaterMark;
                    }
					
                    // The byte length is sent rather than the word count, so Deserialise can trim
                    // the padding.
                    m_ExtendedData.Add(uiLength);
                    for (int iIndex = 0; iIndex < iCount; iIndex++)
                    {
                        UInt32 uiEntry = BitConverter.ToUInt32(paddedArray, (iIndex * 4));
                        m_ExtendedData.Add(uiEntry);
                    }
                }

                // This must be set before the size check because MessageLength counts
                // ExtendedLength words.
                ExtendedLength = (UInt16)m_ExtendedData.Count;

                // A missing or short buffer is replaced by one sized for the fixed header plus the
                // extension.
                if (arrData == null || arrData.Length < MessageLength)
                {
                    arrData = new byte[MessageLength];
                }

                // base.Serialise lays out and byte-reverses the whole header including these
                // words, and its Deserialise undoes that.
                return base.Serialise(arrData);
            }
            else
                return base.Serialise(arrData);
        }

        /// <summary>
        /// Using the bytes provided populate this instance
        /// </summary>
        public override void Deserialise(MemoryStream arrBytes)
        {
            // The base class reads the fixed fields and, when the X bit is set, the profile and
            // the extension words that the checks below use.
            base.Deserialise(arrBytes);
            // This keeps the profile's high byte. For example, 0xD503 gives 0xD5; shifted right by
            // 2 that is 0x35, and 0x35 & 0x15 = 0x15, so the marker matches.
            ushort nExtProfile = (ushort)(m_nExtendedProfile >> 8);
            if (((nExtProfile >> 2) & CSMarker) == CSMarker)
            {
                m_fIsCSRTPHeader = true;
                m_fExtensionEnabled = true;
                // By Datatype extract the bound family type
                m_nFamilyType = (MediaFamilyType)(UInt16)(m_nExtendedProfile & 0xFF);

                m_fIsIFrame = ((nExtProfile & IFrameMask) == IFrameMask);
                m_fIsStartOfFrame = ((nExtProfile & StartFrameMask) == StartFrameMask);
                m_fIsOSDData = ((nExtProfile & OSDDataMask) == OSDDataMask);
                // Watermark state is reset before parsing, so a reused instance does not report
                // the previous packet's watermark.
                m_abWaterMark = null;
                m_fIsWaterMarked = false;

                // Fewer than two words cannot hold the major and minor types, so both become
                // unknown.
                if (m_ExtendedData.Count < 2)
                {
                    m_nMajorType = MediaMajorType.MMT_UNKNOWN;
                    m_nMinorType = MediaMinorType.MMT_UNKNOWN;
                }
                else
                {
                    m_nMajorType = (MediaMajorType)m_ExtendedData[0];
                    m_nMinorType = (MediaMinorType)m_ExtendedData[1];
                    // At least four words are needed for the timestamp; with fewer,
                    // AbsoluteTimestamp is not assigned here.
                    if (m_ExtendedData.Count > 3)
                    {
                        UInt32 nMSWTime = (UInt32)m_ExtendedData[2];
                        UInt32 nLSTime = (UInt32)m_ExtendedData[3];

                        ulong timestamp = nMSWTime;
                        timestamp <<= 32;

                        timestamp += nLSTime;

                        // Microseconds are turned back into 100 ns ticks by multiplying by 10.
                        m_tsAbsTime = new TimeSpan((Int64)(timestamp * 10));

                        if (m_ExtendedData.Count > 4)
                        {
                            UInt32 uiProperties = (UInt32)m_ExtendedData[4];
                            if ((uiProperties & WATERMARK_PRESENT) != 0 && m_ExtendedData.Count > 5)
                            {
                                UInt32 uiStrLen = (UInt32)m_ExtendedData[5];
                                        
                                int iCount = (int)(uiStrLen / 4);
                                bool fIncomplete = false;
                                if (uiStrLen % 4 != 0)
                                {
                                    fIncomplete = true;
                                    iCount++;
                                }

                                if (iCount > m_ExtendedData.Count - 6)
                                {
                                    iCount = -1;
                                }
                            }
                            // A watermark is taken only when the flag is set, a length word exists
                            // at index 5, and WaterMarkFits confirms that enough words follow it.
                            if ((uiProperties & WATERMARK_PRESENT) != 0 && m_ExtendedData.Count > 5 && WaterMarkFits((UInt32)m_ExtendedData[5]))
                            {
                                m_fIsWaterMarked = true;
                                UInt32 uiStrLen = (UInt32)m_ExtendedData[5];
                                        
                                int iCount = (int)(uiStrLen / 4);
                                bool fIncomplete = false;
                                if (uiStrLen % 4 != 0)
                                {
                                    fIncomplete = true;
                                    iCount++;
                                }

                                MemoryStream stream = new MemoryStream();

                                // Words start at index 6 and are turned back into bytes in host
                                // order, mirroring Serialise.
                                for (int iIndex = 1; iIndex <= iCount; iIndex++)
                                {
                                    byte[] btEntry = BitConverter.GetBytes((UInt32)m_ExtendedData[5 + iIndex]);
                                    stream.Write(btEntry, 0, btEntry.Length);
                                }

                                if (fIncomplete)
                                {
                                    // Cuts the zero padding, so a 5-byte watermark read as 8 bytes
                                    // is trimmed back to 5.
                                    stream.SetLength(uiStrLen);
                                }

                                m_abWaterMark = stream.ToArray();
                                stream.Close();
                                
                            }
                        }
                    }
                }
            }
            else
                m_fIsCSRTPHeader = false; // RTP packet from some other applicant!

            
            // Without the X bit the base class reads no length, so it is zeroed here to keep
            // MessageLength from counting extension words.
            if (!IsExtension)
            {
                ExtendedLength = 0;
            }
        }

        /// <summary>
        /// Whether the extended data holds all words of a watermark of the given length
        /// </summary>
        private bool WaterMarkFits(UInt32 uiStrLen)
        {
            // Rounds up to whole words in long arithmetic so that a length near UInt32.MaxValue
            // cannot wrap. For 5 bytes lCount is 2, so at least 8 words must be present.
            long lCount = ((long)uiStrLen + 3) / 4;
            return lCount <= m_ExtendedData.Count - 6;
        }

        /// <summary>
        /// Initialise the payload type
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            m_secPayloadType = BitVector32.CreateSection(PayLoadTypeMask);
            m_secMarker = BitVector32.CreateSection(EndFrameMask, m_secPayloadType);
            // The default payload type 0x60 (96) lies in RTP's dynamic range.
            m_MPayLoadTypePI[m_secPayloadType] = 0x60;

            // Copies the extension setting into the X bit, which MessageLength and base.Serialise
            // test.
            IsExtension = m_fExtensionEnabled;
        }
    }
}
