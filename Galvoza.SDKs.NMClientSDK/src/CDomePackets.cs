/*
 * Builds and parses CDome frames. Each packet is a header followed by a payload written by a
 * subclass. The header holds a mode/version byte, a destination word, an optional source word and
 * a content word. Serialise joins the header with the subclass's InternalSerialise bytes and hands
 * them to EncodePacket, which escapes byte 27, appends a checksum and ends the frame with 27,0.
 * The byte[] constructors run the reverse: DecodePacket unescapes and checks the frame, then the
 * virtual InternalDeserialise chain reads the base header and each override reads its payload from
 * the returned offset. The static Deserialise reads the content code and picks the subclass to
 * build from a table filled by the static constructor.
 */
#region --- Imports ---

using System;
using System.Collections;

using Galvoza.Core.Data;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;

#endregion

namespace Galvoza.SDKs.NMClientSDK
{
    #region --- Classes ---

    #region --- Base Message Classes ---

    /// <summary>
    /// Represents a CDome Comms Packet
    /// </summary>
    internal class CDomePacket
    {
        #region --- Content Code Constants ---

        /// <summary>
        /// Content codes live in the low 15 bits of the content word. Only the status, motion
        /// control and position request codes are mapped to types in sm_messTypes, so Deserialise
        /// returns null for every other code.
        /// </summary>
        public const ushort MESS_ERROR = 0x7FFF;
        public const ushort MESS_STATUS = 0x4001;
        public const ushort MESS_MOTIONCONTROL = 0x4002;
        public const ushort MESS_PRESETCONTROL = 0x4004;
        public const ushort MESS_TOURCONTROL = 0x4005;
        public const ushort MESS_TOURPOINTINFO = 0x4006;
        public const ushort MESS_POSITION_REQ = 0x400F;
        public const ushort MESS_POSITION_SEEK = 0x4010;
        public const ushort MESS_MIMICCONTROL = 0x4012;
        public const ushort MESS_STEADYSHOT = 0x4013;
        public const ushort MESS_TOURINFOREAD = 0x4017;
        public const ushort MESS_TOURINFOWRITE = 0x4018;

        #endregion

        #region --- Class Fields ---

        /// <summary>
        /// Maps a boxed ushort content code to the packet Type that Deserialise creates. It is
        /// filled once by the static constructor and only read afterwards.
        /// </summary>
        static Hashtable sm_messTypes;

        #endregion

        #region --- Instance Fields ---

        /// <summary>
        /// One byte shared by the protocol version field (0, 6) and the address mode field (6, 2).
        /// It is the first byte on the wire.
        /// </summary>
        byte m_protoModeVer = 1;

        /// <summary>
        /// Each node word packs a node type field (12, 4) and a node address field (0, 12), read
        /// and written through the properties below.
        /// </summary>
        ushort m_destNodeTypeAddr;
        ushort m_srcNodeTypeAddr;
        /// <summary>
        /// Packs the ContentType flag (15, 1) and the 15-bit ContentCode (0, 15).
        /// </summary>
        ushort m_contTypeCode;

        #endregion

        #region --- Properties ---

        protected ushort InternalContentCode
        {
            // Writes only the 15-bit code field, so a ContentType flag set earlier is kept.
            // Subclasses call this from their parameterless constructors.
            set { Sys.SetValue(0, 15, value, ref m_contTypeCode); }
        }

        public bool AddressMode16Bit
        {
            get { return Sys.GetValue(6, 2, m_protoModeVer) == 1; }
            // True writes 1 and false writes 3 into the mode field. The getter reports true only
            // when the field holds 1, so any other value, including one read off the wire, means
            // the longer header with a source address.
            set { Sys.SetValue(6, 2, (byte)(value == true ? 1 : 3), ref m_protoModeVer); }
        }

