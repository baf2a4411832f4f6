using System;
using System.Collections.Generic;
using JaldeMex.CCTV;
using Xunit;

namespace DraviVexSuite.Tests.Cctv
{
    public class EventRuleTests
    {
        [Fact]
        public void AlarmFilter_MatchesEventsByTypeAndResource()
        {
            RCAlarmFilter filter = new RCAlarmFilter(
                new RCAlarmFilter.Condition[] { new RCAlarmFilter.Condition("cam1", RCDevConst.Events.MotionDetection, 1, 2) },
                null, TimeSpan.FromSeconds(10), TimeSpan.Zero, "Intruder");

            RCEvent motion = new RCEvent(RCEvent.MotionDetection, "Gate camera", RCEvent.UnknownLocation,
                RCEvent.UnknownUsername, "cam1", new RCParam(RCDevConst.Params.EventState, true));
            Assert.True(filter.HandlesEvent(motion));
            Assert.True(motion.GetParam(RCDevConst.Params.EventState).AsBoolean);
            Assert.False(filter.HandlesEvent(new RCEvent(RCEvent.MotionDetection, "s", "l", "u", "cam2")));
            Assert.False(filter.HandlesEvent(new RCEvent(RCEvent.VideoLost, "s", "l", "u", "cam1")));
            Assert.Same(filter, filter.Conditions[0].Filter);

            Assert.Throws<ArgumentException>(() => new RCAlarmFilter.Condition("cam1", RCEvent.VideoLost, 3, 2));
            Assert.Throws<ArgumentException>(() => new RCAlarmFilter(new RCAlarmFilter.Condition[0], null,
                TimeSpan.Zero, TimeSpan.Zero, "x"));
        }

        [Fact]
        public void Event_KeepsStoredIdentityAndTime()
        {
            // A driver's event time given in its local offset, or a stored one in UTC.
            RCTimestamp ts = new RCTimestamp(new DateTime(2020, 5, 1, 12, 0, 0), TimeSpan.FromHours(2));
            Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc), ts.UniversalTime);
            Assert.Equal(new DateTime(2020, 5, 1, 12, 0, 0), ts.LocalTime);

            RCEvent stored = new RCEvent("evt1", ts, RCEvent.TriggerAlarm, "src", "loc", null, "trig1",
                RCParam.CustomParam("AlarmText", "door"), RCParam.CustomParam("CameraInput", 2L));
            Assert.Equal("evt1", stored.EventID);
            Assert.Same(ts, stored.Timestamp);
            Assert.Equal(2, stored.Count);
            Assert.NotEqual(new RCEvent(RCEvent.CommsLost, "s", "l", "u", "d").EventID,
                new RCEvent(RCEvent.CommsLost, "s", "l", "u", "d").EventID);

