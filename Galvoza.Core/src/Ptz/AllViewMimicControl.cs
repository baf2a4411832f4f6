using System;

namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// Mimic control packet (0x4012): a one-byte command followed by a one-byte tour number.
    /// </summary>
    internal class AllViewMimicControl : AllViewPacket
    {
        private byte m_mimicCmd;
        private byte m_mimicData;

        /// <summary>
        /// 0x00 - Set Auto Begin Point<br/>
        /// 0x01 - Set Auto End Point<br/>
        /// 0x02 - Return to Auto Start Point<br/>
        /// 0x03 - Drive to Auto End Point<br/>
        /// 0x04 - Move to Auto Start Point<br/>
        /// 0x05 - Start Auto Sequence<br/>
        /// 0x06 - Stop Action<br/>
        /// 0x07 - Preset Move<br/>
        /// 0x08 - Zoom Lens Full Wide<br/>
        /// 0x09 - Focus Far<br/>
        /// 0x0A - Focus Near<br/>
        /// 0x0B - Go to Program 1 through 8
        /// </summary>
        public byte MimicCommand
        {
            get
            {
                return m_mimicCmd;
            }
            set
            {
                m_mimicCmd = value;
            }
        }

        /// <summary>
        /// 0xnn - Indicates the Mimic Tour Number that will drive the Autodome. The mimic commands recorded in the Mimic Tour Number will only be executed when they are triggered by the corresponding keypad buttons on the keypad control panel or by the Start Auto Sequence command
        /// </summary>
        public byte MimicData
        {
            get
            {
                return m_mimicData;
            }
            set
            {
                m_mimicData = value;
            }
        }

        internal AllViewMimicControl()
            : base()
        {
            InternalContentCode = 0x4012;
        }

        public AllViewMimicControl(byte[] buff)
            : base(buff)
        {
        }


        /// <summary>
        /// Two bytes follow the base header; the order must match InternalSerialise.
        /// </summary>
        protected override int InternalDeserialise(byte[] data)
        {
            int pos = base.InternalDeserialise(data);

            m_mimicCmd = data[pos++];
            m_mimicData = data[pos++];
            return pos;
        }

        protected override byte[] InternalSerialise()
        {
            // The command comes before the data, the same order used when reading.
            byte[] packet = new byte[2];
            packet[0] = m_mimicCmd;
            packet[1] = m_mimicData;

            return packet;
        }
    }
}
