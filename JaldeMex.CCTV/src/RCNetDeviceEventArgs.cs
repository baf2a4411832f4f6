using System;

namespace JaldeMex.CCTV
{
    public class RCNetDeviceEventArgs : System.EventArgs
    {
        /// <summary>
        /// Create the device duplex event args
        /// </summary>
        /// <param name="evt"></param>
        public RCNetDeviceEventArgs(RCEvent evt)
        {
            // Null is rejected here, and the field is set only in this constructor, so Event is
            // never null for handlers.
            if (evt == null)
            {
                throw new ArgumentNullException("evt");
            }
            m_event = evt;
        }

        /// <summary>
        /// Get the RCEvent for the host
        /// </summary>
        public RCEvent Event { get { return m_event; } }

        #region Private Data

        /// <summary>
        /// The event that occurred
        /// </summary>
        private RCEvent m_event;

        #endregion
    }
}
