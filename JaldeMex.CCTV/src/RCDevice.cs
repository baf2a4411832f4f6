using System;
using JaldeMex.CCTV.Properties;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A device known to the server: its identity, type, where it is reached (target), where
    /// it sits in the device tree (full name "location/name"), the events it can raise and
    /// its parameters.
    /// </summary>
    [Serializable]
    public sealed class RCDevice : RCParamObject, IRCTarget
    {
        /// <summary>
        /// Separates the levels of a device location, as in "Site/Building/Camera 1".
        /// </summary>
        const char LocationSeparator = '/';

        /// <summary>
        /// The device state names, as RCDevConst.States.
        /// </summary>
        public static class States
        {
            public const string Connected = RCDevConst.States.Connected;
        }

        /// <summary>
        /// Shared placeholder for a device that could not be found; its ID is "Unknown".
        /// </summary>
        public static readonly RCDevice UnknownDevice = new RCDevice("Unknown", RCDevConst.Types.Unknown,
            null, "Unknown", Resources.DeviceUnknown, null, null);

        string m_deviceID;
        string m_deviceType;
        string m_target;
        string m_fullName;
        string m_description;
        string m_containerID;
        string[] m_raisableEvents;
        string[] m_eventsToRaise = new string[0];

        #region Static methods

        /// <summary>
        /// Creates the placeholder for a device that has been removed; its full name is
        /// "Deleted/Deleted".
        /// </summary>
        /// <param name="deviceID">ID of the removed device</param>
        public static RCDevice DeletedDevice(string deviceID)
        {
            return new RCDevice(deviceID, RCDevConst.Types.Unknown, null, "Deleted/Deleted",
                Resources.DeviceDeleted, null, null);
        }

        /// <summary>
        /// Gets the name part of a full name, the text after the last separator.
        /// </summary>
        public static string GetName(string fullName)
        {
            return fullName.Substring(fullName.LastIndexOf(LocationSeparator) + 1);
        }

        /// <summary>
        /// Builds a full name from a name and a location; without location the name alone.
        /// </summary>
        public static string GetFullName(string name, string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return name;
            }
            return location + LocationSeparator + name;
        }

        /// <summary>
        /// Gets if the string is a usable location or full name: not empty, and no level
        /// between separators empty or blank.
        /// </summary>
        public static bool IsValidLocationString(string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }
            foreach (string level in location.Split(LocationSeparator))
            {
                if (level.Trim().Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the number of hops between two locations through their common parent, for
        /// example 3 from "A/B/C" to "A/D". A null or empty location is the root.
        /// </summary>
        public static long CompareLocations(string locationA, string locationB)
        {
            string[] a = string.IsNullOrEmpty(locationA) ? new string[0] : locationA.Split(LocationSeparator);
            string[] b = string.IsNullOrEmpty(locationB) ? new string[0] : locationB.Split(LocationSeparator);
            int common = 0;
            while (common < a.Length && common < b.Length && a[common] == b[common])
            {
                common++;
            }
            return (a.Length - common) + (b.Length - common);
        }

        #endregion

        #region Construction

        /// <summary>
        /// Creates a device with all its details (used by drivers and stores).
        /// </summary>
        /// <param name="deviceID">Device ID</param>
        /// <param name="deviceType">Device type, one of RCDevConst.Types</param>
        /// <param name="target">Target the device is reached at, may be null</param>
        /// <param name="fullName">Location and name, "location/name"</param>
        /// <param name="description">Description, may be null</param>
        /// <param name="containerID">ID of the containing device, may be null</param>
        /// <param name="raisableEvents">Events the device can raise, may be null</param>
        public RCDevice(string deviceID, string deviceType, string target, string fullName,
            string description, string containerID, string[] raisableEvents)
        {
            ParamNotNullOrEmpty(deviceID);
            ParamNotNullOrEmpty(deviceType);
            ParamNotNullOrEmpty(fullName);

            m_deviceID = deviceID;
            m_deviceType = deviceType;
            m_target = target;
            m_fullName = fullName;
            m_description = description == null ? String.Empty : description;
            m_containerID = containerID;
            m_raisableEvents = raisableEvents == null ? new string[0] : (string[])raisableEvents.Clone();
        }

        /// <summary>
        /// Creates a device without target or events, as clients add them.
        /// </summary>
        /// <param name="deviceType">Device type</param>
        /// <param name="deviceID">Device ID; null gives a new ID</param>
        /// <param name="fullName">Location and name</param>
        /// <param name="description">Description, may be null</param>
        /// <param name="containerID">ID of the containing device, may be null</param>
        public RCDevice(string deviceType, string deviceID, string fullName, string description, string containerID)
            : this(deviceID == null ? GetNewID() : deviceID, deviceType, null, fullName, description, containerID, null)
        {
        }

        /// <summary>
        /// Creates a device with a new ID and no container.
        /// </summary>
        public RCDevice(string deviceType, string target, string fullName, string description)
            : this(GetNewID(), deviceType, target, fullName, description, null, null)
        {
        }

        /// <summary>
        /// Copies a device under another full name and description, keeping its ID, type,
        /// target, container, events and parameters.
        /// </summary>
        public RCDevice(RCDevice existing, string fullName, string description)
            : base(existing)
        {
            ParamNotNullOrEmpty(fullName);
            m_deviceID = existing.m_deviceID;
            m_deviceType = existing.m_deviceType;
            m_target = existing.m_target;
            m_containerID = existing.m_containerID;
            m_raisableEvents = existing.m_raisableEvents;
            m_eventsToRaise = existing.m_eventsToRaise;
            m_fullName = fullName;
            m_description = description == null ? String.Empty : description;
        }

        #endregion

        #region Properties

        public string DeviceID
        {
            get { return m_deviceID; }
        }

        /// <summary>
        /// Gets the device type, one of RCDevConst.Types
        /// </summary>
        public string DeviceType
        {
            get { return m_deviceType; }
        }

        /// <summary>
        /// Gets or sets the location and name, "location/name"
        /// </summary>
        public string FullName
        {
            get { return m_fullName; }
            set { m_fullName = value; }
        }

        /// <summary>
        /// Gets the location part of the full name, or null when it has none
        /// </summary>
        public string Location
        {
            get
            {
                int separator = m_fullName.LastIndexOf(LocationSeparator);
                if (separator < 0)
                {
                    return null;
                }
                return m_fullName.Substring(0, separator);
            }
        }

        public string Description
        {
            get { return m_description; }
        }

        /// <summary>
        /// Gets or sets the ID of the device containing this one
        /// </summary>
        public string ContainerID
        {
            get { return m_containerID; }
            set { m_containerID = value; }
        }

        public bool HasContainer
        {
            get { return !string.IsNullOrEmpty(m_containerID); }
        }

        public bool HasTarget
        {
            get { return !string.IsNullOrEmpty(m_target); }
        }

        /// <summary>
        /// Gets the events this device can raise
        /// </summary>
        public string[] RaisableEvents
        {
            get { return (string[])m_raisableEvents.Clone(); }
        }

        /// <summary>
        /// Gets or sets the raisable events this device is to raise
        /// </summary>
        public string[] EventsToRaise
        {
            get { return (string[])m_eventsToRaise.Clone(); }
            set { m_eventsToRaise = value == null ? new string[0] : (string[])value.Clone(); }
        }

        /// <summary>
        /// Gets if this device can raise any event
        /// </summary>
        public bool HasEvents
        {
            get { return m_raisableEvents.Length > 0; }
        }

        #endregion

        #region IRCTarget Members

        /// <summary>
        /// Gets or sets the target (address, URL...) the device is reached at
        /// </summary>
        public string Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        /// <summary>
        /// Gets a copy of the device parameters
        /// </summary>
        public RCParam[] Parameters
        {
            get { return GetParams(); }
        }

        #endregion

        #region IRCResource Members

        public string ResourceID
        {
            get { return m_deviceID; }
        }

        /// <summary>
        /// Gets the name part of the full name
        /// </summary>
        public string Name
        {
            get { return GetName(m_fullName); }
        }

        /// <summary>
        /// Gets the RCConst.CoreParams.MaxLeaseCount param, unlimited (int.MaxValue) when unset
        /// </summary>
        public int MaxLeaseCount
        {
            get { return (int)GetIntegerValue(RCConst.CoreParams.MaxLeaseCount, int.MaxValue); }
        }

        /// <summary>
        /// Any limit below int.MaxValue needs a lease, as for RCBroadcast.
        /// </summary>
        public bool RequiresLease
        {
            get { return MaxLeaseCount < int.MaxValue; }
        }

        #endregion
    }
}
