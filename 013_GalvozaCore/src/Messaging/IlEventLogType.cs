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
        LOG_SCHEDULE = 32
    }
}
