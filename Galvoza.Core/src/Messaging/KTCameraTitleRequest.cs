/*
 * Defines the camera-title request, which is sent with an empty body, and a reply holder that
 * keeps a received buffer with an offset and length instead of copying it.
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

        public byte[] CameraTitles {
            get {
                if (m_abTitleData == null) return (null);
                // Each read copies the slice into a new array, so callers can change the result
                // without touching the shared buffer. The range is only checked, by Array.Copy, at
                // this point.
                byte[] abTitles = new byte[m_nDataLen];
                System.Array.Copy(m_abTitleData, m_nOffset, abTitles, 0, m_nDataLen);
                return (abTitles);
            }
            set {
                m_abTitleData = value;
                m_nOffset  = 0;
                m_nDataLen = (value == null) ? 0 : value.Length;
            }
        }
  
        public KTCameraTitleRequestReply(byte[] abData, int nOffset, int nDataSize) {
            m_abTitleData = abData;
            m_nOffset  = nOffset;
            m_nDataLen = nDataSize;
        }

    }

}
