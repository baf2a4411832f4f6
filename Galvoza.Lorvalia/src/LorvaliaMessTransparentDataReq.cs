/*
 * Builds a transparent-data request: an options byte, a reserved byte and a 16-bit lease time,
 * then a raw byte payload. Options, lease time and data are set through properties. Initialise
 * sets the tag, the request action, the octet data type and an empty payload, and CommitMessage
 * counts the header and the payload into m_length before the base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.TRANSDATA)]
    public class LorvaliaMessTransparentDataReq : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.TRANSDATA;

        private byte m_options;
        private byte m_reserved;
        private UInt16 m_leaseTime;
        
        /// <summary>
        /// The compiler does not check the field name inside the string.
        /// </summary>
        [NetworkLayoutAttrib(typeof(byte),"m_length")]
        private byte[] m_data;
        #endregion

        #region Public interface

        public byte Options { get { return m_options; } set { m_options = value; } }
        public UInt16 LeaseTime { get { return m_leaseTime; } set { m_leaseTime = value; } }
        public byte[] Data { get { return m_data; } set { m_data = value; } }

        #endregion

        #region Constructor and Initialise

        static LorvaliaMessTransparentDataReq()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessTransparentDataReq));
        }

        public LorvaliaMessTransparentDataReq()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.TRANSDATA);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.P_OCTET;
            m_data = new byte[0];
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
            // Four covers options, reserved and lease time (1 + 1 + 2), so with 10 data bytes this
            // adds 14.
            m_length += (ushort)(4 + m_data.Length);

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion

        }
}
