/*
 * Defines the keepalive reply, which has no payload fields. Initialise sets the tag from the
 * message type, the reply action and the T_DWORD data type, and CommitMessage only calls the base
 * class. The static constructor registers the type once, before its first use.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// REPLY in the key separates this class from the request keyed by KEEPALIVE alone.
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.KEEPALIVE | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessKeepaliveReply : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.KEEPALIVE;

        #endregion

        #region Public interface
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessKeepaliveReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessKeepaliveReply));
        }

        public LorvaliaMessKeepaliveReply() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.KEEPALIVE);
            Action = RCP_ACTION.REPLY;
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
