using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Represents the set of recordings which are
    /// returned when a query is issued against the recording
    /// manager, together with the original query.
    /// </summary>
    [Serializable]
    public class RCDevRecQueryResult : RCObject
    {
        RCDevRec[] m_recs;
        RCDevRecQuery m_query;

        /// <summary>
        /// Initializes a new query result
        /// </summary>
        /// <param name="query">Original query used to filter records</param>
        /// <param name="recs">Recordings returned as part of the query</param>
        public RCDevRecQueryResult(RCDevRecQuery query, RCDevRec[] recs)
        {
            // An empty recordings array is allowed; only null is rejected.
            ParamNotNull(recs);
            ParamNotNull(query);
            // A shallow copy, so later changes to the caller's array do not affect the result.
            m_recs = recs.Clone() as RCDevRec[];
            m_query = query;
        }

        /// <summary>
        /// Gets the recordings in this query
        /// </summary>
        public RCDevRec[] Recordings
        {
            // Each call returns a new copy of the array, but the recordings are shared.
            get { return m_recs.Clone() as RCDevRec[]; }
        }

        /// <summary>
        /// Gets the original query used to issue this result
        /// </summary>        
        public RCDevRecQuery Query
        {
            get { return m_query; }
        }
    }
}
