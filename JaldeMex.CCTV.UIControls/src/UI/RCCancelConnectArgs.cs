using System;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Arguments to the on connect event that allows the user to cancel the
    /// connection.
    /// </summary>
    public class RCCancelConnectArgs : EventArgs
    {
        private bool m_cancel;
        private IRCTarget m_target;

        internal RCCancelConnectArgs(IRCTarget target)
        {
            ParamCheck.NotNull(target);
            m_target = target;
        }

        /// <summary>
        /// Setting this to true will ensure that the event is canceled. However
        /// a cancelation is not guaranteed, because some other event may come along
        /// later that does not cancel the connection event.
        ///
        /// This cannot be used to un-cancel a connection.
        /// </summary>
        public bool Cancel { get { return m_cancel; } set { m_cancel |= value; } }

        /// <summary>
        /// Returns the target that is requesting to be connected.
        /// </summary>
        public IRCTarget Target { get { return m_target; } }
    }
}
