using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Load of the recorder service: recording and playback sessions, and free disk space.
    /// </summary>
    [Serializable]
    public sealed class RCRecStatus : RCObject
    {
        int m_maxRecordings;
        int m_activeRecordings;
        int m_maxPlaybacks;
        int m_activePlaybacks;
        long m_freeDiskBytes;

        public RCRecStatus(int maxRecordings, int activeRecordings, int maxPlaybacks, int activePlaybacks, long freeDiskBytes)
        {
            m_maxRecordings = maxRecordings;
            m_activeRecordings = activeRecordings;
            m_maxPlaybacks = maxPlaybacks;
            m_activePlaybacks = activePlaybacks;
            m_freeDiskBytes = freeDiskBytes;
        }

        public int MaxRecordings
        {
            get { return m_maxRecordings; }
        }

        public int ActiveRecordings
        {
            get { return m_activeRecordings; }
        }

        public int MaxPlaybacks
        {
            get { return m_maxPlaybacks; }
        }

        public int ActivePlaybacks
        {
            get { return m_activePlaybacks; }
        }

        public long FreeDiskBytes
        {
            get { return m_freeDiskBytes; }
        }
    }
}
