/*
 * Models a recurring weekly schedule as a list of Period offsets, measured from Monday 00:00,
 * inside an absolute UTC start/end window, with an optional time zone ID. Period checks its start
 * and duration against the static limits declared on RCSchedule, both when built and when filled
 * from XML strings. GetOffsetFromStartOfWeek turns a day and time of day into such an offset. The
 * GetDayPeriods overloads all funnel into one filter that selects periods by start offset.
 * ComparePeriodToDayPeriods uses that filter to check whether a caller's list matches the schedule
 * for one day.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
   /// <summary>
   /// A weekly schedule class.
   /// </summary>

   [Serializable]
   public class RCSchedule : RCObject
   {
      // A timespan value. Maximum amount of time an scheduled item can EVER start 
      // offset from a weeks time. If this value is exceeded, the compute next occurrence
      // of shit goes to infinity.
      public readonly static TimeSpan MaxStart = TimeSpan.FromDays(7.0);

      // A timespan value. A bit silly, but it models what we want to express. Can
      // never have a start value less than zero. 
      public readonly static TimeSpan MinStart = TimeSpan.Zero;

      // A timespan value. A dependent scheduled item can never be less than one minute in 
      // duration.
      public readonly static TimeSpan MinDuration = TimeSpan.FromMinutes(1);

      // A timespan value. Can never be length than a week. We also need to define schedules 
      // items to be inter-week stuff, hence the maxStart = maxDuration requirement. 
      public readonly static TimeSpan MaxDuration = TimeSpan.FromDays(7);

      // Start of our week. Monday.
      public const DayOfWeek StartOfWeek = DayOfWeek.Monday;

      // End of our week. Sunday.
      public const DayOfWeek EndOfWeek = DayOfWeek.Sunday;

      [Serializable]
      public class Period
      {
         /// <summary>
         /// Both fields are offsets from the start of the week, not absolute times.
         /// </summary>
         private TimeSpan m_utcStart;
         private TimeSpan m_duration;

         /// <summary>
         /// Leaves both values at zero without range checks; XmlSerializer needs a parameterless
         /// constructor, and the XmlStartOffset and XmlDuration setters fill the values afterwards.
         /// </summary>
         public Period()
         {
            m_duration = TimeSpan.Zero;
            m_utcStart = TimeSpan.Zero;
         }

         public Period(TimeSpan startUtc, TimeSpan duration)
         {
            // Start may be anywhere from zero up to seven days inclusive. Duration is checked
            // against MaxStart, which is seven days like MaxDuration.
            if (startUtc > RCSchedule.MaxStart || startUtc < RCSchedule.MinStart)
            {
               LOG.ERROR(true, "Start time '{0}' is outside the range '{1}' -> '{2}'", 
                  startUtc, RCSchedule.MinStart, RCSchedule.MaxStart);
               throw new ArgumentException("Start time is outside the valid range");
            }
            if (duration < RCSchedule.MinDuration || duration > RCSchedule.MaxStart)
            {
               LOG.ERROR(true, "Duration '{0}' is outside the range '{1}' -> '{2}'",
                  duration, RCSchedule.MinDuration, RCSchedule.MaxDuration);
               throw new ArgumentException("Duration is outside the valid range");
            }

            m_duration = duration;
            m_utcStart = startUtc;
         }

         public TimeSpan StartOffset
         {
            get
            {
               return m_utcStart;
            }
         }

         [XmlIgnore()]
         public TimeSpan Duration
         {
            get
            {
               return m_duration;
            }
         }

         /// <summary>
         /// Carries StartOffset through XML as a string. Zero yields null, so no element is written
         /// and deserialization keeps the zero from the default constructor.
         /// </summary>
         [XmlElement("StartOffset", DataType = "duration")]
         public String XmlStartOffset
         {
            get
            {
               if (m_utcStart == TimeSpan.Zero)
               {
                  return null;
               }
               return m_utcStart.ToString();
            }
            set
            {
               // A null or empty value leaves the current start unchanged.
               if (!String.IsNullOrEmpty(value))
               {
                  // A parse failure and the range ArgumentException thrown below are both caught
                  // and logged as a warning, so a bad value never stops deserialization. It only
                  // leaves the previous start in place.
                  try
                  {
                     TimeSpan newStart = TimeSpan.Parse(value);
                     if (newStart > RCSchedule.MaxStart || newStart < RCSchedule.MinStart)
                     {
                         LOG.ERROR(true, "Start time '{0}' is outside the range '{1}' -> '{2}'",
                             newStart, RCSchedule.MinStart, RCSchedule.MaxStart);
                         throw new ArgumentException("Start time is outside the valid range");
                     }
                     m_utcStart = newStart;
                  }
                  catch (Exception ex)
                  {
                     LOG.WARN(false, "Failed to set StartOffset : {0}", ex.ToString());
                  }
               }
            }
         }

         [XmlElement("Duration", DataType = "duration")]
         public String XmlDuration
         {
            get
            {
               // Zero is written as null, the same as XmlStartOffset. A real Period never has a
               // zero duration because of the one-minute minimum.
               if (m_duration == TimeSpan.Zero)
               {
                  return null;
               }

               return m_duration.ToString();
            }
            set
            {
               if (!String.IsNullOrEmpty(value))
               {
                  try
                  {
                     TimeSpan newDuration = TimeSpan.Parse(value);
                     if (newDuration < RCSchedule.MinDuration || newDuration > RCSchedule.MaxStart)
                     {
                         LOG.ERROR(true, "Duration '{0}' is outside the range '{1}' -> '{2}'",
                         newDuration, RCSchedule.MinDuration, RCSchedule.MaxDuration);
                         throw new ArgumentException("Duration is outside the valid range");
                     }
                     m_duration = newDuration;
                  }
                  catch (Exception ex)
                  {
                     LOG.WARN(false, "Failed to set Duration : {0}", ex.ToString());
                  }
               }
            }
         }

         /// <summary>
         /// Can pass the end of the week, because start and duration may each be up to seven days.
         /// For example, a start of 6.20:00 with 10 hours gives 7.06:00.
         /// </summary>
         public TimeSpan EndOffset
         {
            get
            {
               return m_utcStart + m_duration;
            }
         }
      }
      private Period[] m_periods;
      private DateTime m_startUtc;
      private DateTime m_endUtc;
      private String m_timezoneID;

      /// <summary>
      /// Counts days back to Monday and adds the time of day, so Monday maps to zero and Sunday to
      /// six days. Example: Wednesday at 08:00 steps Wednesday to Tuesday to Monday, giving 2 days
      /// plus 08:00, which is 2.08:00.
      /// </summary>
      public static TimeSpan GetOffsetFromStartOfWeek(DayOfWeek dayOfWeek, TimeSpan timeOfDay)
      {
         TimeSpan total = TimeSpan.Zero;
         int daysAdded = 0;
         DayOfWeek tmpDay = dayOfWeek;
         while (tmpDay != DayOfWeek.Monday)
         {
            daysAdded++;
            // DayOfWeek puts Sunday at 0, so it wraps to Saturday instead of decrementing.
            if (tmpDay == DayOfWeek.Sunday)
            {
               tmpDay = DayOfWeek.Saturday;
            }
            else
            {
               tmpDay = tmpDay - 1;
            }
         }
         total = total.Add(TimeSpan.FromDays(daysAdded));
         total = total.Add(timeOfDay);
         return total;
      }

      /// <summary>
      /// Converts the day index which with respect to the 
      /// start of the week... to an actual value.
      /// </summary>
      private static int RemapTrueIndexToOffset(int startOfWeekIndex, int dayIndex)
      {
         // Example with Monday (1) as the start: Wednesday (3) gives (7 - 1 + 3) % 7 = 2, its
         // position in the week.
         return (7 - startOfWeekIndex + dayIndex) % 7;
      }

      private static int RemapOffsetIndexToTrue(int startOfWeekIndex, int dayIndex)
      {
         // Inverse of RemapTrueIndexToOffset: with start 1, offset 2 gives 3, which is Wednesday.
         return (startOfWeekIndex + dayIndex) % 7;
      }

      /// <summary>
      /// Returns the starting day of the week.
      /// </summary>
      /// <returns>DayOfWeek enum</returns>
      public DayOfWeek GetStartOfWeek()
      {
         return RCSchedule.StartOfWeek;
      }

      /// <summary>
      /// Returns the last day of the week.
      /// </summary>
      /// <returns>DayOfWeek enum</returns>
      public DayOfWeek GetEndOfWeek()
      {
         // Offset 6 from Monday is (1 + 6) % 7 = 0, which is Sunday.
         return (DayOfWeek)Enum.ToObject(typeof(DayOfWeek),
            RemapOffsetIndexToTrue((int)DayOfWeek.Monday, (int)DayOfWeek.Saturday));
      }

      /// <summary>
      /// Returns the next day in the week.
      /// </summary>
      /// <returns>DayOfWeek enum</returns>
      public DayOfWeek GetNextDay(DayOfWeek currentDay)
      {
         if (currentDay == GetEndOfWeek())
         {
            return GetStartOfWeek();
         }
         else
         {
            // Example for Wednesday: its offset is 2, and offset 3 maps back to (1 + 3) % 7 = 4,
            // which is Thursday. Sunday is handled above, so the wrap back to Monday comes from
            // that branch.
            int offsetCurrent = RemapTrueIndexToOffset((int)GetStartOfWeek(), (int)currentDay);
            int offsetNext = RemapOffsetIndexToTrue((int)GetStartOfWeek(), (offsetCurrent + 1));
            return (DayOfWeek)Enum.ToObject(typeof(DayOfWeek), offsetNext);
         }
      }
      /// <summary>
      /// No periods and an unbounded UTC window from DateTime.MinValue to DateTime.MaxValue.
      /// </summary>
      public RCSchedule()
      {
         m_periods = new Period[0];
         m_startUtc = DateTime.MinValue;
         m_endUtc = DateTime.MaxValue;
      }

      /// <summary>
      /// The range is checked before anything is stored. A null periods array becomes an empty one,
      /// so m_periods is never null for later calls.
      /// </summary>
      public RCSchedule(DateTime startTimeUtc, DateTime endTimeUtc, params Period[] periods)
      {
         RCSchedule.ParamNotGreaterThan(startTimeUtc, endTimeUtc);

         if (periods == null)
         {
            m_periods = new Period[0];
         }
         else
         {
            // Copy locally.
            m_periods = periods.Clone() as Period[];
         }
         m_endUtc = endTimeUtc;
         m_startUtc = startTimeUtc;
      }

      /// <summary>
      /// Builds this schedule's periods for the given day, then compares them with aDayPeriods.
      /// Counts must match, then start, end and duration pair by pair in list order. Offsets stay
      /// relative to Monday, so the caller's list must use the same base.
      /// </summary>
      public bool ComparePeriodToDayPeriods(DayOfWeek dayOfWeek,
                                          List<RCSchedule.Period> aDayPeriods)
      {
         List<RCSchedule.Period> bDayPeriod = new List<Period>();
         // Sunday is the last day of the week, so its periods run open-ended to the end of the
         // week.
         if (dayOfWeek == DayOfWeek.Sunday)
         {
            bDayPeriod = GetDayPeriods(DayOfWeek.Sunday);
         }
         else
         {
            DayOfWeek Start = dayOfWeek;
            if (dayOfWeek == DayOfWeek.Saturday)
            {
               // If Saturday is passed, compare up to the end of the week
               dayOfWeek = DayOfWeek.Sunday;
            }
            else
            {
               // Set the second give day to the next day
               dayOfWeek++;
            }
            bDayPeriod = GetDayPeriods(Start, dayOfWeek);
         }
         // An aDayPeriods of null against the list built above returns false in the check that
         // follows.
         if (aDayPeriods == null && bDayPeriod == null)
         {
            // both days have nothing to worry about
            return true;
         }
         if (aDayPeriods == null || bDayPeriod == null)
         {
            // Only one of them has a schedule
            return false;
         }
         if (bDayPeriod.Count != aDayPeriods.Count)
         {
            return false;
         }
         for (int i = 0; i < bDayPeriod.Count; i++)
         {
            if (bDayPeriod[i].StartOffset != aDayPeriods[i].StartOffset)
            {
               return false;
            }
            if (bDayPeriod[i].EndOffset != aDayPeriods[i].EndOffset)
            {
               return false;
            }
            if (bDayPeriod[i].Duration != aDayPeriods[i].Duration)
            {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Returns the periodic schedule from a given day until the end of the week.
      /// </summary>
      public List<Period> GetDayPeriods(DayOfWeek StartDay)
      {
         return GetDayPeriods(StartDay, true);
      }

      public List<Period> GetDayPeriods(DayOfWeek StartDay, bool fStartOfWeekOffset)
      {
         return GetDayPeriods(StartDay, RCSchedule.EndOfWeek, fStartOfWeekOffset);
      }

      /// <summary>
      /// Returns the periodic schedule from a given day til a given end day.
      /// </summary>
      public List<Period> GetDayPeriods(DayOfWeek StartDay, DayOfWeek EndDay)
      {
         return GetDayPeriods(StartDay, EndDay, true);
      }

      /// <summary>
      /// Keeps periods in m_periods order whose start falls at or after StartDay's midnight. The
      /// start must also be before EndDay's midnight, unless StartDay or EndDay is Sunday, in which
      /// case the end is open. Example, Tuesday to Wednesday: 1.09:00 is kept, while 2.00:00 is
      /// not.
      /// </summary>
      public List<Period> GetDayPeriods(DayOfWeek StartDay, DayOfWeek EndDay, bool fStartOfWeekOffset)
      {
         List<Period> bValues = new List<Period>();
         TimeSpan fromStartDate = GetOffsetFromStartOfWeek(StartDay, TimeSpan.Zero);
         TimeSpan toEndDate = GetOffsetFromStartOfWeek(EndDay, TimeSpan.Zero);
         for (int i = 0; i < this.m_periods.Length; i++)
         {
            if (m_periods[i].StartOffset >= fromStartDate)
            {
               if (StartDay == DayOfWeek.Sunday || EndDay == RCSchedule.EndOfWeek ||
                   m_periods[i].StartOffset < toEndDate)
               {
                  // When false, each start is rebased to StartDay's midnight through a new Period,
                  // which revalidates it. The subtraction cannot go negative because of the check
                  // above. When true, the stored Period objects are returned and shared with this
                  // schedule.
                  if (!fStartOfWeekOffset)
                  {
                     // set the new TimeSpan.
                     Period newPeriod = new Period(m_periods[i].StartOffset - fromStartDate,
                                                   m_periods[i].Duration);
                     bValues.Add(newPeriod);
                  }
                  else
                  {
                     bValues.Add(m_periods[i]);
                  }
               }
            }
         }
         return bValues;
      }

      public DateTime StartUtc
      {
         get
         {
            return m_startUtc;
         }
         set
         {
            // Checked against the current EndUtc, so the order of assignment matters when both
            // bounds move. Set EndUtc first when moving the window later, and StartUtc first when
            // moving it earlier.
            RCSchedule.ParamNotGreaterThan(value, this.EndUtc);
            m_startUtc = value;
         }
      }

      public bool IsPeriodic
      {
         get
         {
            return m_periods != null && m_periods.Length > 0;
         }
      }

      public Period[] Periods
      {
         get
         {
            // Array Clone is shallow. Callers get their own array, but the Period objects are
            // shared.
            return m_periods.Clone() as Period[];
         }
         set
         {
            // Null is stored as an empty array, which keeps IsPeriodic false and Clone calls
            // working.
            if (value == null)
            {
               m_periods = new Period[0];
               return;
            }
            m_periods = value.Clone() as Period[];
         }
      }

      public DateTime EndUtc
      {
         get
         {
            return m_endUtc;
         }
         set
         {
            RCSchedule.ParamNotLessThan(value, this.StartUtc);
            m_endUtc = value;
         }
      }

      public bool HasTimezoneID
      {
         get
         {
            // Only null counts as absent. An empty string still reports true.
            return m_timezoneID != null;
         }
      }

      public string TimezoneID
      {
         get
         {
            return m_timezoneID;
         }
         set
         {
            m_timezoneID = value;
         }
      }
   }
}
