using System;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Generic event arguments for events that occur on targets.
    /// </summary>
    public sealed class RCTargetEventArgs : EventArgs
    {
        private IRCTarget m_target;
        private string m_strErrorMsg;

        /// <summary>
        /// Constructs a target event list that references the specified target.
        /// </summary>
        /// <param name="target">Target that these event arguments reference.</param>
        public RCTargetEventArgs(IRCTarget target)
        {
            // A null target is rejected here, so Target never returns null.
            ParamCheck.NotNull(target);
            m_target = target;
        }

        /// <summary>
        /// Constructs a target event list that references the specified target.
        /// </summary>
        /// <param name="target">Target that these event arguments reference.</param>
        public RCTargetEventArgs(IRCTarget target, string strMsg)
        {
            ParamCheck.NotNull(target);
            m_target = target;
            m_strErrorMsg = strMsg;
        }

        /// <summary>
        /// Returns the target that this event occurred on.
        /// </summary>
        public IRCTarget Target { get { return m_target; } }

        /// <summary>
        /// Returns the message that was passed in.
        /// </summary>
        public string Message { get { return m_strErrorMsg; } }
    }
}
