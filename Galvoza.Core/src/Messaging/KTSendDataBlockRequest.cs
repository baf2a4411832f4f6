/*
 * Builds the request for a single data block. The body is only the block number, written through
 * Sys.HostToNetBytes. It is built once, so later changes to BlockNumber are not sent unless
 * Content is replaced or cleared.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTSendDataBlockRequest : KTMessage {

        private uint m_nBlockNumber;

        public uint BlockNumber {
            get {
                return (m_nBlockNumber);
            }
            set { 
                m_nBlockNumber = value;
            }
        }

        public KTSendDataBlockRequest() : base() {
            m_nMsgType = KTMsgType.SEND_BLOCK_REQUEST;
        }

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(contentStream);
                    writer.Write(Sys.HostToNetBytes(m_nBlockNumber));
                    // The wrapper starts at index 0 of the written buffer, matching the base
                    // class, which copies from the start of GetBuffer.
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
