/*
 * Sensor packet whose command is a single byte, exposed as an SMCmd value. Construction clears
 * both the command and the payload.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz {
    class SensorCommand : SensorPacket
    {
        public SMCmd Command {
            // Enum.ToObject accepts any byte, so values with no named SMCmd member come back
            // unchanged.
            get { return (SMCmd)Enum.ToObject (typeof (SMCmd), Cmd); }
            set { Cmd = (byte)value; }
        }

        // internal constructor
        internal SensorCommand ()
        {
            Cmd = 0;
            m_data = null;
        }
    }
}
