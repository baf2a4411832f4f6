/*
 * Holds a device's discovery details as an ordered list of name/value entries. The list is read
 * from the XML in a discovery info's service data, and Serialise writes it back through the one
 * shared serializer. Values such as the host name and the connection URL pattern are stored as
 * entries through the indexer, so they also appear in the serialised text. The connection URL is
 * built by formatting that pattern with the address. The address and service ID come from the
 * discovery info, or are held directly by the subclass, which needs no discovery info.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;
using System.Xml.Serialization;

using System.Net;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Discovery
{
	/// <summary>
	/// Describes a discovered client or CCTV device.
	/// </summary>
	public class RCDiscData
	{
		public class Entry 
		{
			public Entry()
			{				
			}

			public Entry(string name, string value)
			{
				this.Name = name;
				this.Value = value;
			}

			public string Name;
			public string Value;
		}

		protected const string ParamConnUrlPattern = "connUrlPattern";

		protected const string ParamHostName = "hostname";

		[Obsolete("Use ParamConnUrlPattern instead")]
		protected const string ParamConnUrlObsolete = "connUrl";
	   	
		/// <summary>
		/// Static and shared by every instance, so the XML written by Serialise has the same Entry
		/// array shape that the constructor reads.
		/// </summary>
		private static XmlSerializer sm_ser = new XmlSerializer(typeof(Entry[]));
		private RCDiscoveryInfo m_discoveryInfo;

		public RCDiscData() : this(null)
		{
		}


		private List<Entry> m_entries = new List<Entry>();

		/// <summary>
		/// Deserialises the entries carried by the given discovery info.
		/// </summary>
		public RCDiscData(RCDiscoveryInfo inf)
		{
			m_discoveryInfo = inf;
			if(inf != null)
			{
				// The reader refuses DTDs and is given no resolver for external references.
				using(StringReader rdr = new StringReader(inf.ServiceData))
				using(XmlReader xrdr = XmlReader.Create(rdr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					Entry[] tmp = sm_ser.Deserialize(xrdr) as Entry[];
					m_entries = new List<Entry>(tmp);
				}
			}
		}

		public RCDiscoveryInfo DiscoveryInfo { get { return m_discoveryInfo; } }

		/// <summary>
		/// Each call returns a new array, but the Entry objects in it are shared, so changing an
		/// element's Value does change this data.
		/// </summary>
		public Entry[] Entries { get { return m_entries.ToArray(); } }

		public string Serialise()
		{
			using(StringWriter sw = new StringWriter())
			{
				sm_ser.Serialize(sw, m_entries.ToArray());
				return sw.ToString();
			}
		}

		/// <summary>
		/// Names match exactly and case-sensitively, and the first match wins. Get returns null for
		/// a missing name; set replaces the first match's value or appends a new entry.
		/// </summary>
		public string this[string name]
		{
			get
			{
				foreach(Entry ent in m_entries)
				{
					if(ent.Name == name)
					{
						return ent.Value;
					}
				}
				return null;
			}
			set
			{
				foreach (Entry ent in m_entries)
				{
					if (ent.Name == name)
					{
						ent.Value = value;
						return;
					}
				}
				m_entries.Add(new Entry(name, value));
			}
		}

		public virtual string HostName { get { return this[RCDiscData.ParamHostName]; } set { this[RCDiscData.ParamHostName] = value; } }

		public virtual string ConnUrlPattern { get { return this[RCDiscData.ParamConnUrlPattern]; } set { this[RCDiscData.ParamConnUrlPattern] = value; } }

		/// <summary>
		/// A pattern "{0}/live" yields the address text followed by "/live", and a null Address
		/// turns {0} into an empty string. With no pattern, the legacy connUrl entry is returned as
		/// it is.
		/// </summary>
		public virtual string ConnUrl
		{
			get
			{
				if (ConnUrlPattern == null)
					return this[ParamConnUrlObsolete];
				return string.Format(ConnUrlPattern, Address);
			}
		}

		public virtual IPAddress Address
		{
			get
			{
				if (DiscoveryInfo == null)
					return null;
				return DiscoveryInfo.FromAddress.Address;
			}
		}

		public virtual Guid ServiceID
		{
			get
			{
				if(DiscoveryInfo == null)
					return Guid.Empty;
				return DiscoveryInfo.ServiceID;
			}
		}

		public virtual string FriendlyName
		{
			get
			{
				if(Address == null)
					return HostName;
				return string.Format("{0} ({1})", HostName, Address.ToString());
			}
		}
	}

	/// <summary>
	/// Each instance gets a fresh random service ID, so two objects for the same address report
	/// different IDs.
	/// </summary>
	public class RCDirectDiscData : RCDiscData
	{
		private IPAddress m_ipAddress;
		private Guid m_serviceID;

		public RCDirectDiscData(IPAddress address, string connUrlPattern)
		{
			ParamCheck.NotNull(address);
			ParamCheck.NotNullOrEmpty(connUrlPattern);
			m_ipAddress = address;
			// Stored as an entry through the indexer, so the pattern is included in Serialise
			// output.
			ConnUrlPattern = connUrlPattern;
			m_serviceID = Guid.NewGuid();
		}

		public override IPAddress Address { get { return m_ipAddress; } }

		/// <summary>
		/// Only the getter is overridden, so setting still writes the hostname entry. With no such
		/// entry, the address text is used.
		/// </summary>
		public override string HostName { get { return base.HostName == null ? Address.ToString() : base.HostName; } }

		public override Guid ServiceID { get { return m_serviceID; } }
	}

}
