namespace Galvoza.Core.Ptz
{
    /// <summary>
    /// Lens control packet (0x4003): focus command and data, then iris command and data, one byte
    /// each.
    /// </summary>
    internal class AllViewLensControl : AllViewPacket
    {
        private byte m_focusCmd;
        private byte m_irisCmd;
        private byte m_focusData;
        private byte m_irisData;

        /// <summary>
        /// 0x00 - Stop<br/>
        /// 0x31 - One Push<br/>
        /// 0x32 - Auto<br/>
        /// 0x33 - Manual
        /// </summary>
        public byte FocusCommand
        {
            get
            {
                return m_focusCmd;
            }
            set
            {
                m_focusCmd = value;
            }
        }

        /// <summary>
        /// 0x00 = Stop<br/>
        ///        Used with Auto Focus Commands<br/>
        /// One Push = 0x00 - 0x63<br/>
        ///        This time setting determines the time period between the one time<br/>
        ///        focus adjustment cycles<br/>
        /// Manual   = 0x00 - 0xFF<br/>
        ///        This range determines whether the manual focus is in Far or Near<br/>
        ///        mode and the duration of time the focus should be continually moved in<br/>
        ///        that direction
        /// </summary>
        public byte FocusData
        {
            get
            {
                return m_focusData;
            }
            set
            {
                m_focusData = value;
            }
        }

        /// <summary>
        /// 0x00 - Stop<br/>
        /// 0x31 - One Push<br/>
        /// 0x32 - Auto<br/>
        /// 0x33 - Manual
        /// </summary>
        public byte IrisCommand
        {
            get
            {
                return m_irisCmd;
            }
            set
            {
                m_irisCmd = value;
            }
        }

        /// <summary>
        /// 0x00 = Stop<br/>
        ///        Used with Auto Focus Commands<br/>
        /// One Push = 0x00 - 0x63<br/>
        ///        This time setting determines the time period between the one time<br/>
        ///        focus adjustment cycles<br/>
        /// Manual   = 0x00 - 0xFF<br/>
        ///        This range determines whether the manual focus is in Far or Near<br/>
        ///        mode and the duration of time the focus should be continually moved in<br/>
        ///        that direction
        /// </summary>
        public byte IrisData
        {
            get
            {
                return m_irisData;
            }
            set
            {
                m_irisData = value;
            }
        }

        
        internal AllViewLensControl()
            : base()
        {
            InternalContentCode = 0x4003;
        }

        public AllViewLensControl(byte[] buff)
            : base(buff)
        {
        }


        /// <summary>
        /// The wire order is focus command, focus data, iris command, iris data, which is not the
        /// order the fields are declared in.
        /// </summary>
        protected override int InternalDeserialise(byte[] data)
        {
            int pos = base.InternalDeserialise(data);

            m_focusCmd = data[pos++];
            m_focusData = data[pos++];
            m_irisCmd = data[pos++];
            m_irisData = data[pos++];
            return pos;
        }

        protected override byte[] InternalSerialise()
        {
            // Must keep the interleaved command/data order used by InternalDeserialise.
            byte[] packet = new byte[4];
            packet[0] = m_focusCmd;
            packet[1] = m_focusData;
            packet[2] = m_irisCmd;
            packet[3] = m_irisData;

            return packet;
        }
    }
}
