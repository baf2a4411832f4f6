/*
 * Builds a connect-to write request whose payload is the fixed set of fields declared here. They
 * are a 32-bit destination address, a reserved byte, an rline byte and 16-bit flags, then a minor
 * channel, a major channel and a 16-bit channel value for output and again for input. All fields
 * start at zero and are set through properties. Initialise sets the tag, the request action and
 * the octet data type, and CommitMessage adds the fixed size to m_length.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.CONNECT_TO | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessConnectToReq : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.CONNECT_TO;

        /// <summary>
        /// The declared widths are 4 + 1 + 1 + 2 bytes here, plus 1 + 1 + 2 for output and 1 + 1 +
        /// 2 for input, which sums to 16.
        /// </summary>
        private UInt32 m_ipaddress;
        private byte m_reserved;
        private byte m_rline;
        private UInt16 m_flags;
        // Output
        private byte m_outputMinChan;
        private byte m_outputMajChan;
        private UInt16 m_putChanns;
        // Input
        private byte m_inputMinChan;
        private byte m_inputMajChan;
        private UInt16 m_getChanns;

        #endregion

        #region Public interface

        public UInt32 DestAddress { get { return m_ipaddress; } set { m_ipaddress = value; } }
        public byte Reserved { get { return m_reserved; } set { m_reserved = value; } }
        public byte RLine { get { return m_rline; } set { m_rline = value; } }
        public UInt16 Flags { get { return m_flags; } set { m_flags = value; } }
        public byte OutMajorChannel { get { return m_outputMajChan; } set { m_outputMajChan = value; } }
        public byte OutMinorChannel { get { return m_outputMinChan; } set { m_outputMinChan = value; } }
        public UInt16 PutChannels { get { return m_putChanns; } set { m_putChanns = value; } }
        public byte InMinorChannel { get { return m_inputMinChan; } set { m_inputMinChan = value; } }
        public byte InMajorChannel { get { return m_inputMajChan; } set { m_inputMajChan = value; } }
        public UInt16 GetChannels { get { return m_getChanns; } set { m_getChanns = value; } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessConnectToReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessConnectToReq));
        }

        public LorvaliaMessConnectToReq() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.CONNECT_TO);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.P_OCTET;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
            // The payload size does not depend on the field values, so the same 16 is added on
            // every commit.
            m_length += 16;

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        }
}
