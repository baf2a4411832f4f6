/*
 * Models a fixed 6-byte message made of a receiver ID, a transmitter ID, an opcode, two data bytes
 * and an XOR checksum over the first five bytes. A packet is either built from its fields and
 * turned into bytes with Serialise, or parsed from received bytes by the byte-array constructor,
 * which checks length and checksum and throws on a mismatch. Deserialise wraps that parse, logging
 * any failure and returning null. The public constants give byte values for the opcode and data
 * positions, grouped by the opcode they are named after.
 */
using System;
using System.Collections.Generic;

namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// represent a generic PrivazaPT protocol packet (6 bytes)
    /// </summary>
    /// <remarks>
    /// rather than talk bytes this class deals in bytes
    /// and offers serialise and deserialise methods
    /// </remarks>
    class PrivazaPTPacket
    {
        #region Constants

        public const byte MESS_MANUAL_CTRL_CMD = 0x18;
        public const byte MESS_PAN_STOP = 0x13;
        public const byte MESS_TILT_STOP = 0x14;
        public const byte MESS_ZOOM_CMD = 0x24;
        public const byte MESS_ZOOM_SPEED_CMD = 0x24;
        public const byte MESS_READ_ZOOM_SPEED = 0x24;


        /// <summary>
        /// Byte offsets of the message: receiver, transmitter, opcode, two data bytes and checksum,
        /// with MSG_DATA_LEN as the number of data bytes. The parse constructor indexes data with
        /// MSG_Data0 and MSG_Data1, while the other steps use the same positions as literals.
        /// </summary>
        const int PRIVAZA_PT_MSG_LEN = 6;
        const int MSG_RxID = 0;
        const int MSG_TxID = 1;
        const int MSG_OpCode = 2;
        const int MSG_Data0 = 3;
        const int MSG_Data1 = 4;
        const int MSG_CHKSUM = 5;
        const int MSG_DATA_LEN = 2;


        /// <summary>
        /// Plain byte values named after the command they go with, so the same number recurs across
        /// groups; e.g. PTZ_RIGHT and PTZ_ZOOM_OUT are both 0.
        /// </summary>
        public const byte PTZ_RIGHT = 0x00;
        public const byte PTZ_LEFT = 0x01;
        public const byte PTZ_UP = 0x02;
        public const byte PTZ_DOWN = 0x03;
        public const byte PTZ_ZOOM_OUT = 0x00;
        public const byte PTZ_ZOOM_IN = 0x01;
        public const byte PTZ_ZOOM_STOP = 0x04;
        public const byte PTZ_ZOOM_SPEED_WR = 0x03;
        public const byte PTZ_ZOOM_SPEED_RD = 0x05;

        public const byte OSD_OP_CODE = 0x28;
        public const byte OSD_UP = 0x00;
        public const byte OSD_DOWN = 0x01;
        public const byte OSD_LEFT = 0x02;
        public const byte OSD_RIGHT = 0x03;
        public const byte OSD_ENTER_MENU = 0x04;
        public const byte OSD_ESCAPE = 0x05;

        public const byte CMD_ACK_OP_CODE = 0x84;
        public const byte CMD_ACK_ENABLE = 0x00;
        public const byte CMD_ACK_DISABLE = 0x01;

        public const byte TOUR_OP_CODE = 0x11;
        public const byte TOUR_STOP_OP_CODE = 0x12;
        public const byte TOUR_GOTO_PRESET = 0x00;
        public const byte TOUR_RUN_SEQUENCE = 0x01;
        public const byte TOUR_RUN_CRUISE = 0x02;
        public const byte TOUR_GOTO_PRESET_FAST = 0x03;

        public const byte TOUR_SET_CRUISE_OP_CODE = 0x40;
        public const byte TOUR_SET_CRUISE_START = 0x00;
        public const byte TOUR_SET_CRUISE_STOP = 0x01;

        public const byte PRESET_SET_OP_CODE = 0x1D;
        public const byte PRESET_SET = 0x00;
        public const byte PRESET_CLEAR = 0x01;

        public const byte IRIS_OP_CODE = 0x23;
        public const byte IRIS_OPEN = 0x02;
        public const byte IRIS_CLOSE = 0x03;
        public const byte IRIS_AUTO = 0x04;
        public const byte IRIS_STOP = 0x05;

        public const byte FOCUS_OP_CODE = 0x25;
        public const byte FOCUS_NEAR = 0x00;
        public const byte FOCUS_FAR = 0x01;
        public const byte FOCUS_SET_SPEED = 0x03;
        public const byte FOCUS_STOP = 0x04;

        public const byte FOCUS_AUTO_OP_CODE = 0x26;
        public const byte FOCUS_AUTO_AUTO = 0x06;
        public const byte FOCUS_AUTO_MANUAL = 0x07;

        public const byte INFRARED_OP_CODE = 0x48;
        public const byte INFRARED_ON = 0x03;
        public const byte INFRARED_AUTO = 0x02;

        public const byte AUX_OP_CODE = 0x48;
        public const byte AUX_ON = 0x00;
        public const byte AUX_OFF = 0x01;
        public const byte AUX_READ = 0x02;

        public const byte ABS_PAN = 0x29;
        public const byte ABS_TILT = 0x2A;
        public const byte ABS_ZOOM = 0x21;
        #endregion

        /// <summary>
        /// Set only by the constructors and exposed read-only, so a packet's header fields do not
        /// change after it is built.
        /// </summary>
        private Byte m_receiverID;
        private Byte m_transmitterID;
        private Byte m_opCode;
        /// <summary>
        /// Holds two bytes when either filling constructor is used; the parameterless constructor
        /// leaves it null and every other field zero.
        /// </summary>
        private Byte[] m_data;  // 2 bytes of data for the op code

        ///<summary>
        ///protocol number
        ///</summary>
        ///
        public byte OpCode
        {
            get { return m_opCode; }
        }

        ///<summary>
        ///unique number of receiving PTZ
        ///</summary>
        public byte ReceiverID
        {
            get { return m_receiverID; }
        }

        ///<summary>
        ///unique number of transmitting device
        ///</summary>
        public byte TransmitterID
        {
            get { return m_transmitterID; }
        }

        /// <summary>
        /// Returns the array itself, so a caller writing into it changes what Serialise emits.
        /// </summary>
        public byte[] Data
        {
            get { return m_data; }
        }

        public PrivazaPTPacket()
        {
        }

        /// <summary>
        /// XORs bytes 0 to 4 and leaves byte 5 out, so the same routine can check a received buffer
        /// that already holds its checksum; e.g. 01 02 18 00 20 gives 01^02=03, ^18=1B, ^00=1B,
        /// ^20=3B. The array must have at least 5 bytes.
        /// </summary>
        private static byte CalcCheckSum(byte[] msg)
        {
            byte b = msg [0];
            for (int i = 1; i < 5; i++)
            {
                b ^= msg [i];
            }
            return b;
        }

        public PrivazaPTPacket(byte rxID, byte txID, byte opCode, byte data1, byte data2)
        {
            m_receiverID = rxID;
            m_transmitterID = txID;
            m_opCode = opCode;
            m_data = new byte[2];
            m_data[0] = data1;
            m_data[1] = data2;
        }

        /// <summary>
        /// Parses a received message: the length must be exactly 6 and byte 5 must equal the XOR of
        /// bytes 0-4, otherwise a plain Exception naming the length or the received checksum is
        /// thrown; a null array throws when Length is read.
        /// </summary>
        public PrivazaPTPacket(byte[] buff)
        {
            if (buff.Length == 6)
            {
                byte checkSum = CalcCheckSum(buff);
                if (checkSum == buff[5])
                {
                    m_opCode = buff[2];
                    m_transmitterID = buff[1];
                    m_receiverID = buff[0];
                    m_data = new byte[2];
                    m_data[0] = buff[MSG_Data0];
                    m_data[1] = buff[MSG_Data1];
                }
                else
                {
                    throw new Exception(string.Format("Incorrect checksum: {0}", buff[5]));
                }
            }
            else
            {
                throw new Exception(string.Format("Malformed message wrong length: {0}", buff.Length));
            }
        }

        /// <summary>
        /// Header and data are written first because the checksum covers bytes 0-4 and must be
        /// computed once they are in place; each call returns a new array.
        /// </summary>
        public byte[] Serialise()
        {
            byte[] buff = new byte[6];
            buff [0] = ReceiverID;
            buff [1] = TransmitterID;
            buff [2] = OpCode;

            // copy the data across
            m_data.CopyTo(buff, 3);

            //calc the checksum
            buff[5] = CalcCheckSum(buff);
            return buff;
        }

        /// <summary>
        /// Any exception from parsing, including a bad length or checksum, is logged here and
        /// turned into a null result, so callers must check for null.
        /// </summary>
        public static PrivazaPTPacket Deserialise(byte[] message)
        {
            try
            {
                PrivazaPTPacket packet = new PrivazaPTPacket(message);
                return packet;
            }
            catch (Exception e)
            {
                Galvoza.Core.Logging.LOG.ERROR("Failed to deserialize data", e);
            }
            return null;
        }
    }

    /// <summary>
    /// Adds nothing to the base; a new instance has zero IDs and opcode and no data array.
    /// </summary>
    class PrivazaPTManualControl: PrivazaPTPacket
    {
        public PrivazaPTManualControl()
            : base()
        {    
        }
    }
}
