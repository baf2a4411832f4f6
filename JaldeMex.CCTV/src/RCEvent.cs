using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Simple data class that has the properties of an audit log that can be used
    /// for any event related data
    /// </summary>
    [Serializable]
    public sealed class RCEvent : RCParamObject
    {
        #region Constants
        /// <summary>
        /// Indicates that the given resource id will be global and 
        /// also used for unrestricted access
        /// </summary>
        public const string UniversalResource = "UniversalResource";

        /// <summary>
        /// Indicates that the given resource id should be restricted
        /// and the server be allowed to make the necessary modifications
        /// (if it doesn't exist it will be made, if it does, more leases will be
        /// made for an existing id...)
        /// </summary>
        public const string RestrictedResource = "RestrictedResource";

        /// <summary>
        /// Use this variable when the location is unknown
        /// </summary>
        public const string UnknownLocation = "UnknownLocation";

        /// <summary>
        /// Use this variable when the username is unknown
        /// </summary>
        public const string UnknownUsername = "UnknownUsername";

        /// <summary>
        /// Use this variable when the source is unknown; either ID or IP of connecting device 
        /// </summary>
        public const string UnknownSource = "UnknownSource";

        /// <summary>
        /// Device event types, as RCDevConst.Events
        /// </summary>
        public const string CommsLost = RCDevConst.Events.CommsLost;
        public const string CommsRestored = RCDevConst.Events.CommsRestored;
        public const string MotionDetection = RCDevConst.Events.MotionDetection;
        public const string TriggerAlarm = RCDevConst.Events.TriggerAlarm;
        public const string VideoLost = RCDevConst.Events.VideoLost;
        public const string VideoRestored = RCDevConst.Events.VideoRestored;
        #endregion

        /// <summary>
        /// Private data
        /// </summary>
        private RCTimestamp m_timestamp;
        private string m_eventID;
        private string m_eventType;
        private string m_source;
        private string m_location;
        private string m_resourceID;
        private string m_username;

        /// <summary>
        /// Create an event with the event-specific params provided
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventParams"></param>
        /// <param name="source"></param>
        /// <param name="location"></param>
        /// <param name="resourceID"></param>
        public RCEvent(string eventType, 
                       string source, 
                       string location, 
                       string username, 
                       string resourceID, 
                       params RCParam[] eventParams)
        {
            // Make timestamp asap
            m_timestamp = new RCTimestamp();
            // A new ID is drawn for every event built through this constructor. The other
            // constructor keeps the ID it is given, so a stored event can be rebuilt with its
            // original identity.
            m_eventID = RCObject.GetNewID();

            // The checks run after the timestamp and ID are taken, so a bad argument throws only
            // after those were drawn. Username is not checked here and may be null or empty; use
            // UnknownUsername when no user is known.
            RCObject.ParamNotNullOrEmpty(eventType);
            RCObject.ParamNotNullOrEmpty(source);
            RCObject.ParamNotNullOrEmpty(location);
            // Could be UniversalResource if no restriction is from the app
            RCObject.ParamNotNullOrEmpty(resourceID);

            m_eventType = eventType;
            m_source = source;
            m_location = location;
            m_username = username;
            m_resourceID = resourceID;

            // Event-specific parameters go to the RCParamObject base last, once every field of
            // this event is assigned.
            SetParams(eventParams);
        }

        /// <summary>
        /// Create an event with the event-specific params provided as well
        /// as specific start time and event ID (used by ServerAuditLog for I/O)
        /// </summary>
        /// <param name="eventID"></param>
        /// <param name="timestamp"></param>
        /// <param name="eventType"></param>
        /// <param name="eventParams"></param>
        /// <param name="source"></param>
        /// <param name="location"></param>
        /// <param name="resourceID"></param>
        public RCEvent(
            string eventID,
            RCTimestamp timestamp,
            string eventType,
            string source,
            string location,
            string username,
            string resourceID,
            params RCParam[] eventParams)
        {
            // Nothing is generated here. The ID and timestamp come from the caller and must be
            // present, so an event read back from storage keeps the time it actually occurred
            // rather than the time it was reloaded.
            RCObject.ParamNotNull(timestamp);
            RCObject.ParamNotNullOrEmpty(eventID);
            RCObject.ParamNotNullOrEmpty(eventType);
            RCObject.ParamNotNullOrEmpty(source);
            RCObject.ParamNotNullOrEmpty(location);
            RCObject.ParamNotNullOrEmpty(resourceID);

            m_eventID = eventID;
            m_timestamp = timestamp;
            m_eventType = eventType;
            m_source = source;
            m_location = location;
            m_username = username;
            m_resourceID = resourceID;

            SetParams(eventParams);
        }

        /// <summary>
        /// Retrieve the timestamp for the creation of this event; indicates the actual
        /// time at which the event occured.
        /// </summary>
        public RCTimestamp Timestamp
        {
            get { return m_timestamp; }
        }

        /// <summary>
        /// The ID of the resource this event is associated with
        /// </summary>
        public string ResourceID
        {
            get { return m_resourceID; }
        }

        /// <summary>
        /// The Event ID of this event; unique to this event 
        /// </summary>
        public string EventID
        {
            // Interning returns the pool's single instance for this value, so equal IDs read from
            // separately deserialized events come back as the same string object.
            get { return string.Intern(m_eventID); }
        }

        /// <summary>
        /// The type of event this object represents; defined by deriver to the class
        /// </summary>
        public string EventType
        {
            get { return m_eventType; }
        }

        /// <summary>
        /// The source this event came from
        /// </summary>
        public string Source
        {
            get { return m_source; }
        }

        /// <summary>
        /// The location this event occured from
        /// </summary>
        public string Location
        {
            get { return m_location; }
        }

        /// <summary>
        /// The username of the person who created the action which triggered the event; N/A or Unknown
        /// in the case of an camera based event
        /// </summary>
        public string Username
        {
            get { return m_username; }
        }
    }
}
