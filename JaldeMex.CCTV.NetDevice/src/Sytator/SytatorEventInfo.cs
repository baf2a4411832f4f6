/*
 * Parses one Sytator event record from a byte buffer. The record has a 16-byte header of channel,
 * major type, minor type and parameter bytes, then three 32-bit fields for seconds, microseconds
 * and data length, and then that many payload bytes, which are copied into the object. The
 * properties expose these fields read-only.
 */
using System;
using JaldeMex.CCTV.NetDevice;
namespace JaldeMex.CCTV.NetDevice.Sytator
{
    internal class SytatorEventInfo
    {
        private byte m_nChannelID = 0;
        private SYTATOR_EVENT m_nMajor;
        private SYTATOR_EVENT_INFO m_nMinor;
        private byte m_nParam = 0;
        private uint m_nTimeSeconds;
        private uint m_nTimeMicoSeconds;
        private uint m_nDataLen;
        private byte[] m_abData = null;

        /// <summary>
        /// The 32-bit fields are read with BitConverter, so in the machine's byte order. A buffer
        /// too short for the header throws from the indexing or from BitConverter.
        /// </summary>
        internal SytatorEventInfo(byte[] abData, int nOffset)
        {
            //---------------------------------------
            m_nChannelID = abData[nOffset++];
            m_nMajor = (SYTATOR_EVENT)abData[nOffset++];
            m_nMinor = (SYTATOR_EVENT_INFO)abData[nOffset++];
            m_nParam = abData[nOffset++];

            //---------------------------------------
            m_nTimeSeconds = BitConverter.ToUInt32(abData, nOffset);
            nOffset += 4;

            m_nTimeMicoSeconds = BitConverter.ToUInt32(abData, nOffset);
            nOffset += 4;

            m_nDataLen = BitConverter.ToUInt32(abData, nOffset);
            nOffset += 4;

            //---------------------------------------
            if (m_nDataLen > 0)
            {
                // The length is checked against what remains after the header; e.g. a 20-byte
                // buffer read from offset 0 leaves 4 bytes, so a length of 5 throws.
                if (m_nDataLen > (long)abData.Length - nOffset)
                {
                    throw new ArgumentException("Event data length exceeds the received buffer.", "abData");
                }
                m_abData = new byte[m_nDataLen];
                Array.Copy(abData, nOffset, m_abData, 0, m_nDataLen);
            }
        }

        public DateTime EventTimestampUTC
        {
            get
            {
                // Seconds and microseconds since the Unix epoch. A microsecond is 10 ticks, so 60
                // s and 500 µs give 00:01:00.0005.
                DateTime dtUTC = new DateTime(1970, 1, 1, 0, 0, 0);
                dtUTC = dtUTC.AddSeconds(m_nTimeSeconds);
                dtUTC = dtUTC.AddTicks(m_nTimeMicoSeconds * 10);

                return (dtUTC);
            }
        }

        public byte ChannelID
        {
            get { return (m_nChannelID); }
        }

        public byte EventParam
        {
            get { return (m_nParam); }
        }

        public SYTATOR_EVENT EventType
        {
            get { return (m_nMajor); }
        }

        public SYTATOR_EVENT_INFO EventInformation
        {
            get { return (m_nMinor); }
        }

        public uint EventDataLen
        {
            get { return (m_nDataLen); }
        }

        public byte[] EventData
        {
            get { return (m_abData); }
        }
    }
}
