namespace Galvoza.NetMedEx.Utility
{
    using System;

    /// <summary>
    /// Passed to a ScheduledEventHandler when its scheduled time comes.
    /// </summary>
    public class ScheduledEventArgs : EventArgs
    {
        private object m_userData;

        public ScheduledEventArgs(object userData)
        {
            m_userData = userData;
        }

        /// <summary>
        /// The value given when the event was scheduled.
        /// </summary>
        public object UserData {
            get { return m_userData; }
        }
    }
}
