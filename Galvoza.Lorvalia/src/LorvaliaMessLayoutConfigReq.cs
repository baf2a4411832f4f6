/*
 * Defines the layout-configs request, keyed by LAYOUT_CONFIGS alone with no payload, while the
 * reply type adds REPLY to the same key. The constructor runs Initialise to set the tag.
 * CommitMessage adds nothing to m_length before the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.LAYOUT_CONFIGS)]
    public class LorvaliaMessLayoutConfigReq : LorvaliaMessage
        {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.LAYOUT_CONFIGS;

        #region Constructor and Initialise

        static LorvaliaMessLayoutConfigReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessLayoutConfigReq));
        }

        public LorvaliaMessLayoutConfigReq() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = RCP_MESS_TAG.LAYOUT_CONFIGS;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        }
}
