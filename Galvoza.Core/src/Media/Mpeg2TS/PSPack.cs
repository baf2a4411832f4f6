using System.IO;

namespace Galvoza.Core.Media.Mpeg2TS
{
    /// <summary>
    /// MPEG Program Stream
    /// </summary>
    public sealed class PSPack : Mp2tsBase
    {
        public const uint PACK_START_CODE = 0x000001BA;

        /// <summary>
        /// Start codes for the PACK and SYS headers
        /// </summary>
        private static readonly byte[] PACK_SC = { 0x00, 0x00, 0x01, 0xba };
        private static readonly byte[] SYS_SC = { 0x00, 0x00, 0x01, 0xbb };

        #region Variables

        uint m_sc;
        ulong m_nPackHeaderLen;
        ulong m_nSysClkBase;
        ulong m_nSysClkExt;
        uint m_nControl;

        #endregion

        /// <summary>
        /// Reads a pack header from the current stream position and throws if it does not start
        /// with the pack start code.
        /// </summary>
        public PSPack(Stream stream) : base(stream)
        {
            m_sc = ReadUInt32();

            if (m_sc != PACK_START_CODE)
            {
                throw new InvalidDataException("PSPack - Not a PACK header!");
            }
            
            DoPSPack();
        }

        private void DoPSPack()
        {
            ulong val = ReadUInt64(6);

            m_nSysClkExt = GetValue(1, 9, val);
            // The 33-bit SCR base is stored in three pieces split by marker bits, 15 + 15 + 3
            // bits, and is rebuilt here from low to high.
            m_nSysClkBase = GetValue(11, 15, val) + (GetValue(27, 15, val) << 15) + (GetValue(43, 3, val) << 30);

            m_nControl = ReadUInt32();

            // The low 3 bits give the stuffing count, so between 0 and 7 extra bytes are skipped
            // before the next header.
            if (PacketStuffingLen > 0)
            {
                SkipBytes((int)PacketStuffingLen);
            }

            // Taken after the stuffing so the length covers the whole pack header including any
            // stuffing bytes.
            m_nPackHeaderLen = (ulong)(BaseStream.Position - BaseStartPos);
        }

        /// <summary>
        /// Returns true if the start code is PACK_START_CODE
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return (m_sc == PACK_START_CODE);
        }

        /// <summary>
        /// Returns the length of the pack header
        /// </summary>
        public ulong PackHeaderLength
        {
            get { return m_nPackHeaderLen; }
        }

        /// <summary>
        /// Returns the program MUXRATE field
        /// </summary>
        public uint ProgramMuxRate
        {
            get { return GetValue(10, 22, m_nControl); }
        }

        /// <summary>
        /// Returns the stuff length
        /// </summary>
        public uint PacketStuffingLen
        {
            get { return GetValue(0, 3, m_nControl); }
        }

        /// <summary>
        /// Returns the SCR Base field
        /// </summary>
        public ulong SCRBase
        {
            get { return m_nSysClkBase; }
        }

        /// <summary>
        /// Returns the SCR Ext field
        /// </summary>
        public ulong SCRExt
        {
            get { return m_nSysClkExt; }
        }
    }
}
