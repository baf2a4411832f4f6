namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Constants that define what sort of connection we want.
    /// These constants map directly to the DSR connection types.
    /// </summary>
    public enum KTConnectionType : byte {
        /// <summary>
        /// Types come in groups of ten, and within a group the offset 0, 1 or 2 is the priority.
        /// For example, LIVE_LOOKIN_HIGH_PRIORITY is 10 + 2 = 12.
        /// </summary>
        NORMAL_TYPE_LOW_PRIORITY = 0,
        NORMAL_TYPE_MEDIUM_PRIORITY = 1,
        NORMAL_TYPE_HIGH_PRIORITY = 2,
        /// <summary>
        /// Only the normal group has a fourth, alarm-reporting slot, at offset 3.
        /// </summary>
        NORMAL_TYPE_ALARM_REPORTING_PRIORITY = 3,
        LIVE_LOOKIN_LOW_PRIORITY = 10,
        LIVE_LOOKIN_MEDIUM_PRIORITY = 11,
        LIVE_LOOKIN_HIGH_PRIORITY = 12,
        NORMAL_EVENT_TYPE_LOW_PRIORITY = 20,
        NORMAL_EVENT_TYPE_MEDIUM_PRIORITY = 21,
        NORMAL_EVENT_TYPE_HIGH_PRIORITY = 22,
    }
}