        public byte ProtocolVersion
        {
            // Read-only. The version changes only when InternalDeserialise overwrites the whole
            // mode byte.
            get { return Sys.GetValue(0, 6, m_protoModeVer); }
        }

        public ushort DestNodeType
        {
            get { return Sys.GetValue(12, 4, m_destNodeTypeAddr); }
            set { Sys.SetValue(12, 4, value, ref m_destNodeTypeAddr); }
        }

        public ushort DestNodeAddress
        {
            get { return Sys.GetValue(0, 12, m_destNodeTypeAddr); }
            set { Sys.SetValue(0, 12, value, ref m_destNodeTypeAddr); }
        }

        public ushort SourceNodeType
        {
            get { return Sys.GetValue(12, 4, m_srcNodeTypeAddr); }
            set { Sys.SetValue(12, 4, value, ref m_srcNodeTypeAddr); }
        }

        public ushort SourceNodeAddress
        {
            get { return Sys.GetValue(0, 12, m_srcNodeTypeAddr); }
            set { Sys.SetValue(0, 12, value, ref m_srcNodeTypeAddr); }
        }

        public bool ContentType
        {
            get { return Sys.GetBoolValue(15, m_contTypeCode); }
            set { Sys.SetValue(15, 1, (ushort)(value == true ? 1 : 0), ref m_contTypeCode); }
        }

        public ushort ContentCode
        {
            get { return Sys.GetValue(0, 15, m_contTypeCode); }
        }

        #endregion

        #region --- Class Constructor ---

        /// <summary>
        /// Class constructor
        /// </summary>
        static CDomePacket()
        {
            // Each registered type needs a public constructor taking byte[], because Deserialise
            // creates it with Activator.CreateInstance. A code added here without such a
            // constructor makes Deserialise log an error and return null.
            sm_messTypes = new Hashtable();
            sm_messTypes[MESS_STATUS] = typeof(CDomeStatus);
            sm_messTypes[MESS_MOTIONCONTROL] = typeof(CDomeMotionControl);
            sm_messTypes[MESS_POSITION_REQ] = typeof(CDomePositionRequest);
        }

        #endregion

        #region --- Construction ---

        public CDomePacket()
        {
        }

        /// <summary>
        /// Protected class constructor allowing derived classes to be deserialised
        /// </summary>
        /// <param name="buff"></param>
        public CDomePacket(byte[] buff)
        {
            // Virtual dispatch runs the most derived InternalDeserialise while still inside this
            // base constructor, so a subclass's payload fields are filled before its own
            // constructor body runs. Any assignments placed in those bodies would overwrite the
            // parsed values.
            byte[] data = this.DecodePacket(buff);
            InternalDeserialise(data);
        }

        #endregion

        #region --- Internal Methods ---

        protected virtual int InternalDeserialise(byte[] data)
        {
            // Parse protocol mode
            int offset = 0;
            // The mode byte must be stored before the AddressMode16Bit check below, because that
            // property reads it to choose the header length.
            m_protoModeVer = data[offset++];

            // Do address and dest fields
            m_destNodeTypeAddr = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            // In 16-bit mode the header is 5 bytes (mode, destination, content) and
            // m_srcNodeTypeAddr is left untouched. Otherwise it is 7 bytes, with the source word
            // between destination and content.
            if (AddressMode16Bit)
            {
                // Parse content type
                m_contTypeCode = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
                offset += 2;
            }
            else
            {
                // Parse src address
                m_srcNodeTypeAddr = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
                offset += 2;

                // Parse content type
                m_contTypeCode = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
                offset += 2;
            }

            // The returned offset, 5 or 7, is where the subclass payload starts.
            return offset;
        }

        protected virtual byte[] InternalSerialise()
        {
            // Base packets carry no payload, and Serialise treats this null as an empty array.
            return null;
        }

        #endregion

        #region --- Public Methods ---

