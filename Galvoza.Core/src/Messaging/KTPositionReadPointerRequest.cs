/*
 * Builds the request that moves the read pointer to a given time. The body is the first four bytes
 * of Position.TimeStampBytes, taken on the first Serialise call.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTPositionReadPointerRequest : KTMessage {

        private WelbevelDateTime m_absPosition;

        public KTPositionReadPointerRequest() : base() {
            m_nMsgType = KTMsgType.POSITION_READ_POINTER_REQUEST;
        }

        public WelbevelDateTime Position {
            get {
                return (m_absPosition);
            }
            set {
                m_absPosition = value;
            }

        }
  
        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    // Position has no default, so it must be set before serialising. A null value
                    // throws here, and the finally block still runs base.Serialise before the
                    // exception reaches the caller.
                    contentStream.Write(this.m_absPosition.TimeStampBytes, 0, 4);
                    m_abContent = new MemoryStream(contentStream.GetBuffer(), 0, (int) contentStream.Length, true, true);
                    contentStream.Close();
                }
            } finally {
                abData = base.Serialise(true);
            } 
            return (abData);
        }

    }

}
