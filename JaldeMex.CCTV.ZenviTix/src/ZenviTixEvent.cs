/*
 * Holds one event as a serializable contract, built either fresh from a type, resource ID and
 * parameter array or by copying an RCEvent. Only the timestamp, ID and type are required members;
 * resource, location, source and parameters may be absent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <remarks>
	/// This is a copy of RCEvent, with translations and serialization support
	/// </remarks>
	[DataContract]
	public class ZenviTixEvent
	{
		public ZenviTixEvent(string eventType,string resourceID,ZenviTixParam[] eventParams)
		{
			// A new event is stamped with the current UTC time and a fresh GUID written as 32 hex
			// digits with no hyphens; Location and Source stay null.
			m_utcTimestamp = DateTime.UtcNow;
			m_eventID=Guid.NewGuid().ToString("N");
			m_eventType=eventType;
			m_resourceID=resourceID;
			// The caller's array is kept by reference, so later changes to it show in Params.
			m_params=eventParams;
		}

		public ZenviTixEvent(RCEvent evt)
		{
			m_utcTimestamp=evt.Timestamp.UniversalTime;
			m_eventID=evt.EventID;
			m_strLocation=evt.Location;
			m_strSource=evt.Source;

			m_eventType=evt.EventType;
			m_resourceID=evt.ResourceID;

			// Each RCParam is flattened to a name/value pair of its FullName and serialized value,
			// keeping the enumeration order.
			var list=new List<ZenviTixParam>();

			foreach(RCParam rcParam in evt)
			{
				list.Add(new ZenviTixParam(rcParam.FullName,rcParam.SerializeValue()));
			}
			m_params=list.ToArray();
		}

		[DataMember(IsRequired=true)]
		public DateTime	UtcTimestamp
		{
			get { return m_utcTimestamp;	}
			set { m_utcTimestamp=value;	}
		}
		[DataMember(IsRequired=true)]
		public string		EventID
		{
			get { return m_eventID;	}
			set { m_eventID=value;	}
		}
		[DataMember(IsRequired=false)]
		public string		ResourceID
		{
			get { return m_resourceID;	}
			set { m_resourceID=value;		}
		}
		[DataMember(IsRequired=false)]
		public string		Location
		{
			get { return m_strLocation; }
			set { m_strLocation=value;	}
		}
		[DataMember(IsRequired=false)]
		public string		Source
		{
			get { return m_strSource; }
			set { m_strSource=value;	}
		}
		[DataMember(IsRequired=true)]
		public string		EventType
		{
			get { return m_eventType;	}
			set { m_eventType=value;	}
		}
		[DataMember(IsRequired=false)]
		public ZenviTixParam[]	Params
		{
			get { return m_params;	}
			set { m_params=value;	}
		}

		DateTime		m_utcTimestamp;
		string			m_eventID;
		string			m_eventType;
		string			m_resourceID;
		string			m_strLocation;
		string			m_strSource;
		ZenviTixParam[]	m_params;
	}
}
