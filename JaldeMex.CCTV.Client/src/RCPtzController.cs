using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;

using Galvoza.SDKs.NMClientSDK;
using Galvoza.Core.Data;

namespace JaldeMex.CCTV
{       
    /// <summary>
    /// Object that can be attached to PTZ devices in the system.  It manages
    /// the reservation on the device 
    /// </summary>
    public class RCPtzController : RCDeviceObject
    {
        /// <summary>
        /// Event keys share the handler table with the device events in the base class, so these
        /// names must not collide with those.
        /// </summary>
        private const string DisconnectedEvent = "RCPtzUnit.DisconnectedEvent";
        private const string ConnectedEvent = "RCPtzUnit.ConnectedEvent";

        /// <summary>
        /// Simple mutex to ensure that we only allow a single thread
        /// to connect/disconnect at the same time
        /// </summary>
        private SimpleMutex m_connecting = new SimpleMutex();

        /// <summary>
        /// Simple mutex for making sure only a single thread can check things at
        /// a time
        /// </summary>
        private SimpleMutex m_activeMutex = new SimpleMutex();

        /// <summary>
        /// Ptz provider for accessing the actual ptz devices
        /// </summary>
        private PTZProvider m_ptzProvider;

        /// <summary>
        /// Ptz device we are tied to
        /// </summary>
        private RCDevice m_device;

        /// <summary>
        /// Last known PTZ values
        /// </summary>
        private double m_lastPan;
        private double m_lastTilt;
        private double m_lastZoom;

        /// <summary>
        /// Lease held on the ptz device
        /// </summary>
        private string m_leaseID;

        /// <summary>
        /// Default construtor
        /// </summary>
        public RCPtzController()
            : base()
        {
            // The provider is created up front so that IsConnected and SupportsOps can be called
            // before any connection.
            m_ptzProvider = new PTZProvider();
            // This only stores the PTZ-type filter. The query itself is skipped because no client
            // is set yet during construction.
            DeviceQuery = new RCDeviceQuery
            {
                DeviceTypes = new string[] { "PelviVel.Devices.Type.PTZDevice" }
            };
        }
                
        /// <summary>
        /// Helper CALLBACK that is issued when a lease needs to be renewed.  We
        /// just return true so long as the callback ID matches
        /// </summary>
        private bool OnLeaseRenewal(string leaseID, IRCResource resource)
        {
            // Renewal is refused once the lease has been dropped or replaced, so the server can
            // reclaim a stale reservation.
            return m_leaseID == leaseID;
        }

        /// <summary>
        /// Helper CALLBACK that is issued when a lease is lost.  In this case we
        /// just disconnect the ptz controller
        /// </summary>
        private void OnLeaseLost(string leaseID, IRCResource resource)
        {
            // A lost lease that is not the current one is ignored, because a reconnect may already
            // hold a newer lease.
            if (leaseID == m_leaseID)
            {
                // Cleared first so that a renewal arriving during teardown is refused.
                m_leaseID = null;

                LOG.INFO(true, "Lease has been lost, disconnecting");

                // Waits for a connect or disconnect in progress to finish, then releases at once.
                // SyncDisconnect below acquires the mutex itself.
                if (m_connecting.IsHeld)
                {
                    LOG.DEBUG(true, "Currently connecting/disconnecting");
                    if (!m_connecting.Acquire(true))
                    {
                        LOG.WARN(true, "Failed to wait for connection mutex");
                    }
                    else
                    {
                        m_connecting.Release();
                    }
                }
                
                        
                // Don't call AsyncDisconnect because this should only occur on the server thread anyways
                LOG.DEBUG(true, "Disconnecting due to lease loss");
                // SyncDisconnect also calls DropLease with the now-null lease ID.
                SyncDisconnect();
            }
        }

        /// <summary>
        /// Performs actually ptz control
        /// </summary>
        /// <param name="pan"></param>
        /// <param name="tilt"></param>
        /// <param name="zoom"></param>
        private void DoPtzControl(double pan, double tilt, double zoom)
        {
            // SetDirection takes speeds, not positions: all zeros means stop. Position is read
            // back separately.
            try
            {
                // Set the actual direction first
                m_ptzProvider.SetDirection(pan, tilt, zoom);

                // When zooming, remember the requested values if the position can't be read back
                if (zoom != 0 && !GetLatestPosition())
                {
                    // Fallback when the position cannot be read: the requested values stand in as
                    // the last known ones, so LastZoom reflects the last zoom command.
                    m_lastPan = pan;
                    m_lastTilt = tilt;
                    m_lastZoom = zoom;
                }
            }
            catch(Exception e)
            {
                LOG.ERROR(
                    true,
                    "Failed to control PTZ unit: {0}",
                    e.Message
                    );
            }             
        }

