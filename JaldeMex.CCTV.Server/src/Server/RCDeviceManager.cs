using System;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// The device manager service.
	/// </summary>
	[RCEvent(new string[] {
		"PelviVel.Recording.Event.DiskSpaceCritical",
		"PelviVel.Recording.Event.DiskSpaceLow",
		"PelviVel.Devices.Event.StreamLost"
		},
		CanRaiseAlarm = true, PropagateToClient = true)]
	[RCEvent(new string[] {
		"PelviVel.Devices.Event.MotionDetection",
		"PelviVel.Devices.Event.MotionStopped",
		"PelviVel.Devices.Event.BehaviourStarted",
		"PelviVel.Devices.Event.BehaviourStopped",
		"PelviVel.Devices.Event.RecognitionStarted",
		"PelviVel.Devices.Event.RecognitionStopped",
		"PelviVel.Devices.Event.TriggerAlarm",
		"PelviVel.Devices.Event.VideoLost",
		"PelviVel.Devices.Event.VideoRestored",
		"PelviVel.Event.CustomEvent"
		},
		PropagateToClient = false, CanRaiseAlarm = true)]
	[RCEvent(new string[] {
		"PelviVel.Devices.Event.DeviceConnected",
		"PelviVel.Devices.Event.DeviceDisconnected",
		})]
	[RCEvent(new string[] {
		"PelviVel.Devices.Event.DeviceAdded",
		"PelviVel.Devices.Event.DeviceRemoved",
		"PelviVel.Devices.Event.DeviceUpdated",
		"PelviVel.Devices.Event.OutputUpdated",
		"PelviVel.Devices.Event.CommsLost",
		"PelviVel.Devices.Event.CommsRestored",
		}, PropagateToClient = true)]
	public class RCDeviceManager
		: RCClientServiceBase, IRCDeviceManager, IRCServerDevices, IRCResContainer
	{
		#region Private Constants

		/// <summary>A device was added</summary>
		private const String DeviceAddedEvent = "DeviceAdded";
		/// <summary>A device was removed</summary>
		private const String DeviceRemovedEvent = "DeviceRemoved";
		/// <summary>A device was amended</summary>
		private const String DeviceUpdatedEvent = "DeviceUpdated";
		/// <summary>A device has lost access to its communications</summary>
		private const String DeviceCommsLostEvent = "DeviceCommsLost";
		/// <summary>A device has regained access to its communications</summary>
		private const String DeviceCommsRestoredEvent = "DeviceCommsRestored";

		#endregion

		#region Static Fields

		/// <summary>
		/// Information about this service.
		/// </summary>
		private static RCServiceInfo sm_info =
			new RCServiceInfo("PelviVel.Devices", typeof(IRCDeviceManager));

		#endregion
		
		#region Private Fields

		/// <summary>
		/// The store of devices.
		/// </summary>
		private JaldeMex.CCTV.Server.Store.IRCDeviceStore m_deviceDb;
		/// <summary>
		/// Object responsible for deciding if a device can be recorded
		/// to.
		/// </summary>
		private IRCRecordArbitrate m_recArbitrator;

		#endregion
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="deviceDb">The object that connects to, and provides information about, the database of devices.</param>
		public RCDeviceManager(
			JaldeMex.CCTV.Server.Store.IRCDeviceStore deviceDb
			) : this(deviceDb, null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="deviceDb">The object that connects to, and provides information about, the database of devices.</param>
		/// <param name="recArbitrate">
		/// The object that creates recordings from a device, given a set of
		/// option parameters related to the device itself.
		/// </param>
		public RCDeviceManager(
			JaldeMex.CCTV.Server.Store.IRCDeviceStore deviceDb,
			IRCRecordArbitrate recArbitrate
			) : base(sm_info)
		{
			ParamCheck.NotNull(deviceDb);

			LOG.INFO(
				true,
				"RCDevice store initialised using {0} database",
				deviceDb.GetType().FullName
				);

			// Store params
			m_deviceDb = deviceDb;

			// Check that there is an arbitrator passed in
			if (recArbitrate != null)
			{
				// Use it
				m_recArbitrator = recArbitrate;
			}
			else
			{
				// Use the default
				m_recArbitrator = new RCArbitratorLocationLoad();
			}

			// Register the device query object with the netdev manager so
			// that it can perform device queries during setup.
			NetDevMgr.DeviceQuery = new DeviceQuery(this);
		}

		#endregion

		private IRCRecordArbitrate RecordArbitrate
		{
			get { return m_recArbitrator; }
		}

		private RCNetDevMgr NetDevMgr
		{
			get { return RCNetDevMgr.Instance; }
		}

		/// <summary>
		/// Reference to this service as a interface type.  Required
		/// for certain inline operations
		/// </summary>
		/// <remarks>
		/// Accessing the 'this' special variable as an interface type
		/// does not appear to be allowed, despite it being a IRCDeviceManager.
		/// This method is a short-cut to casting 'this' to that interface
		/// type.
		/// </remarks>
		private IRCDeviceManager IThis
		{
			get { return this; }
		}
		
		#region Events

		/// <summary>
		/// Indicates that a device has been added.
		/// </summary>
		public event RCDeviceServerEventHandler DeviceAdded
		{
			add { AddHandler(DeviceAddedEvent, value); }
			remove { RemoveHandler(DeviceAddedEvent, value); }
		}

		/// <summary>
		/// Indicates that a device has been removed.
		/// </summary>
		public event RCDeviceServerEventHandler DeviceRemoved
		{
			add { AddHandler(DeviceRemovedEvent, value); }
			remove { RemoveHandler(DeviceRemovedEvent, value); }
		}

		/// <summary>
		/// Indicates that a device has been updated
		/// </summary>
		public event RCDeviceServerEventHandler DeviceUpdated
		{
			add { AddHandler(DeviceUpdatedEvent, value); }
			remove { RemoveHandler(DeviceUpdatedEvent, value); }
		}

		/// <summary>
		/// Indicates that a device has lost its communications
		/// </summary>
		public event RCNetDeviceEventHandler DeviceCommsLost
		{
			add { AddHandler(DeviceCommsLostEvent, value); }
			remove { RemoveHandler(DeviceCommsLostEvent, value); }
		}

		/// <summary>
		/// Indicates that a device has regained its communications
		/// </summary>
		public event RCNetDeviceEventHandler DeviceCommsRestored
		{
			add { AddHandler(DeviceCommsRestoredEvent, value); }
			remove { RemoveHandler(DeviceCommsRestoredEvent, value); }
		}

		#endregion

		#region Private Functions

		/// <summary>
		/// Raises the event specified against the device with the ID specified.
		/// </summary>
		/// <param name="evt">
		/// The event to raise. This event must include any device-related parameters
		/// that are required by the client, e.g. Device Name. The device ID of the
		/// raising device will be added as a parameter if not present.
		/// </param>
		private void RaiseDeviceEvent(RCEvent evt)
		{
			if (evt == null)
			{
				LOG.WARN(true, "Null event specified when raising device event");
				return;
			}

			ParamList eventParams = new ParamList();
			for (int i = 0; i < evt.Count; i++)
			{
				eventParams.Add(evt[i]);
			}

			RaiseDeviceEvent(evt.EventType, evt.ResourceID, eventParams.ToArray());
		}

		/// <summary>
		/// Raises the event specified against the device specified.
		/// </summary>
		/// <param name="eventType">The event to raise.</param>
		/// <param name="device">
		/// The device to raise the event against.
		/// </param>
		/// <param name="eventParams">
		/// The parameters to include with the event.
		/// </param>
		private void RaiseDeviceEvent(String eventType, RCDevice device, params RCParam[] eventParams)
		{
			if (device == null)
			{
				LOG.WARN(true, "Null device specified when raising device event");
				return;
			}

			ParamList rcEventParams = new ParamList();

			// Add all of the parameters
			if (eventParams != null)
			{
				rcEventParams.AddRange(eventParams);
			}
			// Add the device ID and name parameters, if not already present
			if (!rcEventParams.Contains("PelviVel.Devices.Event.Param.DeviceID.String"))
			{
				rcEventParams.Add(new RCParam(
					"PelviVel.Devices.Event.Param.DeviceID.String",
					device.DeviceID));
			}
			if (!rcEventParams.Contains("PelviVel.Devices.Event.Param.DeviceName.String"))
			{
				rcEventParams.Add(new RCParam(
					"PelviVel.Devices.Event.Param.DeviceName.String",
					device.FullName));
			}

			RaiseEvent(eventType, device.DeviceID, rcEventParams.ToArray());
		}
		
		/// <summary>
		/// Adds a device with child objects.
		/// </summary>
		/// <param name="device">
		/// The device to be added.
		/// </param>
		/// <returns>
		/// The device ID of the new device
		/// </returns>
		private String AddComplexDevice(RCDevice device)
		{
			ParamCheck.NotNull(device);

			LOG.DEBUG(true, "Adding complex device {0}", device.FullName);

			// Check for a valid device type
			if (device.DeviceType != "PelviVel.Devices.Type.ComplexDevice")
			{
				LOG.ERROR(true, "Supplied device is not a complex device");
				throw new ArgumentException("Supplied device is not a complex device");
			}
			// Make sure it specifies an actual complex type
			RCParam complexParam = device["PelviVel.Devices.Param.ComplexType.String"];
			if (complexParam == null)
			{
				LOG.ERROR(true, "Supplied device has no complex type ID parameter");
				throw new ArgumentException("Supplied device has no complex type ID parameter");
			}
			LOG.DEBUG(true, "Complex device type is {0}", complexParam.AsString);

			// Create a list of new devices
			List<RCDevice> devicesAdded = new List<RCDevice>();
			// Ask the net device system to create this device.  This will result
			// in a new device using the same ID.
			IRCNetDevice newDevice =
				RCNetDevMgr.Instance.CreateDevice(device);

			// Raise an exception in case the device couldn't be created
			if(newDevice == null)
			{
				throw new ApplicationException("Unable to create this device");
			}
			
			// Accumulate children of this device; getting this after
			// creating the device means you should get any new children
			devicesAdded.Add(newDevice.DeviceInfo);
			newDevice.GetDeviceStructure(devicesAdded);

			// Listen for events from this device
			if (!newDevice.IsHandlingEvent(OnNetDevEvent))
			{
				newDevice.Event += OnNetDevEvent;
			}

			// Merge in any events that device wants to add to the event manager
			if (newDevice.EventSink != null)
			{
				((IRCServerEventManager)RCEventManager.EventManager).AddSink(newDevice.EventSink);
			}

			//
			// Once an existing device has been updated, a later failure
			// is no longer rolled back.
			//
			bool isRollbackAllowed = true;
			//
			// Now add all of the devices
			//
			for (int i = 0; i < devicesAdded.Count; i++)
			{
				// Add this device
				if (!DeviceExists(devicesAdded[i].DeviceID))
				{
					try
					{
						AddSimpleDevice(devicesAdded[i]);
					}
					catch (Exception e)
					{
						if (isRollbackAllowed)
						{
							LOG.ERROR(true, "Exception while adding complex device, rolling back: {0}", e.Message);

							// Re-adding the devices has failed, so do as much clean-up as we can.
							for (int j = 0; j <= i; j++)
							{
								// Remove the device (which will also remove its children)
								try
								{
									RemoveDevice(devicesAdded[j]);
								}
								catch (Exception er)
								{
									LOG.ERROR(true, "Failed to delete device '{0}' during rollback", devicesAdded[j].FullName, er.Message);
								}
							}
						}
						else
						{
							LOG.ERROR(true, "Exception while adding complex device, skipping rollback: {0}", e.Message);
						}
						throw;
					}
				}
				else
				{
					isRollbackAllowed = false;
					try
					{
						UpdateDevice(devicesAdded[i]);
					}
					catch (Exception e)
					{
						LOG.ERROR(true, "Exception while updating complex device, skipping rollback : {0}", e.Message);
					}
				}
			}

			RemoveOldChildren(newDevice, devicesAdded);

			return device.DeviceID;
		}

		/// <summary>
		/// Replaces a complex device in the device DB, configuring it
		/// as though it is being newly added from the supplied parent device.
		/// </summary>
		/// <param name="device">The new device information</param>
		/// <returns>The ID of the supplied device</returns>
		private String ReplaceComplexDevice(RCDevice device)
		{
			ParamCheck.NotNull(device);

			LOG.DEBUG(true, "Adding complex device {0}", device.FullName);

			// Check for a valid device type
			if (device.DeviceType != "PelviVel.Devices.Type.ComplexDevice")
			{
				LOG.ERROR(true, "Supplied device is not a complex device");
				throw new ArgumentException("Supplied device is not a complex device");
			}
			// Make sure it specifies an actual complex type
			RCParam complexParam = device["PelviVel.Devices.Param.ComplexType.String"];
			if (complexParam == null)
			{
				LOG.ERROR(true, "Supplied device has no complex type ID parameter");
				throw new ArgumentException("Supplied device has no complex type ID parameter");
			}
			LOG.DEBUG(true, "Complex device type is {0}", complexParam.AsString);

			// First off, remove the registered network device for this device ID
			RCNetDevMgr.Instance.UnregisterDevice(device.DeviceID);
			
			// Ask the net device system to create the devices, including this one
			IRCNetDevice newDevice =
				RCNetDevMgr.Instance.CreateDevice(device);

			// Raise an exception in case the device couldn't be created
			if(newDevice == null)
			{
				throw new ApplicationException("Unable to create this device");
			}

			// Create a list of new devices
			List<RCDevice> devicesAdded = new List<RCDevice>();

			// Accumulate children of this device
			devicesAdded.Add(newDevice.DeviceInfo);
			newDevice.GetDeviceStructure(devicesAdded);

			// Listen for events from this device
			if (!newDevice.IsHandlingEvent(OnNetDevEvent))
			{
				newDevice.Event += OnNetDevEvent;
			}

			// Merge in any events that device wants to add to the event manager
			if (newDevice.EventSink != null)
			{
				((IRCServerEventManager)RCEventManager.EventManager).AddSink(newDevice.EventSink);
			}

			//
			// Once an existing device has been updated, a later failure
			// is no longer rolled back.
			//
			bool isRollbackAllowed = true;

			//
			// Now add all of the devices
			//
			for (int i = 0; i < devicesAdded.Count; i++)
			{
				// Add this device
				if (!DeviceExists(devicesAdded[i].DeviceID))
				{
					try
					{
						AddSimpleDevice(devicesAdded[i]);
					}
					catch (Exception e)
					{
						if (isRollbackAllowed)
						{
							LOG.ERROR(true, "Exception while adding complex device, rolling back: {0}", e.Message);

							// Re-adding the devices has failed, so do as
							// much clean-up as we can
							for (int j = 0; j <= i; j++)
							{
								// Remove the device (which will also remove
								// its children)
								try
								{
									RemoveDevice(devicesAdded[j]);
								}
								catch(Exception er)
								{
									LOG.ERROR(true, "Failed to delete device '{0}' during rollback", devicesAdded[j].FullName, er.Message);
								}
							}
						}
						else
						{
							LOG.ERROR(true, "Exception while adding complex device, skipping rollback: {0}", e.Message);
						}
						throw;
					}
				}
				else
				{
					isRollbackAllowed = false;
					try
					{
						UpdateDevice(devicesAdded[i]);
					}
					catch (Exception e)
					{
						LOG.ERROR(true, "Exception while updating complex device, skipping rollback : {0}", e.Message);
					}
				}
			}

			RemoveOldChildren(newDevice, devicesAdded);

			return device.DeviceID;
		}

		/// <summary>
		/// Removes any devices that contain the supplied device, minus those
		/// that are included in the supplied list.
		/// </summary>
		/// <param name="netDev">
		/// The net device to inspect
		/// </param>
		/// <param name="devs">
		/// The list of child devices that should NOT be removed
		/// </param>
		private void RemoveOldChildren(IRCNetDevice netDev, List<RCDevice> devs)
		{
			RCDeviceQuery rootDevChildrenQuery = new RCDeviceQuery();
			rootDevChildrenQuery.ContainerIDs = new String[] { netDev.DeviceInfo.DeviceID };

			// Grab all of the child devices that meet this query
			List<RCDevice> existingChildren =
				new List<RCDevice>(QueryDevices(rootDevChildrenQuery));

			// Make this easy to work with
			Dictionary<String, RCDevice> existingDevIds =
				new Dictionary<String, RCDevice>();
			foreach (RCDevice dev in existingChildren)
			{
				existingDevIds.Add(dev.DeviceID, dev);
			}

			// Pull out all of those that are included in the list
			foreach (RCDevice dev in devs)
			{
				if (existingDevIds.ContainsKey(dev.DeviceID))
				{
					existingDevIds.Remove(dev.DeviceID);
				}
			}
			
			// For each of the remaining ones, delete them from the
			// device DBs
			// NOTE: Here we pass in 'true' to indicate that deleting
			// these is safe, since they are contained by a device.
			if (existingDevIds.Count > 0)
			{
				foreach (RCDevice dev in existingDevIds.Values)
				{
					RemoveDevice(dev, true);
				}
			}
		}

		/// <summary>
		/// Synchronises the complex device supplied with the one in the
		/// store.
		/// </summary>
		/// <remarks>
		/// The supplied device must already be in the store, this method is used
		/// to update existing devices with actual information - assoc.
		/// complex device and device to synchronise need not be the same,
		/// meaning that 'parent' information can be used to synchronise other
		/// devices.
		/// </remarks>
		/// <param name="device">
		/// The device to synchronise.  If it is not a complex device, then
		/// it must be complex devices parent ID must match that of a complex
		/// device in the store.
		/// </param>
		private void SynchComplexDeviceWithStore(RCDevice device)
		{
			ParamCheck.NotNull(device);

			// Check for a valid device type
			if (device.DeviceType != "PelviVel.Devices.Type.ComplexDevice")
			{
				LOG.ERROR(true, "Supplied device is not a complex device");
				throw new ArgumentException("Supplied device is not a complex device");
			}
			// Make sure it specifies an actual complex type
			RCParam complexParam = device["PelviVel.Devices.Param.ComplexType.String"];
			if (complexParam == null)
			{
				LOG.ERROR(true, "Supplied device has no complex type ID parameter");
				throw new ArgumentException("Supplied device has no complex type ID parameter");
			}

			// Synchronise this device, once we know which one it is!
			List<RCDevice> sync = new List<RCDevice>();
			sync.Add(device);

			// Find any other child devices
			RCDeviceQuery query = new RCDeviceQuery();
			query.ContainerIDs = new String[] { device.DeviceID };
			RCDevice[] childrenDevs = QueryDevices(query);
			if(childrenDevs != null)
            {
				sync.AddRange(childrenDevs);
            }
			
			// Synchronise all of these devices
			foreach (RCDevice syncDevice in sync)
			{
				// Synchronise this with the current actual net-device
				RCDevice syncedDevice =	RCNetDevMgr.Instance.UpdateDevice(syncDevice);
				if (syncedDevice != null)
				{
					UpdateDevice(syncedDevice);
				}
			}
		}

		/// <summary>
		/// Called when a net device raises an event for us.
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="args">Details of the event</param>
		private void OnNetDevEvent(object sender, RCNetDeviceEventArgs args)
		{
			switch (args.Event.EventType)
			{
				case "PelviVel.Devices.Event.DeviceUpdated":
					// Make sure we don't get stuck in a loop when receiving events
					using (base.SyncRoot.Enter())
					{
						// Get the device, which is the raising device
						IRCNetDevice device =
							RCNetDevMgr.Instance.GetDevice(args.Event.ResourceID);
						if (device != null)
						{
							RCDevice devInfo = device.DeviceInfo;
							if (devInfo.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
							{
								// Grab the device structure
								List<RCDevice> devs = new List<RCDevice>();
								devs.Add(device.DeviceInfo);
								device.GetDeviceStructure(devs);
								
								bool isRollbackAllowed = true;
								for (int i = 0; i < devs.Count; i++)
								{
									// Add this device
									if (!DeviceExists(devs[i].DeviceID))
									{
										try
										{
											AddSimpleDevice(devs[i]);
										}
										catch (Exception e)
										{
											if (isRollbackAllowed)
											{
												LOG.ERROR(true, "Exception while updating complex device, rolling back: {0}", e.Message);

												// Re-adding the devices has failed, so do as much clean-up as we can.
												for (int j = 0; j <= i; j++)
												{
													// Remove the device (which will also remove its children)
													try
													{
														RemoveDevice(devs[j]);
													}
													catch (Exception er)
													{
														LOG.ERROR(true, "Failed to delete device '{0}' during rollback", devs[j].FullName, er.Message);
													}
												}
											}
											else
											{
												LOG.ERROR(true, "Exception while updating complex device, skipping rollback: {0}", e.Message);
											}
											throw;
										}
									}
									else
									{
										isRollbackAllowed = false;
										try
										{
											UpdateDevice(devs[i]);
										}
										catch (Exception e)
										{
											LOG.ERROR(true, "Exception while updating complex device, skipping rollback : {0}", e.Message);
										}
									}
								}
								RemoveOldChildren(device, devs);
							}

							// Store the device
							UpdateDevice(devInfo);

							// Signal on the main event bus
							CallEventAsync(DeviceUpdatedEvent,
								new RCDeviceServerEventArgs(devInfo));
						}
					}
					break;

				case "PelviVel.Devices.Event.CommsLost":
					CallEventAsync(DeviceCommsLostEvent, args);
					break;
				case "PelviVel.Devices.Event.CommsRestored":
					CallEventAsync(DeviceCommsRestoredEvent, args);
					break;
			}

			// Pass this event on to clients
			RaiseDeviceEvent(args.Event);
		}

		/// <summary>
		/// Adds a simple device to the list of devices.
		/// </summary>
		/// <param name="device">The device to add.</param>
		/// <returns>The ID of the new device</returns>
		private String AddSimpleDevice(RCDevice device)
		{
			String deviceID = m_deviceDb.AddDevice(device);
			
			LOG.DEBUG(true, "Adding device {0}", device.DeviceID);

			// Signal on the main event bus
			RaiseDeviceEvent("PelviVel.Devices.Event.DeviceAdded", device);
			CallEventAsync(DeviceAddedEvent,
				new RCDeviceServerEventArgs(device));

			return deviceID;
		}

		/// <summary>
		/// Gets the information about a single device.
		/// </summary>
		/// <param name="deviceID">
		/// The unique identifier of the device.
		/// </param>
		/// <returns>The device information, or null if the
		/// specified device ID is not found in the database.</returns>
		private RCDevice GetDevice(String deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);
			return m_deviceDb.GetDevice(deviceID);
		}

		/// <summary>
		/// Queries for devices using the specified query.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>The devices found matching the query.</returns>
		private RCDevice[] QueryDevices(RCDeviceQuery query)
		{
			return m_deviceDb.QueryDevices(query);
		}

		/// <summary>
		/// Updates the database with the specified device.
		/// </summary>
		/// <param name="dev">The device to update.</param>
		/// <returns>Returns the device identifier</returns>
		private String UpdateDevice(RCDevice dev)
		{
			return m_deviceDb.UpdateDevice(dev);
		}

		/// <summary>
		/// Verify if a device exists in the database.
		/// </summary>
		/// <param name="deviceID">
		/// The unique identifier of the device to verify.
		/// </param>
		/// <returns>true if the device exists in the database;
		/// false otherwise.</returns>
		private bool DeviceExists(
			String deviceID
			)
		{
			return m_deviceDb.DeviceExists(deviceID);
		}
		
		/// <summary>
		/// Verify if a device name exists in the database.
		/// </summary>
		/// <param name="device">
		/// The device location and name to verify.
		/// </param>
		/// <returns>
		/// True if the device name exists in the database;
		/// false otherwise.
		/// </returns>
		private bool DeviceNameExists(RCDevice device)
		{
			RCDeviceQuery query = new RCDeviceQuery();
			if (device.Location != null)
			{
				query.Locations = new String[] { device.Location };
			}
			RCDevice[] result = QueryDevices(query);
			
			// Check the results to determine whether the name exists
			foreach (RCDevice dev in result)
			{
				if (dev.FullName == device.FullName
					&& dev.DeviceType != device.DeviceType)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the specified device from the database.
		/// </summary>
		/// <param name="dev">The device to remove.</param>
		private void RemoveDevice(RCDevice dev)
		{
			RemoveDevice(dev, false);
		}

		/// <summary>
		/// Removes the specified device from the database.
		/// </summary>
		/// <param name="dev">The device to remove.</param>
		/// <param name="force">
		/// Valid values: true = Just do it; false = Check that this device
		/// is not contained by another device first.
		/// </param>
		private void RemoveDevice(RCDevice dev, bool force)
		{
			if(!string.IsNullOrEmpty(dev.ContainerID) && !force)
			{
				// A contained device may only be removed along with its
				// container, unless forced
				RCDevice containerDevice =
					GetDevice(dev.ContainerID);
				if(containerDevice != null)
				{
					LOG.ERROR(true, "To remove a contained device, remove the container");
					throw new InvalidOperationException(
						"To remove a contained device, remove the container"
						);
				}
			}
			
			// If there is a net service handling this device ID, remove it from
			// the list of services
			IRCNetDevice netDev = RCNetDevMgr.Instance.GetDevice(dev.DeviceID);
			if (netDev != null)
			{
				LOG.INFO(true, "Unregistering from events for device '{0}'", netDev.FullName);
				netDev.Event -= OnNetDevEvent;

				// Remove this device from the device manager
				RCNetDevMgr.Instance.UnregisterDevice(dev.DeviceID);
			}
			
			// Remove the database entry for this device and all of it's children.
			m_deviceDb.RemoveDevice(dev.DeviceID);

			// Signal on the main event bus
			RaiseDeviceEvent("PelviVel.Devices.Event.DeviceRemoved", dev);
			CallEventAsync(DeviceRemovedEvent,
				new RCDeviceServerEventArgs(dev));
		}

		/// <summary>
		/// Attempts to get the information for the given schedule ID
		/// from each of the recorders.
		/// </summary>
		/// <param name="scheduleID">The ID of the schedule.</param>
		/// <param name="outSched">
		/// Output parameter; a reference to the schedule information
		/// that has been found for the given schedule ID.
		/// </param>
		/// <param name="outRecSvc">
		/// Output parameter; the recorder service from which the
		/// schedule information has been taken.
		/// </param>
		/// <returns>
		/// True if the schedule was found; false if
		/// schedule information was not found for the schedule ID.
		/// </returns>
		private bool TryGetSchedDetails(
			String scheduleID,
			out RCDevScheduleInfo outSched,
			out IRCRecordService outRecSvc
			)
		{
			outSched = null;
			outRecSvc = null;

			// Query each of the recording services here in turn to see if
			// schedules are present
			IRCNetDevService[] recSvcs =
				NetDevMgr.GetServices(typeof(IRCRecordService));
			List<IAsyncResult> queries = new List<IAsyncResult>();
			foreach (IRCNetDevService svc in recSvcs)
			{
				IRCRecordService recSvc = (IRCRecordService)svc;
				queries.Add(recSvc.BeginListSchedules(null, recSvc));
			}

			foreach (IAsyncResult query in queries)
			{
				IRCRecordService recSvc = query.AsyncState as IRCRecordService;
				try
				{
					RCDevScheduleInfo[] scheds = recSvc.EndListSchedules(query);
					if (scheds != null)
					{
						foreach (RCDevScheduleInfo sched in scheds)
						{
							if (outSched == null && sched.ScheduleID == scheduleID)
							{
								outSched = sched;
								outRecSvc = recSvc;
							}
						}
					}
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to communicate with recorder: {0}", e);
				}
			}
			return (outSched != null && CanAccess(outSched.Schedule.DeviceID));
		}

		/// <summary>
		/// Attempts to get the details of the given recording ID, querying
		/// all recording library services on the server.
		/// </summary>
		/// <param name="recID">The ID of the recording to match.</param>
		/// <param name="outRec">
		/// Output parameter; the device recording that has been found matching
		/// the given recording ID.
		/// </param>
		/// <param name="outLib">
		/// Output parameter; the recording library service from which the
		/// recording information has been taken.
		/// </param>
		/// <param name="outRecSvc">
		/// Output parameter; the recording service matching the recorder from
		/// which this recording belongs to.
		/// </param>
		/// <returns>
		/// True if the recording was found; false if
		/// recording information was not found for the recording ID.
		/// </returns>
		private bool TryGetRecDetails(
			String recID,
			out RCDevRec outRec,
			out IRCRecordLibrary outLib,
			out IRCRecordService outRecSvc
			)
		{
			outRecSvc = null;
			outRec = null;
			outLib = null;

			IRCNetDevService[] recLibSvcs =
				NetDevMgr.GetServices(typeof(IRCRecordLibrary));
			List<IAsyncResult> queries = new List<IAsyncResult>();
			foreach (IRCNetDevService svc in recLibSvcs)
			{
				IRCRecordLibrary lib = (IRCRecordLibrary)svc;
				queries.Add(lib.BeginGetRecording(recID, null, lib));
			}

			// For each recording result, check that it matches the recording
			// ID
			foreach (IAsyncResult query in queries)
			{
				IRCRecordLibrary lib = query.AsyncState as IRCRecordLibrary;
				try
				{
					RCDevRec result = lib.EndGetRecording(query);
					if (outRec == null && result != null)
					{
						outRec = result;
						outLib = lib;
						outRecSvc = lib.Device
							.GetService(typeof(IRCRecordService))
							as IRCRecordService;
					}
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to communicate with recorder: {0}", e);
				}
			}
			return (outRec != null && CanAccess(outRec.Device.DeviceID));
		}

		/// <summary>
		/// Attempts to get the details of the given playback ID.
		/// </summary>
		/// <param name="playID">The playback ID to match.</param>
		/// <param name="outPlay">
		/// Output parameter; the playback that has been found matching
		/// the given playback ID.
		/// </param>
		/// <param name="outLib">
		/// Output parameter; the recording library service from which the
		/// playback information has been taken.
		/// </param>
		/// <returns>
		/// True if the playback was found; false otherwise.
		/// </returns>
		private bool TryGetPlayDetails(
			String playID,
			out RCDevPlayback outPlay,
			out IRCRecordLibrary outLib
			)
		{
			outPlay = null;
			outLib = null;

			IRCNetDevService[] recLibSvcs =
				NetDevMgr.GetServices(typeof(IRCRecordLibrary));
			List<IAsyncResult> queries = new List<IAsyncResult>();
			foreach (IRCNetDevService svc in recLibSvcs)
			{
				IRCRecordLibrary lib = (IRCRecordLibrary)svc;
				queries.Add(lib.BeginGetPlayback(playID, null, lib));
			}

			// For each recording result, check that it matches the recording
			// ID
			foreach (IAsyncResult query in queries)
			{
				IRCRecordLibrary lib = query.AsyncState as IRCRecordLibrary;
				try
				{
					RCDevPlayback result = lib.EndGetPlayback(query);
					if (outPlay == null && result != null)
					{
						outPlay = result;
						outLib = lib;
					}
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to communicate with recorder: {0}", e);
				}
			}
			return (outPlay != null &&
				CanAccess(outPlay.Recording.Device.DeviceID)
				);
		}

		#endregion

		#region Override Functions

		/// <summary>
		/// Gets the product name to check for, to determine if this
		/// service is allowed to run.
		/// </summary>
		/// <returns>The product name the server's license must support
		/// in order for this service to run.</returns>
		protected sealed override String GetLicenseProductName()
		{
			return "PelviVel.Server";
		}

		/// <summary>
		/// Called when the service is hosted
		/// </summary>
		protected override void OnHosted()
		{
			// Create a query for all complex devices
			RCDeviceQuery query = new RCDeviceQuery();
			query.DeviceTypes = new String[] { "PelviVel.Devices.Type.ComplexDevice" };
			RCDevice[] complexDevices = QueryDevices(query);
			if (complexDevices != null)
			{
				foreach (RCDevice dev in complexDevices)
				{
					try
					{
						AddComplexDevice(dev);
					}
					catch (Exception e)
					{
						LOG.ERROR(true, "Failed to create complex device: {0}", e.Message);
					}
				}
			}

			base.OnHosted();
		}

		/// <summary>
		/// Dispose of this service
		/// </summary>
		protected override void Dispose(bool isDisposing)
		{
			try
			{
				// Close the database if it requires being closed
				if (isDisposing && m_deviceDb.RequiresClose)
				{
					m_deviceDb.Close();
				}
			}
			finally
			{
				base.Dispose(isDisposing);
			}
		}
		#endregion

		#region Service Function
		
		/// <summary>
		/// Raises the event against the device with the specified ID.
		/// </summary>
		/// <param name="eventType">
		/// The event to raise against the device.
		/// </param>
		/// <param name="deviceID">
		/// The specific device ID to raise the event against.
		/// </param>
		/// <param name="eventParams">
		/// The event parameters to include with the event.
		/// </param>
		public void RaiseDeviceEvent(
			String eventType,
			String deviceID,
			params RCParam[] eventParams
			)
		{
			RCDevice raiseDevice = null;
			if (!string.IsNullOrEmpty(deviceID))
			{
				raiseDevice = GetDevice(deviceID);
			}

			if (raiseDevice != null)
			{
				RaiseDeviceEvent(eventType, raiseDevice, eventParams);
			}
			else
			{
				LOG.WARN(true, "RCDevice {0} not found, cannot raise event", deviceID);
			}
		}

		/// <summary>
		/// Tells the plugin system of an activity, such as connection, for a
		/// device.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="deviceID">The ID of the device.</param>
		/// <param name="activity">
		/// The activity, such as a connection or an exported recording.
		/// </param>
		/// <param name="message">
		/// The message about the activity, typically empty unless
		/// there is an error.
		/// </param>
		[RCPermission("PelviVel.Permission.NoneRequired")]
		void IRCDeviceManager.DeviceActivity(
			String token,
			String deviceID,
			String activity,
			String message
			)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNullOrEmpty(deviceID);
				ParamCheck.NotNullOrEmpty(activity);

				LOG.DEBUG(true, "Indicating device activity '{0}' for device '{1}'", activity, deviceID);

				// Pick the event to raise from the activity
				String eventType = null;
				switch (activity)
				{
					case "PelviVel.Devices.Activities.Connected":
						eventType = "PelviVel.Devices.Event.DeviceConnected";
						break;
					case "PelviVel.Devices.Activities.Connecting":
						eventType = "PelviVel.Devices.Event.DeviceConnecting";
						break;
					case "PelviVel.Devices.Activities.Disconnected":
						eventType = "PelviVel.Devices.Event.DeviceDisconnected";
						break;
					case "PelviVel.Devices.Activities.FailedToConnect":
						eventType = "PelviVel.Devices.Event.ConnectionFailed";
						break;
					case "PelviVel.Devices.Activities.RecordingExport":
						eventType = "PelviVel.Devices.Event.RecordingExported";
						break;
					default:
						LOG.WARN(true, "Unknown device activity: {0}", activity);
						return;
				}

				CheckCanAccess(deviceID);

				if (message == null)
				{
					message = String.Empty;
				}

				// Raise the event
				RaiseDeviceEvent(eventType, deviceID,
					new RCParam("PelviVel.Event.Param.Message.String", message)
					);
			}
		}

		/// <summary>
		/// Gets the current status of the specified device.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="deviceID">The ID of the device.</param>
		/// <returns>
		/// The information about the device.
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanGetDeviceInfo")]
		RCDevice IRCDeviceManager.GetDeviceInfo(String token, String deviceID)
		{
			RCDevice device;
			using (Authenticate(token))
			{
				ParamCheck.NotNullOrEmpty(deviceID);
				CheckCanAccess(deviceID);

				device = GetDevice(deviceID);
			}

			return device;
		}

		/// <summary>
		/// Updates a device in the server.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="device">
		/// The device to update.
		/// </param>
		/// <returns>
		/// The device ID of the device
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanUpdateDevice")]
		String IRCDeviceManager.UpdateDevice(String token, RCDevice device)
		{
			using (Authenticate(token))
			{
				// Lock to prevent change during the update process
				// and that any changes are only made after they are
				// fully available.
				using (SyncRoot.Enter())
				{
					CheckCanAccess(device.DeviceID);

					if (DeviceNameExists(device))
					{
						LOG.DEBUG(true, "Found an existing device at {0}", device.FullName);
						throw new ApplicationException("Unable to edit this device: " + 
							"a device with the same Location and Name already exists.");
					}

					LOG.DEBUG(true, "Updating device {0}", device.DeviceID);

					// If this device has a container, synchronise it with the
					// actual device
					if (device.HasContainer || device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
					{
						// Let the net device manager 'sync' this device with the
						// current device information
						RCDevice updatedDevice =
							RCNetDevMgr.Instance.UpdateDevice(device);
						if (updatedDevice != null)
						{
							device = updatedDevice;
						}
					}

					String deviceID = UpdateDevice(device);

					// Indicate that a child device may have been updated as well
					RCDevice container = null;
					if (device.HasContainer)
					{
						// If this device is contained, then indicate that the
						// container device has been updated
						container = GetDevice(device.ContainerID);
					}
					else if (device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
					{
						// If this is a container, then indicate it has been updated
						container = device;
					}
					if (container != null)
					{
						// Make sure it's children are synchronised
						ReplaceComplexDevice(container);
					}

					// Signal on the main event bus
					RaiseDeviceEvent("PelviVel.Devices.Event.DeviceUpdated", device);
					CallEventAsync(DeviceUpdatedEvent,
						new RCDeviceServerEventArgs(device));

					return deviceID;
				}
			}
		}

		/// <summary>
		/// Updates a device in the server.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="device">
		/// The device to update.
		/// </param>
		/// <returns>
		/// The device ID of the device
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanUpdateDevice")]
		String IRCDeviceManager.UpdateSimpleDevice(String token, RCDevice device)
		{
			using (Authenticate(token))
			{
				// Lock to prevent change during the update process and
				// so that live clients receive updates after the data
				// has been updated.
				using (SyncRoot.Enter())
				{
					CheckCanAccess(device.DeviceID);

					LOG.DEBUG(true, "Updating simple device {0}", device.DeviceID);

					// If this device has a container, synchronise it with the
					// actual device
					if (device.HasContainer || device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
					{
						// Let the net device manager 'sync' this device with the
						// current device information
						RCDevice updatedDevice =
							RCNetDevMgr.Instance.UpdateDevice(device);
						if (updatedDevice != null)
						{
							device = updatedDevice;
						}
					}

					String deviceID = UpdateDevice(device);

					CallEventAsync(DeviceUpdatedEvent,
						new RCDeviceServerEventArgs(device));

					return deviceID;
				}
			}
		}

		/// <summary>
		/// Queries for all devices matching the specified query.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="query">The search parameters for the
		/// found set of devices.</param>
		/// <returns>The devices matching the given query.</returns>
		[RCPermission("PelviVel.Devices.Permission.CanQueryDevices")]
		RCDevice[] IRCDeviceManager.QueryDevices(String token,
			RCDeviceQuery query)
		{
			using (Authenticate(token))
			{
				// Lock to prevent change during the process to
				// find matching devices.
				using (SyncRoot.Enter())
				{
					// Perform the query
					RCDevice[] allDevices = QueryDevices(query);

					LOG.INFO(true, "Listing devices");
					
					// Add any that this user has access to
					List<RCDevice> foundDevices = new List<RCDevice>();
					foreach (RCDevice device in allDevices)
					{
						// Server and client devices are always visible
						if (device.DeviceType == "PelviVel.Devices.Type.Server"
							|| device.DeviceType == "PelviVel.Devices.Type.Client"
							|| CanAccess(device.DeviceID))
						{
							foundDevices.Add(device);
						}
					}
				
					return foundDevices.ToArray();
				}
			}
		}

		/// <summary>
		/// Removes one or more devices from the server.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="deviceIDs">
		/// The devices to remove.
		/// </param>
		[RCPermission("PelviVel.Devices.Permission.CanRemoveDevices")]
		void IRCDeviceManager.RemoveDevices(
			String token,
			String[] deviceIDs
			)
		{
			using (Authenticate(token))
			{
				for (int i = 0; i < deviceIDs.Length; i++)
				{
					try
					{
						CheckCanAccess(deviceIDs[i]);
				
						// Get global device information
						RCDevice device = GetDevice(deviceIDs[i]);

						LOG.INFO(true, "Removing device: {0}", device.FullName);

						// Check for child devices
						RCDeviceQuery childrenQuery = new RCDeviceQuery();
						childrenQuery.ContainerIDs = new String[] { device.DeviceID };
						RCDevice[] childrenDevs = QueryDevices(childrenQuery);

						// Remove the device itself
						RemoveDevice(device);

						// Remove the child devices
						foreach (RCDevice child in childrenDevs)
						{
							RemoveDevice(child);
						}
					}
					catch (Exception e)
					{
						LOG.WARN(true, "Failed to delete device: {0}", e.Message);
					}
				}
			}
		}

		/// <summary>
		/// Adds a device to the server.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="device">
		/// The device to add.
		/// </param>
		/// <returns>
		/// The device ID of the device
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanAddDevice")]
		String IRCDeviceManager.AddDevice(String token, RCDevice device)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(device);

				LOG.DEBUG(true, "Adding new device {0}", device.FullName);

				// Check if this is a complex device
				if (device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
				{
					return AddComplexDevice(device);
				}
				else
				{
					return AddSimpleDevice(device);
				}
			}
		}

		/// <summary>
		/// Queries existing recording tags based on a query.
		/// </summary>
		/// <remarks>
		/// To get all tags, use a query with it's <see cref="RCRecTagQuery.RecID"/>
		/// and <see cref="RCRecTagQuery.RecorderIDs"/> members set to null.
		/// </remarks>
		/// <param name="token">The security token.</param>
		/// <param name="tagQuery">The query to perform.</param>
		/// <returns>The tags found, or null if no tags matched the query.</returns>
		[RCPermission("PelviVel.Devices.Permission.CanQueryRecordingTags")]
		RCRecTag[] IRCDeviceManager.QueryRecordingTags(
			String token,
			RCRecTagQuery tagQuery
			)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(tagQuery);

				// Do an optimised query for a single clip
				if (tagQuery.SingleClip)
				{
					LOG.DEBUG(true, "Querying for recording tags {0}", tagQuery.RecID);

					// Get the recording information
					RCDevRec dbRec;
					IRCRecordLibrary dbRecLibrary;
					IRCRecordService dbRecService;

					if (!TryGetRecDetails(
						tagQuery.RecID,
						out dbRec,
						out dbRecLibrary,
						out dbRecService
						))
					{
						LOG.ERROR(
							true,
							"Unable to find details for recording '{0}'",
							tagQuery.RecID
							);
						throw new ArgumentException("No such recording");
					}
					
					// Go through all recordings on this library to find those
					// that match the specified query
					return dbRecLibrary.QueryTags(tagQuery);
				}

				// By "recorder" we mean a device in the DB (physical or virtual)
				String[] recorderIDs = tagQuery.RecorderIDs;
				if (recorderIDs != null && recorderIDs.Length > 0)
				{
					Array.Sort(recorderIDs);
				}
				
				// Get all the recording library services - these represent searchable
				// recording libraries from which we can get tags from
				IRCNetDevService[] recLibSvcs =
					NetDevMgr.GetServices(typeof(IRCRecordLibrary));
				List<IAsyncResult> queries = new List<IAsyncResult>();
				foreach (IRCNetDevService svc in recLibSvcs)
				{
					IRCRecordLibrary lib = (IRCRecordLibrary)svc;
					if (tagQuery.IsAllRecorderQuery ||
						Array.BinarySearch(recorderIDs, lib.Device.DeviceID) >= 0)
					{
						// Add a query handle for the response from this library
						LOG.DEBUG(true, "Beginning recording query for recorder tags {0} (ID: {1})",
							lib.Device.FullName,
							lib.Device.DeviceID
							);
						queries.Add(lib.BeginQueryTags(tagQuery, null, lib));
					}
				}

				// Wait for all responses for each query here
				List<RCRecTag> allRecordings = new List<RCRecTag>();
				foreach (IAsyncResult query in queries)
				{
					// Force waiting on this to prevent a race condition where
					// the EndQueryTags (below) is called before the
					// end result has been transmitted.
					query.AsyncWaitHandle.WaitOne();

					// Get the library to feed back to
					IRCRecordLibrary library = (query.AsyncState as IRCRecordLibrary);

					LOG.DEBUG(true, "Query for recording tags from device {0} complete",
						library.Device.FullName
						);
						
					try
					{
						RCRecTag[] recordings = library.EndQueryTags(query);
						LOG.DEBUG(true, "Query from {0} resulted in {1} recording tags",
							library.Device.FullName,
							(recordings == null ? 0 : recordings.Length)
							);
						if (recordings != null)
						{
							allRecordings.AddRange(recordings);
						}
					}
					catch (Exception e)
					{
						LOG.WARN(true, "Failed to query device {0} for recordings: {1}",
							library.Device.FullName,
							e.Message
							);

						LOG.WARN(false, "Exception: {0}", e.ToString());
					}
				}

				// Convert to array
				return allRecordings.ToArray();
			}
		}

		/// <summary>
		/// Queries existing recording information based on a query.
		/// </summary>
		/// <remarks>
		/// To get all recordings, use a query with it's <see cref="RCDevRecQuery.RecID"/>
		/// and <see cref="RCDevRecQuery.RecorderIDs"/> members set to null.
		/// </remarks>
		/// <param name="token">The security token.</param>
		/// <param name="deviceQuery">The query to perform on devices, or null for all devices.</param>
		/// <param name="query">The query to perform.</param>
		/// <returns>The recordings found in a RCDevRecQueryResult, or null if no recordings matched the query.</returns>
		[RCPermission("PelviVel.Devices.Permission.CanQueryRecordings")]
		RCDevRecQueryResult IRCDeviceManager.QueryRecordings(
			String token,
			RCDeviceQuery deviceQuery,
			RCDevRecQuery query
			)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(query);

				LOG.DEBUG(true, "Querying for recording");

				String[] recordingIDs = null;
				if (deviceQuery != null && !deviceQuery.IsAllDeviceQuery)
				{
					// 'unwrap' the device query
					RCDevice[] recordingDevices =
						IThis.QueryDevices(token, deviceQuery);

					if (recordingDevices == null || recordingDevices.Length == 0)
					{
						// No matching devices for device query
						LOG.INFO(true, "Device query returned 0 devices so returning 0 recs");
						return new RCDevRecQueryResult(query, new RCDevRec[] { });
					}

					// Pull out all of the matching device IDs and pass this
					// on to the recording library query
					recordingIDs = new String[recordingDevices.Length];
					for (int i = 0; i < recordingDevices.Length; i++)
					{
						recordingIDs[i] = recordingDevices[i].DeviceID;
					}
				}
				
				List<RCDevRec> allRecordings = new List<RCDevRec>();

				// By "recorder" we mean a device in the DB (physical or virtual)
				String[] recorderIDs = query.RecorderIDs;
				if (recorderIDs != null && recorderIDs.Length > 0)
					Array.Sort(recorderIDs);

				LOG.INFO(true, "QueryRecordings by {0}", UserName);
				
				// Get all the recording library services - these represent searchable
				// recording libraries from which we can get recordings from
				IRCNetDevService[] recLibSvcs =
					NetDevMgr.GetServices(typeof(IRCRecordLibrary));
				List<IAsyncResult> queries = new List<IAsyncResult>();
				foreach (IRCNetDevService svc in recLibSvcs)
				{
					IRCRecordLibrary lib = (IRCRecordLibrary)svc;
					if (query.IsAllRecorderQuery ||
						Array.BinarySearch(recorderIDs, lib.Device.DeviceID) >= 0)
					{
						// Add a query handle for the response from this library
						LOG.DEBUG(true, "Beginning recording query for recorder device {0} (ID: {1})",
							lib.Device.FullName,
							lib.Device.DeviceID
							);
						queries.Add(lib.BeginQueryRecordings(query, recordingIDs, null, lib));
					}
				}

				// Wait for all responses for each query here
				foreach (IAsyncResult query2 in queries)
				{
					// Force waiting on this to prevent a race condition where
					// the EndQueryRecordings (below) is called before the
					// end result has been transmitted.
					query2.AsyncWaitHandle.WaitOne();

					// Get the library to feed back to
					IRCRecordLibrary library = (query2.AsyncState as IRCRecordLibrary);

					LOG.DEBUG(true, "Query for recordings from device {0} complete",
						library.Device.FullName
						);
						
					try
					{
						RCDevRec[] recordings = library.EndQueryRecordings(query2);
						LOG.DEBUG(true, "Query from {0} resulted in {1} recordings",
							library.Device.FullName,
							(recordings == null ? 0 : recordings.Length)
							);
						if (recordings != null)
						{
							allRecordings.AddRange(recordings);
						}
					}
					catch (Exception e)
					{
						LOG.WARN(true, "Failed to query device {0} for recordings: {1}",
							library.Device.FullName,
							e.Message
							);

						LOG.WARN(false, "Exception: {0}", e.ToString());
					}
				}
				
				// Return only the recordings that this client can see
				List<RCDevRec> foundRecordings = new List<RCDevRec>();
				foreach (RCDevRec rec in allRecordings)
				{
					if (CanAccess(rec.Device.DeviceID))
					{
						foundRecordings.Add(rec);
					}
				}

				LOG.DEBUG(true, "User has access to {0} recordings from this query", foundRecordings.Count);

				// Convert to array
				return new RCDevRecQueryResult(
					query,
					foundRecordings.ToArray()
					);
			}
		}

		/// <summary>
		/// Creates a playback for the given recording.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="recID">The recording to replay.</param>
		/// <returns>
		/// The newly created playback session
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanCreatePlaybacks")]
		RCDevPlayback IRCDeviceManager.CreatePlayback(
			String token,
			String recID
			)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNullOrEmpty(recID);

				LOG.INFO(true, "Creating playback for recording {0}", recID);

				// Find the device that this recording belongs to
				RCDevRec rec;
				IRCRecordLibrary recLib;
				IRCRecordService recSvc;
				if (!TryGetRecDetails(recID, out rec, out recLib, out recSvc))
				{
					LOG.ERROR(true, "Unable to find details for recording '{0}'",
						recID
						);
					throw new ArgumentException("No such recording");
				}

				return recLib.CreatePlayback(recID);
			}
		}

		/// <summary>
		/// Closes a playback from a recording that was previously opened for
		/// playback.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="playID">
		/// The playback to close.
		/// </param>
		[RCPermission("PelviVel.Devices.Permission.CanCreatePlaybacks")]
		void IRCDeviceManager.ClosePlayback(
			String token,
			String playID
			)
		{
			using (Authenticate(token))
			{
				LOG.INFO(true, "Closing playback '{0}'", playID);

				RCDevPlayback play;
				IRCRecordLibrary playLib;
				if (!TryGetPlayDetails(playID, out play, out playLib))
				{
					LOG.WARN(true, "Failed to find playback with ID '{0}'",
						playID
						);
					return;
				}

				try
				{
					// Passthrough operation
					playLib.ClosePlayback(playID);
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to close playback: {0}", e);
					return;
				}
			}
		}

		/// <summary>
		/// Gets the list of valid export types.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="recID">The recording identifier.</param>
		/// <returns>
		/// The list of export types for the server
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanExportRecordings")]
		RCDevExportType[] IRCDeviceManager.GetExportTypes(
			String token,
			String recID
			)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(recID);

				LOG.INFO(true, "Getting export types from recording device '{0}'", recID);

				RCDevRec rec;
				IRCRecordLibrary recLib;
				IRCRecordService recSvc;
				if (!TryGetRecDetails(recID, out rec, out recLib, out recSvc))
				{
					LOG.ERROR(true, "Unable to find recording");
					throw new ArgumentException("Unable to find recording");
				}

				try
				{
					// Passthrough operation
					return recLib.GetExportTypes();
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to get export types for recording: {0}", e);
					throw;
				}
			}
		}

		/// <summary>
		/// Gets any informative data about an export, such as the
		/// expected size of the file, etc.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="request">The request to an export recording.</param>
		/// <returns>
		/// The export information
		/// </returns>
		[RCPermissionAttribute("PelviVel.Devices.Permission.CanExportRecordings")]
		RCDevRecExportInfo IRCDeviceManager.GetExportInfo(
			String token,
			RCDevRecExportRequest request
			)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(request);

				LOG.INFO(true, "Getting export info recording '{0}'", request.RecID);

				RCDevRec rec;
				IRCRecordLibrary recLib;
				IRCRecordService recSvc;
				if (!TryGetRecDetails(request.RecID, out rec, out recLib, out recSvc))
				{
					LOG.ERROR(true, "Unable to find recording");
					throw new ArgumentException("Unable to find recording");
				}

				try
				{
					// Passthrough operation
					return recLib.GetExportInfo(request);
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to get export information for recording: {0}", e);
					throw;
				}
			}
		}

		/// <summary>
		/// Exports a recording.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="request">The request to an export recording.</param>
		/// <param name="progressID">The ID of the progress operation.</param>
		/// <returns>
		/// The recording export
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanExportRecordings")]
		RCDevRecExport IRCDeviceManager.ExportRecording(
			String token,
			RCDevRecExportRequest request,
			String progressID)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(request);

				LOG.INFO(true, "Exporting recording '{0}'", request.RecID);

				// Get the recording
				RCDevRec rec;
				IRCRecordLibrary recLib;
				IRCRecordService recSvc;
				if (!TryGetRecDetails(request.RecID,
					out rec, out recLib, out recSvc))
				{
					LOG.ERROR(true, "Unable to find recording");
					throw new ArgumentException("Unable to find recording");
				}

				// A recording still in progress can only be exported up to now
				DateTime now = DateTime.UtcNow;
				if (!rec.HasFinished && request.EndUtc > now)
				{
					request.SetExportRange(request.StartUtc, now);
				}

				// Add progress data if required
				if (progressID != null)
				{
					CreateProgress(progressID, recLib, "Exporting recording");
				}
				try
				{
					// Passthrough operation
					return recLib.ExportRecording(request, progressID);
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to export recording: {0}", e);
					throw;
				}
				finally
				{
					if (progressID != null)
					{
						RemoveProgress(progressID);
					}
				}
			}
		}

		/// <summary>
		/// Cancels an export operation.
		/// This function can not be called directly from Wcf as it is synchronised between threads.
		/// The client should call Cancel on the RCDevRecClipExport to signal that we wish to cancel the operation.
		/// If the client does call this function directly then it will get an RCOperationCancelException.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="request">The request to an export recording.</param>
		/// <param name="progressID">The ID of the progress operation.</param>
		/// <returns>
		/// The recording export
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanExportRecordings")]
		RCDevRecExport IRCDeviceManager.CancelExportRecording(
			String token,
			RCDevRecExportRequest request,
			String progressID)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(request);
				
				LOG.INFO(true, "Exporting recording '{0}'", request.RecID);

				// Get the recording
				RCDevRec rec;
				IRCRecordLibrary recLib;
				IRCRecordService recSvc;
				if (!TryGetRecDetails(request.RecID,
					out rec, out recLib, out recSvc))
				{
					LOG.ERROR(true, "Unable to find recording");
					throw new ArgumentException("Unable to find recording");
				}

				try
				{
					// Passthrough operation
					return recLib.CancelExportRecording(request, progressID);
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to cancel export recording: {0}", e);
					throw e;
				}
			}
		}

		/// <summary>
		/// Deletes an existing recording export.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="export">The export to delete.</param>
		[RCPermission("PelviVel.Devices.Permission.CanExportRecordings")]
		void IRCDeviceManager.DeleteExport(
			String token,
			RCDevRecExport export)
		{
			ParamCheck.NotNull(export);

			using (Authenticate(token))
			{
				try
				{
					// Find the recording library holding the exported recording
					RCDevRec rec;
					IRCRecordLibrary recLib;
					IRCRecordService recSvc;
					if (!TryGetRecDetails(export.Recording.RecID,
						out rec, out recLib, out recSvc))
					{
						LOG.WARN(true, "Unable to find recording for export {0}",
							export.ExportID);
						return;
					}

					recLib.DeleteExport(export.ExportID);
				}
				catch (Exception e)
				{
					LOG.WARN(true, "Unable to delete export {0} from recorder {1}: {2}",
						export.ExportID, export.Recording.RecorderID, e);
				}
			}
		}

		/// <summary>
		/// Deletes an existing recording on the recorder.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="recID">The ID of the recording to delete.</param>
		[RCPermission("PelviVel.Devices.Permission.CanDeleteRecordings")]
		void IRCDeviceManager.DeleteRecording(
			String token,
			String recID)
		{
			using (Authenticate(token))
			{
				RCDevRec rec;
				IRCRecordLibrary recLib;
				IRCRecordService recSvc;
				if (!TryGetRecDetails(recID, out rec, out recLib, out recSvc))
				{
					LOG.WARN(true, "Failed to find recording");
					return;
				}

				try
				{
					// Passthrough operation
					recLib.DeleteRecording(recID);
				}
				catch (Exception e)
				{
					LOG.WARN(true, "Failed to delete recording: {0}",
						e);
					return;
				}
			}
		}

		/// <summary>
		/// Discover if this device can be spot recorded to.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="deviceID">The ID of the device to discover
		/// the spot recording capabilities of.</param>
		/// <returns>
		/// True if the device can be spot recorded to; false otherwise.
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanQueryDevices")]
		bool IRCDeviceManager.CanSpotRecordDevice(
			String token,
			String deviceID)
		{
			using (Authenticate(token))
			{
				// Check that this user is permitted to access this device
				if (!CanAccess(deviceID))
				{
					return false;
				}

				if (!HasPermission(
					"PelviVel.Devices.Permission.CanSpotRecord"))
				{
					return false;
				}

				// Passthrough operation
				RCDevice device = this.GetDevice(deviceID);

				// Null => device isn't present
				if (device == null)
				{
					return false;
				}

				return RecordArbitrate.CanRecordDevice(device);
			}
		}

		/// <summary>
		/// Starts a spot recording for the device.  Doing this will present
		/// the recording to clients as being 'Recording' until you stop the
		/// recording.
		/// </summary>
		/// <param name="token">THe security token.</param>
		/// <param name="deviceID">The ID of the device to start recording
		/// from.</param>
        /// <returns>
        /// RCDevRec - the newly created recording object
        /// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanSpotRecord")]
		RCDevRec IRCDeviceManager.StartSpotRecording(
			String token,
            String deviceID)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNullOrEmpty(deviceID);

				LOG.INFO(true, "Starting recording {0}", deviceID);

				CheckCanAccess(deviceID);

				// Passthrough operation
				RCDevice device = this.GetDevice(deviceID);

                return RecordArbitrate.SpotRecord(device);
			}
		}

		/// <summary>
		/// Stops an in-progress spot recording.
		/// </summary>
		/// <param name="token">"The security token.</param>
		/// <param name="recID">The ID of the recording to stop.</param>
		[RCPermission("PelviVel.Devices.Permission.CanSpotRecord")]
		void IRCDeviceManager.StopSpotRecording(
			String token,
			String recID)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNullOrEmpty(recID);

				LOG.INFO(true, "Stopping recording '{0}'", recID);

				// Get the library and recording objects for this recording
				RCDevRec recording;
				IRCRecordLibrary recLibrary;
				IRCRecordService recService;
				if (!TryGetRecDetails(recID, out recording,
					out recLibrary, out recService))
				{
					LOG.ERROR(true, "Failed to find details for recording");
					return;
				}

				if (recService == null)
				{
					LOG.ERROR(true, "Failed to find recording service for recording");
					throw new ArgumentException("Could not find recorder for recording");
				}

				// Passthrough operation
				try
				{
					recService.StopSpotRecording(recording.RecID);
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to stop recording on {0}: {1}",
						recording.RecorderID, e.ToString());
					throw;
				}
			}
		}

		/// <summary>
		/// Discover if this device can be scheduled.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="deviceID">The ID of the device to discover
		/// the schedule recording capabilities of.</param>
		/// <returns>
		/// True if the device can be scheduled; false otherwise.
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanQueryDevices")]
		bool IRCDeviceManager.CanScheduleRecordDevice(
			String token,
			String deviceID)
		{
			using (Authenticate(token))
			{
				// Check that this user is permitted to access this device
				if (!CanAccess(deviceID))
				{
					return false;
				}

				if (!HasPermission("PelviVel.Devices.Permission.CanScheduleRecord"))
				{
					return false;
				}

				// Passthrough operation
				RCDevice device = this.GetDevice(deviceID);

				// Null => device isn't present
				if (device == null)
				{
					return false;
				}

				return RecordArbitrate.CanRecordDevice(device);
			}
		}

		/// <summary>
		/// Updates the schedule with the supplied details
		/// </summary>
		/// <param name="token">The security token.</param>
        /// <param name="scheduleID">ID of the schedule to update</param>
        /// <param name="scheduleUpdate">updated schedule definition</param>
		/// <returns>
		/// Information about the previously configured schedule.
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanScheduleRecord")]
		RCDevScheduleInfo IRCDeviceManager.UpdateSchedule(
			String token,
			String scheduleID,
			RCDevSchedule scheduleUpdate)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNullOrEmpty(scheduleID);

				LOG.DEBUG(true, "Updating schedule: {0}", scheduleID);

				// Get the scheduler and recording objects for this schedule
				// that we're being asked to update
				RCDevScheduleInfo schedDetails;
				IRCRecordService recService;
				if (!TryGetSchedDetails(scheduleID, out schedDetails,
					out recService))
				{
					LOG.WARN(true, "Failed to find details for this schedule");
					return null;
				}

				// Ask the recorder to update the schedule on our behalf
				return recService.UpdateSchedule(scheduleID, scheduleUpdate);
			}
		}

		/// <summary>
		/// Schedules a new recording on the recorder for the specified
		/// device ID.  The schedule is made up of a set of recording times
		/// and the recording parameters to associate to those recording
		/// times.  Note that the parameters can be modified later on by
		/// calling
		/// <see cref="M:UpdateSchedule(String, RCScheduleParameters)"/>.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="schedule">Details of the device and times to record.</param>
		/// <returns>
		///  Information about the new schedule how it has been configured
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanScheduleRecord")]
		RCDevScheduleInfo IRCDeviceManager.ScheduleRecording(String token, RCDevSchedule schedule)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(schedule);

				LOG.INFO(true, "Starting schedule for {0}", schedule.DeviceID);

				// Check for permission to schedule this device
				CheckCanAccess(schedule.DeviceID);

				//
				// Note, can't wrap the record schedule call inside the sync
				// root because due to polling on the device itself, the
				// device will then wait on this thread to complete an event
				// that it's sending back (through this class).  This would
				// result in the device being fully locked, which is not
				// desirable.
				//
				return RecordArbitrate.ScheduleRecording(schedule);
			}
		}

		/// <summary>
		/// List the recording groups that may be used to schedule devices.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <returns>
		/// The recording groups available to the user.
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanScheduleRecord")]
		RCRecGroup[] IRCDeviceManager.ListRecordingGroups(String token)
		{
			using (Authenticate(token))
			{
				LOG.INFO(true, "Listing the Recording Groups for the system");

				RCRecGroup[] groups = RecordArbitrate.GetRecordingGroups();
				
				return groups;
			}
		}

		/// <summary>
		/// Gets retailed information about schedules.  If no schedules exist
		/// that match the query then an empty array is returned.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="deviceQuery">The device query to perform.</param>
		/// <param name="query">The schedule query.</param>
		/// <returns>The matching schedules.</returns>
		[RCPermission("PelviVel.Devices.Permission.CanListSchedules")]
		RCDevScheduleQueryResult IRCDeviceManager.QuerySchedules(
			String token,
			RCDeviceQuery deviceQuery,
			RCDevScheduleQuery query)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNull(query);

				LOG.DEBUG(true, "Querying for schedules");

				String[] deviceIDs = null;
				if (deviceQuery != null && !deviceQuery.IsAllDeviceQuery)
				{
					// 'unwrap' the device query
					RCDevice[] matchingDevices =
						IThis.QueryDevices(token, deviceQuery);

					if (matchingDevices == null || matchingDevices.Length == 0)
					{
						// No matching devices for device query
						LOG.INFO(true, "Device query returned 0 devices so returning 0 schedules");
						return new RCDevScheduleQueryResult(query, new RCDevScheduleInfo[] { });
					}

					// Pull out all of the matching device IDs and pass this
					// on to the recording library query
					deviceIDs = new String[matchingDevices.Length];
					for (int i = 0; i < matchingDevices.Length; i++)
					{
						deviceIDs[i] = matchingDevices[i].DeviceID;
					}
				}
				
				String[] recorderIDs = query.RecorderIDs;
				if (recorderIDs != null && recorderIDs.Length > 0)
				{
					Array.Sort(recorderIDs);
				}
				
				LOG.INFO(true, "QuerySchedules by {0}", UserName);

				List<RCDevScheduleInfo> allSchedules =
					new List<RCDevScheduleInfo>();
				
				// Get all the record services, this is how we find out schedules.
				IRCNetDevService[] recSvcs =
					NetDevMgr.GetServices(typeof(IRCRecordService));
				List<IAsyncResult> queries = new List<IAsyncResult>();
				foreach (IRCNetDevService svc in recSvcs)
				{
					IRCRecordService recSvc = (IRCRecordService)svc;
					if (query.IsAllRecorderQuery ||
						Array.BinarySearch(recorderIDs, recSvc.Device.DeviceID) >= 0)
					{
						LOG.DEBUG(true, "Beginning schedule query for recorder device {0} (ID: {1})",
							recSvc.Device.FullName,
							recSvc.Device.DeviceID
							);
						queries.Add(recSvc.BeginQuerySchedules(query, deviceIDs, null, recSvc));
					}
				}

				// Wait for all responses for each query here
				foreach (IAsyncResult query2 in queries)
				{
					// Force waiting on this to prevent a race condition where
					// the EndQuerySchedules (below) is called before the
					// end result has been transmitted.
					query2.AsyncWaitHandle.WaitOne();

					// Get the recording service to feed back to
					IRCRecordService recSvc = (query2.AsyncState as IRCRecordService);

					LOG.DEBUG(true, "Query for schedules from device {0} complete",
						recSvc.Device.FullName
						);
						
					try
					{
						RCDevScheduleInfo[] scheds = recSvc.EndQuerySchedules(query2);

						LOG.DEBUG(true, "Query from {0} resulted in {1} schedules",
							recSvc.Device.FullName,
							(scheds == null ? 0 : scheds.Length)
							);
						if (scheds != null)
						{
							allSchedules.AddRange(scheds);
						}
					}
					catch (Exception e)
					{
						LOG.WARN(true, "Failed to query device {0} for schedules: {1}",
							recSvc.Device.FullName,
							e.Message
							);

						LOG.WARN(false, "Exception: {0}", e.ToString());
					}
				}

				// Return only the schedules that this client can see
				List<RCDevScheduleInfo> foundSchedules =
					new List<RCDevScheduleInfo>();
				foreach (RCDevScheduleInfo sched in allSchedules)
				{
					if (CanAccess(sched.Schedule.DeviceID))
					{
						foundSchedules.Add(sched);
					}
				}

				LOG.DEBUG(true, "User has access to {0} schedules from this query", foundSchedules.Count);

				// Convert to array
				return new RCDevScheduleQueryResult(
					query,
					foundSchedules.ToArray()
					);
			}
		}

		/// <summary>
		/// Lists all schedules for all recorders.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <returns>
		/// All schedules for all recorders available.
		/// </returns>
		[RCPermission("PelviVel.Devices.Permission.CanListSchedules")]
		RCDevScheduleInfo[] IRCDeviceManager.ListSchedules(String token)
		{
			using (Authenticate(token))
			{
				LOG.DEBUG(true, "Listing schedules");

				List<RCDevScheduleInfo> resultList =
					new List<RCDevScheduleInfo>();
				
				// Get all the record services, this is how we find out schedules.
				IRCNetDevService[] recSvcs =
					NetDevMgr.GetServices(typeof(IRCRecordService));
				
				if (recSvcs != null)
				{
					List<IAsyncResult> queries = new List<IAsyncResult>();

					// First, start all of the calulations.
					foreach (IRCNetDevService svc in recSvcs)
					{
						IRCRecordService recSvc = (IRCRecordService)svc;
						try
						{
							queries.Add(recSvc.BeginListSchedules(null, recSvc));
						}
						catch (Exception e)
						{
							LOG.WARN(true, "Failed to contact rec service: {0}", e);
						}
					}
					// Now retrieve the results.
					foreach (IAsyncResult query in queries)
					{
						try
						{
							IRCRecordService svc = query.AsyncState as IRCRecordService;
							RCDevScheduleInfo[] scheds = svc.EndListSchedules(query);
							if (scheds != null)
							{
								foreach (RCDevScheduleInfo sched in scheds)
								{
									if (CanAccess(sched.Schedule.DeviceID))
									{
										resultList.Add(sched);
									}
								}
							}
						}
						catch (Exception e)
						{
							LOG.WARN(true, "Failed to complete schedule query: {0}", e);
						}
					}
				}
				return resultList.ToArray();
			}
		}

		/// <summary>
		/// Deletes the schedule from the recorder, and removes the schedule
		/// ID from the scheduler on the recorder.
		/// </summary>
		/// <param name="token">The security token.</param>
		/// <param name="scheduleID">ID of the schedule to delete.</param>
		[RCPermission("PelviVel.Devices.Permission.CanDeleteSchedules")]
		void IRCDeviceManager.DeleteSchedule(
			String token,
			String scheduleID
			)
		{
			using (Authenticate(token))
			{
				ParamCheck.NotNullOrEmpty(scheduleID);

				LOG.DEBUG(true, "Deleting schedule: {0}", scheduleID);

				// Get the scheduler and recording objects for this schedule
				// that we're being asked to delete
				RCDevScheduleInfo schedDetails;
				IRCRecordService recService;
				if (!TryGetSchedDetails(scheduleID, out schedDetails,
					out recService))
				{
					LOG.WARN(true, "Failed to find details for this schedule");
					return;
				}

				if (!schedDetails.CanBeDeleted)
				{
					LOG.ERROR(true, "Cannot delete this schedule");
					return;
				}

				// Passthrough operation
				try
				{
					recService.DeleteSchedule(scheduleID);
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to delete schedule: {0}", e);
				}
			}
		}

		/// <summary>
		/// Updates the device locations in an account
		/// see IRCDeviceManager
		/// </summary>
		[RCPermission("PelviVel.Devices.Permission.CanUpdateDevice")]
		void IRCDeviceManager.UpdateLocation(
			String token,
			String oldLocation,
			String newLocation)
		{
			using (Authenticate(token))
			{
				// Find the devices that need updating
				RCDeviceQuery query = new RCDeviceQuery();
				query.Locations = new String[] { oldLocation };
				RCDevice[] devs = IThis.QueryDevices(token, query);

				// Create a list of the container IDs that need updating. If we don't do this first then
				// each time we update a child, the container gets updated and wipes out the changes that
				// we made, so this only works if we do the containers after everything has updated.
				List<String> containerIDs = new List<String>();
				List<RCDevice> updatedWranglers = new List<RCDevice>();
				List<String> updatedContainerIDs = new List<String>();
				foreach (RCDevice dev in devs)
				{
					if (dev.FullName != newLocation)
					{
						// Update the name/location of the device with the correct string
						// Hack to work around wranglers not working nicely during update
						if (dev.DeviceType != "PelviVel.Devices.Type.PTZDevice")
						{
							String updatedLocDevName = newLocation + dev.FullName.Substring(oldLocation.Length);
							RCDevice updatedLocDev =
								new RCDevice(dev, updatedLocDevName, dev.Description);
							IThis.UpdateSimpleDevice(token, updatedLocDev);

							if (updatedLocDev.HasContainer
								&& !updatedContainerIDs.Contains(updatedLocDev.ContainerID))
							{
								updatedContainerIDs.Add(updatedLocDev.ContainerID);
							}
						}
						else
						{
							updatedWranglers.Add(dev);
						}
					}
				}

				// Hack to work around wranglers not working nicely during update
				foreach (RCDevice dev in updatedWranglers)
				{
					String updatedLocDevName = newLocation + dev.FullName.Substring(oldLocation.Length);
					RCDevice updatedLocDev =
						new RCDevice(dev, updatedLocDevName, dev.Description);
					IThis.UpdateSimpleDevice(token, updatedLocDev);

					if (updatedLocDev.HasContainer
						&& !containerIDs.Contains(updatedLocDev.ContainerID))
					{
						// We have updated a single device that has a container that
						// hasn't been updated yet, add container to list of device IDs to
						// update
						containerIDs.Add(updatedLocDev.ContainerID);
						updatedContainerIDs.Remove(updatedLocDev.ContainerID);
					}
				}
				try
				{
					if (containerIDs.Count > 0)
					{
						// Here we actually update any containers that we added to the list
						// during updating.
						query = new RCDeviceQuery(containerIDs.ToArray());
						RCDevice[] containers = IThis.QueryDevices(token, query);
						if (containers != null)
						{
							foreach (RCDevice container in containers)
							{
								IThis.UpdateDevice(token, container);
							}
						}
					}
					if (updatedContainerIDs != null)
					{
						// Signal an update for containers whose children were
						// updated without updating the container itself.
						foreach (String containerID in updatedContainerIDs)
						{
							RaiseDeviceEvent("PelviVel.Devices.Event.DeviceUpdated", containerID);
						}
					}
				}
				catch (Exception e)
				{
					LOG.WARN(true, "Failed to update complex devices after changing location: {0}", e.Message);
				}
			}
		}
		#endregion
		#region IRCServerDevices Members

		RCDevice IRCServerDevices.GetDeviceInfo(String deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);

			RCDevice device;
			using (SyncRoot.Enter())
			{
				CheckHosted();

				device = GetDevice(deviceID);
			}

			return device;
		}

		#endregion
		#region IRCResContainer Members

		IRCResource IRCResContainer.GetResourceInfo(
			String resourceID
			)
		{
			if (String.IsNullOrEmpty(resourceID))
			{
				return null;
			}
			if (resourceID == "Unknown")
			{
				return RCDevice.UnknownDevice;
			}
			return GetDevice(resourceID);
		}

		#endregion

		private sealed class DeviceQuery : IRCDeviceQuery
		{
			private IRCServerDevices m_devices;
			
			public DeviceQuery(IRCServerDevices devices)
			{
				m_devices = devices;
			}

			RCDevice IRCDeviceQuery.GetDevice(String deviceID)
			{
				return m_devices.GetDeviceInfo(deviceID);
			}
		}
	}
}
