using System.IO;

namespace Galvoza.Core.Media.Mpeg2TS
{
    /// <summary>
    /// Reads an MPEG program stream system header from the stream position and leaves the stream
    /// just past its declared length.
    /// </summary>
    public class SysHeader : Mp2tsBase
    {
        public const uint SYS_START_CODE = 0x000001BB;

        #region Variables

        uint m_sc;
        uint m_nSysHeaderLen;
        ulong m_nControl;

        #endregion

        public SysHeader(Stream stream)
            : base(stream)
        {
            // The start code is checked before anything else so that a misaligned stream fails at
            // once instead of yielding garbage fields.
            m_sc = ReadUInt32();

            if (m_sc != SYS_START_CODE)
            {
                throw new InvalidDataException("PSPack - Not a SYS header!");
            }

            DoSysHeader();
        }

        private void DoSysHeader()
        {
            m_nSysHeaderLen = ReadUInt16();

            // The length field counts the bytes after itself, so the end position is taken right
            // after reading it.
            ulong nSysHeaderEnd = (ulong)BaseStream.Position + m_nSysHeaderLen;

            // Only the first 6 bytes hold the fixed fields; the bit offsets used by the properties
            // below count into this 48-bit value.
            m_nControl = ReadUInt64(6);

            // The remainder of the header is variable length, skip it

            SkipBytes((int)(nSysHeaderEnd - (ulong)BaseStream.Position));
        }

        /// <summary>
        /// Returns the system header length
        /// </summary>
        public uint SystemHeaderLength
        {
            get { return m_nSysHeaderLen; }
        }

        /// <summary>
        /// Returns the rate bits, 22bits
        /// </summary>
        public ulong RateBound
        {
            get { return GetValue(25, 22,  m_nControl); }
        }

        /// <summary>
        /// Returns audio bound, 6bits
        /// </summary>
        public ulong AudioBound
        {
            get { return GetValue(18, 6, m_nControl); }
        }

        /// <summary>
        /// Returns video bound, 5bits
        /// </summary>
        public ulong VideoBound
        {
            get { return GetValue(8, 5, m_nControl); }
        }

        /// <summary>
        /// Returns fixed flag
        /// </summary>
        public bool IsFixed
        {
            get { return GetBoolValue(17, m_nControl); }
        }

        /// <summary>
        /// Returns packet rate restriction
        /// </summary>
        public bool IsPacketRateRestriction
        {
            get { return GetBoolValue(7, m_nControl); }
        }

        /// <summary>
        /// Returns audio lock flag
        /// </summary>
        public bool IsAudioLockFlag
        {
            get { return GetBoolValue(15, m_nControl); }
        }

        /// <summary>
        /// Returns video lock flag
        /// </summary>
        public bool IsVideoLockFlag
        {
            get { return GetBoolValue(14, m_nControl); }
        }

        /// <summary>
        /// Returns CSPS
        /// </summary>
        public bool IsCSPS
        {
            get { return GetBoolValue(16, m_nControl); }
        }
    }
}