        /// <summary>
        /// Helper routine to determine if we can and how to get the latest coordinates,
        /// and does so
        /// </summary>
        /// <returns></returns>
        private bool GetLatestPosition()
        {
            // Only a device that reports absolute position support is asked. All others fall back
            // to stored or assumed values.
            if(SupportsOps("PTZ_AbsoluteGetPosition"))
            {
                try
                {
                    // Returns an array with pan, tilt, and zoom
                    double[] position = SyncGenericOp(
                        "PTZ_AbsoluteGetPosition",
                        null
                        ) as double[];
                    
                    // Elements are read as pan, tilt, zoom in that order. Extra elements are
                    // ignored, and a shorter array counts as a failure.
                    if(position != null && position.Length >= 3)
                    {
                        m_lastPan = position[0];
                        m_lastTilt = position[1];
                        m_lastZoom = position[2];

                        return true;
                    }
                }
                catch
                {
                    return false;
                }

            }

            return false;
        }

        /// <summary>
        /// Override onDeviceUpdate to keep track of changes to our device.  This is
        /// not strictly required, but enables us to have better debugging since it 
        /// ensures that our device is accurate
        /// </summary>
        /// <param name="e">Device event args</param>
        protected override void OnDeviceUpdated(RCDevObjEventArgs e)
        {
            // A device that is not connected is not tracked. Updates for other devices are only
            // passed on.
            if(m_device != null && e.Target.ResourceID == m_device.DeviceID)
            {
                m_device = e.Target as RCDevice;
            }

            base.OnDeviceUpdated(e);
        }
        
        #region Events
        /// <summary>
        /// Event raised when we have disconnected from a device
        /// </summary>
        public event EventHandler Disconnected
        {
            add
            {
                AddHandler(DisconnectedEvent, value);
            }
            remove
            {
                RemoveHandler(DisconnectedEvent, value);
            }
        }

        /// <summary>
        /// Raised when a device is connected
        /// </summary>
        public event EventHandler Connected
        {
            add
            {
                AddHandler(ConnectedEvent, value);
            }
            remove
            {
                RemoveHandler(ConnectedEvent, value);
            }
        }
        #endregion

