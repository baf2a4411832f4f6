using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Implements common functionality for RapidCCTV interface objects, including
    /// common exception checking methods.
    /// </summary>
    [Serializable]
    public abstract class RCObject
    {
        /// <summary>
        /// The bounds sit two years inside DateTime's range so that schedule data loaded slightly
        /// off the extremes still counts as min or max.
        /// </summary>
        static readonly DateTime sm_minDateTime = DateTime.MinValue.AddYears(2);
        static readonly DateTime sm_maxDateTime = DateTime.MaxValue.AddYears(-2);
        /// <summary>
        /// Time of day may run from 12 hours before midnight to 37 hours after, so shifted schedule
        /// times outside a single day still pass.
        /// </summary>
        static readonly TimeSpan sm_maxTimeOfDay = TimeSpan.FromHours(37);
        static readonly TimeSpan sm_minTimeOfDay = TimeSpan.FromHours(-12);

        #region Utility Methods

        /// <summary>
        /// Gets if the specified date time is its maximum value
        /// or very close to it. Used for comparison to schedules,
        /// which may load unnormalized data. Result is identical
        /// to (x >= DateTime.MaxValue) under normal circumstances.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsMaxDateTime(DateTime value)
        {
            return value >= sm_maxDateTime;
        }

        /// <summary>
        /// Gets if the specified date time is its minimum value
        /// or very close to it. Used for comparison to schedules,
        /// which may load unnormalized data. Result is identical
        /// to (x <= DateTime.MinValue) under normal circumstances.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsMinDateTime(DateTime value)
        {
            return value <= sm_minDateTime;
        }

        /// <summary>
        /// Gets the largest 'time of day' supported by the RapidCCTV Server
        /// </summary>
        public static TimeSpan MaxTimeOfDay
        {
            get { return sm_maxTimeOfDay; }
        }

        /// <summary>
        /// Gets the smallest 'time of day' supported by the RapidCCTV Server
        /// </summary>        
        public static TimeSpan MinTimeOfDay
        {
            get { return sm_minTimeOfDay; }
        }

        /// <summary>
        /// Creates a new unique identifier string
        /// </summary>
        /// <returns>Interned identifier without separators</returns>
        public static string GetNewID()
        {
            // Interning makes equal IDs share one string instance; each call adds a string to the
            // intern pool for the process lifetime.
            return string.Intern(Guid.NewGuid().ToString("N"));
        }
        #endregion

        /// <summary>
        /// Gets the smallest 'date time' supported by the RapidCCTV
        /// Server. Smaller DateTime is our limit
        /// </summary>
        protected static DateTime MinUtcDateTime
        {
            // One year further in than the min/max sentinels, so a valid UTC date is never
            // mistaken for a sentinel by IsMinDateTime.
            get { return sm_minDateTime.AddYears(1); }
        }
        /// <summary>
        /// Gets the largest 'date time' supported by the RapidCCTV
        /// Server. Larger DateTime is our limit
        /// </summary>
        protected static DateTime MaxUtcDateTime
        {
            // One year below the max sentinel, for the same reason as MinUtcDateTime.
            get { return sm_maxDateTime.AddYears(-1); }
        }

        #region Internal check methods

        /// <summary>
        /// Throws an ArgumentException if the value specified is greater than
        /// the limit value. The purpose of this assertion is to validate
        /// input on an interface method.
        /// </summary>
        /// <param name="value">Value to test against limit</param>
        /// <param name="limit">Value that must be greater than test value</param>
        protected internal static void ParamNotGreaterThan(DateTime value, DateTime limit)
        {
            // Equal values pass; only a strictly greater value throws.
            if (value > limit)
            {
                LOG.ERROR(true, "'{0}' is greater than '{1}'", value, limit);
                throw new ArgumentException("DateTime was greater than the limit");
            }
        }
        /// <summary>
        /// Throws an ArgumentException if the value specified is greater than
        /// the limit value. The purpose of this assertion is to validate
        /// input on an interface method.
        /// </summary>
        /// <param name="value">Value to test against limit</param>
        /// <param name="limit">Value that must be greater than test value</param>
        protected internal static void ParamNotGreaterThan(long value, long limit)
        {
            // Equal values pass. The message mentions DateTime even though this overload checks
            // integers.
            if (value > limit)
            {
                LOG.ERROR(true, "'{0}' is greater than '{1}'", value, limit);
                throw new ArgumentException("DateTime was greater than the limit");
            }
        }
        /// <summary>
        /// Throws an ArgumentException if the value specified is less than the
        /// limit value. The purpose of this assertion is to validate input
        /// on an interface method.
        /// </summary>
        /// <param name="value">Value to test against limit</param>
        /// <param name="limit">Value that must be less than test value</param>
        protected internal static void ParamNotLessThan(DateTime value, DateTime limit)
        {
            if (value < limit)
            {
                LOG.ERROR(true, "'{0}' is less than '{1}'", value, limit);
                throw new ArgumentException("DateTime was less than the limit");
            }
        }
        /// <summary>
        /// Throws an ArgumentException if the value specified is null. For integer
        /// and other types that cannot be assigned null, this exception is also thrown.
        /// Uses reference equality to check for null.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="ArgumentException">Thrown when the value specified
        /// is null, or for integer and other types, when they cannot be null</exception>
        protected internal static void ParamNotNull(object value)
        {
            // A boxed value type can never be null, so passing one is treated as a misuse and
            // throws instead of passing silently.
            if (value is ValueType)
            {
                LOG.ERROR(true, "Cannot check for null-ness with a ValueType");
                throw new ArgumentException("Cannot check for null-ness with a ValueType");
            }
            if (value == null)
            {
                LOG.ERROR(true, "Parameter was null");
                throw new ArgumentException("Parameter was null");
            }
        }
        /// <summary>
        /// Asserts that the specified DateTime is within a specific range
        /// </summary>
        /// <param name="min">Minimum DateTime value allowable</param>
        /// <param name="value">Current DateTime value to assert</param>
        /// <param name="max">Maximum DateTime value allowable</param>
        /// <remarks>The minimum is inclusive, the maximum is exclusive
        /// </remarks>
        protected internal void ParamWithinRange(DateTime min, DateTime value, DateTime max)
        {
            // Inclusive minimum, exclusive maximum: with min 0 and max 10, 0 passes and 10 throws.
            if (value < min)
            {
                LOG.ERROR(true, "DateTime value {0} was less than range minimum {1}", value, min);
                throw new ArgumentException("DateTime was less than minimum range value");
            }
            if (value >= max)
            {
                LOG.ERROR(true, "DateTime value {0} was not less than range maximum {1}", value, max);
                throw new ArgumentException("DateTime was not less than maximum range value");
            }
        }
        /// <summary>
        /// Asserts that the specified integer is within a specific range
        /// </summary>
        /// <param name="min">Minimum integer value allowable</param>
        /// <param name="value">Current integer value to assert</param>
        /// <param name="max">Maximum integer value allowable</param>
        /// <remarks>The minimum is inclusive, the maximum is exclusive
        /// </remarks>
        protected internal void ParamWithinRange(long min, long value, long max)
        {
            if (value < min)
            {
                LOG.ERROR(true, "Integer value {0} was less than range minimum {1}", value, min);
                throw new ArgumentException("Integer was less than minimum range value");
            }
            if (value >= max)
            {
                LOG.ERROR(true, "Integer value {0} was not less than range maximum {1}", value, max);
                throw new ArgumentException("Integer was not less than maximum range value");
            }
        }
        /// <summary>
        /// Convience method to check for a good time of day. Tests for greater
        /// than Min and less than Max for time of day. Those values are
        /// specified by RCObject.
        /// </summary>
        /// <param name="timeOfDay">Time to check</param>
        /// <exception cref="ArgumentException">Thrown when the
        /// time of day specified is illegal</exception>
        /// <seealso cref="MaxTimeOfDay"/>
        /// <seealso cref="MinTimeOfDay"/>
        protected internal static void ValidTimeOfDay(TimeSpan timeOfDay)
        {
            // Both bounds are inclusive: exactly -12h or exactly 37h is accepted.
            if (timeOfDay < MinTimeOfDay)
            {
                LOG.ERROR(true, "Time of day must be greater than MinTimeOfDay");
                throw new ArgumentException("Time of day must be greater than MinTimeOfDay");
            }
            if (timeOfDay > MaxTimeOfDay)
            {
                LOG.ERROR(true, "Time of day must be greater than MaxTimeOfDay");
                throw new ArgumentException("Time of day must be greater than MaxTimeOfDay");
            }
        }
        /// <summary>
        /// Throws an ArgumentException if the string specified is either null
        /// or empty.
        /// </summary>
        /// <param name="value">String to check</param>
        /// <exception cref="ArgumentException">Thrown when
        /// string is null or empty.</exception>
        protected internal static void ParamNotNullOrEmpty(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                LOG.ERROR(true, "String value was either null or empty");
                throw new ArgumentException("String was either null or emtpy");
            }
        }
        /// <summary>
        /// Throws an ArugmentException if the value specified is less than zero
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <exception cref="ArgumentException">Thrown when the value is less than zero</exception>
        protected internal static void ParamNotNegative(long value)
        {
            if (value < 0)
            {
                LOG.ERROR(true, "Integer was negative");
                throw new ArgumentException("Integer was negative");
            }
        }
        /// <summary>
        /// Throws an ArugmentException if the value specified is less than zero
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <exception cref="ArgumentException">Thrown when the value is less than zero</exception>
        protected internal static void ParamNotNegative(TimeSpan value)
        {
            if (value < TimeSpan.Zero)
            {
                LOG.ERROR(true, "Timespan was negative");
                throw new ArgumentException("Timespan was negative");
            }
        }
        /// <summary>
        /// Throws an ArgumentException if the range specified
        /// is not valid. Bascially, if 'to' is less than 'from'
        /// </summary>
        /// <param name="utcFrom">Start of range</param>
        /// <param name="utcTo">End of range</param>
        /// <exception cref="ArgumentException">Thrown when 'to' is less than 'from'</exception>
        protected internal static void ValidDateRange(DateTime utcFrom, DateTime utcTo)
        {
            // Equal endpoints form a valid empty range; only from later than to throws.
            if (utcFrom > utcTo)
            {
                LOG.ERROR(true, "Date range {0} to {1} was not valid", utcFrom, utcTo);
                throw new ArgumentException("Invalid date range");
            }
        }
        /// <summary>
        /// Throws an ArgumentException if the array specified is null or
        /// has a length less than one
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <exception cref="ArgumentException">Thrown when the array is null or empty</exception>
        protected internal static void ParamNotNullOrEmpty(Array value)
        {
            // A zero-length array is rejected the same as null.
            if (value == null || value.Length < 1)
            {
                LOG.ERROR(true, "Array value was either null or empty");
                throw new ArgumentException("Array value was either null or empty");
            }
        }
        #endregion

        protected RCObject()
        {
        }
    }
}
