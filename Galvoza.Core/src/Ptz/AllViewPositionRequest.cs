/*
 * Carries the dome's pan and tilt positions and the camera's zoom position as three 16-bit values
 * in the body of an AllViewPacket. InternalSerialise writes them big-endian in pan, tilt, zoom
 * order into six bytes. InternalDeserialise reads the same order starting at the offset
 * base.InternalDeserialise returns, and hands back the offset past the last byte read.
 */
using System;

namespace Galvoza.Core.Ptz
{
    internal class AllViewPositionRequest : AllViewPacket
    {

        /// <summary>
        /// Pan position of the dome
        /// </summary>
        private ushort m_panPos;

        /// <summary>
        /// Tilt position of the dome
        /// </summary>
        private ushort m_tiltPos;

        /// <summary>
        /// Zoom position of the camera
        /// </summary>
        private ushort m_zoomPos;

        /// <summary>
        /// Pan position of the dome
        /// </summary>
        public ushort PanPosition
        {
            get
            {
                return m_panPos;
            }
            set
            {
                m_panPos = value;
            }
        }

        /// <summary>
        /// Tilt position of the dome
        /// </summary>
        public ushort TiltPostion
        {
            get
            {
                return m_tiltPos;
            }
            set
            {
                m_tiltPos = value;
            }
        }

        /// <summary>
        /// Zoom position of the camera
        /// </summary>
        public ushort ZoomPosition
        {
            get
            {
                return m_zoomPos;
            }
            set
            {
                m_zoomPos = value;
            }
        }

        internal AllViewPositionRequest()
            : base()
        {
            // Content code 0x400F is set only on this constructor; the byte-array constructor
            // leaves it to the base class.
            InternalContentCode = 0x400F;
        }

        public AllViewPositionRequest(byte[] buff)
            : base(buff)
        {
        }


        protected override int InternalDeserialise(byte[] data)
        {
            int pos = base.InternalDeserialise(data);

            // Each value comes from two bytes at pos through Sys.GetReverseBytes and
            // BitConverter.ToUInt16, so data needs six bytes from pos onward.
            m_panPos = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            m_tiltPos = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            m_zoomPos = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            return pos;
        }

        protected override byte[] InternalSerialise()
        {
            byte[] packet = new byte[6];

            // The high byte goes first; a pan of 0x1234 becomes 0x12 then 0x34.
            packet[0] = (byte)(m_panPos >> 8);
            packet[1] = (byte)m_panPos;

            packet[2] = (byte)(m_tiltPos >> 8);
            packet[3] = (byte)m_tiltPos;

            packet[4] = (byte)(m_zoomPos >> 8);
            packet[5] = (byte)m_zoomPos;

            return packet;
        }
    }
}
