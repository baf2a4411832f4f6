using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Used for passing device schedule information when scheduler is called
    /// Not intended for individuals to work with RCDevScheduleInfo directly.  Individuals should utilize 
    /// Recording Scheduler, RCDev.Schedule[s], and Job for availability. 
    /// </summary>
    [Serializable]
    public class RCDevScheduleInfo : RCObject
    {
        /// <summary>
        /// standard constructor
        /// </summary>
        public RCDevScheduleInfo(string scheduleID, string recorderID, RCDevSchedule schedule, bool canStop)
        {
            // Both IDs must be non-empty. A null or empty value throws before any field is set.
            ParamNotNullOrEmpty(scheduleID);
            ParamNotNullOrEmpty(recorderID);
            ParamNotNull(scheduleID);

            m_scheduleID = scheduleID;
            m_recorderID = recorderID;
            // The schedule is stored as given and exposed through Schedule.
            m_schedule = schedule;
            // The canStop argument is what CanBeDeleted reports.
            m_canDelete = canStop;
        }

        /// <summary>
        /// ScheduleID - string
        /// Read the ScheduleID instance property
        /// </summary>
        private string m_scheduleID;
        public string ScheduleID
        {
            get { return m_scheduleID; }
        }

        /// <summary>
        /// Schedule - RCDevSchedule
        /// Read the Schedule instance property - contained RCDevSchedule object
        /// </summary>
        private RCDevSchedule m_schedule;
        public RCDevSchedule Schedule
        {
            get { return m_schedule; }
        }

        /// <summary>
        /// CanBeDeleted - boolean
        /// Read the CanBeDeleted instance property
        /// </summary>
        private bool m_canDelete;
        public bool CanBeDeleted
        {
            get { return m_canDelete; }
        }

        /// <summary>
        /// RecorderID - string
        /// Read the RecorderID instance property
        /// </summary>
        private string m_recorderID;
        public string RecorderID
        {
            get { return m_recorderID; }
        }
    }
}
