/*
 * Holds a transparent-data reply with a fixed 4-byte payload: a result code byte and two reserved
 * fields. Only the code is exposed, as the Result flag. Initialise sets the tag, the reply action
 * and the octet data type, and CommitMessage adds the fixed 4 bytes to m_length.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.TRANSDATA | RCP_MESS_TYPE.REPLY | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessTransparentDataReply : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.TRANSDATA;

        private byte m_code;
        private byte m_reserved1;
        private UInt16 m_reserved2;

        #endregion

        #region Public interface

        /// <summary>
        /// Result reads true only for code 1, so any other code, such as 2, reads false. Setting it
        /// writes 1 or 0.
        /// </summary>
        public bool Result { get { return m_code==1; } set { m_code = (byte)(value ? 1 : 0); } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessTransparentDataReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessTransparentDataReply));
        }

        public LorvaliaMessTransparentDataReply()
            {
            Initialise();
            }

        protected override void Initialise()
            {
                base.Initialise();
                m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.TRANSDATA);
                Action = RCP_ACTION.REPLY;
                DataType = RCP_DATA_TYPE.P_OCTET;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
                // The 4 bytes are 1 + 1 + 2, for the code and the two reserved fields.
                m_length += 4;

                // Call base class to do all the work

                base.CommitMessage();
            }


        #endregion

        }
}
