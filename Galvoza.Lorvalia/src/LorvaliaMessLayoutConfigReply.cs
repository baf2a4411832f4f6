/*
 * Holds a layout-configs reply, a list of 16-bit config values. The constructor runs Initialise,
 * which sets the tag and an empty list. CommitMessage adds two bytes per entry to m_length before
 * the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.LAYOUT_CONFIGS | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessLayoutConfigReply : LorvaliaMessage
    {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.LAYOUT_CONFIGS;

        private UInt16[] m_configs;
        #endregion

        #region Public interface

        public UInt16[] Configs { get { return m_configs; } set { m_configs = value; } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessLayoutConfigReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessLayoutConfigReply));
        }

        public LorvaliaMessLayoutConfigReply() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
                base.Initialise();
                m_tag = RCP_MESS_TAG.LAYOUT_CONFIGS;
                m_configs = new ushort[0];
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
                // Each UInt16 is two bytes, so four configs add 8 and an empty list adds 0. The
                // ushort cast wraps totals past 65535.
                m_length += (ushort)(m_configs.Length * 2);

                // Call base class to do all the work

                base.CommitMessage();
            }

        #endregion
        }
}
