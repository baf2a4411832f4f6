using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Event argument for a CreateRecognition event
    /// </summary>
    public sealed class RCRecogEventArgs : EventArgs
    {
        RCEvent m_event;

        /// <summary>
        /// Create a new RCRecogEventArgs with the specified event
        /// </summary>
        /// <param name="evt">Event to create arguments for</param>
        public RCRecogEventArgs(RCEvent evt)
        {
            // A null event is logged as a warning but still stored, so Event can return null and
            // handlers should check it.
            if (evt == null)
            {
                LOG.WARN(true, "Tried to initialize RCRecogEventArgs with empty RCEvent");
            }
            m_event = evt;
        }

        /// <summary>
        /// Gets the event for this instance
        /// </summary>
        public RCEvent Event
        {
            get { return m_event; }
        }
    }
}
