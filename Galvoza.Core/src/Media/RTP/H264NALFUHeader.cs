/*
 * Holds the one-byte fragmentation-unit header of an H.264 RTP payload and exposes its fields.
 * These are the start bit S (bit 7), the end bit E (bit 6), the reserved bit R (bit 5) and the
 * five-bit NAL type (bits 0 to 4). Each property reads or writes its bits in m_abHeader through
 * Sys, passing the bit position and the field width.
 */
using System;
using System.IO;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Media.RTP
{
    public class H264NALFUHeader
    {
        byte m_abHeader;

        public H264NALFUHeader(MemoryStream stream)
        {
            // At end of stream ReadByte returns -1, which the cast stores as 0xFF, so S, E and R
            // all read true and NALType reads 31.
            m_abHeader = (byte)stream.ReadByte();
        }

        public H264NALFUHeader(byte[] abBuffer, int nOffset)
        {
            m_abHeader = abBuffer[nOffset];
        }

        /// <summary>
        /// Leaves the byte at zero, so a header can be built up through the setters.
        /// </summary>
        public H264NALFUHeader()
        {
        }

        /// <summary>
        /// The header is always exactly one byte long.
        /// </summary>
        public int Length
        {
            get
            {
                return 1;
            }
        }

        public byte Value
        {
            get { return m_abHeader; }
        }

        public bool S
        {
            get
            {
                return Sys.GetBoolValue(7, m_abHeader);
            }

            set
            {
                Sys.SetValue(7, 1, (value == true) ? (byte)1 : (byte)0, ref m_abHeader);
            }
        }

        public bool E
        {
            get
            {
                return Sys.GetBoolValue(6, m_abHeader);
            }

            set
            {
                Sys.SetValue(6, 1, (value == true) ? (byte)1 : (byte)0, ref m_abHeader);
            }
        }

        public bool R
        {
            get
            {
                return Sys.GetBoolValue(5, m_abHeader);
            }

            set
            {
                Sys.SetValue(5, 1, (value == true) ? (byte)1 : (byte)0, ref m_abHeader);
            }
        }

        public byte NALType
        {
            get
            {
                return Sys.GetValue(0, 5, m_abHeader);
            }

            set
            {
                Sys.SetValue(0, 5, value, ref m_abHeader);
            }
        }

        public override string ToString()
        {
            return string.Format("S:{0} E:{1} R:{2} Type:{3}", S, E, R, NALType);
        }
    }
}
