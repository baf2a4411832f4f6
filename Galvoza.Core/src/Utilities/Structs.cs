/*
 * Node messages are typed envelopes around one optional payload object. The start and stop
 * subclasses differ only by type, so a receiver tells them apart by class.
 */
#region Using statements

using System;
using System.Management;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

#endregion

namespace Galvoza.Core.Utilities
{
    /// <summary>
    ///   Base class for node messages
    /// </summary>
    public class BaseNodeMessage
    {
        private Object m_MsgData;

        /// <summary>
        ///   This Methods returns MsgData.
        /// </summary>
        /// <returns>Object</returns>
        public Object MessageData
        {
            get { return m_MsgData; }
            set { m_MsgData = value; }
        }

        public BaseNodeMessage(Object obj)
        {
            m_MsgData = obj;
        }
        public BaseNodeMessage()
        {
        }
    }

    public class StopNodeMessage : BaseNodeMessage
    {
        /// <summary>
        /// The parameterless base constructor leaves the payload null, though MessageData can still
        /// be set afterwards.
        /// </summary>
        public StopNodeMessage() : base()
        {
        }
    }

    public class StartNodeMessage : BaseNodeMessage
    {
        public StartNodeMessage() : base()
        {
        }
    }
}
