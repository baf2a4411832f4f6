/*
 * Wraps a bicom command reply as a message whose payload is a raw byte array sent as octet data.
 * The constructor runs Initialise, which sets tag, action and data type and starts with an empty
 * payload. CommitMessage then adds the payload size to m_length before the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.BICOM_COMMAND | RCP_MESS_TYPE.REPLY | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessBicomReply : LorvaliaMessage
    {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.BICOM_COMMAND;

        [NetworkLayoutAttrib(typeof(byte), "m_length")]
        private byte[] m_data;

        static LorvaliaMessBicomReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessBicomReply));
        }

        public byte[] Data { get { return m_data; } set { m_data = value; } }
        #endregion

        #region Constructor and Initialise

        public LorvaliaMessBicomReply() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            // Convert.ToUInt16 takes the enum's numeric value, so the tag carries the same number
            // as the message type.
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.BICOM_COMMAND);
            Action = RCP_ACTION.REPLY;
            DataType = RCP_DATA_TYPE.P_OCTET;
            m_data = new byte[0];
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {

            m_length += (ushort)m_data.Length;

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        }
}
