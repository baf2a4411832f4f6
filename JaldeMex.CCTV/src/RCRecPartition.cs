using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Defines information around a recording partition
    /// which is then internally mapped inside the recording database
    /// between device instances.
    /// </summary>
    [Serializable]
    public class RCRecPartition
    {
        /// <summary>
        /// Fields are plain public-settable state; nothing here validates them, so any value,
        /// including null, can be stored.
        /// </summary>
        string m_partID;
        string m_name;
        string m_group;
        RCRecMode m_mode;
        decimal m_size;
        string m_location;

        /// <summary>
        /// Get the unique ID associated with this partition
        /// </summary>
        /// <remarks>To rename a partition, modify the Name property
        /// and allow this ID to tie the partition instances together</remarks>
        public string PartitionID
        {
            get { return m_partID; }
            set { m_partID = value; }
        }

        /// <summary>
        /// Gets the user-friendly name for this partition
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Recording partition group name as passed to the constructor; may be null.
        /// </summary>
        public string Group
        {
            get { return m_group; }
            set { m_group = value; }
        }

        /// <summary>
        /// Gets the mode with which to operate this partition
        /// </summary>
        public RCRecMode OperationMode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        /// <summary>
        /// Gets the size of the partition on disk
        /// </summary>
        public decimal Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// Gets the location of the partition on disk
        /// </summary>
        public string Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        /// <summary>
        /// Create a new partition description with the specified
        /// information.
        /// </summary>
        /// <param name="id">Unique partition identifier</param>
        /// <param name="name">User friendly partition name</param>
        /// <param name="mode">Mode with which this partition should be maintained</param>
        /// <param name="loc">File system location of the partition data</param>
        /// <param name="size">Size in bytes of the partition</param>
        /// <param name="group">Recording partition group name</param>
        public RCRecPartition(string id, string name, RCRecMode mode, string loc, decimal size, string group)
        {
            m_partID = id;
            m_name = name;
            m_mode = mode;
            m_size = size;
            m_group = group;
            m_location = loc;
        }

        /// <summary>
        /// Creates a new partition description with the specified information
        /// via generating a unique ID for this partition
        /// </summary>
        /// <param name="name">User friendly partition name</param>
        /// <param name="mode">Mode with which this partition should be maintained</param>
        /// <param name="loc">File system location of the partition data</param>
        /// <param name="size">Size in bytes of the partition</param>
        /// <param name="group">Recording partition group name</param>
        public RCRecPartition(string name, RCRecMode mode, string loc, decimal size, string group)
        {
            // Generated IDs use the "N" format, 32 hex digits with no hyphens, so they differ in
            // shape from hyphenated GUID strings.
            m_partID = Guid.NewGuid().ToString("N");
            m_name = name;
            m_mode = mode;
            m_size = size;
            m_group = group;
            m_location = loc;
        }

        /// <summary>
        /// Gets the name of the recording partition to display
        /// </summary>
        /// <returns>Friendly name</returns>
        public override string ToString()
        {
            // An OperationMode with no resource string yields an empty name, giving output like
            // "Name ()".
            return Name + " (" + GetRecModeName(OperationMode) + ")";
        }

        /// <summary>
        /// Return a friendly string for the recording mode
        /// </summary>
        /// <param name="mode">Mode to get string for</param>
        /// <returns>Friendly string</returns>
        public static string GetRecModeName(RCRecMode mode)
        {
            // Only the four listed modes map to localized text; any other value falls through to
            // an empty string.
            switch (mode)
            {
                case RCRecMode.Archive:
                    return Properties.Resources.PartitionArchive;
                case RCRecMode.Default:
                    return Properties.Resources.PartitionDefault;
                case RCRecMode.Overwrite:
                    return Properties.Resources.PartitionOverwrite;
                case RCRecMode.Protect:
                    return Properties.Resources.PartitionProtect;
            }
            return "";
        }
    }
}
