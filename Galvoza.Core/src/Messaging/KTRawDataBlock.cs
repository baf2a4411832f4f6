/*
 * Splits a data block message into a four-byte block number and the remaining bytes. Those bytes
 * are left in the caller's buffer and described by offset and length.
 */
using System.IO;

using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Messaging {
    public class KTRawDataBlock {

        private byte[] m_abBlockData;
        private int m_nBlockDataOffset;
        private int m_nBlockDataLen;
        private uint m_nBlockNumber;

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
  
        public KTRawDataBlock(byte[] abData, int nOffset, int nDataLen) {
            // Needs at least the four number bytes. A message of exactly 4 bytes yields an empty
            // block, and 100 bytes yields 96 starting at nOffset + 4.
            if (abData == null || nOffset < 0 || nDataLen < 4 || nOffset > abData.Length - 4)
                throw (new InvalidDataException("Data block message too short!"));
            Sys.NetBytesToHost(abData, nOffset, out m_nBlockNumber);
            nOffset += 4;
            m_abBlockData = abData;
            m_nBlockDataOffset = nOffset;
            m_nBlockDataLen = nDataLen - 4;
        }

    }

}
