/*
 * Keeps devices in memory in a dictionary keyed by DeviceID, and answers queries by scanning every
 * stored device. AddDevice rejects an ID that is already stored, while UpdateDevice inserts or
 * replaces. Closing the store does nothing.
 */
namespace JaldeMex.CCTV.Server.Store {
	using System;
	using System.Collections.Generic;
	
	using JaldeMex.CCTV;
	
	/// <summary>
	/// Memory based device store.
	/// </summary>
	public sealed class RCMemDeviceStore : IRCDeviceStore, IRCServerStore {
		
		public RCMemDeviceStore() {}
		
		#region IRCDeviceStore implementation
		private Dictionary<string, RCDevice> m_table = new Dictionary<string, RCDevice>();
		
		RCDevice IRCDeviceStore.GetDevice(string deviceID) {
			// Unknown IDs return null instead of throwing KeyNotFoundException.
			if(m_table.ContainsKey(deviceID)) {
				return m_table[deviceID];
			} else {
				return null;
			}
		}
		
		RCDevice[] IRCDeviceStore.QueryDevices(RCDeviceQuery query) {
			List<RCDevice> results = new List<RCDevice>();
			foreach(RCDevice device in m_table.Values) {
				// An all-device query skips every filter. Otherwise each non-empty criterion must
				// be met, matching any one of its values, and a device that fails any criterion is
				// dropped by continue.
				if(!query.IsAllDeviceQuery) {
					if(query.Locations != null && query.Locations.Length > 0) {
						bool found = false;
						foreach(string loc in query.Locations) {
							// Locations match as a prefix of FullName, so a location "A" matches
							// every device whose FullName begins with "A".
							if(device.FullName.StartsWith(loc)) {
								found = true;
								break;
							}
						}
						if(!found) continue;
					}
					if(query.DeviceTypes != null && query.DeviceTypes.Length > 0) {
						bool found = false;
						foreach(string type in query.DeviceTypes) {
							if(device.DeviceType == type) {
								found = true;
								break;
							}
						}
						if(!found) continue;
					}
					if(query.DeviceList != null && query.DeviceList.Length > 0) {
						bool found = false;
						foreach(string element in query.DeviceList) {
							if(device.DeviceID == element) {
								found = true;
								break;
							}
						}
						if(!found) continue;
					}
					if(query.QueryParams != null && query.QueryParams.Length > 0) {
						bool queryMatches = true;
						foreach(RCParam queryParam in query.QueryParams) {
							// Every query parameter must exist on the device under the same
							// FullName with an equal value; a single miss rejects the device.
							RCParam deviceParam = ((RCParamObject)device)[queryParam.FullName];
							if(deviceParam == null) {
								queryMatches = false;
								break;
							}
							if(deviceParam.FullName != queryParam.FullName) {
								queryMatches = false;
								break;
							}
							// Values are compared by Equals, not by reference, so two boxed equal
							// numbers or two separate equal strings count as a match.
							if(!object.Equals(deviceParam.AsObject, queryParam.AsObject)) {
								queryMatches = false;
								break;
							}
						}
						if(!queryMatches) continue;
					}
					if(query.ContainerIDs != null && query.ContainerIDs.Length > 0) {
						bool found = false;
						foreach(string query_container_id in query.ContainerIDs) {
							// Null or empty container IDs in the query never match, so a list
							// holding only empty IDs rejects every device.
							if(!String.IsNullOrEmpty(query_container_id) && device.ContainerID == query_container_id) {
								found = true;
								break;
							}
						}
						if(!found) continue;
					}
				}
				results.Add(device);
			}
			
			return results.ToArray();
		}
		
		void IRCDeviceStore.RemoveDevice(string deviceID) {
			m_table.Remove(deviceID);
		}
		
		string IRCDeviceStore.UpdateDevice(RCDevice device) {
			// Inserts or replaces by DeviceID. AddDevice, by contrast, throws ArgumentException
			// for an ID that is already stored.
			m_table[device.DeviceID] = device;
			
			return device.DeviceID;
		}
		
		string IRCDeviceStore.AddDevice(RCDevice device) {
			m_table.Add(device.DeviceID, device);
			
			return device.DeviceID;
		}
		
		bool IRCDeviceStore.DeviceExists(string deviceID) {
			return m_table.ContainsKey(deviceID);
		}
		#endregion
		
		bool IRCServerStore.RequiresClose {
			get { return false; }
		}
		
		void IRCServerStore.Close() {
			// nothing needed
		}
	}
}
