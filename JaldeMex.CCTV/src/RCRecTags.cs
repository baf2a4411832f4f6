using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.CCTV
{
    /// <summary>
    ///Record Tags are to be used to tag locations in a RecClip. These tags are defined by the recorder.
    /// </summary>
    [Serializable]
    public class RCRecTagDataBase
    {
        /// <summary>
        /// Every tag payload starts at version 1.0, and the event and gap classes inherit this.
        /// </summary>
        private float m_nVersion = 1.0f;
        public float TagVersion
        {
            get { return m_nVersion; }
            set { m_nVersion = value; }
        }		
    }

    [Serializable]
    public class RCRecTagEventInfo : RCRecTagDataBase
    {
        private String m_strEventID;
        private DateTime m_eventTimeUTC;
        private Int64 m_nPreAlarmSize;
        private Int64 m_nPostAlarmSize;
        /// <summary>
        /// The list starts empty rather than null, but the setter stores whatever it is given, null
        /// included.
        /// </summary>
        private List<RCParam> m_eventParams = new List<RCParam>();

        public String EventType
        {
            get { return m_strEventID; }
            set { m_strEventID = value; }
        }

        public DateTime EventTime
        {
            // The event time is stored exactly as given, with no change to its Kind, unlike the
            // gap times below.
            get { return m_eventTimeUTC; }
            set { m_eventTimeUTC = value; }
        }

        public Int64 PreAlarmLength
        {
            get { return m_nPreAlarmSize; }
            set { m_nPreAlarmSize = value; }
        }

        public Int64 PostAlarmLength
        {
            get { return m_nPostAlarmSize; }
            set { m_nPostAlarmSize = value; }
        }

        public List<RCParam> EventParameters
        {
            get { return m_eventParams; }
            set { m_eventParams = value; }
        }
    }

    [Serializable]
    public class RCRecTagGapInfo : RCRecTagDataBase
    {
        DateTime m_gapStartTimeUTC;
        DateTime m_gapEndTimeUTC;

        /// <summary>
        /// Property, get/set the start time of the gap
        /// </summary>
        public DateTime GapStartTime
        {
            get { return m_gapStartTimeUTC; }
            // SpecifyKind only relabels the value as UTC and does not shift the clock. A local
            // time passed in keeps its digits, so convert it before assigning.
            set { m_gapStartTimeUTC = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }

        /// <summary>
        /// Property, get/set the end time of the gap.
        /// </summary>
        public DateTime GapEndTime
        {
            get { return m_gapEndTimeUTC; }
            set { m_gapEndTimeUTC = DateTime.SpecifyKind(value, DateTimeKind.Utc); }
        }
    }
}
