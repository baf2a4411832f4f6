/*
 * Wraps a transparent-data message, keyed by TRANSDATA with the MESSAGE flag, whose payload is a
 * raw byte array sent as octet data. The constructor runs Initialise, which sets the tag, the
 * MESSAGE action and an empty array. CommitMessage adds the array length to m_length before the
 * base class runs.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.TRANSDATA | RCP_MESS_TYPE.MESSAGE)]
    public class LorvaliaMessTransparentDataMess : LorvaliaMessage
    {
        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.TRANSDATA;

        /// <summary>
        /// The layout attribute refers to m_length through a string, so the compiler does not catch
        /// a rename of that field.
        /// </summary>
        [NetworkLayoutAttrib(typeof(byte), "m_length")]
        private byte[] m_data;

        #endregion

        #region Public interface
        public byte[] Data { get { return m_data; } set { m_data = value; } }

        #endregion

        #region Constructor and Initialise

        static LorvaliaMessTransparentDataMess()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessTransparentDataMess));
        }

        public LorvaliaMessTransparentDataMess()
        {
            Initialise();
        }

        protected override void Initialise()
        {
            base.Initialise();
            m_tag = (RCP_MESS_TAG)Convert.ToUInt16(RCP_MESS_TYPE.TRANSDATA);
            Action = RCP_ACTION.MESSAGE;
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
