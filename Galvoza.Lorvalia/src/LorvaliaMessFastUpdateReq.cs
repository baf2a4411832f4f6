/*
 * Defines the fast-update write request, which carries one flag byte fixed at 1. The constructor
 * runs Initialise for the tag, the request action and the VOID data type. CommitMessage then adds
 * one to m_length for the flag.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.FAST_UPDATE | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessFastUpdateReq : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.FAST_UPDATE;

        byte m_flag = 1;   //byte of 1
        #endregion

        #region Public interface
        static LorvaliaMessFastUpdateReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessFastUpdateReq));
        }

        public LorvaliaMessFastUpdateReq() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.FAST_UPDATE);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.VOID;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
            // This counts the one byte of m_flag. Each call adds another, so m_length after a
            // commit is its value on entry plus one.
            m_length++;

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        public byte Flag { get { return m_flag; } }
        }
}
