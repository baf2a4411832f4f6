using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Event args for RCDevice Client Events
    /// </summary>
    public sealed class RCDevObjEventArgs : EventArgs
    {
        private IRCTarget m_target;

        /// <summary>
        /// RCDevObjEventArgs
        /// </summary>
        /// <param name="target">target to be added/removed/changed</param>
        public RCDevObjEventArgs( IRCTarget target )
        {
            // A null target is rejected, so handlers can read Target without a null check.
            ParamCheck.NotNull( target );

            this.m_target = target;
        }
            
        /// <summary>
        /// The Target that has been created/removed/changes
        /// </summary>
        public IRCTarget Target
        {
           get { return m_target; }
        }
    }
}
