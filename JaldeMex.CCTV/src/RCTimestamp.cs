using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A point in time, kept in UTC together with the UTC offset of the place it was taken.
    /// </summary>
    [Serializable]
    public sealed class RCTimestamp : RCObject
    {
        /// <summary>
        /// Start of POSIX time, 1970-01-01 00:00:00 UTC.
        /// </summary>
        static readonly DateTime sm_posixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        DateTime m_universalTime;
        TimeSpan m_utcOffset;

        /// <summary>
        /// Creates a timestamp of now, here.
        /// </summary>
        public RCTimestamp()
        {
            m_universalTime = DateTime.UtcNow;
            m_utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(m_universalTime.ToLocalTime());
        }

        /// <summary>
        /// Creates a timestamp from a time and the UTC offset it is given in; a UTC time comes
        /// with TimeSpan.Zero.
        /// </summary>
        public RCTimestamp(DateTime time, TimeSpan utcOffset)
        {
            m_universalTime = DateTime.SpecifyKind(time - utcOffset, DateTimeKind.Utc);
            m_utcOffset = utcOffset;
        }

        /// <summary>
        /// Gets the time in UTC
        /// </summary>
        public DateTime UniversalTime
        {
            get { return m_universalTime; }
        }

        /// <summary>
        /// Gets the time at the place the timestamp was taken
        /// </summary>
        public DateTime LocalTime
        {
            get { return DateTime.SpecifyKind(m_universalTime + m_utcOffset, DateTimeKind.Unspecified); }
        }

        /// <summary>
        /// Gets the whole seconds from 1970-01-01 UTC to a UTC time.
        /// </summary>
        public static long ToPosixTime(DateTime utcTime)
        {
            return (utcTime - sm_posixEpoch).Ticks / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// Creates a UTC timestamp from seconds and microseconds since 1970-01-01 UTC.
        /// </summary>
        public static RCTimestamp FromPosixTime(long seconds, long microseconds)
        {
            return new RCTimestamp(sm_posixEpoch.AddTicks(seconds * TimeSpan.TicksPerSecond + microseconds * 10), TimeSpan.Zero);
        }
    }
}
