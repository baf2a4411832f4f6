/*
 * Base for sensor packets: holds a destination address, a 16-bit command split into high and low
 * bytes, and an optional payload, and turns them into a byte frame. Serialise writes the address,
 * then the high byte only when it is non-zero, the low byte and the payload. It ends with a
 * checksum byte chosen so that all frame bytes sum to zero modulo 256.
 */
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz {

    abstract class SensorPacket
    {
        byte m_destAddr;
        ushort m_cmd;
        byte m_msb;
        byte m_lsb;

        protected byte[] m_data;

        // accessors
        public byte DestAddress {
            get { return m_destAddr; }
            set { m_destAddr = value; }
        }

        public SensorPacket ()
        {
        }

        /// <summary>
        /// Every command write goes through this setter, so m_msb and m_lsb always match m_cmd.
        /// </summary>
        protected ushort CmdExt {
            get { return m_cmd; }
            set 
            {
                m_cmd = value;
                m_msb = (byte)((m_cmd >> 8) & 0xff);
                m_lsb = (byte)(m_cmd & 0xff);
            }
        }
        protected byte Cmd {
            get { return m_lsb; }
            // The byte is widened to ushort before it reaches CmdExt, so setting Cmd also clears
            // the high byte.
            set { CmdExt = value; }
        }

        public byte[] Serialise ()
        {
            List<byte> buf = new List<byte> ();

            buf.Add (m_destAddr);
            // A zero high byte is omitted, so command 0x0012 serialises as one byte and 0x0112 as
            // two.
            if (m_msb != 0)
                buf.Add (m_msb);
            buf.Add (m_lsb);

            if (m_data != null && m_data.Length > 0)
                buf.AddRange (m_data);

            byte checksum = 0;
            foreach (byte b in buf)
                checksum += b;

            // Example: address 0x01, command 0x12 and no payload sum to 0x13, giving a checksum
            // byte of 0xED, and 0x01+0x12+0xED = 0x100, which is 0 modulo 256.
            buf.Add ((byte)(-(checksum)));

            return buf.ToArray ();
        }

        protected bool GetBit (int bit, byte data)
        {
            if (Sys.GetValue (bit, 1, data) != 1)
                return false;
            else
                return true;
        }
        protected void SetBit (int bit, ref byte data, bool state)
        {
            Sys.SetValue (bit, 1, (byte)((state) ? 1 : 0), ref data);
        }
    }
}
