using System;

namespace JaldeMex.CCTV
{
	//----------------------------------------------------------------------
	///<summary>Represents a query used to filter devices out of a list. Has any combination of lists of:
	/// device types, device sub types, device locations, device ids, or query params 
	/// (these will be AND'ed together). If all are left blank or null then * is matched. The
	/// wild cards allowed for each supplied type are '*' and '?'. You cannot supply lists
	/// of device ID's at the same time as one of the other lists (use a query param field match).</summary>
	//----------------------------------------------------------------------
	[ Serializable ] public sealed class RCDeviceQuery : RCObject
	{
		/// <summary>
		/// With no lists set, IsAllDeviceQuery is true and every device matches.
		/// </summary>
		public RCDeviceQuery()
		{
		}
		
		public RCDeviceQuery( string[] deviceIDs )
		{
			// A non-empty ID list is required here; the DeviceList setter accepts null or empty
			// arrays.
			RCObject.ParamNotNullOrEmpty( deviceIDs );
			m_deviceIDs = deviceIDs;
		}

		//
		///<summary>Ask the device in the list to return recording metadata along with the device metadata</summary>
		//
		public bool WithRecordings
		{
			get { return m_withRecordings; }
			set { m_withRecordings = value; }
		}

		//
		///<summary>Returns true if the values for all properties are not set</summary>
		//
		public bool IsAllDeviceQuery
		{
			// An empty array counts as set here, so only null lists make this an all-device query.
			get { return m_deviceTypes == null && m_locations == null && m_deviceIDs == null
							&& m_queryParams == null && m_containerIDs == null && m_capabilities == null; }
		}

		//
		///<summary>List of device types to look for (empty or null = don't look for device types)</summary>
		//
		public string[] DeviceTypes
		{
			get { return m_deviceTypes; }
			set
			{
				if ( value != null )
				{
					// Cloned so the caller cannot change the query after it is assigned; the
					// getter returns the stored array itself.
					m_deviceTypes = value.Clone() as string[];
				}
				else
				{
					m_deviceTypes = null;
				}
			}
		}

		//
		///<summary>List of device locations to look for (empty or null = don't look for device locations)</summary>
		//
		public string[] Locations
		{
			get { return m_locations; }
			set
			{
				if ( value != null )
				{
					m_locations = value.Clone() as string[];
				}
				else
				{
					m_locations = null;
				}
			}
		}

		//
		///<summary>Exact match list of device IDs (empty or null = don't match device ID's) -
		///cannot be used with DeviceTypes, Locations, or QueryParams at the same time</summary>
		//
		public string[] DeviceList
		{
			get { return m_deviceIDs; }
			set
			{
				if ( value != null )
				{
					m_deviceIDs = value.Clone() as string[];
				}
				else
				{
					m_deviceIDs = null;
				}
			}
		}

		//
		///<summary>List of param name/value to match (empty or null = don't command match params)</summary>
		//
		public RCParam[] QueryParams
		{
			get { return m_queryParams; }
			set
			{
				if ( value != null )
				{
					// Clone copies only the array; the RCParam elements are shared with the
					// caller.
					m_queryParams = value.Clone() as RCParam[];
				}
				else
				{
					m_queryParams = null;
				}
			}
		}

		//
		///<summary>list of container device IDs to match  (empty or null = don't match on containers)</summary>
		//
		public string[] ContainerIDs
		{
			get { return m_containerIDs; }
			set
			{
				if ( value != null )
				{
					m_containerIDs = value.Clone() as string[];
				}
				else
				{
					m_containerIDs = null;
				}
			}
		}
		
		//
		///<summary>Local storage for the list of device types</summary>.
		//
		private string[] m_deviceTypes;

		//
		///<summary>Local storage for the list of device locations</summary>
		//
		private string[] m_locations;

		//
		///<summary>Local storage for the list of exact device IDs to match</summary>
		//
		private string[] m_deviceIDs;

		//
		///<summary>Local storage for the list of param name/values to match</summary>
		//
		private RCParam[] m_queryParams;

		//
		///<summary>Local storage for the list of container device IDs to match</summary>
		//
		private string[] m_containerIDs;

		//
		///<summary>Local storge for the list of device capabilities to match</summary>
		//
		private string[] m_capabilities;

		//
		///<summary>Set to true ask devices that match the criteria to return recording metadata along with the device metadata</summary>
		//
		private bool m_withRecordings;
	}
}
