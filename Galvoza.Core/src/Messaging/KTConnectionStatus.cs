namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Constants that define connection status
    /// </summary>
    public enum KTConnectionStatus : byte {
        /// <summary>
        /// Values 0 to 2 match the priority offsets in KTConnectionType.
        /// </summary>
        LOW_PRIORITY = 0,
        MEDIUM_PRIORITY = 1,
        HIGH_PRIORITY = 2,
        NOT_CONNECTED = 3,
        UNAVAILABLE = 4,
    }
}
