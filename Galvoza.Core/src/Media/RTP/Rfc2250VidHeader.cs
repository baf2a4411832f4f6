/*
 * Keeps the 4-byte MPEG video-specific header of RFC 2250 as one 32-bit value, read in network
 * byte order from a stream or a byte array, or started at zero for building. Every field property
 * shifts and masks that value through four private helpers, using the field's bit offset and
 * width, so the whole layout is defined by the property definitions. Value returns the complete
 * word in host order.
 */
using System;
using System.IO;

namespace Galvoza.Core.Media.RTP
{
    /// <summary>
    /// Class for RFC 2250 video tweaks
    /// </summary>
    public class Rfc2250VidHeader
    {
        uint m_data = 0;

        /// <summary>
        /// Consumes exactly 4 bytes from the stream's current position; a short read throws
        /// ArgumentException, and the stream has still moved past whatever bytes were read.
        /// </summary>
        public Rfc2250VidHeader(MemoryStream stream)
        {
            // Read the next 4-bytes as a value in network order
            byte[] data = new byte[4];

            if (stream.Read(data, 0, 4) != 4)
                throw new ArgumentException("Not enough bytes in memory stream");

            // Network order is big-endian, so on little-endian hosts the bytes are reversed before
            // conversion; e.g. bytes 00 05 00 00 become 00 00 05 00, ToUInt32 gives 0x00050000,
            // and its TR field reads 5.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(data);

            m_data = BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Array.Copy throws if fewer than 4 bytes remain after offset; this constructor makes no
        /// count check of its own.
        /// </summary>
        public Rfc2250VidHeader(byte[] buffer, int offset)
        {
            // The 4 bytes are swapped in a copy, so the caller's buffer is left as it was.
            byte[] data = new byte[4];
            Array.Copy(buffer, offset, data, 0, 4);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(data);

            m_data = BitConverter.ToUInt32(data, 0);
        }

        public Rfc2250VidHeader()
        {
            m_data = 0;
        }

        #region Private methods

        private bool GetBoolValue(int offset)
        {
            return GetValue(offset, 0x1) == 0x1;
        }

        /// <summary>
        /// mask is the field width in ones, applied after the field is shifted down to bit 0; e.g.
        /// P uses offset 8 and mask 0x7, so m_data 0x00000500 gives (0x500 &gt;&gt; 8) &amp; 7 = 5.
        /// </summary>
        private uint GetValue(int offset, int mask)
        {
            return (m_data >> offset) & (uint)mask;
        }

        /// <summary>
        /// The value is masked to the field width before shifting, so an oversized value cannot
        /// spill into neighbouring fields; the result is ORed into m_data.
        /// </summary>
        private void SetValue(int offset, int mask, uint value)
        {
            m_data |= (value & (uint)mask) << offset;
        }

        private void SetBoolValue(int offset, bool value)
        {
            m_data |= (uint)((value ? 0x1 : 0x0) << offset);
        }

        #endregion


        #region Public properties

        /// <summary>
        /// The number of bytes the constructors consume.
        /// </summary>
        public int Length
        {
            get { return 4; }
        }

        public uint Value
        {
            get { return m_data; }
        }

        /// <summary>
        /// Fields from the top bit down: MBZ bits 27-31, T bit 26, TR bits 16-25, AN 15, N 14, S
        /// 13, B 12, E 11, P bits 8-10, FBV 7, BFC bits 4-6, FFV 3, FFC bits 0-2; together they
        /// fill all 32 bits.
        /// </summary>
        public uint MBZ
        {
            get { return GetValue(27, 0x1f); }
            set { SetValue(27, 0x1f, value); }
        }

        public bool T
        {
            get { return GetBoolValue(26); }
            set { SetBoolValue(26, value); }
        }

        public uint TR
        {
            get { return (GetValue(16, 0x3ff)); }
            set { SetValue(16, 0x3ff, value); }
        }

        public bool AN
        {
            get { return GetBoolValue(15); }
            set { SetBoolValue(15, value); }
        }

        public bool N
        {
            get { return GetBoolValue(14); }
            set { SetBoolValue(14, value); }
        }

        public bool S
        {
            get { return GetBoolValue(13); }
            set { SetBoolValue(13, value); }
        }

        public bool B
        {
            get { return GetBoolValue(12); }
            set { SetBoolValue(12, value); }
        }

        public bool E
        {
            get { return GetBoolValue(11); }
            set { SetBoolValue(11, value); }
        }

        public uint P
        {
            get { return GetValue(8, 0x7); }
            set { SetValue(8, 0x7, value); }
        }

        public bool FBV
        {
            get { return GetBoolValue(7); }
            set { SetBoolValue(7, value); }
        }

        public uint BFC
        {
            get { return GetValue(4, 0x7); }
            set { SetValue(4, 0x7, value); }
        }

        public bool FFV
        {
            get { return GetBoolValue(3); }
            set { SetBoolValue(3, value); }
        }

        public uint FFC
        {
            get { return GetValue(0, 0x7); }
            set { SetValue(0, 0x7, value); }
        }

        public override string ToString()
        {
            return string.Format("MBZ:{0} T:{1} TR:{2} AN:{3} N:{4} S:{5} B:{6} E:{7} P:{8}",
                MBZ, T, TR, AN, N, S, B, E, P);
        }


        #endregion
    }
}
