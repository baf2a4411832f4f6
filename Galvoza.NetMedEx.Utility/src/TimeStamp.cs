namespace Galvoza.NetMedEx.Utility
{
    using System;

    /// <summary>
    /// Provides a independent method for specifying time stamps (RTP).
    /// </summary>
    public struct TimeStamp 
    {
        /// <summary>
        /// Creates the time stamp with the current time.
        /// </summary>
        public static TimeStamp Now {
            get { return FromUtc(DateTime.UtcNow); }
        }

        /// <summary>
        /// Creates a new timestamp with the specified time (UTC).
        /// </summary>
        /// <param name="utcTime"></param>
        /// <returns></returns>
        public static TimeStamp FromUtc(DateTime utcTime)
        {
            return FromTicks(utcTime.Ticks);
        }

        /// <summary>
        /// Creates a new timestamp using the tick (in 100 nanosecond intervals) value.
        /// </summary>
        /// <param name="ticks"></param>
        /// <returns></returns>
        public static TimeStamp FromTicks(long ticks) 
        {
            // 100 ns ticks to 90 kHz: 10,000,000 ticks per second times 9/1000 gives 90,000 per
            // second. Multiplying first keeps precision but overflows for ticks beyond about
            // long.MaxValue/9.
            return new TimeStamp(ticks * 9 / 1000);
        }

        public static TimeStamp FromTimeSpan(TimeSpan span)
        {
            return FromTicks(span.Ticks);
        }

        public static TimeStamp FromMilliSeconds(double ms)
        {
            // 10,000 ticks of 100 ns per millisecond; the cast truncates any sub-tick fraction.
            return FromTicks((long) (ms * 10000.0));
        }

        /// <summary>
        /// Creates a new timestamp directly from RTP ticks.
        /// </summary>
        /// <param name="ticks"></param>
        /// <returns></returns>
        public static TimeStamp FromRtpTicks90Khz(long ticks) 
        {
            return new TimeStamp(ticks);
        }

        public static TimeStamp FromRtpTicks8Khz(long ticks) 
        {
            // 8 kHz to 90 kHz is a factor of 11.25, so 8 ticks become 90. Multiplying before
            // dividing keeps the fraction.
            return new TimeStamp(ticks * 90 / 8);
        }

        /// <summary>
        /// Gets a 0 timestamp.
        /// </summary>
        public static TimeStamp Zero {
            get { return sm_zero; }
        }

        // Hidden construction.
        private TimeStamp(long rtpTicks)
        {
            m_ticks = rtpTicks;
        }

        /// <summary>
        /// Returns the Ticks representation of this timestamp.
        /// </summary>
        public long Ticks {
            // Inverse of FromTicks; integer division truncates, so a round trip can lose up to one
            // 90 kHz tick (about 111 ticks of 100 ns).
            get { return m_ticks * 1000 / 9; }
        }

        /// <summary>
        /// Returns the RTP ticks representation using 90Khz.
        /// </summary>
        public long RtpTicks90Khz {
            get { return m_ticks; }
        }

        public long RtpTicks8Khz {
            // Truncates toward zero: 90 ticks at 90 kHz give 8, while 10 ticks give 0.
            get { return m_ticks * 8 / 90; }
        }

        public double Milliseconds {
            // 90 ticks per millisecond at 90 kHz, so 45 ticks give 0.5 ms.
            get { return m_ticks / ((double) 90); }
        }

        /// <summary>
        /// Stored only in 90 kHz units; every other representation is derived from this value.
        /// </summary>
        private long m_ticks;
        private static readonly TimeStamp sm_zero = new TimeStamp(0);
    }
}
