using System;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Describes a recording schedule.
	/// A schedule has a start and end time in UTC. Within that there are optional
	/// weekly schedule entries. These will exactly match the times if no entries
	/// are present. If one or more entries are present, those times will be periods in the week
	/// The start time for the scheduled may be in the past.
	/// A schedule may loop. In which case the duration of the loop is specified in hours, and looping occurs within this period.
	/// e.g. 1 hour. Loop Duration in hours
	/// </summary>
	[DataContract]
	public class ZenviTixSchedule
	{
		/// <summary>
		/// Describes a schedule for a single week
		/// </summary>
		[DataContract]
		public class Period
		{
			/// <summary>
			/// This is 168 hours, one week. A period start is checked against it, so a start of
			/// exactly 168 still passes.
			/// </summary>
			public static readonly double MaxStart = TimeSpan.FromDays(7).TotalHours;

			/// <summary>
			/// The start time for this 
			/// </summary>
			[DataMember(IsRequired=true)]
			public double			StartHourUtc
			{
				get	{ return m_utcStart;	}
				set	{ m_utcStart=value;	}
			}
			/// <summary>
			/// Duration in hours
			/// </summary>
			[DataMember(IsRequired=true)]
			public double			DurationHours
			{
				get	{ return m_duration;	}
				set	{ m_duration=value;	}
			}

			/// <summary>
			/// This only checks the upper bound of the start and that the duration is positive. A
			/// start plus duration past 168 hours is not rejected here.
			/// </summary>
			public void CheckIsValid()
			{
				if(m_utcStart>MaxStart)			throw new ArgumentOutOfRangeException("StartHoursUtc",m_utcStart,Resources.ERR_SchedulePeriod_StartTime);
				if(m_duration<=0.0)			throw new ArgumentOutOfRangeException("DurationHours",m_duration,Resources.ERR_SchedulePeriod_DurationNotPositive);
			}

			double			m_utcStart;
			double			m_duration;
		}

		/// <summary>
		/// The minimum period for a loop. Seconds
		/// </summary>
		public const double		MinLoopDuration=1.0;
		public static TimeSpan GetOffsetFromStartOfWeek(DateTime utcWhen)
		{
			// Monday maps to day 0 and Sunday to day 6, since DayOfWeek counts Sunday as 0. For
			// example, a Wednesday (3) at 06:30 gives (3+6)%7=2 days plus 6.5 hours, so 54.5 hours
			// into the week.
			return TimeSpan.FromDays(((int)utcWhen.DayOfWeek+6)%7).Add(utcWhen.TimeOfDay);
		}

		public static double HoursToSeconds(double hours)
		{
			return hours*60*60;
		}
		public static double HoursToMilliSeconds(double hours)
		{
			return hours*60*60*1000;
		}
		/// <summary>
		/// The time to start recording. in the local HOST system, to determine if recording should happen or not
		/// </summary>
		[DataMember(IsRequired=true)]
		public DateTime StartUtc
		{
			get	{ return m_startUtc;	}
			set	{ m_startUtc=value;		}
		}

		[DataMember(IsRequired=false)]
		public Period[]		Periods
		{
			get	{ return m_periods;	}
			set	{ m_periods=value;	}
		}

		/// <summary>
		/// The time to stop. absolute so no looping allowed
		/// </summary>
		[DataMember(IsRequired=true)]
		public DateTime EndUtc
		{
			get	{ return m_endUtc;	}
			set	{ m_endUtc=value;		}
		}
		/// <summary>
		/// The time to loop for if at all. e.g. 1 hour means a period of 1 hour.
		/// Which will recording between started and stopped for 1 hour in loops, e.g. 1 minute ON, 59 minute OFF, or 2min/58 or 3min/57.
		/// The loop period is controlled within the context of the start and stop period.
		/// This is optional
		/// </summary>
		[DataMember(IsRequired=false)]
		public double		LoopDuration
		{
			get	{ return m_loopDuration;	}
			set	{ m_loopDuration=value;	}
		}
		[DataMember(IsRequired=false)]
		public string			TimeZoneID
		{
			get	{ return m_timezoneID;		}
			set	{ m_timezoneID=value;		}
		}

		/// <summary>
		/// does this schedule specify a looped recording
		/// </summary>
		public bool IsLooped
		{
			// A zero loop duration means no looping. Any value from MinLoopDuration up counts as
			// looped.
			get	{ return m_loopDuration>=MinLoopDuration;	}
		}
		/// <summary>
		/// Does this schedule use the weekly periods
		/// </summary>
		public bool IsSimpleSchedule
		{
			// A null array and an empty array both mean the schedule is bounded only by StartUtc
			// and EndUtc.
			get	{ return (m_periods==null) || (m_periods.Length==0);			}
		}

		/// <summary>
		/// Determine if this time is within the range specified in the schedule.
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public bool ValidateUtcTime(DateTime target)
		{
			// Both bounds are inclusive, so a target equal to StartUtc or EndUtc still passes this
			// range test.
			if(target<m_startUtc)					return(false);
			if(target>m_endUtc)						return(false);
			if(IsSimpleSchedule)						return(true);
			if(m_periods==null)						return(true);
			// The weekly offset is taken in the schedule's time zone when TimeZoneID is set, so
			// period hours are compared against local wall-clock time.
			var offset=GetOffsetFromStartOfWeek(GetLocalTime(target)).TotalHours;
			foreach(var period in m_periods)
			{
				var start=period.StartHourUtc;
				var end=start+period.DurationHours;
				// The period start is exclusive and the end is inclusive. For a period with start
				// 10 and duration 2, offset 10.0 fails, and both 10.5 and 12.0 match.
				if( (start<offset)&&(offset<=end) )	return(true);
			}
			return(false);
		}

		/// <summary>
		/// Helper, check the validity of the schedule
		/// </summary>
		/// <exception cref="ArgumentException">Something is wrong</exception>
		public void CheckIsValid()
		{
			if(m_endUtc<m_startUtc)
				throw new ArgumentException(Resources.ERR_Schedule_StartEndIncorrect);
			// Zero is allowed and means no loop. Any other value must be at least MinLoopDuration.
			if( (m_loopDuration!=0.0)&&(m_loopDuration<MinLoopDuration) )
				throw new ArgumentException(Resources.ERR_Schedule_InvalidLoopDuration);
			if(!IsSimpleSchedule)
			{
				// A start in the past is moved to now, so the periods are checked against the
				// current week.
				var startTime=(m_startUtc<DateTime.UtcNow)?DateTime.UtcNow:m_startUtc;
				var offset=GetOffsetFromStartOfWeek(startTime);
				// This is the start of the week (Monday 00:00) that contains startTime. Every
				// period is laid out from this point.
				var weekStartUtc=startTime-offset;
				foreach(var period in m_periods)
				{
					period.CheckIsValid();
					string msg;
					var start=HoursToSeconds(period.StartHourUtc);
					var end=start+HoursToSeconds(period.DurationHours);
					var dtStart=weekStartUtc.AddSeconds(start);
					var dtEnd=weekStartUtc.AddSeconds(end);
					// Each period, placed in that week, must fall inside StartUtc..EndUtc, or the
					// whole schedule is rejected.
					if(dtStart<m_startUtc||dtEnd>m_endUtc)
					{
						msg=Resources.ERR_Schedule_StartEndIncorrect;
						throw new ArgumentException(msg);
					}
				}
			}
		}

		DateTime GetLocalTime(DateTime utcTime)
		{
			// Without a time zone ID, the UTC time is used directly as the local time.
			if(string.IsNullOrEmpty(m_timezoneID))
				return utcTime;

			// An ID unknown to the host makes FindSystemTimeZoneById throw, which surfaces from
			// ValidateUtcTime.
			return TimeZoneInfo.ConvertTimeFromUtc(utcTime,TimeZoneInfo.FindSystemTimeZoneById(m_timezoneID));
		}

		Period[]			m_periods;
		DateTime			m_startUtc;
		DateTime			m_endUtc;
		double				m_loopDuration;
		string				m_timezoneID;
	}
}
