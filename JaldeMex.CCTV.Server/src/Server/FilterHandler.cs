/*
 * Evaluates one alarm filter per incoming event. OnEvent drops null events, events the filter does
 * not handle and events outside its schedule, then asks AlarmHandler for each condition's hit
 * count since now minus the filter's time limit. Only if every count lies within its inclusive
 * min/max range is the alarm logged and its time kept in LastFiredUtc.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
/** Class to manage processing of alarm filter conditions */
  internal class FilterHandler
  {
    private RCAlarmFilter m_filter;
    private DateTime m_lastFiredUtc = DateTime.MinValue;

    /// <summary>
    /// Created by AlarmHandler.AddCondition; AlarmHandler.RegisterFilter adds each of the filter's conditions.
    /// </summary>
    public FilterHandler(RCAlarmFilter filter)
    {
      ParamCheck.NotNull(filter);

      m_filter = filter;
    }

    private static bool IsScheduleActive(RCSchedule schedule, DateTime utcTime)
    {
      if (schedule == null)
        return true;
      // Start and end bounds are inclusive.
      if (utcTime < schedule.StartUtc || utcTime > schedule.EndUtc)
        return false;
      if (!schedule.IsPeriodic)
        return true;

      // Periods are matched against local time in the schedule's timezone when one is set,
      // otherwise against UTC.
      if (schedule.HasTimezoneID)
        utcTime = Utility.RCTimeZone.ConvertUtcToTimeZone(utcTime, Utility.RCTimeZone.GetByKeyName(schedule.TimezoneID));

      TimeSpan offset = RCSchedule.GetOffsetFromStartOfWeek(utcTime.DayOfWeek, utcTime.TimeOfDay);

      foreach (RCSchedule.Period p in schedule.Periods)
        if (offset >= p.StartOffset && offset <= p.EndOffset)
          return true;

      return false;
    }

    public void OnEvent(RCEvent evt)
    {
      // Read once so the schedule check, counting window and LastFiredUtc share one instant.
      DateTime now = DateTime.UtcNow;

      if (evt == null)
      {
        LOG.WARN(true, "Received null event");
        return;
      }

      if (!m_filter.HandlesEvent(evt))
      {
        LOG.DEBUG(true, "Event {0} @ {1} not handled by this filter", evt.EventType, evt.ResourceID);
        return;
      }

      if (!IsScheduleActive(m_filter.Schedule, now))
      {
        LOG.DEBUG(true, "Filter is not active");
        return;
      }

      DateTime afterTime = now.Subtract(m_filter.TimeLimit);

      foreach (RCAlarmFilter.Condition cond in m_filter.Conditions)
      {
        int hitCount = AlarmHandler.GetHitCount(afterTime, cond);

        // The first failing condition returns without firing; with no conditions, any handled
        // event inside the schedule fires.
        if (hitCount < cond.MinCount || hitCount > cond.MaxCount)
          return;
      }

      /* ALARM !! */
      LOG.INFO(true, "Alarm conditions met for '{0}'", m_filter.EventTypeName);

      m_lastFiredUtc = now;
    }

    public RCAlarmFilter Filter { get { return m_filter; } }

    public DateTime LastFiredUtc { get { return m_lastFiredUtc; } }
  }
}
