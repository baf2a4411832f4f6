/*
 * Defines the keepalive request, a message with no fields of its own. Construction runs
 * Initialise, which sets the tag, the request action and the T_DWORD data type. CommitMessage adds
 * nothing to m_length and passes straight to the base class.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// The key is KEEPALIVE with no flags, while the reply and error forms add REPLY or ERROR.
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.KEEPALIVE)]
    public class LorvaliaMessKeepaliveReq : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.KEEPALIVE;

        #endregion

        #region Public interface
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessKeepaliveReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessKeepaliveReq));
        }

        public LorvaliaMessKeepaliveReq() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            // The tag takes the numeric value of the message type through Convert.ToUInt16.
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.KEEPALIVE);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.T_DWORD;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        #region Message interface
        #endregion
        }
}
