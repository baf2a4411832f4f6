namespace Galvoza.Core.Messaging {
    public enum TransportEvent : byte {
        /// <summary>
        /// Starts at 1, so zero is not a valid event.
        /// </summary>
        TE_NETWORK_ERROR = 1,
        TE_MSG_DELIVERED = 2,
        /// <summary>
        /// Caller spellings: an error, and a delivered message after it.
        /// </summary>
        TransportCommError = TE_NETWORK_ERROR,
        TransportCommRestored = TE_MSG_DELIVERED
    }
}
