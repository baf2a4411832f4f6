/*
 * Three input elements for the RCLogic evaluation tree, each reporting a boolean state and
 * serialising to an RCLogicNode of its own type. RCLogicElement turns matching device events into
 * FireLogic calls. RCLogicTimedElement does the same, then schedules a timeout on the shared
 * RCLogic.Scheduler that fires false unless another matching event restarts it.
 * RCLogicScheduleElement ignores events and derives its state from a weekly set of periods,
 * keeping one wake-up scheduled at the next boundary and re-arming it each time it fires. The
 * timed and schedule elements share the m_schedArgs slot, which holds the only pending scheduler
 * entry their callbacks accept.
 */
using System;

using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Scheduler;


namespace JaldeMex.CCTV
{
    /// <summary>
    /// RCLogicElement evaluates to its current state.  The state can be modified with SignalEvent().
    /// </summary>
    public class RCLogicElement : RCLogic
    {
        private string m_device;
        private string m_event;

        public RCLogicElement(string deviceID, string eventType)
        {
            m_device = deviceID;
            m_event = eventType;
        }

        public override RCLogicNode PrivSerialise()
        {
            return new RCLogicNode(RCLogicType.STATEINPUT, m_device, m_event);
        }

        public override void SignalEvent(RCEvent evt)
        {
            // Both tests are substring matches: the event type must contain this element's event
            // name, and the stored device string must contain the event's resource ID.
            if (evt.EventType.Contains(m_event) && m_device.Contains(evt.ResourceID))
            {
                // An event with no state parameter counts as true.
                bool state = true;
                if (evt["PelviVel.Devices.Param.EventState.Bool"] != null)
                {
                    state = evt["PelviVel.Devices.Param.EventState.Bool"].AsBoolean;
                }

                this.FireLogic(state, new RCEvent[] { evt });
            }
        }

        public string DeviceID { get { return m_device; } set { m_device = value; } }
        public string Event { get { return m_event; } }

        public override bool State
        {
            get
            {
                return m_state;
            }
        }

        public override void Dispose()
        {}
    }

    /// <summary>
    /// RCLogicTimedElement evaluates to its current state.  The state can be modified with SignalEvent().
    /// The state of the element times out (latches) after a specified amount of time
    /// </summary>
    public class RCLogicTimedElement : RCLogicElement
    {
        protected RCScheduleArgs m_schedArgs;

        /// <summary>
        /// Default latch of five seconds; TimeSpan.Zero turns latching off, so the state stays as
        /// last signalled.
        /// </summary>
        TimeSpan m_latchTime = TimeSpan.FromMilliseconds(5000);

        public RCLogicTimedElement(string deviceID, string eventType) : base (deviceID, eventType)
        {
        }

        public RCLogicTimedElement(string deviceID, string eventType, TimeSpan latchTime)
            : base(deviceID, eventType)
        {
            m_latchTime = latchTime;
        }

        public override RCLogicNode PrivSerialise()
        {
            return new RCLogicNode(RCLogicType.TIMEDINPUT, DeviceID, Event, m_latchTime);
        }

        public override void SignalEvent(RCEvent evt)
        {
            if (evt.EventType.Contains(Event) && DeviceID.Contains(evt.ResourceID))
            {
                bool state = true;
                if (evt["PelviVel.Devices.Param.EventState.Bool"] != null)
                {
                    state = evt["PelviVel.Devices.Param.EventState.Bool"].AsBoolean;
                }

                this.FireLogic(state, new RCEvent[] { evt });

                // The pending timeout is cancelled before a new one is scheduled, so each matching
                // event restarts the latch window rather than adding a second timeout. A
                // scheduling failure is only logged, and the state already fired stays in place.
                if (m_latchTime != TimeSpan.Zero)
                {
                    try
                    {
                        if (m_schedArgs != null)
                        {
                            RCLogic.Scheduler.Cancel(m_schedArgs);
                            m_schedArgs = null;
                        }

                        m_schedArgs = RCLogic.Scheduler.Schedule(m_latchTime, OnLatchTimeout, new RCEvent[] { evt });
                    }
                    catch (Exception e)
                    {
                        LOG.ERROR(false, "Failed to Schedule a RCLogic latch timeout! {0}", e);
                    }
                }
            }
        }

        private void OnLatchTimeout(RCScheduleArgs args)
        {
            // Ignores a callback whose entry was replaced or cancelled, so only the latest event's
            // timeout can reset the state, firing false with the event that started that window.
            if (m_schedArgs != args) return;
            m_schedArgs = null;

            FireLogic(false, (RCEvent[])args.State);
        }

