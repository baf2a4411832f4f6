using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging
{
    /// <summary>
    /// OpenVideoStreamReply, this message is the reply to KTOpenVideoStream message.
    /// it carries three data, the reply result, stream identifier and local port the server selected.
    /// </summary>
    public class KTOpenVideoStreamReply
    {
        private KTVideoStreamStatus m_nOpenResult;
        private ushort m_nStreamID;
        private ushort m_nLocalPort;

        //**********************************************************************

        /// <summary>
        /// Stream open result.
        /// </summary>
        public KTVideoStreamStatus OpenStreamResult
        {
            get { return m_nOpenResult; }
            set { m_nOpenResult = value; }
        }

        /// <summary>
        /// assigned stream ID from KVM.
        /// </summary>
        public ushort StreamID
        {
            get { return m_nStreamID; }
            set { m_nStreamID = value; }
        }

        /// <summary>
        /// local port for this connection.
        /// </summary>
        public ushort LocalPort
        {
            get { return m_nLocalPort; }
            set { m_nLocalPort = value; }
        }

        public KTOpenVideoStreamReply(byte[] abData, int nOffset, int nDataSize)
        {
            // The layout is a 1-byte status, then the stream id and local port, each 2 bytes in
            // network order. nDataSize is not checked, so at least 5 bytes must be present.
            m_nOpenResult = (KTVideoStreamStatus)abData[nOffset];
            nOffset++;

            Sys.NetBytesToHost(abData, nOffset, out m_nStreamID);
            nOffset += 2;

            Sys.NetBytesToHost(abData, nOffset, out m_nLocalPort);
        }
    }
}
