/*
 * Carries a connect-primitive reply whose payload is an array of media descriptions. Initialise
 * sets the tag from the message type, the octet data type and an empty array. CommitMessage counts
 * every description as a fixed 32 bytes in m_length before the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.CONNECT_PRIM | RCP_MESS_TYPE.REPLY | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessConnectPrimReply : LorvaliaMessage
    {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.CONNECT_PRIM;

        /// <summary>
        /// The attribute ties the array's element type to RcpMediaDesc for the network layout.
        /// </summary>
        [NetworkLayoutAttrib(typeof(RcpMediaDesc), 1u)]
        RcpMediaDesc[] m_mediaDesc;

        #endregion

        #region Public interface

        public RcpMediaDesc[] MediaDescriptions { get { return m_mediaDesc; } set { m_mediaDesc = value; } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessConnectPrimReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessConnectPrimReply));
        }

        public LorvaliaMessConnectPrimReply() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.CONNECT_PRIM);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.P_OCTET;
            m_mediaDesc = new RcpMediaDesc[0];
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {

            // Each description is counted at 32 bytes, so three descriptions add 96 and an empty
            // array adds nothing.
            m_length += (ushort)(m_mediaDesc.Length * 32);

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion
        }
}
