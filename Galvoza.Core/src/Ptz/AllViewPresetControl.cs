using System;

namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// Preset control packet (0x4004): a one-byte command, then 16-bit big-endian data whose valid
    /// range depends on the command.
    /// </summary>
    internal class AllViewPresetControl : AllViewPacket
    {
        private byte m_presetCmd;
        private ushort m_presetData;

        /// <summary>
        /// 0x00 - Preset Set<br/>
        /// 0x01 - Preset Goto<br/>
        /// 0x02 - Preset Clear<br/>
        /// 0x03 - Preset Mimic Enter<br/>
        /// 0x04 - Preset Mimic Stop<br/>
        /// 0x05 - Preset Tour Start<br/>
        /// 0x06 - Preset Tour Stop<br/>
        /// 0x07 - Preset Scan<br/>
        /// 0x08 - Preset Scan Stop
        /// </summary>
        public byte PresetCommand
        {
            get
            {
                return m_presetCmd;
            }
            set
            {
                m_presetCmd = value;
            }
        }

        /// <summary>
        /// 0x0000-0xFFFF Range depends on the Preset Command Field:<br/>Preset Set, Preset Goto, Preset Tour Start and Preset Clear = 0x0001 to 0x005F<br/>Preset Mimic Enter = 0x0001 to 0x005A<br/>Preset Scan = 0x0001 to 0xFFFF
        /// </summary>
        public ushort PresetData
        {
            get
            {
                return m_presetData;
            }
            set
            {
                m_presetData = value;
            }
        }

        internal AllViewPresetControl()
            : base()
        {
            InternalContentCode = 0x4004;
        }

        public AllViewPresetControl(byte[] buff)
            : base(buff)
        {
        }


        /// <summary>
        /// Three bytes follow the base header: the command, then data high byte, then low byte.
        /// </summary>
        protected override int InternalDeserialise(byte[] data)
        {
            int pos = base.InternalDeserialise(data);

            m_presetCmd = data[pos++];
            m_presetData = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            return pos;
        }

        protected override byte[] InternalSerialise()
        {
            // Nothing checks the data range against the command here; it is written as given.
            byte[] packet = new byte[3];
            packet[0] = m_presetCmd;

            packet[1] = (byte)(m_presetData >> 8);
            packet[2] = (byte)(m_presetData);
            return packet;
        }
    }
}
