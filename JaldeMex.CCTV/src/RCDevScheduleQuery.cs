/*
 * Holds the parameters of a schedule query: a UTC time window, optional recorder and event ID
 * lists, and a FlushCache flag that starts out false. As in the recording query, the window
 * defaults to DateTime.MinValue through DateTime.MaxValue and is narrowed only through SetRange,
 * after ValidDateRange accepts the pair. Both ID lists are copied whenever they are set or read,
 * so the query owns its arrays. Clone builds an independent copy by reading those lists through
 * the getters.
 */
using System;

namespace JaldeMex.CCTV
{
    [Serializable]
    public class RCDevScheduleQuery : RCObject,ICloneable
    {

        DateTime m_utcStart = DateTime.MinValue;
        DateTime m_utcEnd = DateTime.MaxValue;
        string[] m_recorderIDs;
        string[] m_eventIDs;
        bool m_flushCache;

        public void SetRange(DateTime utcStart,DateTime utcEnd)
        {
            // The check runs before assignment, so a rejected range leaves both ends unchanged.
            ValidDateRange(utcStart,utcEnd);

            m_utcStart = utcStart;
            m_utcEnd = utcEnd;
        }

        public DateTime StartUtc
        {
            get
            {
                return m_utcStart;
            }
        }

        public DateTime EndUtc
        {
            get
            {
                return m_utcEnd;
            }
        }

        public string[] RecorderIDs
        {
            get
            {
                if(m_recorderIDs == null)
                {
                    return null;
                }
                else
                {
                    return m_recorderIDs.Clone() as string[];
                }
            }
            set
            {
                // Null clears the list. Any other array is copied, so later edits to the caller's
                // array do not reach the query.
                if(value == null)
                {
                    m_recorderIDs = null;
                }
                else
                {
                    m_recorderIDs = value.Clone() as string[];
                }
            }
        }

        public string[] EventIDs
        {
            get
            {
                if(m_eventIDs == null)
                {
                    return null;
                }
                else
                {
                    return m_eventIDs.Clone() as string[];
                }
            }
            set
            {
                // This follows the same copy-on-set rule as the recorder list.
                if(value == null)
                {
                    m_eventIDs = null;
                }
                else
                {
                    m_eventIDs = value.Clone() as string[];
                }
            }
        }

        public bool IsAllRecorderQuery
        {
            get
            {
                // Only the recorder list decides this; the event list has no effect on it.
                return m_recorderIDs == null || m_recorderIDs.Length == 0;
            }
        }

        public bool FlushCache
        {
            get
            {
                return m_flushCache;
            }
            set
            {
                m_flushCache = value;
            }
        }


        public object Clone()
        {
            // The getters return copies, so the clone gets its own ID arrays. The window and the
            // flag are plain values and are copied directly.
            return new RCDevScheduleQuery()
                {
                    m_recorderIDs = this.RecorderIDs,
                    m_eventIDs = this.EventIDs,
                    m_utcEnd = this.m_utcEnd,
                    m_utcStart = this.m_utcStart,
                    m_flushCache = this.m_flushCache,
                };
        }
    }

}
