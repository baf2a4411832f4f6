using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A query for record or play tags within a recording or all recordings for a period
    /// </summary>
    [Serializable]
    public class RCRecTagQuery : RCObject
    {
        #region Private data

        /// <summary>
        /// ID of the recording we want the tags for
        /// parameter null/empty to get tags from all recordings
        /// </summary>
        private string m_recID;

        /// <summary>
        /// Start time of the query in UTC
        /// parameter MinValue to get tags from beginning of recording
        /// </summary>
        private DateTime m_startUtc = DateTime.MinValue;

        /// <summary>
        /// End time of the query in UTC
        /// parameter MaxValue to get tags until the end of the recording
        /// </summary>
        private DateTime m_endUtc = DateTime.MaxValue;

        /// <summary>
        /// Type of tags to query
        /// </summary>
        private string m_tagType;

        /// <summary>
        /// Play tags
        /// </summary>
        private bool m_playTags;

        /// <summary>
        /// Record tags
        /// </summary>
        private bool m_recTags;

        /// <summary>
        /// Use the tag's creation time for the time range
        /// Otherwise use the tag's occurrence time for the time range
        /// </summary>
        private bool m_creation;

        /// <summary>
        /// Array of recorders to include in the query; empty or null = all recorders
        /// </summary>
        private string[] m_recorderIDs;
        #endregion

        /// <summary>
        /// Empty constructor
        /// </summary>
        public RCRecTagQuery()
            : this(null, null, DateTime.MinValue, DateTime.MaxValue, true, true, false) { }

        /// <summary>
        /// C'tor.
        /// Create the most specific tag query possible. Will find tags of the given type during a given period in a recording
        /// </summary>
        /// <param name="recID">Recording to query in</param>
        /// <param name="tagType">Tag type to look for</param>
        /// <param name="startUtc">Start of time interval</param>
        /// <param name="endUtc">End of time interval</param>
        /// <param name="playTags">If true, want play tags</param>
        /// <param name="recTags">If true, want rec tags</param>
        /// <param name="creation">If true, use the tag creation time; else use the tag occurrence time</param>
        public RCRecTagQuery(string recID, string tagType, DateTime startUtc, DateTime endUtc, bool playTags, bool recTags, bool creation)
        {
            // The PlayTags and RecTags setters enforce the same rule, so both flags are never
            // false at the same time.
            if (!playTags && !recTags)
            {
                LOG.ERROR(true, "Must query for one or both of record tags or play tags");
                throw new ArgumentException("Must query for one or both of record tags or play tags");
            }
            // The start must be strictly earlier than the end, and equal times are rejected.
            // DateTime.MinValue and DateTime.MaxValue stand for an open start and an open end.
            if (startUtc >= endUtc)
            {
                LOG.ERROR(true, "Start time must be less than end time");
                throw new ArgumentOutOfRangeException("startUtc", "Start time must be less than end time");
            }
            // Fields are assigned only after both checks pass.
            m_recID = recID;
            m_tagType = tagType;
            m_startUtc = startUtc;
            m_endUtc = endUtc;
            m_recTags = recTags;
            m_playTags = playTags;
            m_creation = creation;
        }

        /// <summary>
        /// Set/get id of rec to query in; null or empty = all recordings
        /// </summary>
        public string RecID
        {
            get { return m_recID; }
            set { m_recID = value; }
        }

        /// <summary>
        /// True if this is a query of all recorders
        /// If one or more recorder addresses specified, then false
        /// </summary>
        public bool IsAllRecorderQuery
        {
            // A null array and an empty array both mean every recorder.
            get { return (null == m_recorderIDs || 0 == m_recorderIDs.Length); }
        }

        /// <summary>
        /// Which recorders to search, if set; else search all recorders
        /// </summary>
        public string[] RecorderIDs
        {
            // A copy is returned, so changing the returned array does not change the query.
            get { return (null == m_recorderIDs ? null : m_recorderIDs.Clone() as string[]); }
            set
            {
                // Recorders can be chosen only while no single recording is named. Once RecID is
                // non-empty this setter throws, even for null.
                if (this.SingleClip)
                    throw new InvalidOperationException("A recording ID has been specified");

                // The array is copied on the way in, so later changes to the caller's array do not
                // reach the query.
                if (null == value)
                    m_recorderIDs = null;
                else
                    m_recorderIDs = value.Clone() as string[];
            }
        }

        /// <summary>
        /// SingleClip Property - boolean
        /// 
        /// true if the rec id has been speciified for the query, else all clips
        /// </summary>
        public bool SingleClip
        {
            // A null RecID and an empty RecID both mean all recordings.
            get { return m_recID != null && m_recID != string.Empty; }
        }

        /// <summary>
        /// AllClips Property - boolean
        /// 
        /// true if the rec id has not been speciified for the query, else all clips
        /// </summary>
        public bool AllClips
        {
            get { return !SingleClip; }
        }

        /// <summary>
        /// AllTags Property - boolean
        /// 
        /// true if the tag type has been specified for the query
        /// </summary>
        public bool AllTags
        {
            get { return m_tagType != null && m_tagType != string.Empty; }
        }

        /// <summary>
        /// Get/Set the tag type
        /// </summary>
        public string TagType
        {
            get { return m_tagType; }
            set { m_tagType = value; }
        }

        /// <summary>
        /// Get/Set play tags
        /// </summary>
        public bool PlayTags
        {
            get { return m_playTags; }
            set 
            {
                // Clearing play tags is refused while rec tags are off. To switch from one kind to
                // the other, set the new flag true before clearing the old one.
                if (!value && !m_recTags)
                {
                    throw new ArgumentException("Must specify at least one of PlayTags or RecTags");
                }
                m_playTags = value;
            }
        }

        /// <summary>
        /// Get/Set rec tags
        /// </summary>
        public bool RecTags
        {
            get { return m_recTags; }
            set 
            {
                // This mirrors the PlayTags check, so at least one of the two flags stays true.
                if (!value && !m_playTags)
                {
                    throw new ArgumentException("Must specify at least one of PlayTags or RecTags");
                }
                m_recTags = value;
            }
        }

        /// <summary>
        /// Set the time period for the query; min/max means all time
        /// </summary>
        /// <param name="utcStart">Start time</param>
        /// <param name="utcEnd">End time</param>
        public void SetPeriod(DateTime utcStart, DateTime utcEnd)
        {
            // The start must be strictly earlier than the end. Because the check comes before any
            // assignment, a rejected call leaves the previous period in place.
            if (utcStart >= utcEnd)
            {
                LOG.ERROR(true, "utcStart must be less than utcEnd");
                throw new ArgumentOutOfRangeException("utcStart", "Start must be less than end time");
            }

            m_endUtc = utcEnd;
            m_startUtc = utcStart;
        }

        /// <summary>
        /// Get the start time of the query period in UTC
        /// </summary>
        public DateTime StartUTC
        {
            get { return m_startUtc; }
        }

        /// <summary>
        /// Get the end time of the query period in UTC
        /// </summary>
        public DateTime EndUTC
        {
            get { return m_endUtc; }
        }

        /// <summary>
        /// Get/Set the mode of query; time stamp tag before entering device or at its recording time (actual point in report).
        /// </summary>
        public bool CreationTime
        {
            get { return m_creation; }
            set { m_creation = value; }
        }
    }
}
