/*
 * Day-of-week bit flags from MONDAY = 1 up to SUNDAY = 64, with WEEKDAYS = 31, WEEKEND = 96 and
 * EVERYDAY = 127. For example, MONDAY | FRIDAY = 17.
 */
using System;

namespace JaldeMex.CCTV {
    [Flags]
    [Serializable ()]
    public enum RCDays {
        /// <summary>
        /// This numbering differs from System.DayOfWeek, where Sunday is 0, so converting between
        /// the two needs an explicit mapping.
        /// </summary>
        NONE = 0,
        MONDAY = 1 << 0,
        TUESDAY = 1 << 1,
        WEDNESDAY = 1 << 2,
        THURSDAY = 1 << 3,
        FRIDAY = 1 << 4,
        SATURDAY = 1 << 5,
        SUNDAY = 1 << 6,
        WEEKDAYS = MONDAY | TUESDAY | WEDNESDAY | THURSDAY | FRIDAY,
        WEEKEND = SATURDAY | SUNDAY,
        EVERYDAY = WEEKDAYS | WEEKEND
    }
}
