using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// control class for UI Device Control.
	/// </summary>
	public class RCDeviceControl : RCBaseControl
	{
		#region Fields

		private RCDeviceQuery m_query;
		private List<string> m_subTypeFilter = null;

		/// <summary>
		/// Container class for a list of devices
		/// </summary>
		private sealed class DeviceTable : Dictionary<string, RCDevice>
		{
		}

		private DeviceTable m_devices = new DeviceTable();
		private Dictionary<string, int> m_countSubDevicesDict = new Dictionary<string, int>();

		// querying support
		private bool m_isQuerying = false;
		private bool m_queryNeeded = false;

		#endregion

		/// <summary>
		/// New control instance.
		/// </summary>
		public RCDeviceControl()
		{
			InitializeComponent();
		}

		#region Event handlers

		private void PrivOnDeviceAdded(object sender, RCDevClientEventArgs e)
		{
			// Device client events can arrive on another thread, so the call is re-posted to the
			// UI thread before the table is touched.
			if (this.InvokeRequired == true)
			{
				BeginInvoke(new RCDevClientEventHandler(PrivOnDeviceAdded), sender, e);
				return;
			}

			try
			{
				// The event id travels as the async state so OnDeviceGot knows whether to raise
				// Added or Updated.
				DeviceClient.BeginGetDeviceInfo(e.DeviceID, OnDeviceGot, DeviceAddedEvent);
			}
			catch (System.Exception eerr)
			{
				HandleException(eerr);
			}
		}

		private void OnDeviceGot(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired == true)
			{
				BeginInvoke(new AsyncCallback(OnDeviceGot), asyncResult);
				return;
			}

			try
			{
				RCDevice device = DeviceClient.EndGetDeviceInfo(asyncResult);
				if (device == null)
				{
                    // got unavailable, return
                    // no events to fire, because this device wasn't in our 
                    // list to start with.
					return;
				}

                // We got a device, add or update our list, and signal an event

                // replace, because this could have come from a device update
                // event, too
				m_devices[device.DeviceID] = device;

				// Any async state other than the two event ids updates the table without raising
				// an event.
				switch (asyncResult.AsyncState as string)
				{
					case DeviceAddedEvent:
						OnDeviceAdded(new RCTargetEventArgs(device));
						break;

					case DeviceUpdatedEvent:
						OnDeviceUpdated(new RCTargetEventArgs(device));
						break;
				}
			}
			catch (System.Exception eerr)
			{
				HandleException(eerr);
			}
		}

		private void PrivOnDeviceUpdated(object sender, RCDevClientEventArgs e)
		{
			if (this.InvokeRequired == true)
			{
				BeginInvoke(new RCDevClientEventHandler(PrivOnDeviceUpdated), sender, e);
				return;
			}

			try
			{
				DeviceClient.BeginGetDeviceInfo(e.DeviceID, OnDeviceGot, DeviceUpdatedEvent);
			}
			catch (System.Exception eerr)
			{
				HandleException(eerr);
			}
		}

		private void PrivDeviceRemoved(object sender, RCDevClientEventArgs e)
		{
			if (this.InvokeRequired == true)
			{
				BeginInvoke(new RCDevClientEventHandler(PrivDeviceRemoved), sender, e);
				return;
			}

            // Removing an unknown ID does nothing, but the delete event is still raised with a
            // placeholder device built from the ID.
            m_devices.Remove(e.DeviceID);
            OnDeviceDeleted(new RCTargetEventArgs(RCDevice.DeletedDevice(e.DeviceID)));
        }

		#endregion

		#region Control

		/// <summary>
		/// Performs query.
		/// </summary>
		private void PerformQuery()
		{
			// not in runtime, do nothing
			if (this.IsInRuntime == false || DeviceClient == null)
			{
				return;
			}

			// if we are querying, need to query again
			if (m_isQuerying == true)
			{
				// Requests made while a query is in flight collapse into a single rerun, which
				// starts from the finally block in OnDevicesQueried.
				m_queryNeeded = true;
				return;
			}

			// querying...
			m_isQuerying = true;

			// create new if null
			RCDeviceQuery query = DeviceQuery;
			if (query == null)
			{
				query = new RCDeviceQuery();
			}

			// query devices
			try
			{
				if (query.WithRecordings == false)
				{
					// The query object is passed as the async state so the callback ends the call with
					// the matching End method, even if DeviceQuery changes in the meantime.
					DeviceClient.BeginQueryDevices(query, OnDevicesQueried, query);
				}
				else
				{
					DeviceClient.BeginQueryRecordings(query, new RCDevRecQuery(), OnDevicesQueried, query);
				}
			}
			catch
			{
				m_isQuerying = false;
				throw;
			}
		}

		/// <summary>
		/// Query callback.
		/// </summary>
		/// <param name="asyncResult"></param>
		private void OnDevicesQueried(IAsyncResult asyncResult)
		{
			if (this.InvokeRequired == true)
			{
				BeginInvoke(new AsyncCallback(OnDevicesQueried), asyncResult);
				return;
			}

			// no longer querying
			m_isQuerying = false;

			// finish off query...
			try
			{
				RCDeviceQuery query = asyncResult.AsyncState as RCDeviceQuery;
				if (query == null)
				{
					throw new System.Exception("Device query has been lost!!");
				}

				// get device list
				RCDevice[] mylist = null;
				if (query.WithRecordings == false)
				{
					mylist = DeviceClient.EndQueryDevices(asyncResult);
				}
				else
				{
					// get devices from recordings
					RCDevRecQueryResult result = DeviceClient.EndQueryRecordings(asyncResult);
					RCDevRec[] records = result.Recordings;

                    // build dictionary of devices, and recordings associated:
                    //  RCDevHolding objects in the parameter list
                    Dictionary<string, RCDevice> deviceMap = new Dictionary<string, RCDevice>();
                    foreach (RCDevRec rec in records)
                    {
                        // Recordings are grouped by device. The first recording for a device
                        // attaches a new playback drag operation to it, and later recordings for the
                        // same device are added to that operation as extra targets.
                        if (deviceMap.ContainsKey(rec.Device.DeviceID) == false)
                        {
                            // add new device
                            deviceMap.Add(rec.Device.DeviceID, rec.Device);

                            // create new drag object
                            RCDevice device = rec.Device;
                            RCDragOperation drag = new RCDragOperation( RCDragOperation.DragOp.Playback );
                            drag.AddTarget(new RCDragTarget(rec));

                            //attach drag to device
                            device.SetParam(RCDevConst.Params.AssociatedDragOperation,
                                drag);
                        }
                        else
                        {
                            // existing device, so insert rec
                            RCDevice device = deviceMap[rec.Device.DeviceID];
                            RCParam param = device.GetParam(RCDevConst.Params.AssociatedDragOperation);

                            // get associated drag/drop operation
                            RCDragOperation drag = param.AsObject as RCDragOperation;
                            if (drag != null)
                            {
                                // add rec
                                drag.AddTarget(new RCDragTarget(rec));
                            }
                        }
                    }

                    // convert map into array
                    mylist = new RCDevice[deviceMap.Count];
                    deviceMap.Values.CopyTo(mylist, 0);
				}

				if (m_subTypeFilter != null)
				{
					// Filter out devices based on subtype.
					List<RCDevice> filteredDevices = new List<RCDevice>();

					List<string> removeCouldidates = new List<string>();
					// Reject subdevices with filtered-out subtypes.
					foreach (RCDevice device in mylist)
					{
						// The first pass looks only at complex devices. One with no subtype is
						// kept, one whose subtype is in the filter is kept, and any other is
						// recorded for removal. For example, with filter {"A"}, a complex device X
						// of subtype "B" is dropped.
						if (device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
						{
							// need to exclude SubType.
							string subtype = device.GetStringValue("PelviVel.Devices.Param.SubType.String", null);
							if (string.IsNullOrEmpty(subtype))
							{
								LOG.WARN(true, "Complex Device {0} does not contain a subtype.", device.FullName);
								// Allow such devices.  
								filteredDevices.Add(device);
							}
							else if (m_subTypeFilter.Contains(subtype))
							{
								// this device falls within the filtered Subtype. Allow it.
								filteredDevices.Add(device);
							}
							else
							{
								// If this device was filtered out due to subtype filter,
								// potential candidate to remove so we don't have orphan devices.
								removeCouldidates.Add(device.DeviceID);
							}
						}
					}

					// Reject sub-devices that have rejected containers.
					foreach (RCDevice device in mylist)
					{
						// The second pass keeps non-complex devices unless their container was
						// rejected. Continuing the example, a camera with ContainerID X is
						// dropped, while a device with no container is kept.
						if (device.DeviceType != "PelviVel.Devices.Type.ComplexDevice")
						{
							if (device.ContainerID != null)
							{
								if (!removeCouldidates.Contains(device.ContainerID))
								{
									filteredDevices.Add(device);
								}
							}
							else
							{
								// no container at all (io?)
								filteredDevices.Add(device);
							}
						}
					}

					// switch to filtered list
					mylist = filteredDevices.ToArray();
				}

				// signal event
				OnDeviceListUpdated(mylist);

				// clear out old list
				m_devices.Clear();
				// Counts are rebuilt per DeviceType. For example, three devices of one type and
				// one of another give the values 3 and 1.
				m_countSubDevicesDict = new Dictionary<string, int>();

				// rebuild list
				foreach (RCDevice device in mylist)
				{
					if (m_countSubDevicesDict.ContainsKey(device.DeviceType) == false)
					{
						m_countSubDevicesDict.Add(device.DeviceType, 0);
					}
					m_countSubDevicesDict[device.DeviceType]++;
					m_devices.Add(device.DeviceID, device);
				}
			}
			catch (System.Exception eerr)
			{
				HandleException(eerr);
			}
			finally
			{
				// The rerun happens even when processing threw, so a query requested mid-flight is
				// never lost.
				if (m_queryNeeded == true)
				{
					m_queryNeeded = false;
					PerformQuery();
				}
			}
		}
		#endregion

		#region BaseControl Overriden Control

		/// <summary>
		/// Adds required services.
		/// </summary>
		/// <param name="list"></param>
		protected override void ListRequiredServices(TypeList list)
		{
			list.Add(typeof(IRCDeviceManager));
			base.ListRequiredServices(list);
		}

		protected override void OnLoggedIn(System.EventArgs e)
		{
			if (DeviceClient != null)
			{
				// Handlers are attached only after login. Unsubscribing with a new delegate works
				// because delegates compare by target and method.
				DeviceClient.DeviceAdded += new RCDevClientEventHandler(PrivOnDeviceAdded);
				DeviceClient.DeviceUpdated += new RCDevClientEventHandler(PrivOnDeviceUpdated);
				DeviceClient.DeviceRemoved += new RCDevClientEventHandler(PrivDeviceRemoved);
			}

			base.OnLoggedIn(e);
		}

		protected override void OnLoggedOut(System.EventArgs e)
		{
			if (DeviceClient != null)
			{
				DeviceClient.DeviceAdded -= new RCDevClientEventHandler(PrivOnDeviceAdded);
				DeviceClient.DeviceUpdated -= new RCDevClientEventHandler(PrivOnDeviceUpdated);
				DeviceClient.DeviceRemoved -= new RCDevClientEventHandler(PrivDeviceRemoved);
			}

			base.OnLoggedOut(e);
		}
		#endregion

		#region Virtual functions

		/// <summary>
		/// Called when the device list has been refreshed.
		/// </summary>
		protected virtual void OnDeviceListUpdated(RCDevice[] list)
		{
		}

		/// <summary>
		/// Fires an event when a device is added.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDeviceAdded(RCTargetEventArgs e)
		{
			CallEventAsync(DeviceAddedEvent, e);
		}

		/// <summary>
		/// Fires an event when a device is deleted.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDeviceDeleted(RCTargetEventArgs e)
		{
			CallEventAsync(DeviceRemovedEvent, e);
		}

		/// <summary>
		/// Fires an event when a device event is updated.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDeviceUpdated(RCTargetEventArgs e)
		{
			CallEventAsync(DeviceUpdatedEvent, e);
		}
		#endregion

		#region Extra Operations

		/// <summary>
		/// Refresh device listing.
		/// </summary>
		protected void RefreshDevices()
		{
			PerformQuery();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Sets or gets the device query.  Setting a new query will
		/// send the query to the server if it is in runtime.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		protected RCDeviceQuery DeviceQuery
		{
			get
			{
				return m_query;
			}
			set
			{
				m_query = value;
				// Every assignment, including assigning the same query again, starts a query when
				// the control is in runtime.
				PerformQuery();
			}
		}

		/// <summary>
		/// Gets/sets subtype for device lists.
		/// SubDevices of this subtype will be shown in device lists, baseline devices are always 
		/// shown.
		/// </summary>
		protected string[] SubTypeFilter
		{
			get
			{
				if (m_subTypeFilter == null)
				{
					return null;
				}
				else
				{
					// A copy is returned so callers cannot change the filter list.
					return m_subTypeFilter.ToArray();
				}
			}

			set
			{
				// Null or an empty array both turn filtering off, so every device passes.
				if (value != null && value.Length > 0)
				{
					m_subTypeFilter = new List<string>(value);
				}
				else
				{
					m_subTypeFilter = null;
				}
			}
		}
		#endregion

		#region Runtime operations

		/// <summary>
		/// Returns a count of the number of devices of a certain type
		/// </summary>
		/// <param name="deviceType"></param>
		/// <returns></returns>
		public int CountDevices(string deviceType)
		{
			// An unknown type counts as zero instead of throwing.
			if (m_countSubDevicesDict.ContainsKey(deviceType) == false)
			{
				return 0;
			}
			return m_countSubDevicesDict[deviceType];
		}

		/// <summary>
		/// Gets a list of devices with the specified type.
		/// </summary>
		/// <param name="deviceType"></param>
		/// <returns></returns>
		public RCDevice[] GetDevices(string deviceType)
		{
			List<RCDevice> devices = new List<RCDevice>();

			foreach (KeyValuePair<string, RCDevice> kp in m_devices)
			{
				if (kp.Value.DeviceType == deviceType)
				{
					devices.Add(kp.Value);
				}
			}

			return devices.ToArray();
		}

		/// <summary>
		/// gets a device of a specified id, or null if it doesn't exist.
		/// </summary>
		/// <param name="deviceID"></param>
		/// <returns></returns>
		public RCDevice GetDevice(string deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);

			if (m_devices.ContainsKey(deviceID) == false)
			{
				return null;
			}
			return m_devices[deviceID];
		}

		/// <summary>
		/// Gets the device client.
		/// </summary>
		[Browsable(false)]
		public RCDeviceClient DeviceClient
		{
			get
			{
				// This is null when no IRCDeviceManager service is available, and PerformQuery
				// then does nothing.
				return GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient;
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Fires when a new device is added to the system.
		/// </summary>
		[Browsable(true)]
		[Category("Devices")]
		public event RCTargetEventHandler DeviceAdded
		{
            add
            {
                AddHandler(DeviceAddedEvent, value);
            }
            remove
            {
                RemoveHandler(DeviceAddedEvent, value);
            }
		}

		/// <summary>
		/// Fires when a device is removed from the system
		/// </summary>
		[Browsable(true)]
		[Category("Devices")]
		public event RCTargetEventHandler DeviceRemoved
		{
			add
			{
				AddHandler(DeviceRemovedEvent, value);
			}
			remove
			{
				RemoveHandler(DeviceRemovedEvent, value);
			}
		}

		/// <summary>
		/// Fires when a device has been updated.
		/// </summary>
		[Browsable(true)]
		[Category("Devices")]
		public event RCTargetEventHandler DeviceUpdated
		{
			add
			{
				AddHandler(DeviceUpdatedEvent, value);
			}
			remove
			{
				RemoveHandler(DeviceUpdatedEvent, value);
			}
		}

		/// <summary>
		/// Event id for Device Added.
		/// </summary>
		private const string DeviceAddedEvent = "DeviceAddedEvent";

		/// <summary>
		/// Event id for Device Removed
		/// </summary>
		private const string DeviceRemovedEvent = "DeviceRemovedEvent";

		/// <summary>
		/// Event id for Device Updated
		/// </summary>
		private const string DeviceUpdatedEvent = "DeviceUpdatedEvent";

		#endregion

		#region Complex Device stuffs

		/// <summary>
		/// Creates a complex device with a null ID, a full name built from name and location, and
		/// the type and address stored as parameters. The server call uses the current
		/// DeviceClient.
		/// </summary>
		public System.IAsyncResult BeginAddNetDevice(string typeID, string friendlyType, string name, string location, string address, string notes, AsyncCallback callback, object asyncState)
		{
			ParamCheck.NotNullOrEmpty(typeID);
			ParamCheck.NotNullOrEmpty(friendlyType);
			ParamCheck.NotNullOrEmpty(address);

			// create device
			RCDevice device = new RCDevice(
				"PelviVel.Devices.Type.ComplexDevice",
				null,
				RCDevice.GetFullName(name, location),
				notes,
				null);

			// set type details
			device.SetParam("PelviVel.Devices.Param.ComplexFriendlyType.String", friendlyType);
			device.SetParam("PelviVel.Devices.Param.ComplexType.String", typeID);
			device.SetParam("PelviVel.Devices.Param.NetworkAddress.String", address);

			// create on server
			return DeviceClient.BeginAddDevice(device, callback, asyncState);
		}

		public void EndAddNetDevice(IAsyncResult asyncResult)
		{
			DeviceClient.EndAddDevice(asyncResult);
		}

		#endregion

        #region Dispose

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

		#region Designer generated code

        private IContainer components;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RCDeviceControl
            // 
            this.Name = "RCDeviceControl";
            this.ResumeLayout(false);

        }

		#endregion
	}
}