        public override void Dispose()
        {
            // Cancels a pending latch so no callback fires after disposal.
            if (m_schedArgs != null)
            {
                RCLogic.Scheduler.Cancel(m_schedArgs);
                m_schedArgs = null;
            }
        }
    }

    /// <summary>
    /// RCLogicScheduleElement evaluates to its current state.  The state cannot be modified.
    /// The state of the element changes at the predetermined schedule.
    /// </summary>
    public class RCLogicScheduleElement : RCLogicTimedElement
    {
        private RCSchedule m_schedule;

        /// <summary>
        /// Device and event strings are empty because this element ignores events.
        /// </summary>
        public RCLogicScheduleElement(RCSchedule schedule)
            : base(string.Empty, string.Empty)
        {
            this.Schedule = schedule;
        }

        public RCSchedule Schedule
        {
            get { return m_schedule; }
            set 
            {
                m_schedule = value;
                // Setting a schedule computes the current state and arms the wake-up for the next
                // boundary in one step.
                m_state = StartTimer();
            }
        }

        public override RCLogicNode PrivSerialise()
        {
            return new RCLogicNode(RCLogicType.SCHEDULE, m_schedule);
        }

        public override void SignalEvent(RCEvent evt)
        {
        }

        public override bool State
        {
            get
            {
                // Computed from the clock on each read rather than taken from m_state.
                return this.NowInAPeriod();
            }
        }

        private bool NowInAPeriod()
        {
            RCSchedule.Period[] periods = m_schedule.Periods;
            TimeSpan offset = RCSchedule.GetOffsetFromStartOfWeek(DateTime.UtcNow.DayOfWeek, DateTime.UtcNow.TimeOfDay);

            // Periods are walked in order, and the first one starting after now ends the search,
            // so this relies on periods sorted by start offset. For example, with one period from
            // 8 h to 17 h into the week and now at 10 h, true is returned; at 20 h the loop
            // finishes and false is returned.
            for (int i = 0; i < periods.Length; i++)
            {
                if (periods[i].StartOffset > offset)
                {
                    return false;
                }
                if (periods[i].StartOffset < offset && periods[i].EndOffset > offset)
                {
                    return true;
                }
            }

            return false;
        }

        private bool StartTimer()
        {
            // Without periods no wake-up is scheduled and the state is false.
            if (!m_schedule.IsPeriodic)
            {
                LOG.WARN(true, "StartTimer called with no time Periods");
                return false;
            }

            RCSchedule.Period[] periods = m_schedule.Periods;
            TimeSpan offset = RCSchedule.GetOffsetFromStartOfWeek(DateTime.UtcNow.DayOfWeek, DateTime.UtcNow.TimeOfDay);
            DateTime weekStart = DateTime.UtcNow - offset;

            // DateTime.MinValue marks that no boundary was found later this week.
            DateTime change = DateTime.MinValue;
            bool state = false;

            for (int i = 0; i < periods.Length; i++)
            {
                // Before the next period the wake-up is its start and the state is false; inside a
                // period the wake-up is its end and the state is true.
                if (periods[i].StartOffset > offset)
                {
                    change = weekStart + periods[i].StartOffset;
                    state = false;
                    break;
                }
                if (periods[i].StartOffset < offset && periods[i].EndOffset > offset)
                {
                    change = weekStart + periods[i].EndOffset;
                    state = true;
                    break;
                }
            }

            if (RCObject.IsMinDateTime(change))
            {
                // Past the last period, the next change is the first period's start one week on;
                // at 20 h with a single 8 h to 17 h period, the wake-up is weekStart plus 7 days 8
                // h.
                change = weekStart + periods[0].StartOffset + TimeSpan.FromDays(7.0);
                state = false;
            }

            try
            {
                if (m_schedArgs != null)
                {
                    RCLogic.Scheduler.Cancel(m_schedArgs);
                    m_schedArgs = null;
                }
                m_schedArgs = RCLogic.Scheduler.Schedule(change, OnWakeupTimeout, null);
                LOG.DEBUG(false, "logic schedule next changing at {0}", change.ToLongTimeString());
            }
            catch (Exception e)
            {
                LOG.ERROR(false, "Failed to Schedule a RCLogicScheduleElement Wakeup timeout! {0}", e);
                // When scheduling fails the state is reported as false and no further wake-up is
                // armed.
                return false;
            }

            return state;
        }

        private void OnWakeupTimeout(RCScheduleArgs args)
        {
            if (m_schedArgs != args) return;
            m_schedArgs = null;

            // Re-arming before firing keeps the chain of wake-ups going; the fired state carries
            // no triggering events.
            bool state = StartTimer();
            FireLogic(state, new RCEvent[] { });
        }
    }

}
