/*
 * Builds the mini-header request, whose one-byte body is the disk volume index, cached after the
 * first Serialise call.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTMultiVolumeMiniHeaderRequest : KTMessage {

        private byte m_nVolumeIndex;

        public KTMultiVolumeMiniHeaderRequest() : base() {
            m_nMsgType = KTMsgType.MULTI_VOLUME_MINIHEADER_REQ;
        }

        public byte DiskVolume {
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
                    // BinaryWriter writes a byte value as exactly one byte, so the body is always
                    // one byte long.
                    writer.Write(m_nVolumeIndex);
                    m_abContent = new MemoryStream(contentStream.GetBuffer(), 0, (int) contentStream.Length, true, true);
                    contentStream.Close();
                    writer.Close();
                }
            } finally {
                // Unlike the other requests, this passes fContent through. With false it yields
                // just the eight-byte header, whose length field still counts the one-byte body
                // built above.
                abData = base.Serialise(fContent);
            }
            return (abData);
        }

    }

}
