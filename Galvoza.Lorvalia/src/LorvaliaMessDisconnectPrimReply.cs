/*
 * Stores the remote host as a raw 32-bit value, and RemoteHost converts it to and from IPAddress.
 * Construction registers the type and sets the header, and CommitMessage adds the 8 body bytes
 * before the base class finishes.
 */
using System;
using System.Net;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    /// <summary>
    /// Reply to a disconnect: a status byte, two reserved fields and a 32-bit remote host address.
    /// </summary>
    [MessageKey(RCP_MESS_TYPE.DISCONNECT_PRIM | RCP_MESS_TYPE.REPLY | RCP_MESS_TYPE.WRITE)]
    public class LorvaliaMessDisconnectPrimReply : LorvaliaMessage
        {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.DISCONNECT_PRIM;

        byte     m_status;      
        byte     m_reserved1;   
        UInt16   m_reserved2;   
        UInt32   m_remotehost;  
        #endregion

        #region Public interface

        public byte Status { get { return m_status; } set { m_status = value; } }
        public byte Reserved1 { get { return m_reserved1; } set { m_reserved1 = value; } }
        public UInt16 Reserved2 { get { return m_reserved2; } set { m_reserved2 = value; } }
        /// <summary>
        /// On a little-endian host, reversing the BitConverter bytes puts the high byte first, so
        /// 0xC0A80001 becomes bytes C0 A8 00 01, which is 192.168.0.1. The setter reverses the same
        /// way back, and a null value throws there.
        /// </summary>
        public IPAddress RemoteHost { get { byte[] bytes = BitConverter.GetBytes(m_remotehost); Array.Reverse(bytes); return new IPAddress(bytes); } set { byte[] bytes = value.GetAddressBytes(); Array.Reverse(bytes); m_remotehost=BitConverter.ToUInt32(bytes,0); } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessDisconnectPrimReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessDisconnectPrimReply));
        }

        public LorvaliaMessDisconnectPrimReply() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
            base.Initialise();
            // Uses the same Convert.ToUInt16 conversion as the other tags, so DISCONNECT_PRIM must
            // fit in 16 bits.
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.DISCONNECT_PRIM);
            Action = RCP_ACTION.REQUEST;
            DataType = RCP_DATA_TYPE.VOID;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
            // The fixed body is 1+1+2+4 = 8 bytes.
            m_length += 8;

            // Call base class to do all the work

            base.CommitMessage();
            }


        #endregion
        }
}
