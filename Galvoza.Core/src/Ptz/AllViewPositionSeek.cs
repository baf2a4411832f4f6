/*
 * Holds pan, tilt and zoom targets for a seek as three 16-bit values in an AllViewPacket body.
 * InternalSerialise emits them high byte first in pan, tilt, zoom order, giving six bytes.
 * InternalDeserialise consumes the same six bytes after the base class's part and returns the
 * position just past them.
 */
using System;

namespace Galvoza.Core.Ptz
{
    internal class AllViewPositionSeek : AllViewPacket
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

        internal AllViewPositionSeek()
            : base()
        {
            // Only this constructor assigns content code 0x4010; the one taking a buffer passes it
            // to the base class and sets nothing here.
            InternalContentCode = 0x4010;
        }

        public AllViewPositionSeek(byte[] buff)
            : base(buff)
        {
        }


        protected override int InternalDeserialise(byte[] data)
        {
            int pos = base.InternalDeserialise(data);

            // pos advances two bytes per value, so data must hold six bytes beyond the offset the
            // base class returns.
            m_panPos = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            m_tiltPos = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            m_zoomPos = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            return pos;
        }

        protected override byte[] InternalSerialise()
        {
            byte[] packet = new byte[6];

            // A zoom of 0x0A0B, for instance, is written as 0x0A at index 4 and 0x0B at index 5.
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