        public byte[] Serialise()
        {
            byte[] data;
            // Same layout as InternalDeserialise parses: each word is split into its high byte
            // then its low byte.
            if (AddressMode16Bit)
            {
                data = new byte[5];
                data[0] = m_protoModeVer;

                data[1] = (byte)(m_destNodeTypeAddr >> 8);
                data[2] = (byte)(m_destNodeTypeAddr);

                data[3] = (byte)(m_contTypeCode >> 8);
                data[4] = (byte)(m_contTypeCode);
            }
            else
            {
                data = new byte[7];
                data[0] = m_protoModeVer;

                data[1] = (byte)(m_destNodeTypeAddr >> 8);
                data[2] = (byte)(m_destNodeTypeAddr);

                data[3] = (byte)(m_srcNodeTypeAddr >> 8);
                data[4] = (byte)(m_srcNodeTypeAddr);

                data[5] = (byte)(m_contTypeCode >> 8);
                data[6] = (byte)(m_contTypeCode);
            }

            // The payload comes from the most derived override and follows the header directly.
            // For example, a motion control packet with the 7-byte header gives 7 + 3 = 10 bytes
            // before framing.
            byte[] moreData = InternalSerialise();
            if (moreData == null) moreData = new byte[0];
            byte[] combinedData = new byte[data.Length + moreData.Length];
            Array.Copy(data, 0, combinedData, 0, data.Length);
            Array.Copy(moreData, 0, combinedData, data.Length, moreData.Length);

            return EncodePacket(combinedData);
        }

        /// <summary>
        /// Deserialise raw packet data
        /// </summary>
        /// <param name="data">Packed Data</param>
        /// <returns></returns>
        public static CDomePacket Deserialise(byte[] data)
        {
            CDomePacket pkt;
            try
            {
                // The base packet is built only to read the content code. The chosen subclass
                // constructor decodes the whole frame a second time.
                pkt = new CDomePacket(data);

                // ContentCode leaves out the ContentType bit, so the lookup ignores that flag.
                // Codes not in the table fall through to return null without logging.
                if (sm_messTypes.ContainsKey(pkt.ContentCode))
                {
                    Type constructorType = (Type)sm_messTypes[pkt.ContentCode];
                    // A byte[] is not an object[], so Activator passes it as the single
                    // constructor argument.
                    return (CDomePacket)Activator.CreateInstance(constructorType, data);
                }
            }
            catch (Exception ex)
            {
                // Decode errors, buffers too short for the fixed offsets (index out of range) and
                // failed construction all end here and yield null. Exceptions thrown inside a
                // constructor called by Activator arrive wrapped in TargetInvocationException.
                LOG.ERROR("Failed to deserialize data", ex);
            }
            return null;
        }

        /// <summary>
        /// Converts a packed packet into raw data
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        byte[] DecodePacket(byte[] buff)
        {
            // Convert data into packet
            ArrayList outBytes = new ArrayList();
            // Byte 27 is the escape byte. 27 followed by 27 or 3 stands for a literal 27, and 27
            // followed by 0 ends the frame. Any other byte after 27 is an error.
            bool bEscape = false;
            int i = 0;
            // Sums every unescaped byte, including the trailing checksum byte. At the 27,0
            // terminator the low byte of the unescaped count is added, and the total must wrap to
            // zero.
            byte checkSum = 0;

            while (i < buff.Length)
            {
                if (bEscape == false)
                {
                    if (buff[i] != 27)
                    {
                        checkSum += buff[i];
                        outBytes.Add(buff[i++]);
                    }
                    else
                    {
                        bEscape = true;
                        i++;
                    }
                }
                else
                {
                    bEscape = false;
                    // A 27 as the last input byte leaves the loop with bEscape still set and
                    // reaches the length error below.
                    switch (buff[i])
                    {
                        case 27:
                        case 3:
                            // 27 embedded in data packet, as 27,27 or as the 27,3 that
                            // EncodePacket writes
                            checkSum += 27;
                            outBytes.Add((byte)27);
                            i++;
                            break;
                        case 0:
                            {
                                // EOF - first verify checksum
                                byte b = (byte)(outBytes.Count & 0x000000ff);

                                // Example: the frame 01 02 FA 1B 00 unescapes to 01 02 FA. The sum
                                // is 253 and the count is 3, so 253 + 3 = 256 wraps to 0 and the
                                // check passes.
                                checkSum += b;

                                // The returned bytes still end with the checksum byte. The parsers
                                // read fixed offsets from the start, so it sits unread after the
                                // payload.
                                if (checkSum == 0)
                                    return (byte[])outBytes.ToArray(typeof(byte));
                                else
                                    throw new Exception("CDome Protocol - Invalid checksum");
                            }
                        default:
                            throw new Exception("CDome Protocol - Invalid escape sequence");

                    }
                }
            }

            // Reached when the input ends without the 27,0 terminator, including an empty buffer.
            throw new Exception("CDome Protocol - Invalid data length");
        }

