/*
 * Holds a monitor-name reply whose payload is a string. Initialise sets only the tag and gives
 * m_name no value, so MonitorName has to be set before CommitMessage. CommitMessage adds the
 * name's length to m_length and then calls the base class.
 */
using System;

using Galvoza.Core.Messaging;

namespace Galvoza.Lorvalia
{
    [MessageKey(RCP_MESS_TYPE.MONITOR_NAME | RCP_MESS_TYPE.REPLY)]
    public class LorvaliaMessMonitorNameReply : LorvaliaMessage
    {

        #region Private members

        [NonSerialized]
        const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MONITOR_NAME;

        private string m_name;

        #endregion

        #region Public interface

        public string MonitorName { get { return m_name; } set { m_name = value; } }
        #endregion

        #region Constructor and Initialise

        static LorvaliaMessMonitorNameReply()
        {
            BinaryMessage.RegisterMessage(typeof(LorvaliaMessMonitorNameReply));
        }

        public LorvaliaMessMonitorNameReply() : base()
            {
            Initialise();
            }

        protected override void Initialise()
            {
                base.Initialise();
                m_tag = RCP_MESS_TAG.MONITOR_NAME;
            }
        
        #endregion  

        #region Binary message interface

        public override void CommitMessage()
            {
                // String.Length counts UTF-16 characters, so a name of 8 characters adds 8.
                m_length += (ushort)m_name.Length;

                // Call base class to do all the work

                base.CommitMessage();
            }


        #endregion

    }
}
