/*
 * Static helpers that check arguments and, on failure, log the problem through LOG and then throw
 * ArgumentException. They cover DateTime, integer, TimeSpan, string, array and reference values.
 * The date and time-of-day bounds are computed once in the static constructor and kept in the
 * readonly fields. The stored date bounds sit two years inside DateTime's own limits, and the
 * public UTC bound properties move in one further year, leaving a margin before the type's edges.
 */
using System;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Utilities
{
	public sealed class DateTimeUtil
	{

		#region Static Members

		private static readonly DateTime sm_minDateTime;
		private static readonly DateTime sm_maxDateTime;
		private static readonly TimeSpan sm_maxTimeOfDay;
		private static readonly TimeSpan sm_minTimeOfDay;

		#endregion

		#region Static utilities

		/// <summary>
		/// Equal values pass; only a strictly later value throws.
		/// </summary>
		public static  void ParamNotGreaterThan(DateTime value, DateTime limit)
		{
			if (value > limit)
			{
				LOG.ERROR(String.Format("'{0}' is greater than '{1}'", value, limit));
				throw new ArgumentException("DateTime was greater than the limit");
			}
		}

		public static  void ParamNotGreaterThan(long value, long limit)
		{
			if (value > limit)
			{
				LOG.ERROR(String.Format("'{0}' is greater than '{1}'", value, limit));
				throw new ArgumentException("DateTime was greater than the limit");
			}
		}

		public static  void ParamNotLessThan(DateTime value, DateTime limit)
		{
			if (value < limit)
			{
				LOG.ERROR(String.Format("'{0}' is less than '{1}'", value, limit));
				throw new ArgumentException("DateTime was less than the limit");
			}
		}

		/// <summary>
		/// A boxed value type throws even though it can never be null, e.g. passing 5 fails with
		/// the ValueType message, because that test runs before the null test.
		/// </summary>
		public static  void ParamNotNull(object value)
		{
			if (value is ValueType)
			{
				LOG.ERROR(String.Format("Cannot check for null-ness with a ValueType"));
				throw new ArgumentException("Cannot check for null-ness with a ValueType");
			}
			if (value == null)
			{
				LOG.ERROR("Parameter was null");
				throw new ArgumentException("Parameter was null");
			}
		}

		/// <summary>
		/// The range is half-open: a value equal to min passes, while one equal to max throws.
		/// </summary>
		public void ParamWithinRange(DateTime min, DateTime value, DateTime max)
		{
			if (value < min)
			{
				LOG.ERROR(String.Format("DateTime value {0} was less than range minimum {1}", value, min));
				throw new ArgumentException("DateTime was less than minimum range value");
			}
			if (value >= max)
			{
				LOG.ERROR(String.Format("DateTime value {0} was not less than range maximum {1}", value, max));
				throw new ArgumentException("DateTime was not less than maximum range value");
			}
		}
		public void ParamWithinRange(long min, long value, long max)
		{
			if (value < min)
			{
				LOG.ERROR(String.Format("Integer value {0} was less than range minimum {1}", value, min));
				throw new ArgumentException("Integer was less than minimum range value");
			}
			if (value >= max)
			{
				LOG.ERROR(String.Format("Integer value {0} was not less than range maximum {1}", value, max));
				throw new ArgumentException("Integer was not less than maximum range value");
			}
		}

		/// <summary>
		/// Both bounds are inclusive. With the static constructor's values, 30 hours passes, 37
		/// hours passes, and 38 hours throws.
		/// </summary>
		public static void ValidTimeOfDay(TimeSpan timeOfDay)
		{
			if (timeOfDay < MinTimeOfDay)
			{
				LOG.ERROR("Time of day must be greater than MinTimeOfDay");
				throw new ArgumentException("Time of day must be greater than MinTimeOfDay");
			}
			if (timeOfDay > MaxTimeOfDay)
			{
				LOG.ERROR(String.Format("Time of day must be greater than MaxTimeOfDay"));
				throw new ArgumentException("Time of day must be greater than MaxTimeOfDay");
			}
		}

		/// <summary>
		/// Only null and the empty string throw; a string of spaces passes.
		/// </summary>
		public static void ParamNotNullOrEmpty(string value)
		{
			if (value == null || value == String.Empty)
			{
				LOG.ERROR("String value was either null or empty");
				throw new ArgumentException("String was either null or emtpy");
			}
		}

		public static void ParamNotNegative(long value)
		{
			if (value < 0)
			{
				LOG.ERROR("Integer was negative");
				throw new ArgumentException("Integer was negative");
			}
		}

		public static void ParamNotNegative(TimeSpan value)
		{
			if (value < TimeSpan.Zero)
			{
				LOG.ERROR("Timespan was negative");
				throw new ArgumentException("Timespan was negative");
			}
		}

		/// <summary>
		/// Equal endpoints are accepted, giving an empty range.
		/// </summary>
		public static void ValidDateRange(DateTime utcFrom, DateTime utcTo)
		{
			if (utcFrom > utcTo)
			{
				LOG.ERROR(String.Format("Date range {0} to {1} was not valid", utcFrom, utcTo));
				throw new ArgumentException("Invalid date range");
			}
		}

		#region Variant casts
		/// <summary>
		/// Only null or zero length throws; the elements themselves are not inspected.
		/// </summary>
		public static void ParamNotNullOrEmpty(Array value)
		{
			if(value == null || value.Length < 1)
			{
				LOG.ERROR("Array value was either null or empty");
				throw new ArgumentException("Array value was either null or empty");
			}
		}
		#endregion

		#region UTC Bounds
		/// <summary>
		/// Three years above DateTime.MinValue: two from sm_minDateTime plus one more here.
		/// </summary>
		public static DateTime MinUtcDateTime
		{
			get
			{
				return sm_minDateTime.AddYears(1);
			}
		}

		public static DateTime MaxUtcDateTime
		{
			get
			{
				return sm_maxDateTime.AddYears(-1);
			}
		}
		/// <summary>
		/// Compares against the stored bound, not MaxUtcDateTime, so a value between MaxUtcDateTime
		/// and sm_maxDateTime is not reported as max.
		/// </summary>
		public static Boolean IsMaxDateTime(DateTime value)
		{
			return (value >= sm_maxDateTime);
		}
		public static Boolean IsMinDateTime(DateTime value)
		{
			return (value <= sm_minDateTime);
		}

		public static TimeSpan MaxTimeOfDay
		{
			get { return sm_maxTimeOfDay; }
		}

		public static TimeSpan MinTimeOfDay
		{
			get { return sm_minTimeOfDay; }
		}

		#endregion
		/// <summary>
		/// Format "N" gives 32 hex digits with no hyphens; interning returns the pooled instance
		/// for that string value.
		/// </summary>
		public static string GetNewID()
		{
			return String.Intern(Guid.NewGuid().ToString("N"));
		}
		#endregion

		/// <summary>
		/// Runs once before the class is first used, and is the only place the readonly bounds can
		/// be assigned.
		/// </summary>
		static DateTimeUtil()
		{
			sm_minDateTime = DateTime.MinValue.AddYears(2);
			sm_maxDateTime = DateTime.MaxValue.AddYears(-2);

			// Time-of-day values may run from 12 hours before midnight to 37 hours after, a window
			// wider than one day.
			sm_maxTimeOfDay = TimeSpan.FromHours(37);
			sm_minTimeOfDay = TimeSpan.FromHours(-12);	// essentially -noon on same day
		}
	}
}
