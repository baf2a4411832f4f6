/*
 * Defines the layout-change read request, which carries no payload. Initialise sets only the tag,
 * and CommitMessage leaves m_length as it is before the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// Without WRITE in the key, this class is kept apart from the write request keyed
    /// LAYOUT_CHANGE | WRITE.
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.LAYOUT_CHANGE)]
    public class LorvaliaMessLayoutChangeReadReq : LorvaliaMessage
        {
        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.LAYOUT_CHANGE;

        #region Constructor and Initialise

        static LorvaliaMessLayoutChangeReadReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessLayoutChangeReadReq));
        }

        public LorvaliaMessLayoutChangeReadReq() 
            {
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = RCP_MESS_TAG.LAYOUT_CHANGE;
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