        /// <summary>
        /// Pack data into a valid packet
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        byte[] EncodePacket(byte[] buff)
        {
            // Convert data into packed packet
            byte[] outBytes = new byte[buff.Length * 2];

            int i = 0, j = 0;
            // Seeding with length + 1 matches the count DecodePacket adds, since that count
            // includes the checksum byte itself.
            byte checkSum = (byte)(buff.Length + 1);

            // Content longer than 100 bytes before escaping is refused.
            if (buff.Length > 100) throw new Exception("CDome Data Overflow Error");

            while (i < buff.Length)
            {
                outBytes[j++] = buff[i];
                // A data 27 is written as 27,3 here, which DecodePacket accepts as an escaped 27,
                // as well as 27,27.
                if (buff[i] == 27) outBytes[j++] = 3;
                checkSum += buff[i++];
            }

            // Example: content 01 02 gives 3 + 1 + 2 = 6 and a checksum of 256 - 6 = 250 (0xFA),
            // so the frame is 01 02 FA 1B 00.
            checkSum = (byte)((256U - checkSum) & 0x00ff);
            outBytes[j++] = checkSum;
            // The checksum is escaped like data so that DecodePacket does not take it for an
            // escape prefix.
            if (checkSum == 27) outBytes[j++] = 3;

            // Add EOF command
            outBytes[j++] = 27;
            outBytes[j++] = 0;

            // Trims the working buffer to the bytes actually written.
            byte[] msgBytes = new byte[j];
            Array.Copy(outBytes, 0, msgBytes, 0, j);
            return msgBytes;
        }

        #endregion
    }

    /// <summary>
    /// Represents a CDome Comms Error Response
    /// </summary>
    internal class CDomeError : CDomePacket
    {
        internal CDomeError()
        {
            // Has no payload and no byte[] constructor, and MESS_ERROR is not in sm_messTypes, so
            // this type is only built for sending.
            this.InternalContentCode = CDomePacket.MESS_ERROR;
        }
    }

    /// <summary>
    /// Represents a CDome Motion Control Command
    /// </summary>
    internal class CDomeMotionControl : CDomePacket
    {
        #region --- Instance Fields ---

        /// <summary>
        /// Each axis value is one raw byte, serialised in the order pan, tilt, zoom.
        /// </summary>
        byte m_pan;
        byte m_tilt;
        byte m_zoom;

        #endregion

        #region --- Properties ---

        public byte PanValue
        {
            get { return m_pan; }
            set { m_pan = value; }
        }

        public byte TiltValue
        {
            get { return m_tilt; }
            set { m_tilt = value; }
        }

        public byte ZoomValue
        {
            get { return m_zoom; }
            set { m_zoom = value; }
        }

        #endregion

        #region --- Construction ---

        internal CDomeMotionControl()
        {
            // All header fields except the content code keep their defaults until the caller sets
            // them.
            this.InternalContentCode = CDomePacket.MESS_MOTIONCONTROL;
        }

