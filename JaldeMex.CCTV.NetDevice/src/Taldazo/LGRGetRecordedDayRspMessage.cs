/*
 * Parses a recorded-day response laid out as three 8-byte values (camera bits, start time, end
 * time) followed by 35 bytes copied into RecordedDays, 59 bytes in all from nOffset.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    class LGRGetRecordedDayRspMessage
    {
        private UInt64 m_nCamBit = new UInt64();
        private UInt64 m_nStartTime = new UInt64();
        private UInt64 m_nEndTime = new UInt64();
        public UInt64 CamBits
        {
            set { m_nCamBit = value; }
            get { return m_nCamBit; }
        }
        public UInt64 StartTime
        {
            set { m_nStartTime = value; }
            get { return m_nStartTime; }
        }
        public UInt64 EndTime
        {
            set { m_nEndTime = value; }
            get { return m_nEndTime; }
        }

        private byte[] m_aRecDay = new byte[35];
        public byte[] RecordedDays
        {
            set { m_aRecDay = value; }
            get { return m_aRecDay; }
        }
                
        internal LGRGetRecordedDayRspMessage(byte[] abData, int nOffset, int nDataLen)
        {
            int nPos = 0;

            // Each value is read as a signed Int64 and cast, which keeps the bit pattern; fields
            // sit at offsets 0, 8 and 16.
            m_nCamBit = (UInt64)BitConverter.ToInt64(abData, nOffset);
            nPos += (sizeof(UInt64));

            m_nStartTime = (UInt64)BitConverter.ToInt64(abData, nOffset + nPos);
            nPos += (sizeof(UInt64));

            m_nEndTime = (UInt64)BitConverter.ToInt64(abData, nOffset + nPos);
            nPos += (sizeof(UInt64));

            // The day bytes start at nOffset + 24; a buffer shorter than nOffset + 59 makes the
            // reads or Array.Copy throw.
            Array.Copy(abData, nOffset + nPos, m_aRecDay, 0, 35);
        }
    }
}
