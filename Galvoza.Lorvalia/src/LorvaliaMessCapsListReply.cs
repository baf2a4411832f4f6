/*
 * Holds a capability list reply: three 16-bit header values followed by a byte payload. Properties
 * expose the header values and the data directly. Initialise sets the tag and an empty payload,
 * and CommitMessage counts the header and the payload into m_length before the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.CAPS_LIST | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessCapsListReply : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.CAPS_LIST;

        /// <summary>
        /// These are the default header values, and callers may overwrite each one through its
        /// property.
        /// </summary>
        private UInt16 m_magicNum = 0xBABA;
        private UInt16 m_version = 1;
        private UInt16 m_numConfigs = 0;

        private byte[] m_data;
        #endregion

        #region Public interface

        public UInt16 MagicNumber { get { return m_magicNum; } set { m_magicNum = value; } }
        public UInt16 CapsVersion { get { return m_version; } set { m_version = value; } }
        public UInt16 NumConfigs { get { return m_numConfigs; } set { m_numConfigs = value; } }
        public byte[] Data { get { return m_data; } set { m_data = value; } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessCapsListReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessCapsListReply));
        }

        public LorvaliaMessCapsListReply() 
            {
            }

        protected override void Initialise()
            {
                base.Initialise();
                m_tag = RCP_MESS_TAG.CAPS_LIST;
                m_data = new byte[0];
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
                // Six covers the three UInt16 fields at two bytes each, so with 10 data bytes this
                // adds 16. The addition goes onto whatever m_length holds on entry.
                m_length += (ushort)(6 + m_data.Length);

                // Call base class to do all the work

                base.CommitMessage();
            }


        #endregion

        }
}
