namespace JaldeMex.CCTV
{
    /// <summary>
    /// Used for passing device broadcasting status
    /// Not intended for individuals to work with RCBroadStatus directly.  Individuals should utilize 
    /// Device or Recorder Broadcast[s] for availability. 
    /// </summary>
    [System.Serializable]
    public class RCBroadStatus
    {
        /// <summary>
        /// These are plain counters with no range check.
        /// </summary>
        public int BroadcastCount
        {
            get { return m_broadCount; }
            set { m_broadCount = value; }
        }

        public int TotalConnections
        {
            get { return m_connCount; }
            set { m_connCount = value; }
        }

        public RCBroadStatus() { }

        int m_broadCount;
        int m_connCount;
    }
}
