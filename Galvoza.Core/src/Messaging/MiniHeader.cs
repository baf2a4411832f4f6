using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    //**********************************************************************

    /// <summary>
    /// Mini header for DVR blad
    /// </summary>
    public class KTBladeMiniHeader
    {
        private WelbevelDateTime m_lastUpdateTime;
        private WelbevelDateTime m_recStartTime;
        private WelbevelDateTime m_recEndTime;
        private ushort m_nDiskID;
        private uint m_nBlockNumber;
        private byte m_nInputNumber;
        private byte m_nUnknown1;
        private ushort m_nAlarmMap;
        private ushort m_nEventMap;
        private uint m_nVidLossMap;
        private ushort m_nUnknown3;
        private ushort m_nUnknown4;

        //**********************************************************************

        /// <summary>
        /// Last overwrite Date&Time for this block.
        /// </summary>
        public WelbevelDateTime LastOvewriteTime
        {
            get { return m_lastUpdateTime; }
        }

        /// <summary>
        /// recoding start Date&Time for this block
        /// </summary>
        public WelbevelDateTime StartRecordTime
        {
            get { return m_recStartTime; }
        }

        /// <summary>
        /// Block recoding end Date&Time.
        /// </summary>
        public WelbevelDateTime EndRecordTime
        {
            get { return m_recEndTime; }
        }

        /// <summary>
        /// which disk for this block.
        /// </summary>
        public ushort DiskID
        {
            get { return m_nDiskID; }
        }

        /// <summary>
        /// Block Number of this mini header.
        /// </summary>
        public uint BlockNumber
        {
            get { return m_nBlockNumber; }
        }

        /// <summary>
        /// The input number is taken from the input byte at a bit position and width given by
        /// Sys.GetValue(3, 5). That byte also carries the alarm and event flags.
        /// </summary>
        public byte InputNumber { get { return Sys.GetValue(3, 5, m_nInputNumber); } }

        /// <summary>
        /// If VIDEO LOSS occured at this block recording time.
        /// </summary>
        public bool IsVideoLoss { get { return Sys.GetBoolValue(this.InputNumber + 8, m_nVidLossMap); } }
        /// <summary>
        /// If ALARM occured at this block recording time.
        /// </summary>
        public bool IsAlarm { get { return Sys.GetBoolValue(2, m_nInputNumber); } }
        /// <summary>
        /// If EVENT occured at this block recording time.
        /// </summary>
        public bool IsEvent { get { return Sys.GetValue(0, 2, m_nInputNumber) == 0x3; } }

        /// <summary>
        /// constructor, create a mini header from a data block.
        /// </summary>
        /// <param name="abData"></param>
        /// <param name="nOffset"></param>
        public KTBladeMiniHeader(byte[] abData, int nOffset)
        {
            // The layout is 3 timestamps of 4 bytes, disk id 2, block 4, input 1, one unknown
            // byte, alarm 2, event 2, video loss 4, and two unknown fields of 2. That makes 32
            // bytes, matching MINIHEADER_SIZE. Every multi-byte field is converted from network
            // order.
            uint tmp = 0;

            Sys.NetBytesToHost(abData, nOffset, out tmp);
            m_lastUpdateTime = new WelbevelDateTime(tmp);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out tmp);
            m_recStartTime = new WelbevelDateTime(tmp);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out tmp);
            m_recEndTime = new WelbevelDateTime(tmp);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out m_nDiskID);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nBlockNumber);
            nOffset += 4;

            m_nInputNumber = abData[nOffset++];
            m_nUnknown1 = abData[nOffset++];

            Sys.NetBytesToHost(abData, nOffset, out m_nAlarmMap);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nEventMap);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nVidLossMap);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out m_nUnknown3);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nUnknown4);
        }
    }

    //*************************************************************************
    public class KTMiniHeader
    {
        private WelbevelDateTime m_lastUpdateTime;
        private WelbevelDateTime m_recStartTime;
        private WelbevelDateTime m_recEndTime;
        private ushort m_nDiskID;
        private uint m_nBlockNumber;
        private ushort m_nVidMap;
        private ushort m_nAlarmMap;
        private ushort m_nEventMap;
        private ushort m_nUnknown;
        private ushort m_nVidLossMap;
        private ushort m_nUnknown2;
        private ushort m_nUnknown3;

        //**********************************************************************

        /// <summary>
        /// Last overwrite Date&Time for this block.
        /// </summary>
        public WelbevelDateTime LastOvewriteTime
        {
            get { return m_lastUpdateTime; }
        }

        /// <summary>
        /// recoding start Date&Time for this block
        /// </summary>
        public WelbevelDateTime StartRecordTime
        {
            get { return m_recStartTime; }
        }

        /// <summary>
        /// Block recoding end Date&Time.
        /// </summary>
        public WelbevelDateTime EndRecordTime
        {
            get { return m_recEndTime; }
        }

        /// <summary>
        /// which disk for this block.
        /// </summary>
        public ushort DiskID
        {
            get { return m_nDiskID; }
        }

        /// <summary>
        /// Block Number of this mini header.
        /// </summary>
        public uint BlockNumber
        {
            get { return m_nBlockNumber; }
        }

        /// <summary>
        /// If camera##(nCamera) was the sigle input for this block recording.
        /// </summary>
        /// <param name="nCamera">camera number.</param>
        /// <returns>true:have video ;  false: no video</returns>
        public bool HasVideoPresent(int nCamera)
        {
            return Sys.GetBoolValue(nCamera, m_nVidMap);
        }

        /// <summary>
        /// A camera is absent when it is neither recorded as present nor flagged with video loss.
        /// </summary>
        public bool HasVideoAbsence(int nCamera)
        {
            return !HasVideoPresent(nCamera) && !HasVideoLoss(nCamera);
        }

        /// <summary>
        /// If video of camera nCamera have recording loss at this block.
        /// </summary>
        /// <param name="nCamera">camera number</param>
        /// <returns></returns>
        public bool HasVideoLoss(int nCamera)
        {
            return Sys.GetBoolValue(nCamera, m_nVidLossMap);
        }

        /// <summary>
        /// If there was some alarm at the recording time.
        /// </summary>
        /// <param name="nCamera">camera number</param>
        /// <returns></returns>
        public bool HasAlarm(int nCamera)
        {
            return Sys.GetBoolValue(nCamera, m_nAlarmMap);
        }

        /// <summary>
        /// If there was some event at the recording time.
        /// </summary>
        /// <param name="nCamera">camera number</param>
        /// <returns></returns>
        public bool HasEvent(int nCamera)
        {
            return Sys.GetBoolValue(nCamera, m_nEventMap);
        }

        /// <summary>
        /// constructor, create a mini header from a data block.
        /// </summary>
        /// <param name="abData"></param>
        /// <param name="nOffset"></param>
        public KTMiniHeader(byte[] abData, int nOffset)
        {
            // The layout is 3 timestamps of 4 bytes, disk id 2, block 4, then seven 2-byte fields:
            // video, alarm, event, unknown, video loss and two unknowns. That makes 32 bytes,
            // matching MINIHEADER_SIZE.
            uint tmp = 0;

            Sys.NetBytesToHost(abData, nOffset, out tmp);
            m_lastUpdateTime = new WelbevelDateTime(tmp);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out tmp);
            m_recStartTime = new WelbevelDateTime(tmp);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out tmp);
            m_recEndTime = new WelbevelDateTime(tmp);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out m_nDiskID);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nBlockNumber);
            nOffset += 4;

            Sys.NetBytesToHost(abData, nOffset, out m_nVidMap);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nAlarmMap);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nEventMap);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nUnknown);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nVidLossMap);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nUnknown2);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nUnknown3);
        }
    }
}