        /// <summary>
        /// Deserialise uses this constructor for MESS_MOTIONCONTROL.
        /// </summary>
        public CDomeMotionControl(byte[] buff)
            :
            base(buff)
        {
        }

        #endregion

        #region --- Internal Methods ---

        protected override int InternalDeserialise(byte[] data)
        {
            // The payload starts right after the header and needs three bytes, so a shorter frame
            // throws here.
            int offset = base.InternalDeserialise(data);

            m_pan = data[offset++];
            m_tilt = data[offset++];
            m_zoom = data[offset++];

            return offset;
        }

        protected override byte[] InternalSerialise()
        {
            byte[] data = new byte[3];
            data[0] = m_pan;
            data[1] = m_tilt;
            data[2] = m_zoom;

            return data;
        }

        #endregion
    }

    /// <summary>
    /// Represents a CDome Status Response
    /// </summary>
    internal class CDomeStatus : CDomePacket
    {
        #region --- Instance Fields ---

        /// <summary>
        /// One word holding a preset info field (13, 3), the SingleCycle flag at bit 12 and a
        /// 12-bit preset number (0, 12).
        /// </summary>
        ushort m_presetMimicTourInfo;
        byte m_tourMimicNumber;
        byte m_sectorID;
        /// <summary>
        /// Camera flags, one per bit, from FastShutter at bit 7 down to AutoFocus at bit 0.
        /// </summary>
        byte m_camInfo;

        #endregion

        #region --- Properties ---

        public ushort PresetInfo
        {
            get { return Sys.GetValue(13, 3, m_presetMimicTourInfo); }
            set { Sys.SetValue(13, 3, value, ref m_presetMimicTourInfo); }
        }

        public bool SingleCycle
        {
            get { return Sys.GetBoolValue(12, m_presetMimicTourInfo); }
            set { Sys.SetValue(12, 1, (ushort)(value == true ? 1 : 0), ref m_presetMimicTourInfo); }
        }

        public ushort PresetNumber
        {
            get { return Sys.GetValue(0, 12, m_presetMimicTourInfo); }
            set { Sys.SetValue(0, 12, value, ref m_presetMimicTourInfo); }
        }

        public byte TourMimicNumber
        {
            get { return m_tourMimicNumber; }
            set { m_tourMimicNumber = value; }
        }

        public byte SectorID
        {
            get { return m_sectorID; }
            set { m_sectorID = value; }
        }

