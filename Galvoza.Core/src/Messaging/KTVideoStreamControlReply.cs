/*
 * Decodes a video stream control reply from a buffer. It reads a status byte at nOffset, a 2-byte
 * stream ID at nOffset + 1, and a 4-byte time value at nOffset + 3 that is wrapped in
 * WelbevelDateTime. The caller must supply at least those 7 bytes from nOffset, since this code
 * reads them without checking the length.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    public class KTVideoStreamControlReply
    {
        private KTVideoStreamStatus m_nStatus;
        private ushort m_nStreamID;
        private WelbevelDateTime m_startTime;

        //**********************************************************************

        public KTVideoStreamStatus ControlStreamResult
        {
            get { return m_nStatus; }
            set { m_nStatus = value; }
        }

        public ushort StreamID
        {
            get { return m_nStreamID; }
            set { m_nStreamID = value; }
        }

        public WelbevelDateTime StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        public KTVideoStreamControlReply(byte[] abData, int nOffset, int nDataSize)
        {
            m_nStatus = (KTVideoStreamStatus)abData[nOffset];
            nOffset++;

            Sys.NetBytesToHost(abData, nOffset, out m_nStreamID);
            nOffset += 2;

            // The time value is read into a uint first because WelbevelDateTime is built from that
            // converted number.
            uint tmpUtime = 0;
            Sys.NetBytesToHost(abData, nOffset, out tmpUtime);
            m_startTime = new WelbevelDateTime(tmpUtime);
        }
    }
}
