/*
 * Defines the disconnect-primitive write request, which carries no payload. Initialise sets the
 * tag from the message type, the request action and the VOID data type. CommitMessage leaves
 * m_length unchanged before the base class runs. The key pairs DISCONNECT_PRIM with WRITE.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.DISCONNECT_PRIM | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessDisconnectPrimReq : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.DISCONNECT_PRIM;

        #endregion

        #region Public interface
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessDisconnectPrimReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessDisconnectPrimReq));
        }

        public LorvaliaMessDisconnectPrimReq() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            // Convert.ToUInt16 reads the enum's numeric value, so the tag and the message type
            // share one number.
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.DISCONNECT_PRIM);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.VOID;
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