        public bool CI_FastShutterState
        {
            get { return Sys.GetBoolValue(7, m_camInfo); }
            set { Sys.SetValue(7, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        public bool CI_ExternalSyncState
        {
            get { return Sys.GetBoolValue(6, m_camInfo); }
            set { Sys.SetValue(6, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        public bool CI_AutoFlipState
        {
            get { return Sys.GetBoolValue(5, m_camInfo); }
            set { Sys.SetValue(5, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        public bool CI_DigitalZoomState
        {
            get { return Sys.GetBoolValue(4, m_camInfo); }
            set { Sys.SetValue(4, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        public bool CI_ColourMonoState
        {
            get { return Sys.GetBoolValue(3, m_camInfo); }
            set { Sys.SetValue(3, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        public bool CI_AutoIcrState
        {
            get { return Sys.GetBoolValue(2, m_camInfo); }
            set { Sys.SetValue(2, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        public bool CI_AutoIrisState
        {
            get { return Sys.GetBoolValue(1, m_camInfo); }
            set { Sys.SetValue(1, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        public bool CI_AutoFocusState
        {
            get { return Sys.GetBoolValue(0, m_camInfo); }
            set { Sys.SetValue(0, 1, (byte)(value == true ? 1 : 0), ref m_camInfo); }
        }

        #endregion

        #region --- Construction ---

        internal CDomeStatus()
        {
            this.InternalContentCode = CDomePacket.MESS_STATUS;
        }

        public CDomeStatus(byte[] buff)
            :
            base(buff)
        {
        }

        #endregion

        #region --- Internal Methods ---
        
        protected override int InternalDeserialise(byte[] data)
        {
            int offset = base.InternalDeserialise(data);

            // The status payload is five bytes: the preset word, then the tour/mimic number, the
            // sector and the camera flags.
            m_presetMimicTourInfo = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            m_tourMimicNumber = data[offset++];
            m_sectorID = data[offset++];
            m_camInfo = data[offset++];

            return offset;
        }

        protected override byte[] InternalSerialise()
        {
            byte[] data = new byte[5];
            // Written high byte first, the same order as the header words.
            data[0] = (byte)(m_presetMimicTourInfo >> 8);
            data[1] = (byte)m_presetMimicTourInfo;

            data[2] = m_tourMimicNumber;

            data[3] = m_sectorID;
            data[4] = m_camInfo;

            return data;
        }

        #endregion
    }

    /// <summary>
    /// Represents a CDome Position Request Response
    /// </summary>
    internal class CDomePositionRequest : CDomePacket
    {
        #region --- Instance Fields ---

        /// <summary>
        /// Three 16-bit positions, each two bytes high byte first, in pan, tilt, zoom order, for a
        /// 6-byte payload.
        /// </summary>
        ushort m_panPos;
        ushort m_tiltPos;
        ushort m_zoomPos;

        #endregion

        #region --- Properties ---

        public ushort PanPosition
        {
            get { return m_panPos; }
            set { m_panPos = value; }
        }

        public ushort TiltPostion
        {
            get { return m_tiltPos; }
            set { m_tiltPos = value; }
        }

        public ushort ZoomPosition
        {
            get { return m_zoomPos; }
            set { m_zoomPos = value; }
        }

        #endregion

        #region --- Construction ---

        internal CDomePositionRequest()
        {
            this.InternalContentCode = CDomePacket.MESS_POSITION_REQ;
        }

        public CDomePositionRequest(byte[] buff)
            :
            base(buff)
        {
        }

        #endregion

        #region --- Internal Methods ---

        protected override int InternalDeserialise(byte[] data)
        {
            int offset = base.InternalDeserialise(data);

            m_panPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            m_tiltPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            m_zoomPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            return offset;
        }

        /// <summary>
        /// Serialsie this packet
        /// </summary>
        /// <returns></returns>
        protected override byte[] InternalSerialise()
        {
            byte[] data = new byte[6];
            data[0] = (byte)(m_panPos >> 8);
            data[1] = (byte)m_panPos;

            data[2] = (byte)(m_tiltPos >> 8);
            data[3] = (byte)m_tiltPos;

            data[4] = (byte)(m_zoomPos >> 8);
            data[5] = (byte)m_zoomPos;

            return data;
        }

        #endregion
    }

    /// <summary>
    /// Same payload layout as CDomePositionRequest, under MESS_POSITION_SEEK. It is not in
    /// sm_messTypes, so Deserialise returns null for it and incoming frames must be parsed by
    /// calling the byte[] constructor directly.
    /// </summary>
    internal class CDomePositionSeek : CDomePacket
    {
        #region --- Instance Fields ---

        ushort m_panPos;
        ushort m_tiltPos;
        ushort m_zoomPos;

        #endregion

        #region --- Properties ---

        public ushort PanPosition
        {
            get { return m_panPos; }
            set { m_panPos = value; }
        }

        public ushort TiltPostion
        {
            get { return m_tiltPos; }
            set { m_tiltPos = value; }
        }

        public ushort ZoomPosition
        {
            get { return m_zoomPos; }
            set { m_zoomPos = value; }
        }

        #endregion

        #region --- Construction ---

        internal CDomePositionSeek()
        {
            this.InternalContentCode = CDomePacket.MESS_POSITION_SEEK;
        }

        public CDomePositionSeek(byte[] buff)
            :
            base(buff)
        {
        }

        #endregion

        #region --- Internal Methods ---

        protected override int InternalDeserialise(byte[] data)
        {
            int offset = base.InternalDeserialise(data);

            m_panPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            m_tiltPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            m_zoomPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            return offset;
        }

        /// <summary>
        /// Serialsie this packet
        /// </summary>
        /// <returns></returns>
        protected override byte[] InternalSerialise()
        {
            byte[] data = new byte[6];
            data[0] = (byte)(m_panPos >> 8);
            data[1] = (byte)m_panPos;

            data[2] = (byte)(m_tiltPos >> 8);
            data[3] = (byte)m_tiltPos;

            data[4] = (byte)(m_zoomPos >> 8);
            data[5] = (byte)m_zoomPos;

            return data;
        }

        #endregion
    }

    internal class CDomePresetControl : CDomePacket
    {
        #region --- Instance Fields ---

        /// <summary>
        /// The payload is three bytes: the command byte, then the data word high byte first.
        /// </summary>
        byte m_presetCmd;
        ushort m_presetData;

        #endregion

        #region --- Properties ---

        public byte PresetCommand
        {
            get { return m_presetCmd; }
            set { m_presetCmd = value; }
        }
        
        public ushort PresetData
        {
            get { return m_presetData; }
            set { m_presetData = value; }
        }

        #endregion

        #region --- Construction ---

        internal CDomePresetControl()
        {
            this.InternalContentCode = CDomePacket.MESS_PRESETCONTROL;
        }

        public CDomePresetControl(byte[] buff)
            :
            base(buff)
        {
        }

        #endregion

        #region --- Internal Methods ---

        protected override int InternalDeserialise(byte[] data)
        {
            int offset = base.InternalDeserialise(data);

            m_presetCmd = data[offset++];

            // Reads the data word from the two bytes after the command byte.
            m_presetData = BitConverter.ToUInt16(Sys.GetReverseBytes(data, offset, 2), 0);
            offset += 2;

            return offset;
        }

        /// <summary>
        /// Serialsie this packet
        /// </summary>
        /// <returns></returns>
        protected override byte[] InternalSerialise()
        {
            byte[] data = new byte[3];
            data[0] = m_presetCmd;

            data[1] = (byte)(m_presetData >> 8);
            data[2] = (byte)m_presetData;

            return data;
        }

        #endregion
    }

    /// <summary>
    /// Two-byte payload of command then data. Like the seek and preset packets, this type is not
    /// mapped in sm_messTypes.
    /// </summary>
    internal class CDomeMimicControl : CDomePacket
    {
        #region --- Instance Fields ---

        byte m_mimicCmd;
        byte m_mimicData;

        #endregion

        #region --- Properties ---

        public byte MimicCommand
        {
            get { return m_mimicCmd; }
            set { m_mimicCmd = value; }
        }

        public byte MimicData
        {
            get { return m_mimicData; }
            set { m_mimicData = value; }
        }

        #endregion

        #region --- Construction ---

        internal CDomeMimicControl()
        {
            this.InternalContentCode = CDomePacket.MESS_MIMICCONTROL;
        }

        public CDomeMimicControl(byte[] buff)
            :
            base(buff)
        {
        }

        #endregion

        #region --- Internal Methods ---

        protected override int InternalDeserialise(byte[] data)
        {
            int offset = base.InternalDeserialise(data);

            m_mimicCmd = data[offset++];
            m_mimicData = data[offset++];

            return offset;
        }

        /// <summary>
        /// Serialsie this packet
        /// </summary>
        /// <returns></returns>
        protected override byte[] InternalSerialise()
        {
            byte[] data = new byte[2];
            data[0] = m_mimicCmd;
            data[1] = m_mimicData;

            return data;
        }

        #endregion
    }

    #endregion
}

#endregion
