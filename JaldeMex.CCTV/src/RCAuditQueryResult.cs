using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Used to provide information about the query results
    /// </summary>
    [Serializable]
    public class RCAuditQueryResult : RCObject
    {
        #region Private data

        /// <summary>
        /// Array of returning events from a query
        /// </summary>
        private RCEvent[] m_events;

        /// <summary>
        /// Optional cookie value
        /// </summary>
        private string m_cookie;
        #endregion

        /// <summary>
        /// Create a query result
        /// </summary>
        /// <param name="events"></param>
        public RCAuditQueryResult(RCEvent[] events, string cookie)
        {
            // A null array becomes an empty one, so Events is never null and callers can iterate
            // without a check. The cookie is stored as given and may be null.
            if (events == null)
                events = new RCEvent[] { };

            m_events = events;
            m_cookie = cookie;
        }

        /// <summary>
        /// Read RCEvent[]
        /// </summary>
        public RCEvent[] Events
        {
            get { return m_events; }
        }

        /// <summary>
        /// Read cookie
        /// </summary>
        public string Cookie
        {
            get { return m_cookie; }
        }
    }
}
