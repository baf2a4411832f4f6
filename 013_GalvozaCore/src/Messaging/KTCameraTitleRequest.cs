/*
 * Defines two types for camera titles. The request carries no content, so it serialises to a bare
 * header with a zero length. The reply holder keeps a reference to a received byte window.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTCameraTitleRequest : KTMessage {

        public KTCameraTitleRequest() : base() {
            m_nMsgType = KTMsgType.CAMERA_TITLE_REQUEST;
        }

    }
  
    public class KTCameraTitleRequestReply {

        private byte[] m_abTitleData;
        private int    m_nOffset;
        private int    m_nDataLen;

        /// <summary>
        /// Returns the whole array passed to the constructor, not just the window that starts at
        /// the stored offset.
        /// </summary>
        public byte[] CameraTitles {
            get {
                return (m_abTitleData);
            }
            set {
                m_abTitleData = value;
            }
        }
  
        public KTCameraTitleRequestReply(byte[] abData, int nOffset, int nDataSize) {
            m_abTitleData = abData;
            m_nOffset  = nOffset;
            m_nDataLen = nDataSize;
        }

    }

}
