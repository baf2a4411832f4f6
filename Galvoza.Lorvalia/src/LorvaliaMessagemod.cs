using System;
using System.Net;
using System.Reflection;
using System.Threading;

using Galvoza.Lorvalia;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// Message key is the message type and this key functions as a lookup index into the module factory
    /// </summary>
    public class LorvaliaMessageInfo : IBinaryMessageInfo
    {
        /// <summary>
        /// Full RCP+ header size: the 4-byte TPKT header plus the 16-byte RCP header. HEADER_LENGTH
        /// in LorvaliaMessage counts only the latter.
        /// </summary>
        const int RCPPLUS_HEADER_SIZE = 20;
        private string m_strMessaging;

        /// <summary>
        /// Creates one instance of every type in this assembly that has a MessageKey attribute, so
        /// that each type's static constructor runs and registers it before any header is decoded.
        /// </summary>
        static LorvaliaMessageInfo()
		{
            //
            // Register Lorvalia messages here
            // Force the handler to be create when the assembly is created.
            // This will call the RegisterMessageType for each class defined with
            // the MessageKey attrib.
            //
            Type tType = typeof(LorvaliaMessageInfo);
            Assembly assy = tType.Assembly;
            Type[] types = assy.GetTypes();
            foreach (Type type in types)
            {
                var attrs = type.GetCustomAttributes(typeof(MessageKey), false);
                // The exact type is compared, so attributes derived from MessageKey do not trigger
                // registration.
                if (attrs.Length > 0 && attrs[0].GetType() == typeof(MessageKey))
                {
                    // The true argument lets types whose parameterless constructor is not public
                    // still be created.
                    Activator.CreateInstance(type, true);
                }
            }
		}

        public LorvaliaMessageInfo(string strName)
        {
            m_strMessaging = strName;
        }

        #region IBinaryMessageInfo Members
        /// <summary>
        /// Checks a 20-byte header and returns the total message length together with the key that
        /// selects the message class. It returns false, with length -1 and key null, for anything
        /// it does not recognise.
        /// </summary>
        bool IBinaryMessageInfo.DecodeMessageHeader(byte[] abHeader, out int nMsgLength, out object msgTypeKey)
        {
            // Assume the worst
            nMsgLength = -1;
            msgTypeKey = null;

            // Byte swap message length, type and option header fields
            Array.Reverse(abHeader, 2, 2);
            // These 16-bit fields are big-endian on the wire. They are swapped in place so
            // BitConverter reads them on a little-endian host, which means the caller's header
            // buffer is modified and must not be decoded twice.
            Array.Reverse(abHeader, 4, 2);
            Array.Reverse(abHeader, 18, 2);

            // Now get the values
            ushort mslen = BitConverter.ToUInt16(abHeader, 2);
            ushort mstyp = BitConverter.ToUInt16(abHeader, 4);
            ushort opts = BitConverter.ToUInt16(abHeader, 18);

            // Now decode
            byte flags = abHeader[8];
            // Only the low nibble of byte 7 goes into the key. The top nibble is the version and
            // must be 3.
            byte mrver = (byte)(abHeader[7] & 0x0f);
            if (abHeader[0] != 0x03 || abHeader[1] != 0x00 		// TPKT header with value 3 and reserved
            ||  mslen < RCPPLUS_HEADER_SIZE 						// Always more than or equal to header size
            ||  !Enum.IsDefined(typeof(RCP_MESS_TAG), (RCP_MESS_TAG)mstyp)	// Only valid types allowed
            ||  !Enum.IsDefined(typeof(RCP_DATA_TYPE), (RCP_DATA_TYPE)abHeader[6])
            ||  (abHeader[7] & 0xf0) != 0x30 )					// Version always 3 and reserved set to zero
            {
                // Bad message        
                return false;
            }
            // All good so update the output members
            msgTypeKey = (RCP_MESS_TYPE)(mstyp | (uint)(flags << 16) | mrver << 24);
            // The error bit overrides the rest of the key, so every error reply maps to
            // LorvaliaMessError whatever tag or flags it carries.
            if ( ((RCP_MESS_TYPE)msgTypeKey & RCP_MESS_TYPE.ERROR) == RCP_MESS_TYPE.ERROR )
            {
                msgTypeKey = RCP_MESS_TYPE.ERROR; // keyed on combination
            }
            // mslen comes from the TPKT length field, so it includes the header and is at least 20
            // here.
            nMsgLength = mslen;
            return true;
        }

        int IBinaryMessageInfo.GetDefaultHeaderSize()
        {
            return RCPPLUS_HEADER_SIZE;
        }

        string IBinaryMessageInfo.GetMessagingModuleName()
        {
            return m_strMessaging;
        }
        #endregion
    }

    /// <summary>
    /// Base RCP+ message class holding the protocol header and the shared sequence counter
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.NULL)]
    public class LorvaliaMessage : BinaryMessage
    {
        /// <summary>
        /// The HEADER_LENGTH, sm_lock and sm_sequence marks here and below have no effect, because
        /// NonSerialized affects only instance fields.
        /// </summary>
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.NULL;

        #region Protocol overhead
        [NonSerialized]
        protected const ushort HEADER_LENGTH = 16;
        protected byte m_tpktversion; // always 3
        protected byte m_tpktreserved; // always 0
        protected ushort m_tpktlength; // length of payload        
        protected RCP_MESS_TAG m_tag; // what type of message are we using
        protected RCP_DATA_TYPE m_datatype; // data type for payloads        
        /// <summary>
        /// Version is kept in the top nibble and the write flag in bit 0. For example, version 3
        /// with write set gives 0x31.
        /// </summary>
        protected byte m_verRW; // contains version in top nibble (4 bits) and a write flag in the LSB
        protected RCP_ACTION m_action; // request, reply or message
        protected byte m_sequence; // sequence number of message aimed at request/reply pairs        
        protected ushort m_clientid; // this is the client id of the sender (in our case, always zero)        
        protected uint m_sessionid; // used with a client id to identify a login session (always zero issuing from us)
        protected ushort m_numericdesc; // device or block descriptor
        protected ushort m_length; // length of this message (relates to TPKT length)
        #endregion

        #region Protocol overhead accessors
        public byte Sequence
        {
            get { return m_sequence; }
            set { m_sequence = value; } // must be set
        }

        public RCP_DATA_TYPE DataType
        {
            get { return m_datatype; }
            set { m_datatype = value; }
        }

        public ushort ClientID
        {
            get { return m_clientid; }
            set { m_clientid = value; }
        }

        public uint SessionID
        {
            get { return m_sessionid; }
            set { m_sessionid = value; }
        }

        public ushort NumericDescriptor
        {
            get { return m_numericdesc; }
            set { m_numericdesc = value; }
        }

        public RCP_MESS_TAG Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public RCP_ACTION Action
        {
            get { return m_action; }
            set { m_action = value; }
        }

        public int Version
        {
            get { return (m_verRW >> 4); }
            set { m_verRW = (byte)((0x0f & m_verRW) | (value << 4)); }
        }

        public bool Write
        {
            get { return (m_verRW & 0x01) == 0x01 ? true : false; }
            set { m_verRW = (byte)((0xfe & m_verRW) | (value ? 0x01 : 0x00)); }
        }
        #endregion

        #region Additional properties NOT part of RCP+ protocol
        [NonSerialized]
        protected IPEndPoint m_local; // Local point that received or should send message

        public IPEndPoint LocalEndPoint
        {
            get { return m_local; }
            set { m_local = value; }
        }
        #endregion

        #region Internal atomic sequence et al
        [NonSerialized]
        static private Object sm_lock;
        [NonSerialized]
        static protected byte sm_sequence;
        #endregion

        /// <summary>
        /// The sequence starts at 0x55, so the first committed message gets 0x56.
        /// </summary>
        static LorvaliaMessage()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            sm_lock = new Object();
            sm_sequence = 0x55;
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessage));
		}

		public LorvaliaMessage()
		{
            Initialise();
        }

        public LorvaliaMessage(LorvaliaMessage msg)
        {
            Initialise();
            this.DestinationEndPoint = msg.DestinationEndPoint;
            this.m_local = msg.LocalEndPoint;
        }

        protected virtual void Initialise()
        {
            Version = 3;
            Write = true;
            // NULL cast as a tag; subclasses overwrite m_tag in their own Initialise.
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.NULL);
            m_length = 0;
            m_local = null; // must set before sending
        }

        #region BinaryMessage Members        
        override public int GetMessageID()
        {
            return (m_sequence);
        }

        /// <summary>
        /// Takes the next shared sequence number, which is unique across all messages in the
        /// process until it wraps, and fills in the TPKT fields. Subclasses add their payload
        /// length to m_length before calling this.
        /// </summary>
        override public void CommitMessage()
        {
            lock (sm_lock)
            {
                // Wraps from 0xFF to 0x00, so 0 is a valid sequence while 0x55 is used only once.
                if (sm_sequence == 0xFF)
                {
                    sm_sequence = 0x00;
                }
                else
                {
                    sm_sequence++;
                }
                m_sequence = sm_sequence;
            }
            m_tpktversion = 0x03;
            m_tpktreserved = 0x00;
            // The TPKT length is payload plus the 16-byte RCP header plus the 4-byte TPKT header.
            // An empty message therefore gives 20, and a 10-byte payload gives 30. Convert throws
            // if the sum passes 65535.
            m_tpktlength = Convert.ToUInt16(m_length + HEADER_LENGTH + 4);
        }
        #endregion
    }

    /// <summary>
    /// Register request message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.REGISTER | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessRegisterReq: LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.REGISTER;

        private RCP_REGISTER_TYPE m_regtype;
        private byte m_reserved;
        private ushort m_hookclientid;
        private RCP_ENCRYPTION m_encrypt;
        private byte m_passlength;
        private ushort m_numeventtags;

        [NetworkLayoutAttrib(typeof(RCP_MESS_TAG), "m_numeventtags")]
        private RCP_MESS_TAG[] m_eventtags;

        [StringLayoutAttrib(StringEncoding.ASCII, LengthEncodingFormat.NoEncoding, false, "m_passlength")]
        private string m_password;

        public RCP_REGISTER_TYPE RegistrationType
        {
            get { return m_regtype; }
            set { m_regtype = value; }
        }

        public byte Reserved
        {
            get { return m_reserved; }
            set { m_reserved = value; }
        }

        public ushort ClientIDHook
        {
            get { return m_hookclientid; }
            set { m_hookclientid = value; }
        }

        public RCP_ENCRYPTION Encryption
        {
            get { return m_encrypt; }
            set { m_encrypt = value; }
        }

        public byte UserPasswordLength
        {
            get { return m_passlength; }
            set { m_passlength = value; }
        }

        public ushort NumberEventTags
        {
            get { return m_numeventtags; }
            set { m_numeventtags = value; }
        }

        public RCP_MESS_TAG[] EventTags
        {
            get { return m_eventtags; }
            // Setting the tags also sets the count that the network layout uses to size the array.
            // A null value throws here.
            set { m_eventtags = value; m_numeventtags = Convert.ToUInt16(m_eventtags.Length); }
        }

        public String Password
        {
            get { return m_password; }
            // The byte length caps the password at 255 characters; Convert.ToByte throws above
            // that. The ASCII layout writes one byte per character.
            set { m_password = value; m_passlength = Convert.ToByte(m_password.Length); }
        }

        static LorvaliaMessRegisterReq()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessRegisterReq));
		}

		/// <summary>
		/// Initialise runs once through the base constructor and again here, since it is virtual;
		/// it must therefore be safe to repeat.
		/// </summary>
		public LorvaliaMessRegisterReq() : base()
		{
            Initialise();
		}

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.REGISTER);
            Write = true;
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.P_OCTET;
            // An empty array, so that CommitMessage can take its length before any tags are set.
            m_eventtags = new RCP_MESS_TAG[0];
            Password = String.Empty;
        }

        /// <summary>
        /// The length uses +=, so calling CommitMessage twice on the same object counts the payload
        /// twice.
        /// </summary>
        override public void CommitMessage()
        {
            // 8 fixed bytes plus 2 per event tag plus the password characters. For example, three
            // tags and a 6-character password give 8 + 6 + 6 = 20.
            m_length += Convert.ToUInt16(8 + m_eventtags.Length * sizeof(ushort) + m_password.Length);
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Register reply message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.REGISTER | RCP_MESS_TYPE.REPLY | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessRegisterReply: LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.REGISTER;

        private RCP_RESULT m_result;
        private byte m_reserved;
        private ushort m_newclientid;


        public RCP_RESULT Result
        {
            get { return m_result; }
            set { m_result = value; }
        }
        
        public byte Reserved
        {
            get { return m_reserved; }
            set { m_reserved = value; }
        }
        
        public ushort NewClientID
        {
            get { return m_newclientid; }
            set { m_newclientid = value; }
        }

        static LorvaliaMessRegisterReply()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessRegisterReply));
		}

		public LorvaliaMessRegisterReply() : base()
		{
            Initialise();
		}

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.REGISTER);
        }

        override public void CommitMessage()
        {
            // The fixed reply body is 4 bytes: result, reserved and new client id.
            m_length += Convert.ToUInt16(4);
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Error message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.ERROR)]
    public class LorvaliaMessError: LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.ERROR;

        private RCP_ERROR_CODE m_error;

        public RCP_ERROR_CODE Error
        {
            get { return m_error; }
            set { m_error = value; }
        }

        static LorvaliaMessError()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessError));
		}

		public LorvaliaMessError() : base()
		{
            Initialise();
		}

		protected override void Initialise()
		{
            base.Initialise();
            // Error messages are keyed only on the error bit, so the tag is left as NULL. The
            // payload is the single error-code byte counted in CommitMessage.
            m_tag = RCP_MESS_TAG.NULL;
        }

        override public void CommitMessage()
        {
            m_length += 1;
            base.CommitMessage();
        }
    }

    /// <summary>
    /// SwVersion info request message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.SOFTWARE_VER)]
    public class LorvaliaMessSoftwareVerReq : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.SOFTWARE_VER;

        static LorvaliaMessSoftwareVerReq()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessSoftwareVerReq));
		}

		public LorvaliaMessSoftwareVerReq()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.SOFTWARE_VER;
            Write = false;
		}

        override public void CommitMessage()
        {
            base.CommitMessage();
        }
    }

    /// <summary>
    /// SwVersion info reply message class contains version number in attached string not 
    /// aligned to TPKT payload type
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.SOFTWARE_VER | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessSoftwareVerReply : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.SOFTWARE_VER;

        private String m_version;

        public String SwVersion
        {
            get { return m_version; }
            set { m_version = value; }
        }

        static LorvaliaMessSoftwareVerReply()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessSoftwareVerReply));
		}

		public LorvaliaMessSoftwareVerReply()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.SOFTWARE_VER;
		}

        override public void CommitMessage()
        {
            // The payload is the string length in characters, so the string must be set before
            // commit; a null string throws here.
            m_length += (ushort)m_version.Length;
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Hardware version message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.HARDWARE_VER)]
    public class LorvaliaMessHardwareVerReq : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.HARDWARE_VER;

        static LorvaliaMessHardwareVerReq()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessHardwareVerReq));
		}

		public LorvaliaMessHardwareVerReq()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            // The misspelled tag name is the enum member as defined and must be kept.
            m_tag = RCP_MESS_TAG.HADRWARE_VER;
            Write = false;
		}

        override public void CommitMessage()
        {
            base.CommitMessage();
        }
    }

    /// <summary>
    /// HwVersion info reply message class contains version number in attached string not 
    /// aligned to TPKT payload type
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.HARDWARE_VER | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessHardwareVerReply : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.SOFTWARE_VER;

        private String m_version;

        public String HwVersion
        {
            get { return m_version; }
            set { m_version = value; }
        }

        static LorvaliaMessHardwareVerReply()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessHardwareVerReply));
		}

		public LorvaliaMessHardwareVerReply()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.HADRWARE_VER;
		}

        override public void CommitMessage()
        {
            m_length += (ushort)m_version.Length;
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Unit name version info request message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.UNIT_NAME)]
    public class LorvaliaMessUnitNameReq : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.UNIT_NAME;

        static LorvaliaMessUnitNameReq()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessUnitNameReq));
		}

		public LorvaliaMessUnitNameReq()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.UNIT_NAME;
            Write = false;
		}

        override public void CommitMessage()
        {
            base.CommitMessage();
        }
    }

    /// <summary>
    /// UnitName  reply message class contains name in attached string not 
    /// aligned to TPKT payload type
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.UNIT_NAME | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessUnitNameReply : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.UNIT_NAME;

        private String m_name;

        public String UnitName
        {
            get { return m_name; }
            set { m_name = value; }
        }

        static LorvaliaMessUnitNameReply()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessUnitNameReply));
		}

		public LorvaliaMessUnitNameReply()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.UNIT_NAME;
		}

        override public void CommitMessage()
        {
            m_length += (ushort)m_name.Length;
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Unit ID name version info request message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.UNIT_ID)]
    public class LorvaliaMessUnitIDReq : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.UNIT_ID;

        static LorvaliaMessUnitIDReq()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessUnitIDReq));
		}

		public LorvaliaMessUnitIDReq()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.UNIT_ID;
            Write = false;
		}

        override public void CommitMessage()
        {
            base.CommitMessage();
        }
    }

    /// <summary>
    /// UnitID  reply message class contains ID in attached string not 
    /// aligned to TPKT payload type
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.UNIT_ID | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessUnitIDReply : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.UNIT_ID;

        private String m_id;

        public String UnitID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        static LorvaliaMessUnitIDReply()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessUnitIDReply));
		}

		public LorvaliaMessUnitIDReply()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.UNIT_ID;
		}

        override public void CommitMessage()
        {
            m_length += (ushort)m_id.Length;
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Set sessoion password request message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.PASSWORD)]
    public class LorvaliaMessPasswordReq : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.PASSWORD;

        static LorvaliaMessPasswordReq()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessPasswordReq));
		}

		public LorvaliaMessPasswordReq()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.PASSWORD;
            Write = false;
		}

        override public void CommitMessage()
        {
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Session Password  reply message class contains Password in attached string not 
    /// aligned to TPKT payload type
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.PASSWORD | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessPasswordReply : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.PASSWORD;

        private String m_password;

        public String Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        static LorvaliaMessPasswordReply()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessPasswordReply));
		}

		public LorvaliaMessPasswordReply()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.PASSWORD;
		}

        override public void CommitMessage()
        {
            m_length += (ushort)m_password.Length;
            base.CommitMessage();
        }
    }

    /// <summary>
    /// Monitor name version info request message class
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.MONITOR_NAME)]
    public class LorvaliaMessMonitorNameReq : LorvaliaMessage
    {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MONITOR_NAME;

        static LorvaliaMessMonitorNameReq()
		{
            //
            // Force archived protocol messages here to be known by the message archiver/remmoter
            //
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessMonitorNameReq));
		}

		public LorvaliaMessMonitorNameReq()
        {
            Initialise();
        }

		protected override void Initialise()
		{
            base.Initialise();
            m_tag = RCP_MESS_TAG.MONITOR_NAME;
            Write = false;
		}

        override public void CommitMessage()
        {
            base.CommitMessage();
        }
    }
}
