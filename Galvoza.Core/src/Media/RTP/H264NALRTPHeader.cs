/*
 * Wraps the first byte of an H.264 NAL unit as carried in RTP. It holds the forbidden bit F (bit
 * 7), the two-bit NRI (bits 5 and 6) and the five-bit NAL type (bits 0 to 4), each read and
 * written in m_abHeader through Sys. Its constructors, Length and Value match those of
 * H264NALFUHeader.
 */
using System;
using System.IO;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Media.RTP
{
    public class H264NALRTPHeader
    {
        private byte m_abHeader;

        /// <summary>
        /// At end of stream ReadByte returns -1, and the cast stores it as 0xFF.
        /// </summary>
        public H264NALRTPHeader(MemoryStream stream)
        {
            // This is the first octet of the NAL
            m_abHeader = (byte)stream.ReadByte();
        }

        /// <summary>
        /// Reads one byte at nOffset. Nothing is consumed and no offset is advanced here.
        /// </summary>
        public H264NALRTPHeader(byte[] abBuffer, int nOffset)
        {
            m_abHeader = abBuffer[nOffset];
        }

        /// <summary>
        /// The byte starts at zero, so F is clear and NRI and the type are 0 until the setters
        /// change them.
        /// </summary>
        public H264NALRTPHeader()
        {
        }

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

        public bool F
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

        public byte NRI
        {
            get
            {
                return Sys.GetValue(5, 2, m_abHeader);
            }

            set
            {
                Sys.SetValue(5, 2, value, ref m_abHeader);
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
            return string.Format("F:{0} NRI:{1} Type:{2}", F, NRI, NALType);
        }
    }
}
