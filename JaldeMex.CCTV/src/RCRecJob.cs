using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A recording job intending to guide a recorder that can be turned on or off
    /// and adjusted on demand.
    /// </summary>
    [Serializable]
    public sealed class RCRecJob : RCObject
    {
        [RCLocalizable(false)]
        public const string UnknownJobID = "Unknown";

        /// <summary>
        /// Create a never ending recording for this device
        /// </summary>
        /// <param name="deviceID">Device to schedule a recording for</param>
        /// <param name="userData">Anything you want associated with the job</param>
        public RCRecJob(string deviceID, string userData)
            : this(GetNewID(), deviceID, MinTimeOfDay, MaxTimeOfDay, RCDays.EVERYDAY, DateTime.MinValue, DateTime.MaxValue, userData) { }

        /// <summary>
        /// Create a recording job that has a defined daily start/stop time
        /// </summary>
        /// <param name="deviceID">Device to schedule a recording for</param>
        /// <param name="startTimeUtc">Start time for this recording</param>
        /// <param name="endTimeUtc">End time for this recording</param>
        /// <param name="userData">Anything you want associated with the job</param>
        public RCRecJob(string deviceID, DateTime startTimeUtc, DateTime endTimeUtc, string userData)
            : this(GetNewID(), deviceID, MinTimeOfDay, MaxTimeOfDay, RCDays.EVERYDAY, startTimeUtc, endTimeUtc, userData) { }

        /// <summary>
        /// Create a recording job that can be quite specialized in terms of the period where
        /// the job is active, as well as the time of day it is active for.
        /// </summary>
        /// <param name="deviceID">Device to schedule a recording for</param>
        /// <param name="dailyStartTime">Daily start time for the recording</param>
        /// <param name="dailyEndTime">Daily end time for the recording</param>
        /// <param name="activeDays">Days the recording should run</param>
        /// <param name="userData">Anything you want associated with the job</param>
        public RCRecJob(string deviceID, TimeSpan dailyStartTime, TimeSpan dailyEndTime, RCDays activeDays, string userData)
            : this(GetNewID(), deviceID, dailyStartTime, dailyEndTime, activeDays, DateTime.MinValue, DateTime.MaxValue, userData) { }

        /// <summary>
        /// Create a recording job which provides a daily start/stop time for a job to be
        /// active but also with a given start/stop period as well
        /// </summary>
        /// <param name="deviceID">Device to schedule a recording for</param>
        /// <param name="dailyStartTime">Daily start time for the recording</param>
        /// <param name="dailyEndTime">Daily end time for the recording</param>
        /// <param name="activeDays">Active days for the recording</param>
        /// <param name="startTimeUtc">Start of job period</param>
        /// <param name="endTimeUtc">End of job period</param>
        /// <param name="userData">Anything you want associated with the job</param>
        public RCRecJob(string deviceID, TimeSpan dailyStartTime, TimeSpan dailyEndTime, RCDays activeDays, DateTime startTimeUtc, DateTime endTimeUtc, string userData)
            : this(GetNewID(), deviceID, dailyStartTime, dailyEndTime, activeDays, startTimeUtc, endTimeUtc, userData) { }

        /// <summary>
        /// Create a recording job that can be quite specialized in terms of the period where
        /// the job is active, as well as the time of day it is active for.
        /// </summary>
        /// <param name="jobID">ID for the job you are requesting</param>
        /// <param name="deviceID">Device to schedule a recording for</param>
        /// <param name="dailyStartTime">Daily start time for the recording</param>
        /// <param name="dailyEndTime">Daily end time for the recording</param>
        /// <param name="activeDays">Days the recording should run</param>
        /// <param name="startTimeUtc">Job start time for this recording</param>
        /// <param name="endTimeUtc">Job end time for this recording</param>
        /// <param name="userData">Anything you want associated with the job</param>
        public RCRecJob(string jobID, string deviceID, TimeSpan dailyStartTime, TimeSpan dailyEndTime, RCDays activeDays, DateTime startTimeUtc, DateTime endTimeUtc, string userData)
        {
            // Every public constructor chains into this one. All checks run before any field is
            // assigned.
            ParamNotNullOrEmpty(jobID);
            ParamNotNullOrEmpty(deviceID);
            ValidTimeOfDay(dailyStartTime);
            ValidTimeOfDay(dailyEndTime);
            // The job period must have a strictly earlier start, and equal times are rejected. The
            // daily times are each checked only by ValidTimeOfDay.
            if (startTimeUtc >= endTimeUtc)
            {
                LOG.ERROR(true, "Start time must be less than end time");
                throw new ArgumentException("Start time must be less than end time");
            }

            m_jobID = jobID;
            m_deviceID = deviceID;
            m_dailyEndTime = dailyEndTime;
            m_dailyStartTime = dailyStartTime;
            m_activeDays = activeDays;
            m_startTimeUtc = startTimeUtc;
            m_endTimeUtc = endTimeUtc;
            m_userData = userData;
        }

        /// <summary>
        /// Field initializers run before the constructor body, which then overwrites every field
        /// here except the loop limits, RecorderID and Persistent.
        /// </summary>
        private string m_jobID = GetNewID();
        private TimeSpan m_dailyStartTime = MinTimeOfDay;
        private TimeSpan m_dailyEndTime = MaxTimeOfDay;
        private RCDays m_activeDays = RCDays.EVERYDAY;
        private DateTime m_startTimeUtc = DateTime.MinValue;
        private DateTime m_endTimeUtc = DateTime.MaxValue;
        /// <summary>
        /// TimeSpan.MaxValue and double.PositiveInfinity mean "no loop". IsLoopedByDuration and
        /// IsLoopedByLength test against exactly these values, and the setters refuse to accept
        /// them.
        /// </summary>
        private TimeSpan m_loopTime = TimeSpan.MaxValue;
        private double m_loopMB = double.PositiveInfinity;
        private string m_deviceID;
        private string m_recorderID;

        /// <summary>
        /// ID for this job; looked for when specifying jobs to delete
        /// </summary>
        public string JobID
        {
            get { return m_jobID; }
        }

        /// <summary>
        /// Daily start time for this job
        /// </summary>
        public TimeSpan DailyStartTime
        {
            get { return m_dailyStartTime; }
        }

        /// <summary>
        /// Daily end time for this job
        /// </summary>
        public TimeSpan DailyEndTime
        {
            get { return m_dailyEndTime; }
        }

        /// <summary>
        /// The active days for this job
        /// </summary>
        public RCDays ActiveDays
        {
            get { return m_activeDays; }
        }

        /// <summary>
        /// Start time for this job recording (UTC)
        /// </summary>
        public DateTime StartTimeUtc
        {
            get { return m_startTimeUtc; }
        }

        /// <summary>
        /// End time for this job recording
        /// </summary>
        public DateTime EndTimeUtc
        {
            get { return m_endTimeUtc; }
        }

        /// <summary>
        /// Device for which to schedule recordings
        /// </summary>
        public string DeviceID
        {
            get { return m_deviceID; }
        }

        /// <summary>
        /// Recorder will be scheduled by device, unless specified. non-empty refers 
        /// to RCDevRec.
        /// </summary>
        public string RecorderID
        {
            get { return m_recorderID; }
            set { m_recorderID = value; }
        }

        /// <summary>
        /// Is this job a continuous recording
        /// </summary>
        public bool IsContinuous
        {
            // The comparison is exact equality with EVERYDAY, MinTimeOfDay and MaxTimeOfDay. A
            // daily window that differs from those constants by any amount is not continuous, so
            // loop limits cannot be set on it.
            get { return m_activeDays == RCDays.EVERYDAY && m_dailyStartTime == MinTimeOfDay && m_dailyEndTime == MaxTimeOfDay; }
        }

        /// <summary>
        /// Should we record at this job's start time for forever until stopped
        /// </summary>
        public bool NeverEnding
        {
            // This depends only on the end of the job period, not on the daily times, so a
            // continuous job can still have an end and a daily job can be never ending.
            get { return IsMaxDateTime(m_endTimeUtc); }
        }

        /// <summary>
        /// Has this job started executing yet?
        /// </summary>
        public bool HasStarted
        {
            // HasStarted and HasFinished read the clock on each access and compare against UtcNow,
            // so the stored times must be UTC. An end of DateTime.MaxValue never finishes.
            get { return m_startTimeUtc <= DateTime.UtcNow; }
        }

        /// <summary>
        /// Is this job finished executing?
        /// </summary>
        public bool HasFinished
        {
            get { return m_endTimeUtc <= DateTime.UtcNow; }
        }

        private string m_userData;

        /// <summary>
        /// Any user specified data can be attached to this job request using this
        /// string
        /// </summary>
        public string UserData
        {
            get { return m_userData; }
        }

        private bool m_persistent;

        /// <summary>
        /// Indicate if this job is being managed by the server or just a temporary 
        /// persistence
        /// </summary>
        public bool Persistent
        {
            get { return m_persistent; }
            set { m_persistent = value; }
        }

        /// <summary>
        /// Returns true if the LoopLength is something other than the default.
        /// See: LoopDuration property and IsLoopedByDuration
        /// For this to work, the Rec Job must be not hanve infinite length
        /// </summary>
        public bool IsLoopedByLength
        {
            get { return LoopLength != double.PositiveInfinity; }
        }

        /// <summary>
        /// Returns true if the LoopDuration is something other than the default.
        /// See: LoopLength property and IsLoopedByLength
        /// For this to work, the rec Job must not have infinite length.
        /// </summary>
        public bool IsLoopedByDuration
        {
            get { return LoopDuration != TimeSpan.MaxValue; }
        }

        /// <summary>
        /// Set the length of recording before starting at the beginning of the recording again
        /// This only makes sense if the recording is continuous (i.e. the days/times are the max values),
        /// if it is continuous, this will be the maximum size of the recording, at which point it will
        /// delete the recording clips at the beginning to start at the beginning since space is only finite
        /// This only has an affect if this job is scheduled with the server.
        /// For this to work, the rec Job must not have infinite length.
        /// </summary>
        public double LoopLength
        {
            get { return m_loopMB; }
            set
            {
                // A loop limit can be set only on a continuous job, so set the daily times and
                // days before the limit.
                if (!IsContinuous)
                {
                    throw new InvalidOperationException("Can only set the loop size for a continuous recording");
                }
                // The size must be positive. Infinity is the "no loop" marker and cannot be set
                // directly.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (value == double.PositiveInfinity)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                m_loopMB = value;
                // Size and duration exclude each other, and the last one set wins. For example,
                // setting LoopDuration to 2 hours and then LoopLength to 500 leaves
                // IsLoopedByLength true and IsLoopedByDuration false.
                m_loopTime = TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Set the length of recording before starting at the beginning of the recording again
        /// This only makes sense if the recording is continuous (i.e. the days/times are the max values),
        /// if it is continuous, this will be the maximum length of the recording, at which point it will
        /// delete the recording clips at the beginning to start at the beginning since space is only finite
        /// This only has an affect if the job of this recorder is scheduled with the server.
        /// </summary>
        public TimeSpan LoopDuration
        {
            get { return m_loopTime; }
            set
            {
                if (!IsContinuous)
                {
                    throw new InvalidOperationException("Can only set the loop time for a continuous recording");
                }
                // Zero and negative durations are rejected. MaxValue is the "no loop" marker and
                // cannot be set directly.
                if (value <= TimeSpan.Zero)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (value == TimeSpan.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                m_loopTime = value;
                // Setting a duration clears any size limit, mirroring the LoopLength setter.
                m_loopMB = double.PositiveInfinity;
            }
        }
    }
}
