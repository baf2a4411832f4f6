/*
 * Builds the bandwidth-setting request. Its body is the chunk delay followed by the maximum chunk
 * size, each passed through Sys.HostToNetBytes. Serialise fills the inherited content stream once
 * and then lets KTMessage prepend the header, so both properties must be set before the first
 * call.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTBandwidthSettingRequest : KTMessage {

        private int m_nChunkDelay;
        private int m_nMaxChunkSize;

        public KTBandwidthSettingRequest() : base() {
            m_nMsgType = KTMsgType.BANDWIDTH_SETTING_REQUEST;
        }

        public int ChunkDelay {
            get {
                return (m_nChunkDelay);
            }
            set {
                m_nChunkDelay = value;
            }
        }

        public int MaxChunkSize {
            get {
                return (m_nMaxChunkSize);
            }
            set {
                m_nMaxChunkSize = value;
            }
        }

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(contentStream);
                    writer.Write(Sys.HostToNetBytes(m_nChunkDelay));
                    writer.Write(Sys.HostToNetBytes(m_nMaxChunkSize));
                    // Wraps the written bytes in a publicly visible stream that starts at index 0.
                    // This lets KTMessage.Serialise call GetBuffer and copy exactly Length bytes
                    // from the start.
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
