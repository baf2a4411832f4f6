/*
 * Keeps CCTV device records in an XML-backed typed DataSet and converts them to and from RCDevice
 * objects. Each device is a Devices row with child Targets, DeviceEvents and Params rows. FromRow
 * rebuilds an RCDevice from those rows, and AddDevice writes them and then calls Save. All members
 * except DeviceExists take SyncRoot. UpdateDevice removes the device and adds it again, restoring
 * the earlier copy if the add throws.
 */
using System;
using System.Data;
using System.Collections;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server.Store
{
	public sealed class RCXmlDeviceStore : RCXmlStoreBase, IRCDeviceStore
	{
		public RCXmlDeviceStore(string filepath) : this(filepath, true) {}
		public RCXmlDeviceStore(string filepath, bool mustClose) : base(filepath, typeof(Xsd.RCDeviceSet), mustClose) {}

		/// <summary>
		/// Gives an interface-typed reference to this object so that explicitly implemented members
		/// such as GetDevice can be called from inside the class.
		/// </summary>
		IRCDeviceStore IThis {get {return this;}}

		Xsd.RCDeviceSet DB {get {return DataSet as Xsd.RCDeviceSet;}}
		
		/// <summary>
		/// Returns null for a null row or one that is not a DevicesRow, so GetDevice yields null
		/// for an unknown ID. Only the first target row is used.
		/// </summary>
		private RCDevice FromRow(DataRow dataRow)
		{
			Xsd.RCDeviceSet.DevicesRow e = dataRow as Xsd.RCDeviceSet.DevicesRow;
			if(e == null) {return null;}

			Xsd.RCDeviceSet.TargetsRow[] tr = e.GetTargetsRows();
			if(tr.Length > 1)
			{
				LOG.WARN(true, "More than one target found for device {0}", e.FullName);
			}

			// Events--
			Xsd.RCDeviceSet.DeviceEventsRow[] er = e.GetDeviceEventsRows();
			// Every event row becomes raisable, and rows with RaiseEvent set are also added to
			// toRaise. For example, rows (Motion, true) and (Tamper, false) give raisable {Motion,
			// Tamper} and toRaise {Motion}.
			StringList raisable = new StringList(er.Length),
						toRaise = new StringList(er.Length);

			foreach(Xsd.RCDeviceSet.DeviceEventsRow r in er)
			{
				raisable.Add(r.EventType);
				if(r.RaiseEvent) {toRaise.Add(r.EventType);}
			}
			// Events++

			RCDevice d = new RCDevice(e.ID, e.Type, tr.Length > 0 ? tr[0].Target : null, e.FullName, e.Description, e.ContainerID, raisable.ToArray());
			d.EventsToRaise = toRaise.ToArray();

			// Params--
			Xsd.RCDeviceSet.ParamsRow[] rr = e.GetChildRows("DeviceParams") as Xsd.RCDeviceSet.ParamsRow[];
			// The as-cast gives null when the relation returns some other array type, and in that
			// case no params are copied.
			if(rr != null)
			{
				foreach(Xsd.RCDeviceSet.ParamsRow r in rr) {d[r.Name] = RCParam.FromStringPair(r.Name, r.Value);}
			}
			// Params++

			return d;
		}

		/// <summary>
		/// to filter out Devices without given params
		/// </summary>
		private bool MatchParams(RCParam[] queryParams, Xsd.RCDeviceSet.DevicesRow dev) {
			
			// An empty query matches every device. Otherwise a device with no params fails, and
			// each query param needs a row with the same name and serialized value, so all of them
			// must match.
			if(queryParams == null || queryParams.Length == 0) {
				return true;
			}

			Xsd.RCDeviceSet.ParamsRow[] devRows = dev.GetParamsRows();
			if(devRows == null || devRows.Length == 0) {
				return false;
			}

			bool found;
			foreach(RCParam rp in queryParams)
			{
				found = false;
				foreach(Xsd.RCDeviceSet.ParamsRow devRow in devRows)
				{
					if(devRow.Name == rp.FullName && devRow.Value == rp.SerializeValue()) {
						found = true;
						break; //got the matching name... break from inner
					}
				}

				if(!found) {
					//none of the combi matches...
					//test failed
					return false;
				}
			}
			return true;
		}

		#region IRCDeviceStore Members
		RCDevice IRCDeviceStore.GetDevice(string deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);
			using(SyncRoot.Enter())
			{
				// Find looks the device up by primary key and returns null when it is absent.
				return FromRow(DB.Devices.Rows.Find(deviceID));
			}
		}

		RCDevice [] IRCDeviceStore.QueryDevices(RCDeviceQuery query)
		{
			ParamCheck.NotNull(query);

			using(SyncRoot.Enter())
			{
				ArrayList lst = new ArrayList();

				foreach(Xsd.RCDeviceSet.DevicesRow d in DB.Devices)
				{
					// An all-device query skips every filter. Otherwise the filters run in turn:
					// any one of them failing skips the device, and within a single filter list
					// any one entry is enough.
					if(!query.IsAllDeviceQuery)
					{
						//if query locations is not all locations (ie. . okay if query is null or location is {})
						if(query.Locations != null && query.Locations.Length > 0)
						{
							bool foundLoc = false;
							foreach(string loc in query.Locations)
							{
								if(Contains(d.FullName, loc)) {foundLoc = true; break;}
							}
							if(!foundLoc) {continue;}
						}

						//if query types is not all types (ie. okay if query is null or device type is {})
						if(query.DeviceTypes != null && query.DeviceTypes.Length > 0)
						{
							bool foundType = false;
							foreach(string t in query.DeviceTypes)
							{
								if(d.Type == t) {foundType = true; break;}
							}
							if(!foundType) {continue;}
						}

						// if query Devices is not all, that is, query.DeviceList does not contain {} (null or empty string)
						if(query.DeviceList != null && query.DeviceList.Length > 0)
						{
							bool foundItem = false;
							foreach(string item in query.DeviceList)
							{
								if(d.ID == item) { foundItem = true; break; }
							}
							if(!foundItem) { continue; }
						}

						if(!MatchParams(query.QueryParams, d))
						{
							continue;
						}

						//now check container Id's to filter the query
						if(query.ContainerIDs != null && query.ContainerIDs.Length > 0)
						{
							bool foundItem = false;
							foreach(string item in query.ContainerIDs)
							{
								// Empty container IDs are ignored, so a list holding only empty
								// strings excludes every device.
								if(!string.IsNullOrEmpty(item) && d.ContainerID == item)
								{
									foundItem = true;
									break;
								}
							}
							if(!foundItem) {continue;}
						}
					}
					

					lst.Add(FromRow(d));
				}

				return (RCDevice[])lst.ToArray(typeof(RCDevice));
			}
		}
		
		public void RemoveDevice(string deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);

			using(SyncRoot.Enter())
			{
				DataRow d = DB.Devices.Rows.Find(deviceID);
				if(d == null) {return;} // hum.... it isnt there anyway. Return to caller
				DB.Devices.Rows.Remove(d);
				// Each removal is saved at once.
				Save();
			}
		}

		string IRCDeviceStore.UpdateDevice(RCDevice device)
		{
			ParamCheck.NotNull(device);
			using(SyncRoot.Enter())
			{
				// back it up.
				RCDevice old = IThis.GetDevice(device.DeviceID);
				// Removing first frees the device's key, so the re-add does not collide with the
				// old row.
				RemoveDevice(device.DeviceID);
				try
				{
					// send new device - if something is wrong back up is restored from the catch
					string s = AddDevice(device);
					if(s == null) {throw new InvalidOperationException("Failed to add updated device");}
					return s;
				}
				catch(Exception)
				{
					// old is null when the device did not exist before, and then nothing is
					// restored.
					if(old != null) {AddDevice(old);}
					throw;
				}
			}
		}

		bool IRCDeviceStore.DeviceExists(string deviceID)
		{
			// Reads without taking SyncRoot.
			return DB.Devices.FindByID(deviceID) != null;
		}

		public string AddDevice(RCDevice dev)
		{
			ParamCheck.NotNull(dev);
			using(SyncRoot.Enter())
			{
				Xsd.RCDeviceSet.DevicesRow d = DB.Devices.AddDevicesRow(dev.DeviceID, dev.DeviceType, dev.FullName, dev.Description, dev.ContainerID);

				// Target
				if(dev.HasTarget)
				{
					try
					{
						DB.Targets.AddTargetsRow(dev.Target, d);
					}
					catch(ConstraintException)
					{
						// Takes back the device row that was just added, so a target key conflict
						// leaves no device without its target.
						DB.Devices.RemoveDevicesRow(d); // key constraint - target already exist!
						throw;
					}
				}

				// Events
				if(dev.HasEvents)
				{
					// Each raisable event gets one row, flagged when it is also in EventsToRaise.
					// Events listed only in EventsToRaise are not stored.
					StringList evts = new StringList(dev.EventsToRaise);
					foreach(string e in dev.RaisableEvents)
					{
						bool toRaise = evts.Contains(e);
						DB.DeviceEvents.AddDeviceEventsRow(d, e, toRaise);
					}
				}

				// Params
				foreach(RCParam p in dev)
				{
					// Values are stored as serialized strings, the same form that MatchParams
					// compares and FromRow parses.
					DB.Params.AddParamsRow(d, p.FullName, p.SerializeValue());
				}

				Save();

				return dev.DeviceID;
			}
		}

		#endregion
	}
}
