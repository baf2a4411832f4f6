/*
 * Builds the request for the previous wavelet. It has the same three-byte body as
 * KTSendNextWavelet (camera number, speed and a fixed field count of 15) and differs only in
 * message type.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTSendPreviousWavelet : KTMessage {

        private byte m_nCameraNumber;
        private bool m_fMultiScreen;
        private byte m_nSpeed;
        /// <summary>
        /// Field count sent in the third byte; it has no setter.
        /// </summary>
        private byte m_nFields = 15;

        public KTSendPreviousWavelet() : base() {
            m_nMsgType = KTMsgType.SEND_PREV_WAVELET;
        }

        public byte CameraNumber {
            get {
                return (m_nCameraNumber);
            }
            set {
                m_nCameraNumber = value;
            }
        }

        public bool MultiScreenMode {
            get {
                return (m_fMultiScreen);
            }
            set {
                m_fMultiScreen = value;
            }
        }

        public byte Speed {
            get {
                return (m_nSpeed);
            }
            set {
                m_nSpeed = value;
            }

        }

        public override byte[] Serialise(bool fContent) { 
            byte[] abData = null;
            try {
                if (m_abContent == null) {    		                
                    MemoryStream contentStream = new MemoryStream();
                    // MultiScreenMode makes the first byte the fixed 100 in place of CameraNumber.
                    // In single mode, camera 5 at speed 1 serialises to 05 01 0F.
                    if (m_fMultiScreen == false) {
                        contentStream.WriteByte(m_nCameraNumber);
                    } else {
                        byte camera = 100;
                        contentStream.WriteByte(camera);
                    }
                    contentStream.WriteByte(m_nSpeed);
                    contentStream.WriteByte(m_nFields);
                    // The body is cached here, so camera, speed or mode changes after the first
                    // Serialise call are not sent unless Content is cleared.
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
