using System;
using System.Collections.Generic;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Ptz
{
    // Overview IV Camera Serial Protocol
    // =======================================
    // The following is an implementation of the Overview-IV camera protocol
    // used for controlling ptz cameras. These packets are sent / received via
    // the IP.
    #region Implementation

    internal class OverviewPacket
    {
        static OverviewPacket()
        {
            
        }

#region Internal field definitions

        // STX
        private const byte CHAR_STX = 0x02;
        // ETX
        private const byte CHAR_ETX = 0x03;
        // Replacement byte for any STX data values.
        private const byte CHAR_STUFFED_STX = 0x82;
        // Replacement byte for any ETX data values.
        private const byte CHAR_STUFFED_ETX = 0x83;
        // ESC
        private const byte CHAR_ESC = 0x1b;

        #region Header field masks

        // Flags byte masks
        // Long addressing (extra address byte)
        private const uint CMD_NORMAL     = 0x10;  // Set to one for long addressing
        // Alarm acknowledge
        private const uint CMD_ALARMACK   = 0x20;
        // Instructs us to extend the header by another byte where long
        // addressing along with sequence numbers can be used.
        private const uint CMD_EXTENDED   = 0x40;

        #endregion

        #region Data field bitmasks

        // D0 to allow the camera board to independently pan. Bit 2.
        private const uint AUTO_PAN       = 0x4;
        // D2 to allow the camera board to independently adjust taking light levels. Bit 1.
        private const uint AUTO_IRIS      = 0x2;

        #endregion

#endregion

#region Internal attribute definitions

        private byte m_destAddr;
        private byte m_destAddrMSB;
        private byte m_header;
        private byte m_command;
        private byte[] m_data;

#endregion

        protected byte[] Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public byte DestAddress
        {
            get { return m_destAddr; }
            set { m_destAddr = value; }
        }

        public byte DestAddressMSB
        {
            get { return m_destAddrMSB; }
            set { m_destAddrMSB = value; }           
        }
        
        // Bit set to 0 = will respond to command, 1 = will not respond
        public bool RequestResponse
        {
            // The header bit 0x08 is inverted. When it is clear, a response is requested, so a
            // fresh packet asks for a reply by default.
            get { return !GetDataVal(m_header, 0x8); }
            set { SetDataVal(ref m_header, 0x8, !value); }
        }

        public bool UseLongAddress
        {
            get { return GetDataVal(m_header, CMD_NORMAL); }
            set { SetDataVal(ref m_header, CMD_NORMAL, value); }
        }

        public byte Command
        {
            get { return m_command; }
            set { m_command = value; }
        }

        private static int sm_sequenceNr = 1;
        /// <summary>
        /// Each new packet takes the next sequence number into the low header bits. The counter is
        /// shared by all packets and starts at 1, so successive packets get 2 through 7 and then
        /// wrap to 1.
        /// </summary>
        public OverviewPacket()
        {
            // Set the extended command address, short addressing and default
            // to negative acknowledge reply. Then add in the sequence byte.
            m_header = (byte) (CMD_EXTENDED + SequenceNr());
        }

        // Constructor to create our packets from bytes received. Since we dont send these packets out
        // we dont need to worry about stuffing/unstuffing.
        public OverviewPacket(byte[] buff)
        {
            // the payload is min 2 (no data in response).
            if (buff == null || buff.Length < 5)
            {
                throw new Exception("Buffer length incorrect");
            }
            int idx = 0;

            // Extract our bytes
            if (buff[idx++] != CHAR_STX)
                throw new Exception("Frame incorrectly delimited");
            m_header = buff[idx++];
            m_command = buff[idx++];

            // The received LRC is the XOR of header, command and data only. There is no address
            // byte in this layout, unlike Serialise, so the first byte after the header is read as
            // the command.
            byte sum = ( byte)(m_header ^ m_command);
            List<byte> data = new List<byte>();
            // Everything between the command byte and the last two bytes is data; the last two are
            // the LRC and ETX. A 5-byte frame therefore yields an empty data array.
            while(idx < buff.Length - 2)
            {
                sum ^= buff[idx];
                data.Add(buff[idx++]);
            }
            m_data = data.ToArray();
            if (sum != buff[idx++])
            {
                throw new Exception("LRC check failed");
            }
            if (buff[idx] != CHAR_ETX)
                throw new Exception("Frame incorrectly delimited");
        }

        public byte[] Serialise()
        {
            // STX + ETX + header + command + LRC + any data + long address bit
            int count = 6;
            if (m_data != null)
                count += m_data.Length;
            // With long addressing, the MSB byte is sent before the normal address byte.
            if(UseLongAddress)
                count += 1;

            int idx = 0;
            byte[] frame = new byte[count];
            frame[idx++] = CHAR_STX;

            frame[idx++] = m_header;
            if(UseLongAddress)
                frame[idx++] = m_destAddrMSB;

            frame[idx++] = m_destAddr;
            frame[idx++] = m_command;

            // The LRC covers header, short address, command and data, but not the long-address MSB
            // byte, and it is computed before stuffing. For example, header 0x42, address 0x01,
            // command 0x04 and no data give 0x42^0x01^0x04 = 0x47.
            byte sum = (byte)(m_header ^ m_destAddr ^ m_command);
            if (m_data != null)
            {
                foreach (byte databyte in m_data)
                {
                    frame[idx++] = databyte;
                    sum ^= databyte;
                }
            }
            frame[idx++] = sum;
            frame[idx++] = CHAR_ETX;

            return Stuff(frame);
        }

        public static OverviewPacket Deserialise(byte[] data)
        {
            try
            {
                // Unstuffing has to happen before the constructor runs, because the LRC and length
                // checks assume raw, unstuffed bytes.
                return new OverviewPacket(UnStuff(data));
            }
            catch (Exception ex)
            {
                LOG.ERROR("Failed to deserialize data: {0}", ex);
                return null;
            }
        }

        protected bool GetDataVal(byte targetbyte, uint cmd)
        {
            return ((targetbyte & cmd) != 0);
        }

        protected void SetDataVal(ref byte targetbyte, uint cmd, bool val)
        {
            // Adding or subtracting only works because the bit is checked first. Without the
            // check, a second set would carry into the neighbouring bits.
            if (val == true && GetDataVal(targetbyte, cmd) == false)
            {
                targetbyte += (byte)cmd;
            }
            else if (val == false && GetDataVal(targetbyte, cmd))
            {
                targetbyte -= (byte)cmd;
            }
        }

        private static byte[] Stuff(byte[] data)
        {
            List<byte> stuff = new List<byte>();
            // STX isnt stuffed.
            stuff.Add(data[0]);

            // The first and last bytes are skipped so that the frame delimiters stay literal. Any
            // STX, ETX or ESC inside the header, address, data or LRC becomes a two-byte ESC
            // sequence, so the output can be longer than the input.
            for (int i = 1; i < data.Length - 1; i++)
            {
                // We only want to stuff the payload, not the delimiters.
                // Stuffing means we swap STX, ETX and ESC to another value
                // representatively until its sent. ETX becomes ESC + ETX when sent, STX
                // becomes ESC + STX and ESC becomes ESC + ESC.
                switch (data[i])
                {
                    case CHAR_ETX:
                        // ETX -> ESC + ETX
                        stuff.Add(CHAR_ESC);
                        stuff.Add(CHAR_STUFFED_ETX);
                        break;
                    case CHAR_STX:
                        // STX -> ESC + STX
                        stuff.Add(CHAR_ESC);
                        stuff.Add(CHAR_STUFFED_STX);
                        break;
                    case CHAR_ESC:
                        // ESC -> ESC + ESC
                        stuff.Add(CHAR_ESC);
                        stuff.Add(CHAR_ESC);
                        break;
                    default:
                        // Default just means we add in the original value.
                        stuff.Add(data[i]);
                        break;
                }
            }
            // ETX isnt stuffed.
            stuff.Add(data[data.Length - 1]);
            return stuff.ToArray();
        }

        private static byte[] UnStuff(byte[] data)
        {
            List<byte> stuff = new List<byte>();
            // STX isnt stuffed.
            stuff.Add(data[0]);

            for (int i = 1; i < data.Length - 1; i++)
            {
                // An ESC followed by a byte other than ESC, 0x82 or 0x83 is dropped together with
                // that byte.
                if (data[i] == CHAR_ESC)
                {
                    // The loop stops before the final byte, so an ESC just before ETX consumes the
                    // ETX as its second byte. The ETX is still re-appended below, after this loop.
                    if (i + 1 < data.Length)
                    {
                        i++;
                        switch (data[i])
                        {
                            case CHAR_ESC:
                                // ESC + ESC -> ESC
                                stuff.Add(CHAR_ESC);
                                break;
                            case CHAR_STUFFED_ETX:
                                // ESC + ETX -> ETX
                                stuff.Add(CHAR_ETX);
                                break;
                            case CHAR_STUFFED_STX:
                                // ESC + STX -> STX
                                stuff.Add(CHAR_STX);
                                break;
                        }
                    }
                }
                else
                {
                    stuff.Add(data[i]);
                }
            }
            // ETX isnt stuffed.
            stuff.Add(data[data.Length - 1]);
            return stuff.ToArray();
        }

        private int SequenceNr()
        {
            // We have 3 bits to play with, supports sequence numbers 1 -> 7
            sm_sequenceNr++;
            if (sm_sequenceNr > 7)
            {
                sm_sequenceNr = 1;
            }
            return sm_sequenceNr;
        }
    }

    #endregion

    internal class OverviewError : OverviewPacket
    {
        internal OverviewError()
            : base()
        {

        }
    }

    #region Commands

    internal class OverviewMotionControl : OverviewPacket
    {
        public int PanVelocity
        {
            get
            {
                // The value is a two's-complement signed byte. For example, 0xF6 gives -(0x0A) =
                // -10, and 0x80 gives -128.
                if ((Data[0] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[0]) + 1));
                }
                else
                {
                    return Data[0];
                }
            }
            set
            {
                // The setter stores the magnitude and then negates it in two's complement. For
                // example, -10 gives 0x0A, then 0xF6. Values outside -128..127 wrap silently, so
                // 200 is read back as -56.
                Data[0] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[0] = (byte)(~Data[0] + 1);
                }
            }
        }

        public int TiltVelocity
        {
            get
            {
                if ((Data[1] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[1]) + 1));
                }
                else
                {
                    return Data[1];
                }
            }
            set
            {
                Data[1] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[1] = (byte)(~Data[1] + 1);
                }
            }
        }

        public OverviewMotionControl()
        {
            Command = 0x04;
            Data = new byte[2];
        }
    }


    internal class OverviewZoomFocusControl : OverviewPacket
    {
        /// <summary>
        /// Zoom sits in Data[1] and focus in Data[0], which is the reverse of the field order in
        /// the velocity command.
        /// </summary>
        public int ZoomVelocity
        {
            get 
            {
                if ((Data[1] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[1]) + 1));
                }
                else
                {
                    return Data[1];
                }
            }
            set
            {
                Data[1] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[1] = (byte)(~Data[1] + 1);
                }
            }
        }

        public int FocusVelocity
        {
            get
            {
                if ((Data[0] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[0]) + 1));
                }
                else
                {
                    return Data[0];
                }
            }
            set
            {
                Data[0] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[0] = (byte)(~Data[0] + 1);
                }
            }
        }

        public OverviewZoomFocusControl()
        {
            Command = 0x05;
            Data = new byte[2];
        }
    }

    // Allows all four parameters to be controlled via velocity.
    // Pan		7Fh = full speed clockwise from above
    // Tilt		7Fh = full speed clockwise from above
    // Zoom	    7Fh = Telephoto
    // Focus	7Fh = Focus near
    // Iris		0 = OFF, 2 = Opens, 3 = Closes
    internal class OverviewVelocityControl : OverviewPacket
    {
        public int PanVelocity
        {
            get
            {
                if ((Data[0] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[0]) + 1));
                }
                else
                {
                    return Data[0];
                }
            }
            set
            {
                Data[0] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[0] = (byte)(~Data[0] + 1);
                }
            }
        }

        public int TiltVelocity
        {
            get
            {
                if ((Data[1] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[1]) + 1));
                }
                else
                {
                    return Data[1];
                }
            }
            set
            {
                Data[1] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[1] = (byte)(~Data[1] + 1);
                }
            }
        }

        public int ZoomVelocity
        {
            get
            {
                if ((Data[2] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[2]) + 1));
                }
                else
                {
                    return Data[2];
                }
            }
            set
            {
                Data[2] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[2] = (byte)(~Data[2] + 1);
                }
            }
        }

        public int FocusVelocity
        {
            get
            {
                if ((Data[3] & 0x80) != 0)
                {
                    return (-1 * (byte)((~Data[3]) + 1));
                }
                else
                {
                    return Data[3];
                }
            }
            set
            {
                Data[3] = (byte)(Math.Abs(value));
                if (value < 0)
                {
                    Data[3] = (byte)(~Data[3] + 1);
                }
            }
        }


        public int IrisVelocity
        {
            get
            {
                // Any byte other than 2 or 3 reads as 0, matching the 0/2/3 iris coding above.
                if (Data[4] == 0x02)
                    return 1;
                else if (Data[4] == 0x03)
                    return -1;
                else
                    return 0;
            }
            set
            {
                // Only the sign of the value is kept. Any negative value closes the iris, and any
                // positive value opens it.
                if (value < 0)
                    Data[4] = 0x03;
                else if (value > 0)
                    Data[4] = 0x02;
                else
                    Data[4] = 0;
            }
        }


        public OverviewVelocityControl()
        {
            Command = 0xFF;
            Data = new byte[5];
        }
    }

    // Preset commands, either to save a position or to recall it.
    internal class OverviewPresetControl : OverviewPacket
    {
        // Enter preset
        private const uint PRESET_ENTER = 0x11;
        // Recall preset
        private const uint PRESET_RECALL = 0x10;
      
        public uint SeekPreset
        {
            set
            {
                // The setter replaces both the command and the data, so whichever of SeekPreset or
                // DefinePreset was set last decides the packet. The preset number is truncated to
                // one byte.
                Command = 0x01;
                Data = new byte[] { (byte)value };
            }
        }

        public uint DefinePreset
        {
            set
            {
                // Until one of these setters runs, the command is 0 and the data is null. In that
                // case, Serialise sends a frame with no data.
                Command = 0x09;
                Data = new byte[] { (byte)value };
            }
        }

        public OverviewPresetControl()
        {
        }
    }

    // Only useful with Sony DD or EHG cameras.
    internal class OverviewSetAbsolutePosition : OverviewPacket
    {
        public int Pan
        {
            set
            {
                // The 32-bit value is written least significant byte first. For example,
                // 0x00012345 becomes 45 23 01 00.
                Data[0] = (byte)(value);
                Data[1] = (byte)(value >> 8);
                Data[2] = (byte)(value >> 16);
                Data[3] = (byte)(value >> 24);
            }
        }

        public int Tilt
        {
            set
            {
                Data[4] = (byte)(value);
                Data[5] = (byte)(value >> 8);
                Data[6] = (byte)(value >> 16);
                Data[7] = (byte)(value >> 24);
            }
        }

        public int Zoom
        {
            set
            {
                Data[8] = (byte)(value);
                Data[9] = (byte)(value >> 8);
                Data[10] = (byte)(value >> 16);
                Data[11] = (byte)(value >> 24);
            }
        }

        public OverviewSetAbsolutePosition()
        {
            Command = 0x4C;
            // The array is sixteen bytes long, but only bytes 0..11 are written by the setters.
            // Bytes 12..15 stay zero.
            Data = new byte[16];
        }
    }

    internal class OverviewExtraControl : OverviewPacket
    {
        /// <summary>
        /// The packet's whole data area is exposed. When this is null, the frame is serialised with
        /// no data bytes.
        /// </summary>
        public byte[] ExtraData
        {
            get
            {
                return Data;
            }
            set
            {
                // The array is stored by reference. Later changes to the caller's array alter what
                // Serialise sends.
                Data = value;
            }
        }

        public OverviewExtraControl()
        {
        } 
    }
#endregion
}
