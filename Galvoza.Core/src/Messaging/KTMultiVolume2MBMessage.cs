/*
 * Splits a 2MB block message into a four-byte block number, one flag byte and the rest of the
 * slice. The rest stays in the caller's buffer and is exposed by offset and length.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTMultiVolume2MBMessage {

        private byte[] m_abBlockData;
        private int m_nBlockDataOffset;
        private int m_nBlockDataLen;
        private uint m_nBlockNumber;
        private byte m_nFlags;

        public byte[] BlockData {
            get {
                return (m_abBlockData);
            }
        }

        public int BlockDataOffset {
            get {
                return (m_nBlockDataOffset);
            }
        }

        public int BlockDataLen {
            get {
                return (m_nBlockDataLen);
            }
        }

        public uint BlockNumber {
            get { 
                return (m_nBlockNumber);
            }
        }

        public byte BlockFlags {
            get { 
                return (m_nFlags);
            }
        }

        public KTMultiVolume2MBMessage(byte[] abData, int nOffset, int nDataLen) {
            // Requires at least five bytes of content and five bytes from nOffset. The data span
            // is then nDataLen minus 5, so a 1029-byte message gives 1024 bytes starting at
            // nOffset + 5.
            if (abData == null || nOffset < 0 || nDataLen < 5 || nOffset > abData.Length - 5)
                throw (new InvalidDataException("2MB block message too short!"));
            Sys.NetBytesToHost(abData, nOffset, out m_nBlockNumber);
            nOffset += 4;
            m_nFlags = abData[nOffset++];
            m_abBlockData = abData;
            m_nBlockDataOffset = nOffset;
            m_nBlockDataLen = nDataLen - 5;
        }

    }
}
