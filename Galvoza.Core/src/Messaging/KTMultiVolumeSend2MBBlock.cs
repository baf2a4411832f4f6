/*
 * Builds the request for one 2MB block of a volume: a five-byte body holding the block number in
 * network order followed by the volume index byte. The body is built on the first Serialise call
 * and reused afterwards. Later changes to BlockNumber or VolumeIndex are not sent unless Content
 * is cleared.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTMultiVolumeSend2MBBlock : KTMessage {

        private uint m_nBlockNumber;

        private byte m_nVolumeIndex;

        public KTMultiVolumeSend2MBBlock() : base() {
            m_nMsgType = KTMsgType.MULTI_VOLUME_SEND_2MB_BLOCK;
        }

        public uint BlockNumber {
            get {
                return (m_nBlockNumber);
            }
            set { 
                m_nBlockNumber = value;
            }
        }

        public byte VolumeIndex {
            get {
                return (m_nVolumeIndex);
            }
            set {
                m_nVolumeIndex = value;
            }
        }

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(contentStream);
                    writer.Write(Sys.HostToNetBytes(m_nBlockNumber));
                    writer.Write(m_nVolumeIndex);
                    m_abContent = new MemoryStream(contentStream.GetBuffer(), 0, (int) contentStream.Length, true, true);
                    contentStream.Close();
                    writer.Close();
                }
            } finally {
                // Runs even when building the body throws; the exception still propagates
                // afterwards.
                abData = base.Serialise(true);
            }      
            return (abData);
        }

    }

}
