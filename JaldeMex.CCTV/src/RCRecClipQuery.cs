/*
 * Describes a query over recording clips: by job, by a set of devices, or over all clips. It also
 * holds a UTC period and four flags that select active or finished and playing or non-playing
 * clips. The constructor used fixes the kind of query, and nothing later changes the job or device
 * IDs, so exactly one of the three Is…Query properties is true for any instance. The period
 * defaults to DateTime.MinValue through DateTime.MaxValue, and all four flags start as true. Clone
 * copies every field and gives the copy its own device array.
 */
using System;

namespace JaldeMex.CCTV
{
    [Serializable]
    public sealed class RCRecClipQuery : RCObject,ICloneable
    {

        private string m_jobID;
        private string[] m_deviceIDs;
        private DateTime m_queryStartUtc = DateTime.MinValue;
        private DateTime m_queryEndUtc = DateTime.MaxValue;

        private bool m_activeClips = true;
        private bool m_finishedClips = true;
        private bool m_playingClips = true;
        private bool m_nonPlayingClips = true;

        public RCRecClipQuery()
        {
            m_jobID = null;
            m_deviceIDs = null;
        }

        public RCRecClipQuery(string jobID)
        {
            if(jobID == null || jobID == String.Empty)
            {
                // An empty job ID is rejected as well; both cases throw ArgumentNullException.
                throw new ArgumentNullException("jobID");
            }
            m_jobID = jobID;
            m_deviceIDs = null;
        }

        public RCRecClipQuery(string[] deviceIDs)
        {
            RCObject.ParamNotNullOrEmpty(deviceIDs);

            // The array is copied, so later changes to the caller's array do not alter the query.
            m_deviceIDs = deviceIDs.Clone() as string[];
            m_jobID = null;
        }

        public bool IsAllClipQuery
        {
            get
            {
                // The three kind checks can't overlap. For example, job "J1" with no devices is
                // job-based only, and no job with two devices is device-based only. A job combined
                // with devices can't be built by these constructors.
                return m_jobID == null && (m_deviceIDs == null || m_deviceIDs.Length == 0);
            }
        }

        public bool IsJobBasedQuery
        {
            get
            {
                return m_jobID != null && (m_deviceIDs == null || m_deviceIDs.Length == 0);
            }
        }

        public bool IsDeviceBasedQuery
        {
            get
            {
                return m_jobID == null && (m_deviceIDs != null && m_deviceIDs.Length > 0);
            }
        }

        public String JobID
        {
            get
            {
                return m_jobID;
            }
        }

        public String[] DeviceIDs
        {
            get
            {
                if (m_deviceIDs == null)
                {
                    return null;
                }
                return m_deviceIDs.Clone() as string[];
            }
        }

        public DateTime StartUTC
        {
            get
            {
                return m_queryStartUtc;
            }
        }

        public DateTime EndUTC
        {
            get
            {
                return m_queryEndUtc;
            }
        }

        public void SetPeriod(DateTime startUtc, DateTime endUtc)
        {
            // The check is strict, so equal start and end times are rejected and a period lasts at
            // least one tick.
            if (startUtc >= endUtc)
            {
                LOG.ERROR(true, "startUtc must be less than endUtc");
                throw new ArgumentOutOfRangeException("startUtc", "Start must be less than end time");

            }
            // The fields are assigned only after the check, so a failed call keeps the previous
            // period.
            this.m_queryEndUtc = endUtc;
            this.m_queryStartUtc = startUtc;
        }

        /// <summary>
        /// Finished and active clips form one pair of filters, and playing and non-playing clips
        /// form the other. Each pair defaults to including both sides.
        /// </summary>
        public bool IncludeFinishedClips
        {
            get
            {
                return m_finishedClips;
            }
            set
            {
                m_finishedClips = value;
            }
        }

        public bool IncludeActiveClips
        {
            get
            {
                return m_activeClips;
            }
            set
            {
                m_activeClips = value;
            }
        }

        public bool IncludeNonPlayingClips
        {
            get
            {
                return m_nonPlayingClips;
            }
            set
            {
                m_nonPlayingClips = value;
            }
        }

        public bool IncludePlayingClips
        {
            get
            {
                return m_playingClips;
            }
            set
            {
                m_playingClips = value;
            }
        }
        

        public object Clone()
        {
            // The parameterless constructor sets a null job and null devices, and the lines below
            // overwrite every field.
            RCRecClipQuery cl = new RCRecClipQuery();
            cl.m_activeClips = this.m_activeClips;
            cl.m_finishedClips = this.m_finishedClips;
            cl.m_jobID = this.m_jobID;
            cl.m_playingClips = this.m_playingClips;
            cl.m_queryEndUtc = this.m_queryEndUtc;
            cl.m_queryStartUtc = this.m_queryStartUtc;
            cl.m_nonPlayingClips = this.m_nonPlayingClips;
            if(this.m_deviceIDs != null)
            {
                // The device array is copied so the clone and the original never share it.
                cl.m_deviceIDs = this.m_deviceIDs.Clone() as string[];
            }
            else
            {
                cl.m_deviceIDs = null;
            }
            return cl;
        }
    }
}
