/*
 * Assembles one media frame from a sequence of packets into a growable byte buffer. AddPacket
 * sends each packet to one of two encodings, chosen at construction. The older one prefixes each
 * payload slice with a 6-byte marker and big-endian length header. The newer one writes typed
 * blocks through PktBlock, plus a watermark block when the packet carries one. The first packet
 * added fixes the frame's timestamp, its major and minor media type and, for key frames, the
 * I-frame type. Readers must pair PayLoadData with DataLength, because the buffer is normally
 * larger than the bytes written.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
    public class MediaFrame
    {
        /// <summary>
        /// Number of valid bytes at the start of m_arrFrameData, and also the write position for
        /// the next header or block.
        /// </summary>
        private uint m_nDataLength;
        private ulong m_nTimestamp;
        private ulong m_nDuration;
        private uint m_nDurationScale;
        private FrameType m_frmType;
        private MediaMajorType m_frmMajorType;
        private MediaMinorType m_frmMinorType;

        private ulong m_nSampleFileOffset;

        // option to use new Value-Length Test Block format
        private bool m_useNewFormat;

        // This is used by new data format ...
        private int m_nPacketNumber;

        /// <summary>
        /// nDurationScale is the time base that ConvertDuration assumes for Duration. useNewFormat
        /// is set only here, so it picks the encoding for every later AddPacket call.
        /// </summary>
        public MediaFrame(uint nDurationScale, bool useNewFormat)
        {
            m_nDurationScale = nDurationScale;
            m_useNewFormat = useNewFormat;
        }

        // Threading
        public object SyncRoot
        {
            get
            {
                // Locking on the frame itself means outside code that locks the frame also blocks
                // AddPacket and the PayLoadData and DataLength getters.
                return this;
            }
        }

        // Properties
        public MediaMinorType MinorType
        {
            get
            {
                return m_frmMinorType;
            }
        }

        public ulong SampleFileOffset
        {
            get
            {
                return m_nSampleFileOffset;
            }
        }

        public MediaMajorType MajorType
        {
            get
            {
                return m_frmMajorType;
            }
        }

        /// <summary>
        /// Counts only packets that went through AddPacket; calling AddPacketOld or AddPacketNew
        /// directly leaves it unchanged.
        /// </summary>
        public int PacketNumber
        {
            get
            {
                return m_nPacketNumber;
            }
        }

        /// <summary>
        /// Allocates the new array outside the lock and copies only the first m_nDataLength bytes,
        /// so a newSize below DataLength makes Array.Copy throw. The add methods call this while
        /// already holding the lock, which Monitor re-entry allows.
        /// </summary>
        public void ResizeFrameBuffer(long newSize)
        {
            byte[] newBuffer = new byte[newSize];
            lock (SyncRoot)
            {
                if (m_nDataLength > 0)
                    Array.Copy(m_arrFrameData, 0, newBuffer, 0, m_nDataLength);
                m_arrFrameData = newBuffer;
            }
        }

        public void AddPacket(MediaPacket pkt)
        {
            if (m_useNewFormat)
                this.AddPacketNew(pkt);
            else
                this.AddPacketOld(pkt);

            // Incremented outside the frame lock, after the chosen encoder has written the whole
            // packet.
            m_nPacketNumber++;
        }
        public void AddPacketOld(MediaPacket mdiaPacket)
        {
            lock (SyncRoot)
            {
                // Only the first packet sets the timestamp, media types and I-frame type, so a
                // key-frame flag on any later packet has no effect.
                if (m_fInitial)
                {
                    // Getting the initial sample
                    m_nTimestamp = mdiaPacket.ProfileInformation.Timestamp;

                    // Get Major/Minor Rformation
                    m_frmMajorType = mdiaPacket.ProfileInformation.Description.MajorType;
                    m_frmMinorType = mdiaPacket.ProfileInformation.Description.MinorType;

                    // Check if its an I-Frame
                    if ((mdiaPacket.Type & PacketType.PKT_KEYFRAME) != 0)
                        this.FrmType = FrameType.VIDEO_FRM_I;

                    // We're not getting the initial sample
                    m_fInitial = false;
                }

                // 
                // the packet has to be sliced according to the sizes
                // 
                // It seems from some IPC that the packet really needs to be divided into slots
                // this means a packet is stored in the pkt->d.raw.data[Slots].data[24|4096].data segment
                // 
                // Additionally we also need to provide space for the TPKT_XXX information 
                // which means extra space for each packet
                // first we have to find out which fits and how many slots we need
                //

                if (m_nDataLength + mdiaPacket.PayLoadLength + TPKT32_HEADER_LEN > this.m_arrFrameData.Length)
                {
                    // If not grow the frame
                    this.ResizeFrameBuffer(m_nDataLength + mdiaPacket.PayLoadLength + DEFAULT_FRAME_SIZE);
                }

                byte[] lenData;
                long totalLen = mdiaPacket.PayLoadLength;
                long startOffset = 0;

                long dLen = 0;
                do
                {
                    // Each slice header is a marker byte (0xFF for start-of-frame packets,
                    // otherwise 0x04), a zero byte, then a 4-byte length that counts the 6 header
                    // bytes plus the slice data.
                    m_arrFrameData[m_nDataLength] = ((mdiaPacket.Type & PacketType.PKT_STARTOFFRAME) != 0) ?
                        (byte)0xFF : (byte)0x04;
                    m_arrFrameData[m_nDataLength + 1] = 0;
                    m_nDataLength += 2;

                    // Payloads too large for one 32-bit length are split: each full slice carries
                    // uint.MaxValue - 6 data bytes, and the loop repeats with the remainder.
                    if (totalLen > uint.MaxValue - TPKT32_HEADER_LEN)
                    {
                        dLen = uint.MaxValue;
                        totalLen -= uint.MaxValue - TPKT32_HEADER_LEN;
                    }
                    else
                    {
                        // For example, a 100-byte payload gives one header with length 106
                        // followed by the 100 data bytes, advancing m_nDataLength by 106.
                        dLen = totalLen + TPKT32_HEADER_LEN;
                        totalLen = 0;
                    }

                    // Record TPKT Length
                    lenData = BitConverter.GetBytes((uint)dLen);
                    // BitConverter yields host byte order, so reversing it gives big-endian order
                    // on a little-endian host.
                    Array.Reverse(lenData, 0, 4);
                    Array.Copy(lenData, 0, m_arrFrameData, m_nDataLength, 4);
                    m_nDataLength += 4;

                    // Record Data
                    Array.Copy(mdiaPacket.MediaData, mdiaPacket.PayloadOffset + startOffset,
                        m_arrFrameData, m_nDataLength, dLen - TPKT32_HEADER_LEN);
                    // startOffset tracks how much of the payload earlier slices consumed, so the
                    // next slice copies from the right place.
                    startOffset += dLen - TPKT32_HEADER_LEN;

                    // Record the length
                    this.m_nDataLength += (uint)(dLen - TPKT32_HEADER_LEN);
                } while (totalLen > 0);  // this is a do because if the packet is zero bytes which we got from a faulty RTP implementation we would exit here

            }
        }

        public void AddPacketNew(MediaPacket pkt)
        {
            lock (SyncRoot)
            {
                if (m_fInitial)
                {
                    // Getting the initial sample
                    m_nTimestamp = pkt.ProfileInformation.Timestamp;

                    // Get Major/Minor Rformation
                    m_frmMajorType = pkt.ProfileInformation.Description.MajorType;
                    m_frmMinorType = pkt.ProfileInformation.Description.MinorType;

                    // Check if its an I-Frame
                    if ((pkt.Type & PacketType.PKT_KEYFRAME) != 0)
                        this.FrmType = FrameType.VIDEO_FRM_I;

                    // We're not getting the initial sample
                    m_fInitial = false;
                }


                // A watermark block is budgeted as its data plus 16 bytes, and the capacity check
                // below reserves the same 16 bytes for the payload block.
                int watermarkLength = 0;
                if (pkt.Watermark != null)
                    watermarkLength = pkt.Watermark.Length + 16;


                if (m_nDataLength + pkt.PayLoadLength + 16 + watermarkLength
                    > this.m_arrFrameData.Length)
                    // If not grow the frame
                    this.ResizeFrameBuffer(m_nDataLength + pkt.PayLoadLength + DEFAULT_FRAME_SIZE);


                // The block writer takes int offsets and lengths, so larger payloads are rejected
                // before the int casts below.
                if (pkt.PayLoadLength > Int32.MaxValue)
                    throw new ArgumentException("Cannot store packets larger than Int32.MaxValue");


                // The start-of-frame flag takes precedence over the audio flag, and a packet with
                // neither flag is written with block code 0.
                PktBlock.Code blockCode = 0;
                if ((pkt.Type & PacketType.PKT_STARTOFFRAME) != 0)
                {
                    blockCode = PktBlock.Code.MediaData;
                }
                else if ((pkt.Type & PacketType.Audio) != 0)
                {
                    // For audio, the first 8 payload bytes are read as a host-order UInt64
                    // duration, but only while Duration is still 0; once a nonzero value is read,
                    // later audio packets leave it alone.
                    blockCode = PktBlock.Code.AudioPayload;
                    // Use time from audio packet if we dont have one yet ...
                    if (m_nDuration == 0)
                        m_nDuration = BitConverter.ToUInt64(pkt.MediaData, (int)pkt.PayloadOffset);
                }

                // The returned byte count advances m_nDataLength, so the watermark block lands
                // right after the payload block.
                int writeLen = PktBlock.WriteBlock(blockCode, pkt.MediaData,
                    (int)pkt.PayloadOffset, m_arrFrameData, (int)m_nDataLength,
                    (int)pkt.PayLoadLength
                );
                m_nDataLength += (uint)writeLen;

                if (pkt.Watermark != null)
                {
                    writeLen = PktBlock.WriteBlock(PktBlock.Code.Watermark,
                        pkt.Watermark, 0, m_arrFrameData, (int)m_nDataLength,
                        pkt.Watermark.Length
                    );
                    m_nDataLength += (uint)writeLen;
                }
            }
        }

        /// <summary>
        /// Returns the live buffer, not a copy. Only the first DataLength bytes are frame data, and
        /// growing the frame replaces the array, so a reference held from here can go stale.
        /// </summary>
        public byte[] PayLoadData
        {
            get
            {
                lock (SyncRoot)
                {
                    return m_arrFrameData;
                }
            }
        }

        public uint DataLength
        {
            get
            {
                lock (SyncRoot)
                {
                    return m_nDataLength;
                }
            }
        }

        public ulong Timestamp
        {
            get
            {
                return m_nTimestamp;
            }
            set
            {
                m_nTimestamp = value;
            }
        }

        public ulong Duration
        {
            get
            {
                return m_nDuration;
            }
            set
            {
                m_nDuration = value;
            }
        }

        public uint DurationScale
        {
            get
            {
                return m_nDurationScale;
            }
        }

        public FrameType FrmType
        {
            get
            {
                return m_frmType;
            }
            set
            {
                m_frmType = value;
            }
        }

        /// <summary>
        /// With the same scale, Duration is returned unchanged; otherwise MediaTime.ConvertTime
        /// rescales it from DurationScale to newScale.
        /// </summary>
        public ulong ConvertDuration(uint newScale)
        {
            if (m_nDurationScale == newScale)
                return m_nDuration;

            return MediaTime.ConvertTime(m_nDuration, m_nDurationScale, newScale);
        }

        /// <summary>
        /// Initial buffer size and growth headroom: 20 * 1024 = 20480 bytes.
        /// </summary>
        private static readonly uint DEFAULT_FRAME_SIZE = 20 * 1024;
        /// <summary>
        /// Two marker bytes plus a 4-byte length, as used by the older encoding.
        /// </summary>
        private static readonly uint TPKT32_HEADER_LEN = 6;
        private byte[] m_arrFrameData = new byte[DEFAULT_FRAME_SIZE];
        private bool m_fInitial = true;
    }
}
