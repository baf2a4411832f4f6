/*
 * Weekday indexes with Monday as zero, unlike .NET DayOfWeek, where Sunday is zero.
 */
namespace Galvoza.Core.Messaging {
    public enum KTDayMap {
        KTMAP_MONDAY = 0,
        KTMAP_TUESDAY = 1,
        KTMAP_WEDNESDAY = 2,
        KTMAP_THURSDAY = 3,
        KTMAP_FRIDAY = 4,
        KTMAP_SATURDAY = 5,
        KTMAP_SUNDAY = 6
    }
}
