/*
 * Builds the open-video-stream request. Its body holds, in order, the stream type, the camera
 * number, the destination port in network order, the destination address bytes and the NAT
 * setting. The body is built once on the first Serialise call and reused after that.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTOpenVideoStream : KTMessage {          

        private KTStreamType m_nStreamType;
        private int m_nCameraNumber;
        private ushort m_nDestinationPort;
        private byte[] m_abDestinationAddress;
        private int m_nNAT;

        public KTOpenVideoStream() : base() {
            m_nMsgType = KTMsgType.OPEN_A_VIDEO_STREAM;
        }

        public byte[] DestinationAddress {
            get {
                return (m_abDestinationAddress);
            }
            set {
                m_abDestinationAddress = value;
            }
        }

        public ushort DestinationPort {
            get {
                return (m_nDestinationPort);
            }
            set {
                m_nDestinationPort = value;
            }
        }

        public KTStreamType StreamType {
            get {
                return (m_nStreamType);
            }
            set {
                m_nStreamType = value;
            }
        }

        public int CameraNumber {
            get {
                return (m_nCameraNumber);
            }
            set {
                m_nCameraNumber = value;
            }
        }

        public int NATSetting {
            get {
                return (m_nNAT);
            }
            set {
                m_nNAT = value;
            }
        }

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(contentStream);
                    writer.Write((byte) m_nStreamType);
                    // The int properties are cut to their low byte here, so a camera number of 257
                    // goes out as 1; NATSetting is cut the same way.
                    writer.Write((byte) m_nCameraNumber);
                    writer.Write(Sys.HostToNetBytes(m_nDestinationPort));
                    // On a little-endian host the address goes through Sys.GetReverseBytes before
                    // writing; otherwise it is written as stored. The address is written whole, so
                    // its length sets the body length, and DestinationAddress must be set before
                    // serialising.
                    writer.Write(Sys.LittleEndian ? Sys.GetReverseBytes(m_abDestinationAddress) : m_abDestinationAddress);
                    writer.Write((byte) m_nNAT);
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
