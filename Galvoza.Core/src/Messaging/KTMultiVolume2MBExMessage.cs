/*
 * Decodes the fixed fields at the front of an extended 2MB block in place, keeping a reference to
 * the caller's buffer rather than a copy. The constructor reverses the big-endian fields inside
 * that buffer before reading them. The same bytes must therefore not be parsed twice, and
 * BlockData exposes them in their altered order. The camera number sits at a different offset
 * depending on the unit type.
 */
using System;
using System.IO;

using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;

namespace Galvoza.Core.Messaging {
    public class KTMultiVolume2MBExMessage {

        /// <summary>
        /// Fixed offsets exported for callers; ADV_IMAGE_DATA_OFFSET equals the 22 bytes of fields
        /// parsed below.
        /// </summary>
        public static int J2K_IMAGE_DATA_OFFSET = 46;
        public static int ADV_IMAGE_DATA_OFFSET = 22;
        private static int TIMESTAMP_OFFSET = 6;

        private byte[] m_abBlockData;
        private int m_nBlockDataOffset;
        private int m_nBlockDataLen;
        private SignalFormat m_nVidStandard;
        private byte m_nFieldNumber;
        private uint m_nBlockNumber;
        private WelbevelDateTime m_nTimestamp;
        private byte m_wFlags;
        private byte m_nAudioType;
        private uint m_nWavletDataLen;
        private ushort m_nGenericDataLen;
        private ushort m_nATMDataLen;
        private ushort m_nAudioLen;
        private byte m_nCameraNumber;
        private KTUnitID m_nUnitType;

        public KTMultiVolume2MBExMessage(KTUnitID nUnitType, byte[] arrBytes, int nOffset, int nContentLen) {
            // Validates the slice before any read; comparing with arrBytes.Length - nContentLen
            // avoids overflowing nOffset + nContentLen.
            if (arrBytes == null || nOffset < 0 || nContentLen < 0 || nOffset > arrBytes.Length - nContentLen)
                throw (new InvalidDataException("Invalid 2MB block message bounds!"));
            // 22 bytes is the minimum because the last common field, the four-byte wavelet length,
            // ends at offset 21.
            if (nContentLen < TIMESTAMP_OFFSET + 16)
                throw (new InvalidDataException("2MB block message too short!"));
            m_nUnitType = nUnitType;
            m_abBlockData = arrBytes;
            m_nBlockDataOffset = nOffset;
            m_nBlockDataLen = nContentLen;
            m_nVidStandard = (SignalFormat) arrBytes[nOffset];
            m_nFieldNumber = arrBytes[nOffset + 1];
            // Bytes 2 to 5 hold the block number big-endian; reversing them gives BitConverter
            // little-endian order.
            Array.Reverse(arrBytes, (nOffset + 2), 4);
            m_nBlockNumber = BitConverter.ToUInt32(arrBytes, (nOffset + 2));
            Array.Reverse(arrBytes, nOffset + TIMESTAMP_OFFSET, 4);
            m_nTimestamp = new WelbevelDateTime(arrBytes, nOffset + TIMESTAMP_OFFSET);
            m_wFlags = arrBytes[nOffset + TIMESTAMP_OFFSET + 4];
            m_nAudioType = arrBytes[nOffset + TIMESTAMP_OFFSET + 5];
            // The ten bytes from offset 12 are reversed as one run, which also reverses the order
            // of the fields. The reads below therefore find the wavelet length at wire bytes 12 to
            // 15, the generic length at 16 to 17, the ATM length at 18 to 19 and the audio length
            // at 20 to 21. For example, the original bytes 20 and 21 end up at 13 and 12 and are
            // read as the audio length.
            Array.Reverse(arrBytes, nOffset + TIMESTAMP_OFFSET + 6, 10);
            m_nAudioLen = BitConverter.ToUInt16(arrBytes, nOffset + TIMESTAMP_OFFSET + 6);
            m_nATMDataLen = BitConverter.ToUInt16(arrBytes, nOffset + TIMESTAMP_OFFSET + 8);
            m_nGenericDataLen = BitConverter.ToUInt16(arrBytes, nOffset + TIMESTAMP_OFFSET + 10);
            m_nWavletDataLen = BitConverter.ToUInt32(arrBytes, nOffset + TIMESTAMP_OFFSET + 12);

            // DVMRe and MVT blocks keep the camera at offset 33 and need 34 bytes; J2K blocks keep
            // it at offset 29 and need 30. Any other unit type leaves CameraNumber at zero.
            switch (m_nUnitType) {        
            case KTUnitID.DVMRe:
            case KTUnitID.MVT:
                if (nContentLen < TIMESTAMP_OFFSET + 12 + 15 + 1)
                    throw (new InvalidDataException("2MB block message too short!"));
                m_nCameraNumber = arrBytes[nOffset + TIMESTAMP_OFFSET + 12 + 15];
                break;
            case KTUnitID.J2K:
                if (nContentLen < TIMESTAMP_OFFSET + 12 + 11 + 1)
                    throw (new InvalidDataException("2MB block message too short!"));
                m_nCameraNumber = arrBytes[nOffset + TIMESTAMP_OFFSET + 12 + 11]; 
                break;
            }

        }

        public KTUnitID UnitType {
            get {
                return (m_nUnitType);
            }
        }

        public byte CameraNumber {
            get {
                return (m_nCameraNumber);
            }
        }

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

        public WelbevelDateTime KTDateTime {
            get {
                return (m_nTimestamp);
            }
        }
 
        public SignalFormat VideoStandard {
            get { 
                return (m_nVidStandard);
            }
        }
  
        public uint FieldNumber {
            get {
                return (m_nFieldNumber);
            }
        }
   
        public uint BlockNumber {
            get { 
                return (m_nBlockNumber);
            }
        }
    
        public uint PacketFlags {
            get { 
                return (m_wFlags);
            }
        }

        public uint AudioType {
            get { 
                return (m_nAudioType);
            }
        }
  
        public uint WavletDataLen {
            get {
                return (m_nWavletDataLen);
            }
        }
 
        public uint ATMDataLen {
            get { 
                return (m_nATMDataLen);
            }
        }
     
        public uint GenericDataLen {
            get { 
                return (m_nGenericDataLen);
            }
        }
    
        public uint AudioDataLen {
            get { 
                return (m_nAudioLen);
            }
        }

    }
}
