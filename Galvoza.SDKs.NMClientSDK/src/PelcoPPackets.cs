/*
 * Builds fixed 8-byte Pelco-P frames: start byte, address, four data bytes, end byte and an XOR
 * checksum. PelcoPPacket owns the framing and the bit helpers that the subclasses use to fill the
 * data bytes. PelcoPMotionControl exposes single bits of data1 and data2 as flags and data3 and
 * data4 as speeds, while PelcoPExtended writes whole bytes. These classes only serialise packets;
 * none of them parses a frame.
 */
#region --- Imports ---

using System;

using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;

#endregion

namespace Galvoza.SDKs.NMClientSDK
{
    #region --- Classes---

    /// <summary>
    /// Represents a Pelco-P Format Packet class
    /// </summary>
    internal abstract class PelcoPPacket
    {
        #region --- Constant Fields ---

        private const byte STX = 0xa0;
        private const byte ETX = 0xaf;

        #endregion

        #region --- Instance Fields ---

        /// <summary>
        /// Only the low seven bits can be set through DestAddress, but the whole byte is sent.
        /// </summary>
        byte m_destAddr;
        protected byte m_data1;
        protected byte m_data2;
        protected byte m_data3;
        protected byte m_data4;

        #endregion

        #region --- Properties ---

        /// <summary>
        /// Properties
        /// </summary>
        public byte DestAddress
        {
            get { return Sys.GetValue(0, 7, m_destAddr); }
            set { Sys.SetValue(0, 7, value, ref m_destAddr); }
        }

        #endregion

        #region --- Construction ---

        public PelcoPPacket()
        {
            // Clears bit 7 of data1 and data2 for every packet. Subclasses that assign whole
            // bytes, such as PelcoPExtended.Command, replace these bits.
            SetBitData1(7, false);
            SetBitData2(7, false);
        }

        #endregion

        #region --- Public Methods ---

        public byte[] Serialise()
        {
            int offset = 0;
            byte[] data = new byte[8];
            data[offset++] = STX;
            data[offset++] = m_destAddr;

            data[offset++] = m_data1;
            data[offset++] = m_data2;
            data[offset++] = m_data3;
            data[offset++] = m_data4;

            data[offset++] = ETX;

            byte checkSum = 0;
            // The XOR covers all seven preceding bytes, including STX and ETX. Example: address 1
            // with all data zero gives 0xA0 ^ 0x01 ^ 0xAF = 0x0E.
            for (int i = 0; i < offset; i++)
                checkSum ^= data[i];

            data[offset++] = checkSum;

            return data;
        }

        #endregion

        #region --- Private Methods ---

        protected bool GetBit(int bit, byte data)
        {
            if (Sys.GetValue(bit, 1, data) == 1) return true;
            return false;
        }

        protected void SetBit(int bit, ref byte data, bool state)
        {
            Sys.SetValue(bit, 1, (byte)(state ? 1 : 0), ref data);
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

        #endregion
    }

    /// <summary>
    /// An Extended command as defined by Pelco-P
    /// </summary>
    internal class PelcoPExtended : PelcoPPacket
    {
        #region --- Properties ---

        public PPCmd Command
        {
            // Enum.ToObject does not check the value, so a byte with no matching PPCmd member
            // comes back as an unnamed value.
            get { return (PPCmd)Enum.ToObject(typeof(PPCmd), m_data2); }
            set { m_data2 = (byte)value; }
        }

        public byte CommandData
        {
            get { return m_data4; }
            // CommandData goes to data4 and CommandAuxData to data3, so the aux byte comes first
            // on the wire.
            set { m_data4 = value; }
        }

        public byte CommandAuxData
        {
            get { return m_data3; }
            set { m_data3 = value; }
        }

        #endregion

        #region --- Construction ---

        internal PelcoPExtended()
        {
        }

        #endregion
    }

    /// <summary>
    /// A Pelco-P Motion Control Request
    /// </summary>
    internal class PelcoPMotionControl : PelcoPPacket
    {
        #region --- Private Constants ---

        /// <summary>
        /// Bit positions within data1.
        /// </summary>
        const int CAMON = 6;
        const int AUTO = 5;
        const int CAMONOFF = 4;
        const int IRISCLOSE = 3;
        const int IRISOPEN = 2;
        const int FOCUSNEAR = 1;
        const int FOCUSFAR = 0;

        /// <summary>
        /// Bit positions within data2. Bit 0 is cleared by this class's constructor and bit 7 by
        /// the base constructor.
        /// </summary>
        const int ZOOMWIDE = 6;
        const int ZOOMTELE = 5;
        const int TILTDOWN = 4;
        const int TILTUP = 3;
        const int PANLEFT = 2;
        const int PANRIGHT = 1;

        #endregion

        #region --- Properties ---

        public bool IrisClose
        {
            // Each flag setter changes only its own bit, so opposing flags such as IrisOpen and
            // IrisClose can both be set at once.
            get { return GetBitData1(IRISCLOSE); }
            set { SetBitData1(IRISCLOSE, value); }
        }

        public bool IrisOpen
        {
            get { return GetBitData1(IRISOPEN); }
            set { SetBitData1(IRISOPEN, value); }
        }

        public bool FocusNear
        {
            get { return GetBitData1(FOCUSNEAR); }
            set { SetBitData1(FOCUSNEAR, value); }
        }

        public bool FocusFar
        {
            get { return GetBitData1(FOCUSFAR); }
            set { SetBitData1(FOCUSFAR, value); }
        }

        public bool ZoomWide
        {
            get { return GetBitData2(ZOOMWIDE); }
            set { SetBitData2(ZOOMWIDE, value); }
        }

        public bool ZoomTele
        {
            get { return GetBitData2(ZOOMTELE); }
            set { SetBitData2(ZOOMTELE, value); }
        }

        public bool TiltDown
        {
            get { return GetBitData2(TILTDOWN); }
            set { SetBitData2(TILTDOWN, value); }
        }

        public bool TiltUp
        {
            get { return GetBitData2(TILTUP); }
            set { SetBitData2(TILTUP, value); }
        }

        public bool PanLeft
        {
            get { return GetBitData2(PANLEFT); }
            set { SetBitData2(PANLEFT, value); }
        }

        public bool PanRight
        {
            get { return GetBitData2(PANRIGHT); }
            set { SetBitData2(PANRIGHT, value); }
        }

        public byte PanSpeed
        {
            // The speeds are raw bytes sent unchanged in data3 and data4.
            get { return m_data3; }
            set { m_data3 = value; }
        }

        public byte TiltSpeed
        {
            get { return m_data4; }
            set { m_data4 = value; }
        }

        #endregion

        #region --- Construction ---

        internal PelcoPMotionControl()
        {
            // Runs after the base constructor has cleared bit 7.
            SetBitData2(0, false);
        }
        #endregion
    }

    #endregion
}
