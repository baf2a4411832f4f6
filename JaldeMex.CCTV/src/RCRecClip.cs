using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A clip recorded by the recorder service for a recording job.
    /// </summary>
    [Serializable]
    public sealed class RCRecClip : RCObject, IRCClip
    {
        RCDevice m_device;
        DateTime m_startTimeUtc;
        DateTime m_endTimeUtc;
        string m_clipID;
        string m_jobID;
        string m_userData;

        /// <summary>
        /// Creates a clip description.
        /// </summary>
        /// <param name="device">Device recorded</param>
        /// <param name="startTimeUtc">Start of the clip</param>
        /// <param name="endTimeUtc">End of the clip</param>
        /// <param name="clipID">Clip ID</param>
        /// <param name="jobID">ID of the job that recorded it</param>
        /// <param name="userData">User data of that job</param>
        public RCRecClip(RCDevice device, DateTime startTimeUtc, DateTime endTimeUtc, string clipID, string jobID, string userData)
        {
            ParamNotNull(device);
            ParamNotNullOrEmpty(clipID);

            m_device = device;
            m_startTimeUtc = startTimeUtc;
            m_endTimeUtc = endTimeUtc;
            m_clipID = clipID;
            m_jobID = jobID;
            m_userData = userData;
        }

        public string ClipID
        {
            get { return m_clipID; }
        }

        /// <summary>
        /// Gets the device recorded
        /// </summary>
        public RCDevice Device
        {
            get { return m_device; }
        }

        public DateTime StartTimeUtc
        {
            get { return m_startTimeUtc; }
        }

        public DateTime EndTimeUtc
        {
            get { return m_endTimeUtc; }
        }

        /// <summary>
        /// Gets the ID of the job that recorded the clip
        /// </summary>
        public string JobID
        {
            get { return m_jobID; }
        }

        public string UserData
        {
            get { return m_userData; }
        }

        #region IRCClip Members

        DateTime IRCClip.StartUtc
        {
            get { return m_startTimeUtc; }
        }

        DateTime IRCClip.EndUtc
        {
            get { return m_endTimeUtc; }
        }

        #endregion
    }
}
