/*
 * Parses an asynchronous status message into typed chunks. KTAsyncVSRMessage's constructor reads a
 * 2-byte chunk count, then walks chunk headers made of a 2-byte ID and a 2-byte size. From each
 * known ID it builds an AlarmInfo, MotionInfo, RecordingStatus or VideoLoss and sets the matching
 * has-flag. The *Data properties look for the first chunk of their type only when that flag is
 * set. Each chunk class copies its values out of the buffer when it is constructed, and the
 * two-mask classes answer per-camera questions through Sys.GetBoolValue.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    //*************************************************************************

    public class ChunkInfo
    {
        /// <summary>
        /// Kind of chunk. It keeps its default when the parameterless constructor is used; each
        /// subclass passes its fixed ID through the other constructor.
        /// </summary>
        private KTAsycMsgID m_nChunkID;

        //**********************************************************************

        public ChunkInfo()
        {
        }

        public ChunkInfo(KTAsycMsgID nChunkType)
        {
            m_nChunkID = nChunkType;
        }

        /// <summary>
        /// Writable, so the tag can change after construction, but the *Data lookups in
        /// KTAsyncVSRMessage go by runtime type, not by this value.
        /// </summary>
        public KTAsycMsgID ChunkID
        {
            get { return m_nChunkID; }
            set { m_nChunkID = value; }
        }
    }

    //*************************************************************************

    public class VideoLoss : ChunkInfo
    {
        /// <summary>
        /// Mask A is read for the current state and mask B for the updated flag. Each is a 4-byte
        /// field in the chunk payload.
        /// </summary>
        private uint m_nMaskA;
        private uint m_nMaskB;

        //**********************************************************************

        public bool GetVidLossState(int nCamNumber)
        {
            // The camera number goes to Sys.GetBoolValue as given; nothing here limits its range.
            return Sys.GetBoolValue(nCamNumber, m_nMaskA);
        }

        public bool HasVidLossStateUpdated(int nCamNumber)
        {
            return Sys.GetBoolValue(nCamNumber, m_nMaskB);
        }

        /// <summary>
        /// Reads 8 bytes: mask A at nOffset and mask B at nOffset + 4. KTAsyncVSRMessage only calls
        /// this after its nRemaining &lt; 8 check passes.
        /// </summary>
        public VideoLoss(byte[] abData, int nOffset)
            : base(KTAsycMsgID.VIDEO_LOSS)
        {
            Sys.NetBytesToHost(abData, nOffset, out m_nMaskA);
            Sys.NetBytesToHost(abData, nOffset + 4, out m_nMaskB);
        }

    }

    //*************************************************************************

    public class AlarmInfo : ChunkInfo
    {
        /// <summary>
        /// Same two-mask layout as VideoLoss: A holds the input state and B the updated flag.
        /// </summary>
        private uint m_nMaskA;
        private uint m_nMaskB;

        //**********************************************************************

        public bool GetAlarmInputState(int nCamNumber)
        {
            return Sys.GetBoolValue(nCamNumber, m_nMaskA);
        }

        public bool HasAlarmInputStateUpdated(int nCamNumber)
        {
            return Sys.GetBoolValue(nCamNumber, m_nMaskB);
        }

        /// <summary>
        /// Needs 8 bytes from nOffset, which the nRemaining &lt; 8 check in KTAsyncVSRMessage
        /// guarantees.
        /// </summary>
        public AlarmInfo(byte[] abData, int nOffset)
            : base(KTAsycMsgID.ALARM)
        {
            Sys.NetBytesToHost(abData, nOffset, out m_nMaskA);
            Sys.NetBytesToHost(abData, nOffset + 4, out m_nMaskB);
        }
    }

    //**********************************************************************

    public class MotionInfo : ChunkInfo
    {
        /// <summary>
        /// Same two-mask layout again: A holds the motion state and B the updated flag.
        /// </summary>
        private uint m_nMaskA;
        private uint m_nMaskB;

        //**********************************************************************

        public bool GetMotionState(int nCamNumber)
        {
            return Sys.GetBoolValue(nCamNumber, m_nMaskA);
        }

        public bool HasMotionStateUpdated(int nCamNumber)
        {
            return Sys.GetBoolValue(nCamNumber, m_nMaskB);
        }

        /// <summary>
        /// Needs 8 bytes from nOffset, which the nRemaining &lt; 8 check in KTAsyncVSRMessage
        /// guarantees.
        /// </summary>
        public MotionInfo(byte[] abData, int nOffset)
            : base(KTAsycMsgID.MOTION_STATUS)
        {
            Sys.NetBytesToHost(abData, nOffset, out m_nMaskA);
            Sys.NetBytesToHost(abData, nOffset + 4, out m_nMaskB);
        }
    }

    //**********************************************************************

    public class RecordingStatus : ChunkInfo
    {
        /// <summary>
        /// The whole 4-byte status word. IsRecording treats any nonzero value as recording, so 1
        /// and 0x100 both give true.
        /// </summary>
        private uint m_nStatus;

        //**********************************************************************

        public bool IsRecording
        {
            get { return m_nStatus != 0; }
        }

        public RecordingStatus(byte[] abData, int nOffset)
            : base(KTAsycMsgID.RECORD_STATUS)
        {
            // Needs only 4 bytes at nOffset, matching the nRemaining < 4 check used for this chunk
            // kind.
            Sys.NetBytesToHost(abData, nOffset, out m_nStatus);
        }
    }

    //*************************************************************************

    /// <summary>
    /// KTAsyncVSRMessage
    /// </summary>
    public class KTAsyncVSRMessage
    {
        /// <summary>
        /// The count as declared in the message. ChunkInfoNumber returns it even when fewer chunks
        /// were built, so slots past a break, slots for unknown IDs and slots with short payloads
        /// hold null.
        /// </summary>
        private ushort m_nChunkInfoLen;
        private ChunkInfo[] m_aChunkInfos;
        /// <summary>
        /// Each flag is set only after a chunk of that kind is built. A true Has* property
        /// therefore means the matching *Data lookup returns a non-null chunk.
        /// </summary>
        bool m_fHasMotionInfo = false;
        bool m_fHasRecordingStatus = false;
        bool m_fHasAlarmInfo = false;
        bool m_fHasVideoLossInfo = false;

        //**********************************************************************

        public int ChunkInfoNumber
        {
            get { return m_nChunkInfoLen; }
        }

        public ChunkInfo[] ChunkInfos
        {
            get { return m_aChunkInfos; }
        }

        //**********************************************************************

        public bool HasMotionData
        {
            get
            {
                return m_fHasMotionInfo;
            }
        }

        public MotionInfo MotionData
        {
            get
            {
                if (m_fHasMotionInfo)
                {
                    // Scans in chunk order and returns the first MotionInfo. Null slots fail the
                    // is test and are skipped, and any later MotionInfo is never reached.
                    for (int i = 0; i < m_nChunkInfoLen; i++)
                    {
                        if (m_aChunkInfos[i] is MotionInfo)
                        {
                            return m_aChunkInfos[i] as MotionInfo;
                        }
                    }
                }
                return null;
            }
        }

        //**********************************************************************

        public bool HasRecordingStatusData
        {
            get { return m_fHasRecordingStatus; }
        }

        public RecordingStatus RecordingData
        {
            get { 
                if(m_fHasRecordingStatus)
                {
                    // Same first-match scan as MotionData, for RecordingStatus.
                    for (int i = 0; i < m_nChunkInfoLen; i++)
                    {
                        if (m_aChunkInfos[i] is RecordingStatus)
                        {
                            return m_aChunkInfos[i] as RecordingStatus;
                        }
                    }
                }
                return null; 
            }
        }

        //**********************************************************************

        public bool HasAlarmData
        {
            get { return m_fHasAlarmInfo; }
        }

        public AlarmInfo AlarmData
        {
            get
            {
                if (m_fHasAlarmInfo)
                {
                    // Same first-match scan as MotionData, for AlarmInfo.
                    for (int i = 0; i < m_nChunkInfoLen; i++)
                    {
                        if (m_aChunkInfos[i] is AlarmInfo)
                        {
                            return m_aChunkInfos[i] as AlarmInfo;
                        }
                    }
                }
                return null;
            }
        }

        //**********************************************************************

        public bool HasVideoLossData
        {
            get
            {
                return m_fHasVideoLossInfo;
            }
        }

        public VideoLoss VidLossData
        {
            get
            {
                if(m_fHasVideoLossInfo)
                {
                    // Same first-match scan as MotionData, for VideoLoss.
                    for (int i = 0; i < m_nChunkInfoLen; i++)
                    {
                        if (m_aChunkInfos[i] is VideoLoss)
                        {
                            return m_aChunkInfos[i] as VideoLoss;
                        }
                    }
                }
                return null;
            }
        }

        public KTAsyncVSRMessage(byte[] abData, int nOffset, int nDataSize)
        {
            // The parse limit starts at the buffer end and is narrowed to nOffset + nDataSize when
            // that is smaller. A negative nDataSize keeps the whole buffer, and the long cast
            // stops the sum from overflowing int. Example: with a 100-byte buffer and offset 10, a
            // size of 30 gives nEnd 40, while a size of 200 leaves nEnd at 100.
            int nEnd = abData.Length;
            if (nDataSize >= 0 && (long)nOffset + nDataSize < nEnd)
            {
                nEnd = nOffset + nDataSize;
            }

            // A negative offset, an offset at or past nEnd, or fewer than two bytes left for the
            // count gives count 0 and an empty, non-null array.
            if (nOffset < 0 || nEnd - nOffset < 2)
            {
                m_nChunkInfoLen = 0;
                m_aChunkInfos = new ChunkInfo[0];
                return;
            }

            Sys.NetBytesToHost(abData, nOffset, out m_nChunkInfoLen);
            nOffset += 2;

            // Sized from the declared count before any chunk is checked; entries stay null until a
            // chunk is built for them.
            m_aChunkInfos = new ChunkInfo[m_nChunkInfoLen];

            for (int i = 0; i < m_nChunkInfoLen; i++)
            {
                ushort nChunkID = 0;
                ushort nChunkSize = 0;

                // Stops when a 4-byte chunk header no longer fits. This also catches an nOffset
                // pushed past nEnd by a large chunk size, since nEnd - nOffset is then negative.
                // Example: a count of 3 with bytes for only one chunk leaves slots 1 and 2 null.
                if (nEnd - nOffset < 4)
                {
                    break;
                }

                Sys.NetBytesToHost(abData, nOffset, out nChunkID);
                nOffset += 2;

                Sys.NetBytesToHost(abData, nOffset, out nChunkSize);
                nOffset += 2;

                // Bytes left after the header. Each known ID needs its whole payload here; if it
                // is short, the slot stays null and the flag stays unset.
                int nRemaining = nEnd - nOffset;

                // Unknown IDs match no case and leave their slot null.
                switch (nChunkID)
                {
                    case (ushort)KTAsycMsgID.ALARM:
                        if (nRemaining < 8) break;
                        m_aChunkInfos[i] = new AlarmInfo(abData, nOffset);
                        m_fHasAlarmInfo = true;
                        break;

                    case (ushort)KTAsycMsgID.MOTION_STATUS:
                        if (nRemaining < 8) break;
                        m_aChunkInfos[i] = new MotionInfo(abData, nOffset);
                        m_fHasMotionInfo = true;
                        break;

                    case (ushort)KTAsycMsgID.RECORD_STATUS:
                        if (nRemaining < 4) break;
                        m_aChunkInfos[i] = new RecordingStatus(abData, nOffset);
                        m_fHasRecordingStatus = true;
                        break;

                    case (ushort)KTAsycMsgID.VIDEO_LOSS:
                        if (nRemaining < 8) break;
                        m_aChunkInfos[i] = new VideoLoss(abData, nOffset);
                        m_fHasVideoLossInfo = true;
                        break;
                }

                // Moves on by the declared chunk size, not by how many bytes the chunk class read,
                // so the size field alone places the next header. A size of 0 puts the next header
                // right after this one.
                nOffset += nChunkSize;
            }
        }
    }
}
