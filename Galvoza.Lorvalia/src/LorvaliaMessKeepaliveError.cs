/*
 * Defines the keepalive error message, which holds one error byte set through Error. Initialise
 * sets the tag, the error action and the T_DWORD data type. CommitMessage adds nothing to m_length
 * itself and hands straight to the base class.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// The keepalive request, reply and error share KEEPALIVE and differ only by the flags in this
    /// key.
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.KEEPALIVE | RCP_MESS_TYPE.ERROR)]
    public class LorvaliaMessKeepaliveError : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.KEEPALIVE;

        private byte m_error;

        #endregion

        #region Public interface

        public byte Error { get { return m_error; } set { m_error = value; } }

        #endregion

        #region Constructor and Initialise

        static LorvaliaMessKeepaliveError()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessKeepaliveError));
        }

        public LorvaliaMessKeepaliveError() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.KEEPALIVE);
            Action = RCP_ACTION.ERROR;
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

        }
}
