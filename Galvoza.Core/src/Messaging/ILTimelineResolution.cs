/*
 * Each timeline step's length in seconds; SPLIT_DAY is 3600 * 24, or 86400.
 */
namespace Galvoza.Core.Messaging {
    public enum ILTimelineResolution {
        SPLIT_SECOND = 1,
        SPLIT_MINUTE = 60,
        SPLIT_HOUR = 3600,
        SPLIT_DAY = 3600 * 24,
    }
}
