/*
 * Wraps a bicom command request carrying a raw byte payload as octet data. Registration happens in
 * the static constructor, which the runtime runs once before the type is first used. CommitMessage
 * grows m_length by the payload size, so 12 bytes of data add 12, then defers to the base class.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.BICOM_COMMAND)]
    public class LorvaliaMessBicomReq : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.BICOM_COMMAND;

        [NetworkLayoutAttrib(typeof(byte), "m_length")]
        private byte[] m_data;
        #endregion

        #region Public interface
        static LorvaliaMessBicomReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessBicomReq));
        }

        public byte[] Data { get { return m_data; } set { m_data = value; } }
        #endregion

        #region Constructor and Initialise

        public LorvaliaMessBicomReq() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.BICOM_COMMAND);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.P_OCTET;
            m_data = new byte[0];
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {

            // In an unchecked context the cast to ushort wraps sizes above 65535, so 70000 bytes
            // add 4464.
            m_length += (ushort)m_data.Length;

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        }
}
