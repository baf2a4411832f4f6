using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A recording held by a device's record library (a DVR, an NVR or a recorder), with the
    /// device recorded and the schedule that made it.
    /// </summary>
    [Serializable]
    public sealed class RCDevRec : RCObject, IRCClip
    {
        DateTime m_startUtc;
        DateTime m_endUtc;
        RCDevice m_device;
        string m_recID;
        string m_recorderID;
        string m_scheduleID;
        bool m_isExportable;
        bool m_canBeDeleted;
        RCSchedType m_scheduleType;

        /// <summary>
        /// Creates a recording description.
        /// </summary>
        /// <param name="startUtc">Start of the recording</param>
        /// <param name="endUtc">End of the recording, DateTime.MaxValue while it goes on</param>
        /// <param name="device">Device recorded</param>
        /// <param name="recID">Recording ID</param>
        /// <param name="recorderID">ID of the device holding the recording</param>
        /// <param name="scheduleID">ID of the schedule that made it, may be null</param>
        /// <param name="isExportable">Whether the recording can be exported</param>
        /// <param name="canBeDeleted">Whether the recording can be deleted</param>
        /// <param name="scheduleType">Kind of schedule that made it</param>
        public RCDevRec(DateTime startUtc, DateTime endUtc, RCDevice device, string recID, string recorderID,
            string scheduleID, bool isExportable, bool canBeDeleted, RCSchedType scheduleType)
        {
            ParamNotNull(device);
            ParamNotNullOrEmpty(recID);

            m_startUtc = startUtc;
            m_endUtc = endUtc;
            m_device = device;
            m_recID = recID;
            m_recorderID = recorderID;
            m_scheduleID = scheduleID;
            m_isExportable = isExportable;
            m_canBeDeleted = canBeDeleted;
            m_scheduleType = scheduleType;
        }

        public DateTime StartUtc
        {
            get { return m_startUtc; }
        }

        public DateTime EndUtc
        {
            get { return m_endUtc; }
        }

        /// <summary>
        /// Gets the device recorded
        /// </summary>
        public RCDevice Device
        {
            get { return m_device; }
        }

        public string RecID
        {
            get { return m_recID; }
        }

        /// <summary>
        /// Gets the ID of the device holding the recording
        /// </summary>
        public string RecorderID
        {
            get { return m_recorderID; }
        }

        public string ScheduleID
        {
            get { return m_scheduleID; }
        }

        public RCSchedType ScheduleType
        {
            get { return m_scheduleType; }
        }

        public bool IsExportable
        {
            get { return m_isExportable; }
        }

        public bool CanBeDeleted
        {
            get { return m_canBeDeleted; }
        }

        /// <summary>
        /// Has the recording started yet? As RCRecJob, against the clock now.
        /// </summary>
        public bool HasStarted
        {
            get { return m_startUtc <= DateTime.UtcNow; }
        }

        /// <summary>
        /// Has the recording finished? An end of DateTime.MaxValue never finishes.
        /// </summary>
        public bool HasFinished
        {
            get { return m_endUtc <= DateTime.UtcNow; }
        }

        #region IRCClip Members

        string IRCClip.ClipID
        {
            get { return m_recID; }
        }

        #endregion
    }
}