        /// <summary>
        /// Gets if the controller is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return m_ptzProvider.IsConnected;
            }
        }

        /// <summary>
        /// Gets the last zoom value saved by the controller
        /// </summary>
        public double LastZoom
        {
            get
            {
                return m_lastZoom;
            }
        }

        /// <summary>
        /// Gets the device we are connected to (or null if we aren't)
        /// </summary>
        public RCDevice Device
        {
            get
            {
                return m_device;
            }
        }

        /// <summary>
        /// Begin an async request to connect to a device
        /// </summary>
        public IAsyncResult BeginConnect(
            string deviceID,
            AsyncCallback callback,
            object asyncState
            )
        {
            // Runs SyncConnect on the base class's async path. The string must match that method's
            // name.
            return BeginInvoke("SyncConnect", new object[] { deviceID }, callback, asyncState);
        }

        /// <summary>
        /// Synchronous call to connect to a given device
        /// </summary>
        public void SyncConnect(string deviceID)
        {
            ParamCheck.NotNullOrEmpty(deviceID);

            // Does not wait. A second concurrent connect fails immediately instead of queueing.
            if(!m_connecting.Acquire(false))
            {
                LOG.ERROR(true, "PTZ controller is already connecting");
                throw new InvalidOperationException("PTZ controller is already connecting");
            }

        	try {
                // The mutex is already held and SyncDisconnect acquires it with wait. This only
                // completes if the mutex allows re-entry by the same thread.
                if(IsConnected)
                {
                    // Okay, because we take out the mutex on other functions
                    // As well, we can just call sync disconnect
                    SyncDisconnect();
                }

                // "Reserve" the ptz device
                RCDevice device = DeviceClient.GetDeviceInfo(deviceID);
                if(device == null)
                {
                    LOG.ERROR(
                        true,
                        "Failed to find ptz device with id '{0}'",
                        deviceID
                        );
                    throw new ArgumentException("No such device");
                }
                
                // The type is checked on the server's current record, not the local table, so an
                // ID the table does not yet hold still works.
                if (device.DeviceType != "PelviVel.Devices.Type.PTZDevice")
                {
                    LOG.ERROR(
                        true,
                        "Device with id '{0}' is not a PTZ device",
                        device.DeviceID
                        );
                    throw new ArgumentException("Not a valid PTZ device");
                }

                // Get the parameters we need to pass to our ptz providing
                string type = device.GetStringValue(
                    "PelviVel.Devices.Param.PtzProtocol.String",
                    null
                    );

                // The protocol is checked before the lease is taken, so this failure leaves
                // nothing reserved.
                if(type == null)
                {
                    LOG.ERROR(true, "PTZ device has no protocol parameter");
                    throw new ArgumentException("Device has no ptz protocol parameter");
                }
                
                // The address defaults to 0 when absent, and the value is cast down to int when
                // passed to the provider.
                long address = device.GetIntegerValue(
                    "PelviVel.Devices.Param.PtzAddress.Integer",
                    0
                    );

                // Reserve the unit until we disconnect or something bad happens
                m_leaseID = Client.GetResourceLease(
                    device,
                    OnLeaseLost,
                    OnLeaseRenewal
                    );

                // Without a lease nothing has been connected yet, so no disconnect is needed
                // before throwing.
                if (string.IsNullOrEmpty(m_leaseID))
                {
                    LOG.ERROR(true, "Failed to reserve PTZ unit");
                    throw new ApplicationException("Unable to reserve PTZ device");
                }

            	try {
                    // Okay, we should be successful from an allocation standpoint, now
                    // actually hook up to it via the ptz provider

                    // build the list of connection parameters
                    List<NamedValue> pConnParams = new List<NamedValue>();
                    // Only credential parameters are passed on, under the provider's own key
                    // names. All other parameters are ignored.
                    foreach(RCParam param in device.Parameters)
                    {
                        switch(param.FullName)
                        {
                            case "PelviVel.Devices.Param.Username.String":
                                pConnParams.Add(new NamedValue("username", param.AsString));
                                continue;

                            case "PelviVel.Devices.Param.Password.String":
                                pConnParams.Add(new NamedValue("password", param.AsString));
                                continue;
                        }
                    }

                    m_ptzProvider.Connect(
                        device.Target,
                        pConnParams.ToArray()
                        );
                    
                    // Connect may return without throwing and still be unconnected. That case is
                    // treated as a failure so the lease is released.
                    if(!m_ptzProvider.IsConnected)
                    {
                        throw new ApplicationException("Failed to connect properly");
                    }

                    m_ptzProvider.SetProtocol(
                        type
                        );

                    m_ptzProvider.SetAddress(
                        (int)address
                        );

                    // With no readable position, the stored values start at zero rather than
                    // keeping values from an earlier device.
                    if(!GetLatestPosition())
                    {
                        // From now, just assume 0 for all values
                        m_lastPan = 0;
                        m_lastTilt = 0;
                        m_lastZoom = 0;
                    }
                    
                    // The device is assigned only after full success, so Device is null throughout
                    // a failed connect.
                    m_device = device;
                    CallEventAsync(ConnectedEvent);
                }
                catch(Exception e)
                {
                    // Try to release and clean up
                    LOG.ERROR(
                        true,
                        "Failed to connect: {0}",
                        e
                        );

                    // Releases the provider and the lease. Disconnected is raised even though
                    // Connected never was.
                    SyncDisconnect();
                    // throw e resets the stack trace to this line.
                    throw e;
                }
            } finally {
                // The connect mutex is released on every path, including the early argument
                // errors.
                m_connecting.Release();
            }
        }

        /// <summary>
        /// Completes connecting to a given device
        /// </summary>
        /// <remarks>
        /// Note, this function can throw the same exceptions as SyncConnect does
        /// </remarks>
        public void EndConnect(IAsyncResult asyncResult)
        {
            EndInvoke("SyncConnect", asyncResult);
        }

        /// <summary>
        /// Begins a call to asynchronously close the connection to a device
        /// </summary>
        /// <remarks>
        /// We just call sync disconnect so it is a little more general purpose
        /// </remarks>
        public IAsyncResult BeginDisconnect(AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("SyncDisconnect", new object[] { }, callback, asyncState);
        }

        /// <summary>
        /// Convenience wrapper for the sync disconnect call
        /// </summary>
        public void AsyncDisconnect()
        {
            OneWayInvoke("SyncDisconnect", new object[] { });
        }

        /// <summary>
        /// Synchronously disconnect
        /// </summary>
        public void SyncDisconnect()
        {
            // Waits for a connect in progress. If this runs on the thread that already holds the
            // mutex, its behaviour depends on SimpleMutex.
            if(!m_connecting.Acquire(/* wait */true))
            {
                throw new ApplicationException("Failed to get connection mutex");
            }

            try
            {
                try
                {
                    // A provider error is logged but does not stop the lease from being dropped.
                    m_ptzProvider.Disconnect();
                }
                catch (Exception e)
                {
                    LOG.ERROR(
                        true,
                        "Failed to disconnect ptz provider: {0}",
                        e
                        );
                }
                // Runs even when no lease is held, with a null ID. Disconnected is raised even if
                // nothing was connected.
                Client.DropLease(m_leaseID);
                CallEventAsync(DisconnectedEvent);
                m_device = null;
            }
            finally
            {
                m_connecting.Release();
            }
        }

        /// <summary>
        /// Completes an async request to disconnect
        /// </summary>
        public void EndDisconnect(IAsyncResult asyncResult)
        {
            EndInvoke("SyncDisconnect", asyncResult);
        }        

        #region Async Ptz Controls
        /// <summary>
        /// Calls the ptz device and orients them in a certain direction
        /// </summary>
        /// <param name="pan">Pan amount</param>
        /// <param name="tilt">Tilt amount</param>
        /// <param name="zoom">Zoom amount</param>
        public void SyncControlPtz(double pan, double tilt, double zoom)
        {            
            // Moves that arrive while another is running are dropped, not queued. Only the latest
            // non-overlapping command takes effect.
            if(!m_activeMutex.Acquire())
            {
                LOG.INFO(false, "PTZ is already active");
                return;
            }

            try
            {
                DoPtzControl(pan, tilt, zoom);
            }
            finally
            {
                m_activeMutex.Release();
            }
        }

        /// <summary>
        /// convenience wrapper for sync one way call
        /// </summary>
        public void AsyncControlPtz(double pan, double tilt, double zoom)
        {
            OneWayInvoke("SyncControlPtz", new object[] { pan, tilt, zoom });
        }

        /// <summary>
        /// Call to stop panning the device
        /// </summary>
        public void SyncStopPtz()
        {
            // Stop bypasses the active mutex, so it cannot be dropped because a move is in flight.
            DoPtzControl(0, 0, 0);

            // To be safe, we do this twice because with
            // ONVIF and our server-side implementation, we don't see the
            // stop request at once, but rather on the second request (unless sleeping a little)
            DoPtzControl(0, 0, 0);
        }

        /// <summary>
        /// convenience wrapper for SyncStopPtz
        /// </summary>
        public void AsyncStopPtz()
        {
            OneWayInvoke("SyncStopPtz", new object[] {});
        }
        #endregion

        #region Utility Methods
        
        /// <summary>
        /// Returns if the ptz device that the controller is attached to supports
        /// a list of extended control operations
        /// </summary>
        /// <param name="ops">Extended ops</param>
        /// <returns>True if all supported, false if otherwise</returns>
        public bool SupportsOps(params string[] ops)
        {
            // The provider is asked about the operations, so the answer is only meaningful once
            // connected.
            return m_ptzProvider.AreControlsSupported(ops);
        }

        /// <summary>
        /// Begin a generic op request
        /// </summary>
        public IAsyncResult BeginGenericOp(string op, object args, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("SyncGenericOp", new object[] { op, args }, callback, asyncState);
        }

        /// <summary>
        /// convenience wrapper for sync generic ops
        /// </summary>
        public void AsyncGenericOp(string op, object args)
        {
            OneWayInvoke("SyncGenericOp", new object[] { op, args });
        }

        /// <summary>
        /// Perform a generic operation call on the method
        /// </summary>
        public object SyncGenericOp(string op, object args)
        {
            // No connection check here. Behaviour when disconnected is whatever the provider does.
            return m_ptzProvider.Control(op, args);
        }

        /// <summary>
        /// Complete an async generic op request
        /// </summary>
        public object EndGenericOp(IAsyncResult asyncResult)
        {
            return EndInvoke("SyncGenericOp", asyncResult);
        }

        #endregion
    }
}
