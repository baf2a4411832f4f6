using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Selects recording jobs by kind; by default both continuous and periodic jobs.
    /// </summary>
    [Serializable]
    public class RCRecJobQuery : RCObject
    {
        bool m_includeContinuousJobs = true;
        bool m_includePeriodicJobs = true;

        /// <summary>
        /// Gets or sets if jobs recording all the time are returned
        /// </summary>
        public bool IncludeContinuousJobs
        {
            get { return m_includeContinuousJobs; }
            set { m_includeContinuousJobs = value; }
        }

        /// <summary>
        /// Gets or sets if jobs recording at set days and times are returned
        /// </summary>
        public bool IncludePeriodicJobs
        {
            get { return m_includePeriodicJobs; }
            set { m_includePeriodicJobs = value; }
        }
    }
}
