/*
 * Decodes fixed-layout status notifications from a byte buffer at a given offset. Camera state,
 * recording state, alarm input and alarm output changes each read two consecutive 4-byte unsigned
 * values, and an event notification reads two 4-byte values plus a 2-byte duration. Values follow
 * the machine's byte order through BitConverter, and nDataSize is not read; BitConverter throws
 * when fewer bytes remain than a field needs.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    class LGRCameraStateChanged
    {
        private uint m_nCamID = 0;
        private uint m_nCamState = 0;

        public uint CamID
        {
            set { m_nCamID = value; }
            get { return m_nCamID; }
        }

        public uint CameraState
        {
            set { m_nCamState = value; }
            get { return m_nCamState; }
        }

        /// <summary>
        /// Camera ID at nOffset and state at nOffset + 4, 8 bytes in all.
        /// </summary>
        public LGRCameraStateChanged(byte[] abData, int nOffset, int nDataSize)
        {
            m_nCamID = BitConverter.ToUInt32(abData, nOffset);
            m_nCamState = BitConverter.ToUInt32(abData, nOffset + sizeof(UInt32));
        }
    }

    class LGRRecordStateChanged
    {
        private uint m_nCamID = 0;
        private uint m_nRecType = 0;

        public uint CamID
        {
            set { m_nCamID = value; }
            get { return m_nCamID; }
        }

        public uint RecordingType
        {
            set { m_nRecType = value; }
            get { return m_nRecType; }
        }

        /// <summary>
        /// Camera ID at nOffset and recording type at nOffset + 4, 8 bytes in all.
        /// </summary>
        public LGRRecordStateChanged(byte[] abData, int nOffset, int nDataSize)
        {
            m_nCamID = BitConverter.ToUInt32(abData, nOffset);
            m_nRecType = BitConverter.ToUInt32(abData, nOffset + sizeof(UInt32));
        }
    }

    /// <summary>
    /// Alarm input change: 4-byte alarm ID then 4-byte state. The ID can be used to index
    /// TaldazoTrigSvc state through UpdateAIState.
    /// </summary>
    class LGRAlarmInStateChanged
    {
        private uint m_nAlarmID = 0;
        private uint m_nAIState = 0;

        public uint AlarmID
        {
            set { m_nAlarmID = value; }
            get { return m_nAlarmID; }
        }

        public uint AlarmInputState
        {
            set { m_nAIState = value; }
            get { return m_nAIState; }
        }

        /// <summary>
        /// On a little-endian machine the bytes 02 00 00 00 01 00 00 00 give AlarmID 2 and
        /// AlarmInputState 1.
        /// </summary>
        public LGRAlarmInStateChanged(byte[] abData, int nOffset, int nDataSize)
        {
            m_nAlarmID = BitConverter.ToUInt32(abData, nOffset);
            m_nAIState = BitConverter.ToUInt32(abData, nOffset + sizeof(UInt32));
        }
    }

    class LGRAlarmOutStateChanged
    {
        private uint m_nCamID = 0;
        private uint m_nAOState = 0;

        public uint CamID
        {
            set { m_nCamID = value; }
            get { return m_nCamID; }
        }

        public uint AlarmOutputState
        {
            set { m_nAOState = value; }
            get { return m_nAOState; }
        }

        public LGRAlarmOutStateChanged(byte[] abData, int nOffset, int nDataSize)
        {
            // Camera ID at nOffset and output state at nOffset + 4, 8 bytes in all.
            m_nCamID = BitConverter.ToUInt32(abData, nOffset);
            m_nAOState = BitConverter.ToUInt32(abData, nOffset + sizeof(UInt32));
        }
    }

    class LGREventOccurred
    {
        private uint m_nCamID = 0;
        private uint m_nEvent = 0;
        private ushort n_nDurationTime = 0;

        public uint CamID
        {
            set { m_nCamID = value; }
            get { return m_nCamID; }
        }

        public uint CamEvent
        {
            set { m_nEvent = value; }
            get { return m_nEvent; }
        }

        public ushort EventDuration
        {
            set { n_nDurationTime = value; }
            get { return n_nDurationTime; }
        }

        public LGREventOccurred(byte[] abData, int nOffset, int nDataSize)
        {
            m_nCamID = BitConverter.ToUInt32(abData, nOffset);
            m_nEvent = BitConverter.ToUInt32(abData, nOffset + sizeof(UInt32));
            // The duration is a 2-byte value at nOffset + 8, so this record spans 10 bytes.
            n_nDurationTime = BitConverter.ToUInt16(abData, nOffset + sizeof(UInt32) + sizeof(UInt32));
        }
    }
}
