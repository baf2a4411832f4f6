/*
 * Sensor packet with a 16-bit extended command, exposed as an SMExt value, and a settable byte
 * payload that Serialise appends after the command.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz {
    class SensorExtended : SensorPacket
    {
        public SMExt Command {
            get { return (SMExt)Enum.ToObject (typeof (SMExt), CmdExt); }
            // A value above 0xFF gives a non-zero high byte, which Serialise then emits.
            set { CmdExt = (ushort)value; }
        }

        public byte[] Data {
            get { return m_data; }
            set { m_data = value; }
        }

        /// <summary>
        /// The params array replaces any earlier payload rather than appending to it.
        /// </summary>
        internal void AddData (params byte[] data) {
            m_data = data;
        }

        // internal constructor
        internal SensorExtended () {
            CmdExt = 0;
            m_data = null;
        }
    }
}
