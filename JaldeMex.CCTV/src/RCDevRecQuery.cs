/*
 * Holds the parameters of a recording query against devices: a UTC time window, an optional list
 * of recorder IDs, and two flags that choose exportable and non-exportable recordings. A new
 * instance has a window from DateTime.MinValue to DateTime.MaxValue and both flags set to true, so
 * it matches everything. SetRange changes the window only after the base class's ValidDateRange
 * check. The recorder list is copied on the way in and on the way out, so callers never hold the
 * stored array, and Clone relies on that copy to give the new query its own array.
 */
using System;

namespace JaldeMex.CCTV
{
    [Serializable]
    public class RCDevRecQuery : RCObject, ICloneable
    {

        DateTime m_utcStart = DateTime.MinValue;
        DateTime m_utcEnd = DateTime.MaxValue;
        string[] m_recorderIDs;
        bool m_includeExportable = true;
        bool m_includeNonExportable = true;

        public void SetRange(DateTime utcStart, DateTime utcEnd)
        {
            // The range is validated before either field is assigned, so an invalid pair leaves
            // the previous window intact.
            ValidDateRange(utcStart, utcEnd);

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
                // Null passes through as null. An empty array is kept as is, and
                // IsAllRecorderQuery treats both cases the same way.
                if (m_recorderIDs == null)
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
                if (value == null)
                {
                    m_recorderIDs = null;
                }
                else
                {
                    m_recorderIDs = value.Clone() as string[];
                }
            }
        }

        public bool IsAllRecorderQuery
        {
            get
            {
                // A null or zero-length list means the query is not limited to particular
                // recorders.
                return m_recorderIDs == null || m_recorderIDs.Length == 0;
            }
        }

        /* Exportable recordings are those recordings that can
         * be exported.
         */
        public bool IncludeExportable
        {
            get
            {
                return m_includeExportable;
            }
            set
            {
                m_includeExportable = value;
            }
        }


        public bool IncludeNonExportable
        {
            get
            {
                return m_includeNonExportable;
            }
            set
            {
                m_includeNonExportable = value;
            }
        }

        public object Clone()
        {
            // Reading RecorderIDs through its getter yields a fresh copy, so the clone and the
            // original never share one array.
            return new RCDevRecQuery()
                {
                    m_recorderIDs = this.RecorderIDs,
                    m_utcEnd = this.m_utcEnd,
                    m_utcStart = this.m_utcStart,
                    m_includeExportable = this.m_includeExportable,
                    m_includeNonExportable = this.m_includeNonExportable
                };
        }
    }

}
