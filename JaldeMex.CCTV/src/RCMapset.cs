using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// An uploaded set of map pages and the objects (devices, links...) placed on them.
    /// </summary>
    [Serializable]
    public sealed class RCMapset : RCObject, IRCResource
    {
        string m_mapsetID;
        string m_name;
        string m_path;
        RCMapObject[] m_mapObjects;

        public RCMapset(string mapsetID, string name, string path, RCMapObject[] mapObjects)
        {
            RCObject.ParamNotNullOrEmpty(mapsetID);
            RCObject.ParamNotNullOrEmpty(name);
            m_mapsetID = mapsetID;
            m_name = name;
            m_path = path;
            m_mapObjects = mapObjects == null ? new RCMapObject[0] : (RCMapObject[])mapObjects.Clone();
        }

        public string MapsetID
        {
            get
            {
                return m_mapsetID;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Gets where the map pages are kept
        /// </summary>
        public string Path
        {
            get
            {
                return m_path;
            }
        }

        #region IRCResource Members

        /// <summary>
        /// A mapset is leased by no one: any number of viewers show it at once.
        /// </summary>
        string IRCResource.ResourceID
        {
            get { return m_mapsetID; }
        }

        int IRCResource.MaxLeaseCount
        {
            get { return int.MaxValue; }
        }

        bool IRCResource.RequiresLease
        {
            get { return false; }
        }

        #endregion

        public RCMapObject[] MapObjects
        {
            get
            {
                return (RCMapObject[])m_mapObjects.Clone();
            }
        }
    }
}
