/*
 * Holds a layout-change reply: an optional 16-bit config value followed by channel bytes.
 * Initialise starts with an empty channel array and sets the tag. CommitMessage counts the config
 * only when it is non-zero, plus one byte per channel, into m_length before the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.LAYOUT_CHANGE | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessLayoutChangeReply : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.LAYOUT_CHANGE;

        private UInt16 m_config;

        private byte[] m_channels;
        #endregion

        #region Public interface

        public UInt16 Config { get { return m_config; } set { m_config = value; } }
        public byte[] Channels { get { return m_channels; } set { m_channels = value; } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessLayoutChangeReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessLayoutChangeReply));
        }

        public LorvaliaMessLayoutChangeReply() 
            {
            }

        protected override void Initialise()
            {
                base.Initialise();
                m_channels = new byte[0];
                m_tag = RCP_MESS_TAG.LAYOUT_CHANGE;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
                // Config 5 with 3 channels adds 5, while config 0 with 3 channels adds 3, because
                // a zero config takes no space.
                m_length += (ushort)((m_config == 0 ? 0 : 2) + m_channels.Length);

                // Call base class to do all the work

                base.CommitMessage();
            }


        #endregion

        }
}
