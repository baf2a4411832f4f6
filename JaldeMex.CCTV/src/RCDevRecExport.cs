using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Stores information about a recording export
    /// </summary>
    [Serializable]
    public class RCDevRecExport : RCObject
    {
        /// <summary>
        /// Describes one exported slice of a recording; every string argument and the recording
        /// must be non-null, and the strings also non-empty.
        /// </summary>
        string m_exportID;
        RCDevRec m_rec;
        DateTime m_startUtc;
        DateTime m_endUtc;
        string m_exportUrl;
        string m_exportType;

        /// <summary>
        /// Create a new RecordingExport object
        /// </summary>
        /// <param name="exportID">Export ID</param>
        /// <param name="rec">The recording on which this export is dependent</param>
        /// <param name="exportStartUtc">Start of export content (in UTC)</param>
        /// <param name="exportEndUtc">End of export content (in UTC)</param>
        /// <param name="exportUrl">URL to the export (not necessarily a HTTP/HTTPS URL)</param>
        /// <param name="exportType">Type of export (data and protocol)</param>
        public RCDevRecExport(string exportID, RCDevRec rec, DateTime exportStartUtc, DateTime exportEndUtc, string exportUrl, string exportType)
        {
            // The start and end times are not checked, so an end before the start is accepted.
            ParamNotNullOrEmpty(exportID);
            ParamNotNull(rec);
            ParamNotNullOrEmpty(exportUrl);
            ParamNotNullOrEmpty(exportType);
            m_exportID = exportID;
            m_rec = rec;
            m_startUtc = exportStartUtc;
            m_endUtc = exportEndUtc;
            m_exportUrl = exportUrl;
            m_exportType = exportType;
        }
        /// <summary>
        /// Gets the ID of this export
        /// </summary>
        public string ExportID
        {
            get { return m_exportID; }
        }
        /// <summary>
        /// Gets the recording dependent on this export
        /// </summary>
        public RCDevRec Recording
        {
            get { return m_rec; }
        }
        /// <summary>
        /// Gets the start date and time represented by this export
        /// </summary>
        public DateTime StartUtc
        {
            get { return m_startUtc; }
        }
        /// <summary>
        /// Gets the end date and time represented by this export
        /// </summary>
        public DateTime EndUtc
        {
            get { return m_endUtc; }
        }
        /// <summary>
        /// Gets a URL that can be used to get a stream of the exported data,
        /// or download the entire contents
        /// </summary>
        public string ExportUrl
        {
            get { return m_exportUrl; }
        }
        /// <summary>
        /// Gets the export type, which determines how a stream is generated 
        /// (shockwave, motion jpg, etc).
        /// </summary>
        public string ExportType
        {
            get { return m_exportType; }
        }
    }
}
