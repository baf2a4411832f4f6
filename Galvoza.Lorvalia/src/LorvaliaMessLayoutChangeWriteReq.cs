/*
 * Builds a layout-change write request carrying a 16-bit config value and a channel byte array.
 * Both are set through properties, and Initialise supplies an empty channel array and the tag.
 * CommitMessage reads both when it adds their sizes to m_length, so they need their final values
 * before the commit.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.LAYOUT_CHANGE | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessLayoutChangeWriteReq : LorvaliaMessage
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

        static LorvaliaMessLayoutChangeWriteReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessLayoutChangeWriteReq));
        }

        public LorvaliaMessLayoutChangeWriteReq() 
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
                // A zero config adds no bytes and a non-zero one adds two, so config 2 with 4
                // channels adds 6.
                m_length += (ushort)((m_config == 0 ? 0 : 2) + m_channels.Length);

                // Call base class to do all the work

                base.CommitMessage();
            }


        #endregion

        }
}
