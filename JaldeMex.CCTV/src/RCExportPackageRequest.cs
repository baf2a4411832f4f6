using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Contains information related to making a package to export.
    /// </summary>
    [Serializable]
    public class RCExportPackageRequest : RCObject
    {
        string m_packageName;
        DateTime m_timestamp;
        string m_notes;
        string m_path;
        string m_watermark;
        string m_hash;

        static string GenHashFromKey(string keyStr)
        {
            // The MD5 provider is not disposed here.
            MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.Default is the machine's ANSI code page, so the same name can hash
            // differently on machines with different code pages.
            byte[] data = System.Text.Encoding.Default.GetBytes(keyStr);
            byte[] md5Data = md5.ComputeHash(data);
            // Output is uppercase hex pairs separated by hyphens, 47 characters for the 16-byte
            // digest.
            return BitConverter.ToString(md5Data);
        }

        static string GenerateHash(string name, DateTime timestamp)
        {
            // The timestamp is rendered with the current culture's format, so the key text depends
            // on culture as well as on the name and time.
            return GenHashFromKey(name + ";" + timestamp.ToUniversalTime().ToString());
        }

        List<RCDevRecExportRequest> m_exportRequests = new List<RCDevRecExportRequest>();
        List<string> m_exportPlayerFiles = new List<string>();

        /// <summary>
        /// Initializes a new export request.
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="notes">Extended information</param>
        /// <param name="path">Path to the package directory</param>
        /// <param name="exportRequests">Camera specific requests to export</param>
        public RCExportPackageRequest(string packageName, string notes, string path, RCDevRecExportRequest[] exportRequests)
        {
            // Name and path are checked before the request list, so with several bad arguments the
            // name error is reported first.
            if (String.IsNullOrEmpty(packageName))
            {
                throw new ArgumentException("Package name must be a valid file name", "packageName");
            }
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Invalid path", "path");
            }
            if (exportRequests != null && exportRequests.Length > 0)
            {
                m_packageName = packageName;
                m_path = path;
                m_notes = notes;
                foreach (RCDevRecExportRequest req in exportRequests)
                {
                    m_exportRequests.Add(req);
                }
                // Local time is stored; the hash converts it to UTC, so the hash does not change
                // with the machine's time zone.
                m_timestamp = DateTime.Now;
                m_hash = GenerateHash(packageName, m_timestamp);
            }
            else
            {
                throw new ArgumentException("No recordings specified for export", "exportRequests");
            }
        }

        /// <summary>
        /// Gets the name of the package
        /// </summary>
        public string PackageName
        {
            get { return m_packageName; }
        }

        /// <summary>
        /// Gets the path where the package is being made
        /// </summary>
        public string Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Gets the notes attached to the package
        /// </summary>
        public string Notes
        {
            get { return m_notes; }
        }

        /// <summary>
        /// Gets the specific recordings to export
        /// </summary>
        public RCDevRecExportRequest[] ExportRequests
        {
            // Returns a new array each call; changing it leaves the package's list unchanged.
            get { return m_exportRequests.ToArray(); }
        }

        /// <summary>
        /// Gets the timestamp for this package
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
        }

        /// <summary>
        /// Gets the hash key for the package
        /// </summary>
        public string GetHashKey
        {
            get { return m_hash; }
        }

        /// <summary>
        /// Gets or sets the watermark applied to the video
        /// </summary>
        public string Watermark
        {
            get { return m_watermark; }
            set { m_watermark = value; }
        }

        /// <summary>
        /// Gets or sets a set of selected export player files for the export set
        /// </summary>
        public string[] ExportPlayerFiles
        {
            get { return m_exportPlayerFiles.ToArray(); }
            // A null value makes AddRange throw after Clear has already run, leaving the list
            // empty.
            set { m_exportPlayerFiles.Clear(); m_exportPlayerFiles.AddRange(value); }
        }
    }
}
