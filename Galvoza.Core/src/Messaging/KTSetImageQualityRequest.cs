/*
 * Builds the image-quality request, whose one-byte body is the ImageResolution value cast to byte,
 * cached on the first Serialise call.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

using Galvoza.Shared;

namespace Galvoza.Core.Messaging {
    public class KTSetImageQualityRequest : KTMessage {

        private ImageSize m_nImageSize;

        public KTSetImageQualityRequest() : base() {
            m_nMsgType = KTMsgType.SET_IMAGE_QUALITY;
        }

        public ImageSize ImageResolution {
            get {
                return (m_nImageSize);
            }
            set { 
                m_nImageSize = value;
            }
        }

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    // The cast keeps the low byte of the enum's underlying value. A single
                    // WriteByte makes the body exactly one byte and the header length 1.
                    contentStream.WriteByte((byte) m_nImageSize);
                    m_abContent = new MemoryStream(contentStream.GetBuffer(), 0, (int) contentStream.Length, true, true);
                    contentStream.Close();
                }
            } finally {
                // With the body in place, the base call adds the eight-byte header, giving a
                // nine-byte message.
                abData = base.Serialise(true);
            } 
            return (abData);
        }

    }

}
