/*
 * Builds the multi-screen display mask request, whose two-byte body is the camera mask written
 * through Sys.HostToNetBytes.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTSetCameraMaskRequest : KTMessage {

        private ushort m_nCameraMask;

        public KTSetCameraMaskRequest() : base() {
            m_nMsgType = KTMsgType.SET_MULTISCREEN_DISPLAY_MASK;
        }

        public ushort CameraMask {
            get {
                return (m_nCameraMask);
            }
            set {
                m_nCameraMask = value;
            }
        }

        /// <summary>
        /// AddCamera and RemoveCamera update the mask through Sys.SetValue and return its new
        /// value. They, and the CameraMask setter, only affect the message if used before the first
        /// Serialise call, which caches the body.
        /// </summary>
        public ushort AddCamera(int nCameraNbr) {
            Sys.SetValue(nCameraNbr, 1, 1, ref m_nCameraMask);
            return (m_nCameraMask);
        }

        public ushort RemoveCamera(int nCameraNbr) {
            Sys.SetValue(nCameraNbr, 1, 0, ref m_nCameraMask);
            return (m_nCameraMask);
        }

        public override byte[] Serialise(bool fContent) {
            byte[] abData = null;
            try {
                if (m_abContent == null) {                            
                    MemoryStream contentStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(contentStream);
                    // A ushort mask yields a two-byte body, so the header length field reads 2.
                    writer.Write(Sys.HostToNetBytes(m_nCameraMask));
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
