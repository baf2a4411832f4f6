/*
 * Carries a connect-primitive write request whose payload is an array of media descriptions sent
 * as octet data. Its key combines CONNECT_PRIM with WRITE, which sets it apart from the reply,
 * whose key also carries REPLY. Initialise starts with an empty array, so a commit before any
 * descriptions are set adds no length.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.CONNECT_PRIM | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessConnectPrimReq : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.CONNECT_PRIM;

        RcpMediaDesc[] m_mediaDesc;

        #endregion

        #region Public interface

        public RcpMediaDesc[] MediaDescriptions { get { return m_mediaDesc; } set { m_mediaDesc= value; } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessConnectPrimReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessConnectPrimReq));
        }

        public LorvaliaMessConnectPrimReq() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.CONNECT_PRIM);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.P_OCTET;
            m_mediaDesc= new RcpMediaDesc[0];
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
            // Length grows by 32 bytes per description, so two descriptions add 64. The ushort
            // cast wraps totals above 65535.
            m_length += (ushort)(m_mediaDesc.Length * 32);

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        #region Message interface
        #endregion
        }
}
