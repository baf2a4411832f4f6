using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// VideoStreamSelectReply, the reply to the message VideoStreamSelectRequest.
    /// Once the information requested by VideoStreamSelectRequest is bound together
    /// at the KVM, a reply message is sent to the corresponding statement object to verify.
    /// </summary>
    public class KTVideoStreamSelectReply
    {
        private KTVideoStreamStatus m_nStatus;
        private ushort m_nStreamID;
        private byte m_nCameraNumber;
        private KTStreamType m_nStreamType;

        //**********************************************************************

        public KTVideoStreamStatus StreamSelectResult
        {
            get { return m_nStatus; }
            set { m_nStatus = value; }
        }

        public ushort StreamID
        {
            get { return m_nStreamID; }
            set { m_nStreamID = value; }
        }

        public byte CameraNumber
        {
            get { return m_nCameraNumber; }
            set { m_nCameraNumber = value; }
        }

        public KTStreamType StreamType
        {
            get { return m_nStreamType; }
            set { m_nStreamType = value; }
        }

        //**********************************************************************

        public KTVideoStreamSelectReply(byte[] abData, int nOffset, int nDataSize)
        {
            // The layout is a 1-byte status, a 2-byte stream id, a 1-byte camera and a 1-byte
            // stream type. That is 5 bytes, and nDataSize is not checked.
            m_nStatus = (KTVideoStreamStatus)abData[nOffset];
            nOffset++;

            Sys.NetBytesToHost(abData, nOffset, out m_nStreamID);
            nOffset += 2;

            m_nCameraNumber = abData[nOffset++];
            m_nStreamType = (KTStreamType)abData[nOffset];
        }
    }
}
