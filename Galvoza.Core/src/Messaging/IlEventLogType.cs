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
        /// Used by the net-device drivers; these six take the next free bits.
        /// </summary>
        CAM_PTZ = 64,
        STATUS = 128,
        BEEP = 256,
        USER = 512,
        NETWORK = 1024,
        OTHERS = 2048
    }
}