            RCTimestamp posix = RCTimestamp.FromPosixTime(1000000000, 250000);
            Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40, 250, DateTimeKind.Utc), posix.UniversalTime);
            Assert.Equal(1000000000L, RCTimestamp.ToPosixTime(posix.UniversalTime));
        }

        [Fact]
        public void Schedule_SelectsDayPeriodsFromMonday()
        {
            Assert.Equal(new TimeSpan(2, 10, 0, 0), RCSchedule.GetOffsetFromStartOfWeek(DayOfWeek.Wednesday, TimeSpan.FromHours(10)));
            Assert.Equal(TimeSpan.FromDays(6), RCSchedule.GetOffsetFromStartOfWeek(DayOfWeek.Sunday, TimeSpan.Zero));

            RCSchedule schedule = new RCSchedule(DateTime.MinValue, DateTime.MaxValue,
                new RCSchedule.Period(new TimeSpan(1, 8, 0, 0), TimeSpan.FromHours(9)),   // Tuesday 08:00
                new RCSchedule.Period(new TimeSpan(6, 22, 0, 0), TimeSpan.FromHours(4))); // Sunday 22:00, past the week
            List<RCSchedule.Period> tuesday = schedule.GetDayPeriods(DayOfWeek.Tuesday, DayOfWeek.Wednesday, false);
            Assert.Single(tuesday);
            Assert.Equal(TimeSpan.FromHours(8), tuesday[0].StartOffset);
            Assert.Equal(new TimeSpan(7, 2, 0, 0), schedule.GetDayPeriods(DayOfWeek.Sunday)[0].EndOffset);
            Assert.Equal(DayOfWeek.Monday, schedule.GetNextDay(DayOfWeek.Sunday));
            Assert.Throws<ArgumentException>(() => new RCSchedule.Period(TimeSpan.Zero, TimeSpan.FromSeconds(30)));
            Assert.Throws<ArgumentException>(() => new RCDevSchedule(schedule, TimeSpan.FromMinutes(30), "cam1"));
        }

        [Fact]
        public void Recordings_StartFinishAndLoopByTheirTimes()
        {
            DateTime now = DateTime.UtcNow;
            RCDevice cam = new RCDevice("cam1", RCDevConst.Types.Camera, null, "Camera", null, "nvr1", null);
            RCDevRec ongoing = new RCDevRec(now.AddHours(-1), DateTime.MaxValue, cam, "nvr1rec7", "nvr1", null,
                true, false, RCSchedType.SPOT);
            Assert.True(ongoing.HasStarted);
            Assert.False(ongoing.HasFinished);
            Assert.Equal(RCSchedType.Spot, ongoing.ScheduleType);
            Assert.Equal("nvr1rec7", ((IRCClip)ongoing).ClipID);
            RCDragTarget drag = new RCDragTarget(ongoing);
            Assert.Equal("nvr1", drag.ContainerID);
            Assert.Equal("cam1", ((IRCResource)new RCDevPlayback(ongoing, "/nvr/play/1", "p1", null)).ResourceID);

            RCRecClip clip = new RCRecClip(cam, now.AddMinutes(-5), now, "clip1", "job1", "data");
            RCRecTag tag = new RCRecTag(now, now, "user1", "RecGap", new RCRecTagGapInfo(), clip, false);
            Assert.Equal("clip1", tag.Clip.ClipID);
            Assert.IsType<RCRecTagGapInfo>(tag.TagInformation);
            Assert.Equal(clip.StartTimeUtc, tag.Clip.StartUtc);
            Assert.Equal("clip1", new RCRecPlay("p2", clip).Clip.ClipID);

            RCRecJob job = new RCRecJob("cam1", "user data");
            Assert.True(job.IsContinuous && job.NeverEnding);
            job.LoopDuration = TimeSpan.FromHours(2);
            job.LoopLength = 500;
            Assert.True(job.IsLoopedByLength);
            Assert.False(job.IsLoopedByDuration);
            RCRecJob daily = new RCRecJob("cam1", TimeSpan.FromHours(8), TimeSpan.FromHours(17), RCDays.WEEKDAYS, null);
            Assert.Throws<InvalidOperationException>(() => daily.LoopLength = 500);

            RCRecJobQuery query = new RCRecJobQuery();
            Assert.True(query.IncludeContinuousJobs && query.IncludePeriodicJobs);
        }

        [Fact]
        public void Queries_RejectBadPeriodsAndSpotOpenQueries()
        {
            RCAuditQuery audit = new RCAuditQuery();
            Assert.Equal(RCAuditQuery.DefaultPeriod, audit.EndUTC - audit.StartUTC);
            Assert.False(audit.IsAllTimesQuery);
            DateTime t = DateTime.UtcNow;
            Assert.Throws<ArgumentOutOfRangeException>(() => audit.SetPeriod(t, t));
            audit.SetPeriod(DateTime.MinValue, DateTime.MaxValue);
            Assert.True(audit.IsAllEntriesQuery);
            audit.EventType = "";
            Assert.False(audit.IsAllEntriesQuery);

            Assert.True(new RCDeviceQuery().IsAllDeviceQuery);
            Assert.False(new RCDeviceQuery(new string[] { "cam1" }).IsAllDeviceQuery);
        }
    }
}
