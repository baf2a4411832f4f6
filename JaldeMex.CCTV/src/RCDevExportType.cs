using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A file format a device recording can be exported to.
    /// </summary>
    [Serializable]
    public sealed class RCDevExportType : RCObject
    {
        string m_friendlyName;
        string m_extension;
        string m_exportTypeID;

        /// <param name="friendlyName">Name shown to the user</param>
        /// <param name="extension">File extension, with its dot</param>
        /// <param name="exportTypeID">ID the record library knows the format by</param>
        public RCDevExportType(string friendlyName, string extension, string exportTypeID)
        {
            m_friendlyName = friendlyName;
            m_extension = extension;
            m_exportTypeID = exportTypeID;
        }

        public string FriendlyName
        {
            get { return m_friendlyName; }
        }

        public string Extension
        {
            get { return m_extension; }
        }

        public string ExportTypeID
        {
            get { return m_exportTypeID; }
        }
    }
}
