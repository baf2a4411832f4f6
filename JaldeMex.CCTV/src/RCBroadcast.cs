using System;
using System.Xml.Serialization;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Passed to RCDevRec devices when recording video.
    /// </summary>
    [Serializable]
    public sealed class RCBroadcast : RCParamObject, IRCTarget, IRCResource
    {
        string m_broadcastID;
        string m_target;
        string m_resourceID;
        string m_description;
        string m_name;
        int m_maxConnections;
        int m_currentConnections;

        /// <summary>
        /// Copies identity, limits and parameters from an existing broadcast, updating only the
        /// description and connection count.
        /// </summary>
        public RCBroadcast(RCBroadcast existing, string description, int currentConnections)
            : base(existing)
        {
            ParamNotNegative(currentConnections);
            // A null description is stored as empty, so Description is never null.
            if (description == null)
            {
                description = String.Empty;
            }
            m_broadcastID = existing.BroadcastID;
            // The private field is read directly because MaxLeaseCount is the only public view of
            // the limit.
            m_maxConnections = existing.m_maxConnections;
            m_name = existing.Name;
            m_resourceID = existing.ResourceID;
            m_target = existing.Target;

            m_description = description;
            m_currentConnections = currentConnections;
        }

        public RCBroadcast(string target, string resourceID, string name, string description,
            int maxConnections, int currentConnections, RCParam[] parameters)
        {
            ParamNotNullOrEmpty(target);
            ParamNotNullOrEmpty(resourceID);
            ParamNotNullOrEmpty(name);
            ParamNotNegative(maxConnections);
            ParamNotNegative(currentConnections);
            if (description == null)
            {
                description = String.Empty;
            }
            m_broadcastID = GetNewID();
            m_target = target;
            m_resourceID = resourceID;
            m_description = description;
            m_name = name;
            m_currentConnections = currentConnections;
            m_maxConnections = maxConnections;
            SetParams(parameters);
        }

        /// <summary>
        /// Gets the ID associated with this broadcast.
        /// </summary>
        public string BroadcastID
        {
            get { return m_broadcastID; }
        }

        /// <summary>
        /// Gets the user-friendly name given to this broadcast.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the description of this broadcast
        /// </summary>
        public string Description
        {
            get { return m_description; }
        }

        /// <summary>
        /// Gets the current number of connections to this broadcast
        /// </summary>
        public int CurrentConnections
        {
            get { return m_currentConnections; }
        }

        #region IRCTarget Members

        /// <summary>
        /// Gets the target (hostname/address) associated with this endpoint
        /// </summary>
        public string Target
        {
            get { return m_target; }
        }

        /// <summary>
        /// Gets the endpoint parameters, which are always an empty list.
        /// </summary>
        public RCParam[] Parameters
        {
            // Returns a new empty array each call regardless of the parameters held by this
            // object.
            get { return new RCParam[] { }; }
        }

        #endregion

        #region IRCResource Members

        public string ResourceID
        {
            get { return m_resourceID; }
        }

        public int MaxLeaseCount
        {
            get { return m_maxConnections; }
        }

        public bool RequiresLease
        {
            // int.MaxValue connections means unlimited; any lower limit needs a lease.
            get { return m_maxConnections < int.MaxValue; }
        }

        #endregion
    }
}
