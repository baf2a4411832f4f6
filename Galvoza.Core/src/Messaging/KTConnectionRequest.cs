/*
 * Builds the connection request, whose body is one byte of connection type followed by the raw
 * password bytes. The type defaults to NORMAL_TYPE_MEDIUM_PRIORITY and the password to four zero
 * bytes. Unless they are changed before the first Serialise call, this gives a five-byte body and
 * a 13-byte message.
 */
using System.IO;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTConnectionRequest : KTMessage {

        private KTConnectionType m_nConnType;
        private byte[] m_abPassword = new byte[4];

        public KTConnectionRequest() : base() {
            m_nMsgType = KTMsgType.CONNECTION_REQUEST;
            m_nConnType = KTConnectionType.NORMAL_TYPE_MEDIUM_PRIORITY;
        }

        public byte[] Password {
            get {
                return (m_abPassword);
            }
            set {
                m_abPassword = value;
            }
        }

        public KTConnectionType ConnectionType {
            get {
                return (m_nConnType);
            }
            set {
                m_nConnType = value;
            }
        }

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(contentStream);
                    writer.Write((byte) m_nConnType);
                    // The whole array is written, so the body length follows Password's length.
                    // The getter hands out this same array, so changes made to it before
                    // serialising are sent.
                    writer.Write(m_abPassword, 0, m_abPassword.Length);
                    m_abContent = new MemoryStream(contentStream.GetBuffer(), 0, (int) contentStream.Length, true, true);
                    contentStream.Close();
                    writer.Close();
                }
            } finally {
                abData = base.Serialise(true);
            } 
            return (abData);
        }

    }
}
