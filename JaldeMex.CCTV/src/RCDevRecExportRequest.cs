using System;
using System.Text;
using Galvoza.Shared;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Export Request Helper Class
    /// Not intended for individuals to work with RCDevRecExportRequest directly.
    /// Individuals should utilize Export Job and/or ExportEvent accordingly.  
    /// 
    /// Note: May be in flux with export support beyond basic functionality.
    /// </summary>
    [Serializable]
    public class RCDevRecExportRequest : RCObject
    {
        public const string ExportTypeMP4 = "ExportTypeMP4";
        public const string ExportTypeNative = "ExportTypeNative";
        public const string ExportTypeRaw = "ExportTypeRaw";

        /// <summary>
        /// Create RCDevRecExportRequest
        /// </summary>
        /// <param name="recID">RCDevRec.RecID of the Recording </param>
        /// <param name="exportType">ExportTypeMp4, ExportTypeNative, or ExportTypeRaw</param>
        public RCDevRecExportRequest(string recID, string exportType)
            : this(recID, exportType, null, null, null, null, null) { }
        public RCDevRecExportRequest(string recID, string exportType, RCEvent rcEvent, RCDevice rcDevice, string deviceName, string deviceLocation, string recorderId)
        {
            ParamNotNullOrEmpty(recID);
            ParamNotNullOrEmpty(exportType);

            // Initialize with export set for everything and all for naming.
            m_recID = recID;
            // A new request covers the whole recording until SetExportRange narrows it.
            m_startUtc = MinUtcDateTime;
            m_endUtc = MaxUtcDateTime;
            m_exportType = exportType;
            // The key depends only on the recording ID and the range, not on the export type or
            // device. Two requests for the same recording and range therefore share a key. Any
            // change to these three values must recompute it.
            m_hash = GenerateHash(m_recID, m_startUtc, m_endUtc);
            m_event = rcEvent;
            m_device = rcDevice;
            m_deviceName = deviceName;
            m_location = deviceLocation;
            m_recorderId = recorderId;

            // Every new request starts as Waiting.
            m_exportStatus = ExportStatus.Waiting;
        }

        private static string GenerateHash(string recID, DateTime startUtc, DateTime endUtc)
        {
            // The text hashed is recID;start;end, with both times converted to UTC first.
            // BitConverter renders the 16-byte digest as 32 hex digits in pairs joined by hyphens,
            // giving 47 characters.
            string baseString = recID + ";" + startUtc.ToUniversalTime().ToString() + ";" + endUtc.ToUniversalTime().ToString();
            System.Security.Cryptography.MD5 hashAlg = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] encodedString = System.Text.Encoding.Default.GetBytes(baseString);
            byte[] hashResult = hashAlg.ComputeHash(encodedString);
            return System.BitConverter.ToString(hashResult);
        }

        /// <summary>
        /// The ID that we want to export
        /// </summary>
        private string m_recID;
        public string RecID { get { return m_recID; } }

        /// <summary>
        /// Export status
        /// </summary>
        private ExportStatus m_exportStatus;
        public ExportStatus ExportStatus
        {
            get { return m_exportStatus; }
            set { m_exportStatus = value; }
        }

        /// <summary>
        /// Set the range
        /// </summary>
        public void SetExportRange(DateTime startUtc, DateTime endUtc)
        {
            RCObject.ParamNotLessThan(endUtc, startUtc);
            m_startUtc = startUtc;
            m_endUtc = endUtc;
            // The key is recomputed after the new range is stored, so it always matches StartUtc
            // and EndUtc.
            m_hash = GenerateHash(m_recID, m_startUtc, m_endUtc);

        }

        /// <summary>
        /// The start of the export period
        /// </summary>
        private DateTime m_startUtc;
        public DateTime StartUtc { get { return m_startUtc; } }

        /// <summary>
        /// The end of the export period
        /// </summary>
        private DateTime m_endUtc;
        public DateTime EndUtc { get { return m_endUtc; } }

        /// <summary>
        /// The export format (ExportTypeMP4, ExportTypeNative or ExportTypeRaw)
        /// </summary>
        private string m_exportType;
        public string ExportType { get { return m_exportType; } }

        /// <summary>
        /// The calculated hash key
        /// </summary>
        private string m_hash;
        public string GetHashKey
        {
            get { return m_hash; }
            set { }
        }

        /// <summary>
        /// Event that we are exporting
        /// </summary>
        private RCEvent m_event;
        public RCEvent GetEvent { get { return m_event; } }

        /// <summary>
        /// Name of the camera/device, if it
        /// exists
        /// </summary>
        private string m_deviceName;
        public string DeviceName { get { return m_deviceName; } }

        /// <summary>
        /// Loccation of the device, if it
        /// exists.
        /// </summary>
        private string m_location;
        public string Location { get { return m_location; } }

        /// <summary>
        /// The device that this export will export
        /// from
        /// </summary>
        private RCDevice m_device;
        public RCDevice Device { get { return m_device; } }

        /// <summary>
        /// This is the ID of the recorder which this export
        /// is coming from.  Due to the fact that when we use
        /// export over the net, the "Device" may be null this
        /// is set.  On export admin export DB this is set to
        /// null unless fixing up from a remote device where
        /// this will be set again.
        /// </summary>
        private string m_recorderId;
        public string RecorderID { get { return m_recorderId; } }
    }
}
