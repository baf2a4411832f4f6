using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galvoza.Core.Recording
{
    /// <summary>
    /// Basic class info for a record tag
    /// </summary>
    public class ZenviTixTagDataBase
    {
        /// <summary>
        /// Type of this object, once deserialized (used during reflection)
        /// </summary>
        private System.Type m_typeDerived;

        /// <summary>
        /// Version of xml tag being used
        /// </summary>
        private float m_nVersion = 1.0f;

        /// <summary>
        /// Creates a new ZenviTixTagDataBase that has no derived type
        /// </summary>
        public ZenviTixTagDataBase()
        {
        }

        /// <summary>
        /// Creates a new ZenviTixTagDataBase that has the desired derived
        /// type
        /// </summary>
        public ZenviTixTagDataBase(System.Type objDerived)
        {
            // Derived classes pass their own type here so that callers can tell which tag kind a
            // base reference holds.
            m_typeDerived = objDerived;
        }

        /// <summary>
        /// Version of record tag that is being used
        /// </summary>
        [XmlElement(ElementName = "TagFormatVersion")]
        public float TagDataVersion
        {
            // This defaults to 1.0 and is written as TagFormatVersion; a stored value replaces it
            // on read.
            get
            {
                return m_nVersion;
            }
            set
            {
                m_nVersion = value;
            }
        }

        /// <summary>
        /// Reflected type of the deserialized record tag.  Please
        /// check this before trying any sort of deserialization
        /// </summary>
        [XmlIgnore]
        public System.Type DerivedType
        {
            // This is read-only and marked XmlIgnore, so it is never written to XML. After
            // deserialization it comes only from the constructor of the concrete class, and it is
            // null for a plain ZenviTixTagDataBase.
            get { return m_typeDerived; }
        }
    }

    /// <summary>
    /// Event data for a record tag that normally contains information
    /// about a newly triggered event that occurred with a camera
    /// </summary>
    public class ZenviTixTagEventInfo : ZenviTixTagDataBase
    {
        /// <summary>
        /// Type of event that this record tag represents
        /// </summary>
        private string m_strEventID;

        /// <summary>
        /// Time that the event that this record tag represents happened 
        /// </summary>
        private DateTime m_eventTimeUTC;

        /// <summary>
        /// Desired amount of pre-alarm recording time
        /// </summary>
        private long m_nPreAlarmSize;

        /// <summary>
        /// Desired amount of post-alarm recording time
        /// </summary>
        private long m_nPostAlarmSize;

        /// <summary>
        /// List of parameters associated specifically with this event
        /// </summary>
        private List<ZenviTixParam> m_eventParams = new List<ZenviTixParam>();

        /// <summary>
        /// Creates a new ZenviTixTagEventInfo
        /// </summary>
        public ZenviTixTagEventInfo() : base(typeof(ZenviTixTagEventInfo))
        {
        }

        /// <summary>
        /// Event ID of the event that this record tag is tagged with
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "EventType")]
        public string EventType
        {
            // This is written as EventType while the backing field is named as an ID, so renaming
            // the element would break reading of existing XML.
            get
            {
                return m_strEventID;
            }
            set
            {
                m_strEventID = value;
            }
        }

        /// <summary>
        /// Time that this event took place, in UTC
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "EventTimeUTC")]
        public DateTime EventTime
        {
            // Nothing here forces DateTimeKind.Utc; the UTC meaning rests on whoever sets the
            // value.
            get
            {
                return m_eventTimeUTC;
            }
            set
            {
                m_eventTimeUTC = value;
            }
        }

        /// <summary>
        /// Length of desired pre-alarm recording
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "EventPreAlarmLength")]
        public long PreAlarmLength
        {
            // No unit or range is enforced, and a negative length is stored as given.
            get
            {
                return m_nPreAlarmSize;
            }
            set
            {
                m_nPreAlarmSize = value;
            }
        }

        /// <summary>
        /// Length of desired post-alarm recording
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "EventPostAlarmLength")]
        public long PostAlarmLength
        {
            get
            {
                return m_nPostAlarmSize;
            }
            set
            {
                m_nPostAlarmSize = value;
            }
        }

        /// <summary>
        /// Collection of ZenviTixParam objects that refer directly to the
        /// event that this record tag is associated with
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "EventParameters")]
        public List<ZenviTixParam> EventParameters
        {
            // The setter can replace the list with null; the initializer only covers new objects.
            // Each item is written as its own EventParameters element with no wrapper element.
            get { return m_eventParams; }
            set { m_eventParams = value; }
        }
    }

    /// <summary>
    /// Data that represents a gap in recording, normal caused by storage subsystem crashes, server
    /// power failure, etc.
    /// </summary>
    public class ZenviTixTagGapInfo : ZenviTixTagDataBase
    {
        /// <summary>
        /// Start time of the gap
        /// </summary>
        private DateTime m_gapStartTimeUTC;

        /// <summary>
        /// End time of the gap
        /// </summary>
        private DateTime m_gapEndTimeUTC;

        /// <summary>
        /// Creates a new ZenviTixTagGapInfo
        /// </summary>
        public ZenviTixTagGapInfo() : base(typeof(ZenviTixTagGapInfo))
        {
        }

        /// <summary>
        /// UTC time that the gap started
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "GapStartTimeUTC")]
        public DateTime GapStartTime
        {
            // The start is not checked against GapEndTime, so an end before the start is stored as
            // given.
            get
            {
                return m_gapStartTimeUTC;
            }
            set
            {
                m_gapStartTimeUTC = value;
            }
        }

        /// <summary>
        /// UTC time that the gap ended
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "GapEndTimeUTC")]
        public DateTime GapEndTime
        {
            // If this is never set it keeps DateTime.MinValue, which is also what gets serialized.
            get
            {
                return m_gapEndTimeUTC;
            }
            set
            {
                m_gapEndTimeUTC = value;
            }
        }
    }
}
