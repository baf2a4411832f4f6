/*
 * Defines the capability list request, a message with no payload of its own. Initialise sets only
 * the tag, and CommitMessage passes straight to the base class without changing m_length.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// The bare message type with no REPLY flag separates this class from the reply keyed CAPS_LIST
    /// | REPLY.
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.CAPS_LIST)]
    public class LorvaliaMessCapsListReq : LorvaliaMessage
        {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.CAPS_LIST;

        #region Constructor and Initialise

        static LorvaliaMessCapsListReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessCapsListReq));
        }

        public LorvaliaMessCapsListReq() 
            {
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = RCP_MESS_TAG.CAPS_LIST;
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
