namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Values are distinct powers of two, so log types can be OR-combined into a mask even though
    /// the enum has no [Flags] attribute.
    /// </summary>
    public enum IlEventLogType : ushort {
        LOG_SYSTEM = 1,
        LOG_HDD = 2,
        LOG_ALARM = 4,
        LOG_VIDEO = 8,
        LOG_RECORD = 16,
        LOG_SCHEDULE = 32,
        /// <summary>
        /// Caller spellings (net-device drivers). The last six have no member above and take
        /// the next free bits.
        /// </summary>
        SYSTEM = LOG_SYSTEM,
        HDD = LOG_HDD,
        SENSOR = LOG_ALARM,
        VIDEO = LOG_VIDEO,
        RECORD = LOG_RECORD,
        SCHEDULE = LOG_SCHEDULE,
        CAM_PTZ = 64,
        STATUS = 128,
        BEEP = 256,
        USER = 512,
        NETWORK = 1024,
        OTHERS = 2048
    }
}
