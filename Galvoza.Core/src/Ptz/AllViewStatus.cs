using System;

namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// Status packet for content code 0x4001; the body is five bytes: a 16-bit big-endian
    /// preset/tour word, then tour number, sector and camera-info bits.
    /// </summary>
    internal class AllViewStatus : AllViewPacket
    {
        /// <summary>
        /// Packs three fields: bits 0-11 preset number, bit 12 single-cycle flag, bits 13-15 preset
        /// info.
        /// </summary>
        private ushort m_presetMimicTourInfo;
        private byte m_tourMimicNumber;
        private byte m_sectorID;
        /// <summary>
        /// One flag per bit, bit 7 fast shutter down to bit 0 auto focus.
        /// </summary>
        private byte m_camInfo;


        /// <summary>
        /// Current preset position number. If Single Cycle State, then this is the last preset sequence number<br/>
        /// Minimum value = 0x000, Maximum value = 0xFFF</br>
        /// </summary>
        public ushort PresetInfo
        {
            get
            {
                // Only 3 bits (13-15) are read, so the result is 0-7 despite the 0xFFF range in
                // the summary.
                return Galvoza.NetMedEx.Utility.Sys.GetValue(13, 3, m_presetMimicTourInfo);
            }
            set
            {
                // The value is masked into 3 bits, so anything above 7 cannot be stored here.
                Galvoza.NetMedEx.Utility.Sys.SetValue(13, 3, value, ref m_presetMimicTourInfo);
            }
        }

        /// <summary>
        /// If in autopath mimic, then this indicates if the dome has reached the end of the path either through cycle and complete. True for ending, otherwise false
        /// </summary>
        public bool SingleCycle
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(12, m_presetMimicTourInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(12, 1, value == true ? (ushort)1 : (ushort)0, ref m_presetMimicTourInfo);
            }
        }

        /// <summary>
        /// Current Preset Number or Current/Last Sequence Number<br/>
        /// Minimum Value = 0x000, Maximum Value = 0xFFF</br>
        /// </summary>
        public ushort PresetNumber
        {
            get
            {
                // Low 12 bits, so the range is 0x000-0xFFF; PresetInfo and SingleCycle share the
                // upper bits.
                return Galvoza.NetMedEx.Utility.Sys.GetValue(0, 12, m_presetMimicTourInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(0, 12, value, ref m_presetMimicTourInfo);
            }
        }

        /// <summary>
        /// Current mimic tour number
        /// </summary>
        public byte TourMimicNumber
        {
            get
            {
                return m_tourMimicNumber;
            }
            set
            {
                m_tourMimicNumber = value;
            }
        }

        /// <summary>
        /// Present location of the camera
        /// </summary>
        public byte SectorID
        {
            get
            {
                return m_sectorID;
            }
            set
            {
                m_sectorID = value;
            }
        }

        /// <summary>
        /// True if 1/60th (NTSC) or 1/50th (PAL) shutter is enabled
        /// </summary>
        public bool CI_FastShutterState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(7, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(7, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        /// <summary>
        /// True if external sync signal is enabled
        /// </summary>
        public bool CI_ExternalSyncState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(6, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(6, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        /// <summary>
        /// True if auto flip is enabled
        /// </summary>
        public bool CI_AutoFlipState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(5, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(5, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        /// <summary>
        /// True if digital zoom is enabled
        /// </summary>
        public bool CI_DigitalZoomState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(4, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(4, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        /// <summary>
        /// True if camera is mono. False if color
        /// </summary>
        public bool CI_ColourMonoState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(3, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(3, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        /// <summary>
        /// True if auto icr is enabled
        /// </summary>
        public bool CI_AutoIcrState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(2, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(2, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        /// <summary>
        /// True if auto iris is enabled
        /// </summary>
        public bool CI_AutoIrisState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(1, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(1, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        /// <summary>
        /// True if auto focus is enabled
        /// </summary>
        public bool CI_AutoFocusState
        {
            get
            {
                return Galvoza.NetMedEx.Utility.Sys.GetBoolValue(0, m_camInfo);
            }
            set
            {
                Galvoza.NetMedEx.Utility.Sys.SetValue(0, 1, value == true ? (byte)1 : (byte)0, ref m_camInfo);
            }
        }

        internal AllViewStatus()
            : base()
        {
            // Content code 0x4001 identifies this packet type; buffer-built instances take it from
            // the header instead.
            InternalContentCode = 0x4001; //0100000000000001
        }

        public AllViewStatus(byte[] buff)
            : base(buff)
        {
        }


        /// <summary>
        /// Reads after the base header; the order must match InternalSerialise, and the buffer
        /// needs five bytes past pos or indexing throws.
        /// </summary>
        protected override int InternalDeserialise(byte[] data)
        {
            int pos = base.InternalDeserialise(data);

            // The wire order is big-endian, so the bytes are reversed before BitConverter reads
            // them on a little-endian host.
            m_presetMimicTourInfo = BitConverter.ToUInt16(Galvoza.NetMedEx.Utility.Sys.GetReverseBytes(data, pos, 2), 0); pos += 2;
            m_tourMimicNumber = data[pos++];
            m_sectorID = data[pos++];
            m_camInfo = data[pos++];
            return pos;
        }

        protected override byte[] InternalSerialise()
        {
            // Body only; the base class adds the header, so the size here must stay in step with
            // InternalDeserialise.
            byte[] packet = new byte[5];
            // High byte first, matching the reversed read in InternalDeserialise.
            packet[0] = (byte)(m_presetMimicTourInfo >> 8);
            packet[1] = (byte)(m_presetMimicTourInfo);
            packet[2] = m_tourMimicNumber;
            packet[3] = m_sectorID;
            packet[4] = m_camInfo;
            return packet;
        }
    }
}
