/*
 * Builds eight-byte Pelco-P camera control frames: a start byte, the destination address, four
 * data bytes, an end byte and an XOR checksum. The abstract base owns the frame layout and the bit
 * helpers. PelcoPExtended puts a command code in the second data byte and values in the third and
 * fourth. PelcoPMotionControl sets single bits in the first two data bytes for iris, focus, zoom,
 * tilt, pan and auto-scan, and uses the last two bytes as speeds. Callers set properties on a
 * derived packet, then call Serialise to get the bytes to send.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz
{
    internal abstract class PelcoPPacket
    {
        /// <summary>
        /// Written as the first and seventh bytes of every frame.
        /// </summary>
        private const byte STX = 0xA0;
        private const byte ETX = 0xAF;

        /// <summary>
        /// DestAddress passes offset 0 and width 7 to the Sys helpers, while Serialise writes this
        /// whole byte.
        /// </summary>
        private byte m_destAddr;

        /// <summary>
        /// The four payload bytes in frame order; each derived class gives them its own meaning.
        /// </summary>
        protected byte m_data1;
        protected byte m_data2;
        protected byte m_data3;
        protected byte m_data4;

        public byte DestAddress
        {
            set { Sys.SetValue(0, 7, value, ref this.m_destAddr); }
            get { return Sys.GetValue(0, 7, m_destAddr); }
        }

        /// <summary>
        /// Clears bit 7 of the first two data bytes; in PelcoPExtended the Command setter later
        /// overwrites the whole second byte.
        /// </summary>
        public PelcoPPacket()
        {
            SetBitData1(7, false);
            SetBitData2(7, false);
        }

        /// <summary>
        /// Frame layout: STX, address, data1 to data4, ETX, then a checksum that is the XOR of the
        /// seven bytes before it. For example, address byte 0x01 with all data bytes zero gives
        /// 0xA0 ^ 0x01 ^ 0xAF = 0x0E.
        /// </summary>
        public byte[] Serialise()
        {
            int nIndex = 0;
            byte[] data = new byte[8];

            data[nIndex++] = STX;
            data[nIndex++] = m_destAddr;
            data[nIndex++] = m_data1;
            data[nIndex++] = m_data2;
            data[nIndex++] = m_data3;
            data[nIndex++] = m_data4;
            data[nIndex++] = ETX;

            byte chksum = 0;
            for (int i = 0; i < nIndex; i++)
            {
                chksum ^= data[i];
            }

            data[nIndex++] = chksum;

            return data;
        }

        /// <summary>
        /// True only when the one-bit field at position bit reads back as 1.
        /// </summary>
        protected bool GetBit(int bit, byte data)
        {
            if(Sys.GetValue(bit, 1, data) != 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the byte by ref so the caller's field itself is changed.
        /// </summary>
        protected void SetBit(int bit, ref byte data, bool state)
        {
            Sys.SetValue(bit, 1, state ? (byte)1 : (byte)0, ref data);
        }

        protected bool GetBitData1(int bit)
        {
            return GetBit(bit, m_data1);
        }

        protected bool GetBitData2(int bit)
        {
            return GetBit(bit, m_data2);
        }

        protected void SetBitData1(int bit, bool state)
        {
            SetBit(bit, ref m_data1, state);
        }

        protected void SetBitData2(int bit, bool state)
        {
            SetBit(bit, ref m_data2, state);
        }
    }

    /// <summary>
    /// Command code in the second data byte, auxiliary value in the third, data value in the
    /// fourth.
    /// </summary>
    internal class PelcoPExtended : PelcoPPacket
    {
        public PPCmd Command
        {
            set { m_data2 = (byte)value; }
            // Enum.ToObject accepts any byte, so a code with no named PPCmd member comes back as
            // an unnamed enum value instead of failing.
            get { return (PPCmd)System.Enum.ToObject(typeof(PPCmd), m_data2); }
        }

        public byte CommandData
        {
            set { m_data4 = value; }
            get { return m_data4; }
        }

        public byte CommandAuxData
        {
            set { m_data3 = value; }
            get { return m_data3; }
        }

        internal PelcoPExtended()
        {
            // Nothing here
        }
    }

    internal class PelcoPMotionControl : PelcoPPacket
    {
        /// <summary>
        /// Bit positions in the first data byte.
        /// </summary>
        private const int CAMON     = 6;
        private const int AUTO      = 5;
        private const int CAMONOFF  = 4;
        private const int IRISCLOSE = 3;
        private const int IRISOPEN  = 2;
        private const int FOCUSNEAR = 1;
        private const int FOCUSFAR  = 0;

        /// <summary>
        /// Bit positions in the second data byte; bit 0 is cleared by this class's constructor and
        /// bit 7 by the base constructor.
        /// </summary>
        private const int ZOOMWIDE  = 6;
        private const int ZOOMTELE  = 5;
        private const int TILTDOWN  = 4;
        private const int TILTUP    = 3;
        private const int PANLEFT   = 2;
        private const int PANRIGHT  = 1;

        public bool IrisClose
        {
            set { SetBitData1(IRISCLOSE, value); }
            get { return GetBitData1(IRISCLOSE); }
        }

        public bool IrisOpen
        {
            set { SetBitData1(IRISOPEN, value); }
            get { return GetBitData1(IRISOPEN); }
        }

        public bool FocusNear
        {
            set { SetBitData1(FOCUSNEAR, value); }
            get { return GetBitData1(FOCUSNEAR); }
        }

        public bool FocusFar
        {
            set { SetBitData1(FOCUSFAR, value); }
            get { return GetBitData1(FOCUSFAR); }
        }

        public bool ZoomWide
        {
            set { SetBitData2(ZOOMWIDE, value); }
            get { return GetBitData2(ZOOMWIDE); }
        }

        public bool ZoomTele
        {
            set { SetBitData2(ZOOMTELE, value); }
            get { return GetBitData2(ZOOMTELE); }
        }

        public bool TiltDown
        {
            set { SetBitData2(TILTDOWN, value); }
            get { return GetBitData2(TILTDOWN); }
        }

        public bool TiltUp
        {
            set { SetBitData2(TILTUP, value); }
            get { return GetBitData2(TILTUP); }
        }

        public bool PanLeft
        {
            set { SetBitData2(PANLEFT, value); }
            get { return GetBitData2(PANLEFT); }
        }

        public bool PanRight
        {
            set { SetBitData2(PANRIGHT, value); }
            get { return GetBitData2(PANRIGHT); }
        }

        /// <summary>
        /// The third and fourth bytes carry pan and tilt speed as whole byte values, not bit
        /// fields.
        /// </summary>
        public byte PanSpeed
        {
            set { m_data3 = value; }
            get { return m_data3; }
        }

        public byte TiltSpeed
        {
            set { m_data4 = value; }
            get { return m_data4;  }
        }

        public bool AutoScanOn
        {
            set { SetBitData1(AUTO, value); }
            get { return GetBitData1(AUTO); }
        }

        internal PelcoPMotionControl()
        {
            SetBitData2(0, false);
        }
    }
}
