using System;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;
using Galvoza.Core.Data;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Client side base class for any objects that need to keep track of
    /// devices.  It provides support for the server bookeeping and events
    /// regarding devices
    /// </summary>
    public class RCDeviceObject : RCBaseObject
    {
        #region Event names
        /// <summary>
        /// These strings are used both as event handler keys and as AsyncState tags in OnDeviceGot.
        /// A key and its tag must stay identical.
        /// </summary>
        private const string DeviceAddedEvent = "DeviceAddedEvent";
        private const string DeviceRemovedEvent = "DeviceRemovedEvent";
        private const string DeviceUpdatedEvent = "DeviceUpdatedEvent";
        #endregion                                
        
        #region Members
        /// <summary>
        /// Simple Device table class
        /// </summary>
        private sealed class DeviceTable : Dictionary<string, RCDevice>
        {            
        }

        /// <summary>
        /// Local database of devices 
        /// </summary>
        private DeviceTable m_devices = new DeviceTable();

        /// <summary>
        /// Query to perform for local database
        /// </summary>
        private RCDeviceQuery m_query;

        /// <summary>
        /// m_isQuerying prevents overlapping server queries. m_queryNeeded records that a query was
        /// requested during one, so it is repeated once when the current one finishes.
        /// </summary>
        private bool m_isQuerying;
        private bool m_queryNeeded;
        #endregion
                
        #region Constructor
        /// <summary>
        /// Default construtor
        /// </summary>
        public RCDeviceObject()
            : base()
        {
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Device add event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">device event info</param>
        private void PrivOnDeviceAdded(object sender, Client.RCDevClientEventArgs e)
        {
            // The event carries only an ID, so the full record is fetched first. The event name is
            // passed as async state to choose which notification to raise.
            DeviceClient.BeginGetDeviceInfo(e.DeviceID, new AsyncCallback(OnDeviceGot), DeviceAddedEvent);
        }

        /// <summary>
        /// Got a device after an added or updated event
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnDeviceGot(IAsyncResult asyncResult)
        {
            // DeviceClient is looked up again here. If the client logged out in the meantime, the
            // result is dropped.
            Client.RCDeviceClient client = DeviceClient;
            if (client == null)
            {
                return;
            }

            RCDevice device = client.EndGetDeviceInfo(asyncResult);
            if (device == null)
            {
                return;
            }

            // The indexer both inserts and overwrites, so an add for a device already in the table
            // simply refreshes its entry.
            m_devices[device.DeviceID] = device;

            // Any other state, including null, updates the table but raises no event.
            switch (asyncResult.AsyncState as string)
            {
                case DeviceAddedEvent:
                    OnDeviceAdded(new RCDevObjEventArgs(device));
                    break;

                case DeviceUpdatedEvent:
                    OnDeviceUpdated(new RCDevObjEventArgs(device));
                    break;
            }
        }

        /// <summary>
        /// Device updated event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">device event info</param>
        private void PrivOnDeviceUpdated(object sender, Client.RCDevClientEventArgs e)
        {
            DeviceClient.BeginGetDeviceInfo(e.DeviceID, new AsyncCallback(OnDeviceGot), DeviceUpdatedEvent);
        }

        /// <summary>
        /// Device removed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">device event info</param>
        void PrivDeviceRemoved(object sender, Client.RCDevClientEventArgs e)
        {
            // Removing an unknown ID is harmless. The deleted event is raised anyway, carrying a
            // placeholder device built from the ID alone.
            m_devices.Remove(e.DeviceID);
            OnDeviceDeleted(
                new RCDevObjEventArgs(
                    RCDevice.DeletedDevice(e.DeviceID)
                    )
                );
        }
        #endregion

        /// <summary>
        /// Performs a simple query based on the member "query" object and when the
        /// results are returned, all the known devices are logged in the DeviceDictionary
        /// </summary>
        private void PerformQuery()
        {
            // Before login, requests are dropped rather than queued. The DeviceQuery set in a
            // constructor therefore runs no query until RefreshDevices is called.
            if (DeviceClient == null)
            {
                return;
            }

            // Requests made while a query is running collapse into a single follow-up query,
            // however many arrive.
            if (m_isQuerying)
            {
                m_queryNeeded = true;
                return;
            }

            m_isQuerying = true;

            // With no query set, an empty query object is sent, which presumably matches all
            // devices.
            RCDeviceQuery query = DeviceQuery;
            if (query == null)
            {
                query = new RCDeviceQuery();
            }

            DeviceClient.BeginQueryDevices(query, new AsyncCallback(OnDevicesQueried), null);
        }

        /// <summary>
        /// Query async handler that populates the devices table
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnDevicesQueried(IAsyncResult asyncResult)
        {
            // The flag is cleared before EndQueryDevices, so a failed query does not leave this
            // object stuck in the querying state.
            m_isQuerying = false;
            try
            {
                RCDevice[] devices = DeviceClient.EndQueryDevices(asyncResult);
                // Subscribers see the new list before the table is rebuilt. Calling GetDevice from
                // this callback still returns the old entries.
                OnDeviceListUpdated(devices);

                // Clear the table and then populate it with the new results
                m_devices.Clear();
                // Add throws on a duplicate ID. The catch then swallows it, leaving the table only
                // partly filled.
                foreach(RCDevice device in devices)
                {
                    m_devices.Add(device.DeviceID, device);
                }
            }
            catch
            {
            }
            finally
            {
                // The follow-up query runs whether this query succeeded or failed.
                if (m_queryNeeded)
                {
                    m_queryNeeded = false;
                    PerformQuery();
                }
            }
        }
                
        /// <summary>
        /// Overriden base class version of the list required services to 
        /// add in the device manager requirement for now.  Devices entry that
        /// handles getting device updates
        /// </summary>
        /// <param name="list"></param>
        protected override void ListRequiredServices(TypeList list)
        {
            // The logged in event is held back until the device manager service is present.
            list.Add(typeof(IRCDeviceManager));

            // Call base class version to finish up
            base.ListRequiredServices(list);
        }

        /// <summary>
        /// Overriden onLoggedIn's event to add hooks for
        /// device callbacks on the client object
        /// </summary>
        /// <param name="e">Empty event arg</param>
        protected override void OnLoggedIn(EventArgs e)
        {
            // Handlers are attached on every login and removed on logout. This relies on
            // OnLoggedIn and OnLoggedOut alternating.
            if (DeviceClient != null)
            {
                DeviceClient.DeviceAdded += new Client.RCDevClientEventHandler(PrivOnDeviceAdded);
                DeviceClient.DeviceUpdated += new Client.RCDevClientEventHandler(PrivOnDeviceUpdated);
                DeviceClient.DeviceRemoved += new Client.RCDevClientEventHandler(PrivDeviceRemoved);
            }

            // Call base class to finish up
            base.OnLoggedIn(e);
        }

        /// <summary>
        /// Overriden version of unhook notification to take off all the event hooks
        /// we added to the device client
        /// </summary>
        /// <param name="e">Empty event arg</param>
        protected override void OnLoggedOut(EventArgs e)
        {
            // The delegates are built from the same method targets, so -= removes the handlers
            // that OnLoggedIn added.
            if(DeviceClient != null)
            {                
                DeviceClient.DeviceAdded -= new Client.RCDevClientEventHandler(PrivOnDeviceAdded);
                DeviceClient.DeviceUpdated -= new Client.RCDevClientEventHandler(PrivOnDeviceUpdated);
                DeviceClient.DeviceRemoved -= new Client.RCDevClientEventHandler(PrivDeviceRemoved);
            }

            // Call base class version
            base.OnLoggedOut(e);
        }

        /// <summary>
        /// Event raised when an update on the device list occurs
        /// after the query has been performed.
        /// </summary>
        /// <remarks>
        /// Note that this event is fired *in addition* to the device 
        /// added/removed/updated events for this object.  This is
        /// simply another way to keep track of changes in the device
        /// list
        /// </remarks>
        /// <param name="list"></param>
        protected virtual void OnDeviceListUpdated(RCDevice[] list)
        {
        }

        /// <summary>
        /// New device added to the system event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDeviceAdded(RCDevObjEventArgs e)
        {            
            // Subscribers are called asynchronously, so they may run after the table has changed
            // again.
            CallEventAsync(DeviceAddedEvent, e);            
        }

        /// <summary>
        /// Device removed from the system event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDeviceDeleted(RCDevObjEventArgs e)
        {            
            CallEventAsync(DeviceRemovedEvent, e);
        }

        /// <summary>
        /// Device got an update event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDeviceUpdated(RCDevObjEventArgs e)
        {             
            CallEventAsync(DeviceUpdatedEvent, e);            
        }

        /// <summary>
        /// Forces a refresh on the devices that the object is keeping track of
        /// </summary>
        protected void RefreshDevices()
        {
            PerformQuery();
        }

        /// <summary>
        /// Property to get or set the desired device query
        /// </summary>
        protected RCDeviceQuery DeviceQuery
        {
            get
            {
                return m_query;
            }
            set
            {
                m_query = value;
                PerformQuery();
            }
        }

        /// <summary>
        /// Gets a device based on a given ID
        /// </summary>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        public RCDevice GetDevice(string deviceID)
        {
            // An empty or null ID is a caller error here, not just a miss.
            ParamCheck.NotNullOrEmpty(deviceID);
            if (!m_devices.ContainsKey(deviceID))
            {
                return null;
            }

            return m_devices[deviceID];
        }

        /// <summary>
        /// Gets the device client object
        /// </summary>
        public Client.RCDeviceClient DeviceClient
        {
            get
            {
                // Null when logged out, when the service is absent, or when the service client is
                // not an RCDeviceClient.
                return GetServiceClient(typeof(IRCDeviceManager))
                    as Client.RCDeviceClient;
            }
        }

        /// <summary>
        /// New device has been added to the system
        /// </summary>
        public event RCDevObjEventHandler DeviceAdded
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
        /// Device has been removed from the system
        /// </summary>
        public event RCDevObjEventHandler DeviceRemoved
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
        /// Device info has been updated.
        /// </summary>
        public event RCDevObjEventHandler DeviceUpdated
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

        #region Device Add/Edit Methods

        /// <summary>
        /// Begin asynchronously add a network based device to the server
        /// </summary>
        public IAsyncResult BeginAddNetDevice(
            string typeID,
            string friendlyType,
            string name,
            string location,
            string address,
            string notes,
            AsyncCallback callback,
            object asyncState
            )
        {
            // Name, location and notes may be empty. Type, friendly type and address are required.
            ParamCheck.NotNullOrEmpty(typeID);
            ParamCheck.NotNullOrEmpty(friendlyType);
            ParamCheck.NotNullOrEmpty(address);

            // Devices added this way are always created as the complex type. The parameters below
            // set the real type.
            RCDevice device = new RCDevice(
                "PelviVel.Devices.Type.ComplexDevice", // Type
                null, // ID will be set by the server
                RCDevice.GetFullName(name, location), // Name
                notes, // Notes
                null // Used has not been designated yet
                );

            // Set the complex type and friendly type
            device.SetParam(
                "PelviVel.Devices.Param.ComplexFriendlyType.String",
                friendlyType
                );

            device.SetParam(
                "PelviVel.Devices.Param.ComplexType.String",
                typeID
                );

            // Set the network address paramter
            device.SetParam(
                "PelviVel.Devices.Param.NetworkAddress.String",
                address
                );

            // now begin the call to the server
            return DeviceClient.BeginAddDevice(
                device,
                callback,
                asyncState
                );
        }

        /// <summary>
        /// Completes asynchronous add a network based device to the server
        /// </summary>
        public void EndAddNetDevice(IAsyncResult asyncResult)
        {
            // Throws a null reference if the client logged out between Begin and End.
            DeviceClient.EndAddDevice(asyncResult);
        }
        #endregion
    }
}
