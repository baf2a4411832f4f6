using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Raises an alarm when events matching its conditions arrive, with an optional schedule, time
    /// limit and dead time.
    /// </summary>
    [Serializable]
    public class RCAlarmFilter : RCParamObject, IRCResource
    {
        Condition[] m_conditions;
        TimeSpan m_timeLimit;
        string m_filterID;
        string m_eventType;
        RCSchedule m_schedule;
        TimeSpan m_deadTime;

        public RCAlarmFilter(Condition[] conditions, RCSchedule schedule, TimeSpan timeLimit, TimeSpan deadTime, string eventType)
        {
            // Requires at least one condition and a non-empty event type; a zero time limit or
            // dead time is allowed.
            ParamNotNullOrEmpty(conditions);
            ParamNotNullOrEmpty(eventType);
            ParamNotNegative(timeLimit);
            ParamNotNegative(deadTime);

            // Condition is a struct, so the clone copies each one and SetFilter changes only these
            // copies, never the caller's array.
            m_conditions = (Condition[])conditions.Clone();
            m_timeLimit = timeLimit;
            m_filterID = GetNewID();
            m_eventType = eventType;
            m_schedule = schedule;
            m_deadTime = deadTime;
            for (int i = 0; i < m_conditions.Length; i++)
            {
                // Writes through the array element so the stored struct keeps its filter
                // reference.
                m_conditions[i].SetFilter(this);
            }
        }

        /// <summary>
        /// Gets the ID associated wit this filter
        /// </summary>
        public string FilterID
        {
            get { return m_filterID; }
        }

        /// <summary>
        /// Gets the list of conditions required to trigger an alarm.
        /// </summary>
        public Condition[] Conditions
        {
            // The returned structs are copies, so callers cannot change the filter's conditions.
            get { return m_conditions.Clone() as Condition[]; }
        }

        /// <summary>
        /// Gets the amount of time after an event notification has been
        /// generated in which additional events are considered part of the
        /// alarm logic. After this point, if all conditions have not been
        /// met, the alarm check fails until the events are again propagated
        /// to the filter.
        /// </summary>
        public TimeSpan TimeLimit
        {
            get { return m_timeLimit; }
        }

        /// <summary>
        /// Gets the amount of time for which the filter will not accept more events
        /// after an alarm has been created.
        /// </summary>
        public TimeSpan DeadTime
        {
            get { return m_deadTime; }
        }

        /// <summary>
        /// Gets how to represent this alarm to a user.
        /// </summary>
        public string EventTypeName
        {
            get { return m_eventType; }
        }

        /// <summary>
        /// True when any condition matches both event type and resource ID with exact,
        /// case-sensitive comparison; counts are not checked. A null evt throws.
        /// </summary>
        public bool HandlesEvent(RCEvent evt)
        {
            foreach (Condition c in m_conditions)
            {
                if (c.EventType == evt.EventType
                    && c.ResourceID == evt.ResourceID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets if this filter has a schedule associated with it or not
        /// </summary>
        public bool HasSchedule
        {
            get { return m_schedule != null; }
        }

        /// <summary>
        /// Gets a reference to the filter's schedule in order
        /// to determine if this filter is in use or not
        /// </summary>
        public RCSchedule Schedule
        {
            get { return m_schedule; }
        }

        #region IRCResource Members

        string IRCResource.ResourceID
        {
            get { return m_filterID; }
        }

        string IRCResource.Name
        {
            get { return m_eventType; }
        }

        /// <summary>
        /// Filters never limit leases.
        /// </summary>
        int IRCResource.MaxLeaseCount
        {
            get { return int.MaxValue; }
        }

        bool IRCResource.RequiresLease
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Being a value type, a Condition obtained from the filter is a copy.
        /// </summary>
        [Serializable]
        public struct Condition
        {
            string m_resourceID;
            string m_eventType;
            int m_minCount;
            int m_maxCount;
            RCAlarmFilter m_filter;

            /// <summary>
            /// Create a new alarm condition with the specified information.
            /// </summary>
            /// <param name="resourceID">Resource to listen for events on</param>
            /// <param name="eventType">Event type to listen for on the resource</param>
            /// <param name="minCount">Minimum number of times the event must fire (>=0)</param>
            /// <param name="maxCount">Maximum number of times the event must fire (>=minCount)</param>
            public Condition(string resourceID, string eventType, int minCount, int maxCount)
            {
                ParamNotNullOrEmpty(resourceID);
                ParamNotNullOrEmpty(eventType);
                // The counts must satisfy 0 <= minCount <= maxCount; equal counts such as 2 and 2
                // are allowed.
                ParamNotNegative(minCount);
                ParamNotNegative(maxCount);
                ParamNotGreaterThan(minCount, maxCount);

                m_resourceID = resourceID;
                m_eventType = eventType;
                m_minCount = minCount;
                m_maxCount = maxCount;
                m_filter = null;
            }
            /// <summary>
            /// Gets the resource ID
            /// </summary>
            public string ResourceID
            {
                get { return m_resourceID; }
            }
            /// <summary>
            /// Gets the event type
            /// </summary>
            public string EventType
            {
                get { return m_eventType; }
            }
            /// <summary>
            /// Gets the minimum number of events to count
            /// </summary>
            public int MinCount
            {
                get { return m_minCount; }
            }
            /// <summary>
            /// Gets the maximum number of events to count
            /// </summary>
            public int MaxCount
            {
                get { return m_maxCount; }
            }
            /// <summary>
            /// Gets the filter that owns this condition
            /// </summary>
            public RCAlarmFilter Filter
            {
                get { return m_filter; }
            }
            /// <summary>
            /// Set the filter
            /// </summary>
            /// <param name="filter"></param>
            internal void SetFilter(RCAlarmFilter filter)
            {
                m_filter = filter;
            }
        }
    }
}
