using System;
using System.Reflection;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice
{
    /// <summary>
    /// Base class for service implementations.
    /// </summary>
    public abstract class RCNetServiceBase : global::Galvoza.NetMedEx.Utility.BaseAsync, JaldeMex.CCTV.IRCNetDevService
    {
        private RCNetDeviceBase m_device;
        private RCNetServiceProxy m_proxy;
        private Type m_serviceType;

        /// <summary>
        /// Obtains the RCDevice object from device manager using ID.
        /// </summary>
        /// <param name="deviceID">ID of device as a String.</param>
        /// <returns>The RCDevice object, or null if not found.</returns>
        protected static RCDevice GetRCDevice(string deviceID)
        {
            return RCNetDevMgr.Instance.GetRCDevice(deviceID);
        }

        /// <summary>
        /// Creates an instance of the service, and creates a proxy for it.
        /// </summary>
        /// <param name="serviceType">The type being hosted, must support IRCNetService.</param>
        protected RCNetServiceBase(Type serviceType)
        {
            // The type is logged before validation, so a rejected type still shows in the log.
            LOG.INFO(true, "Service being constructed of type {0}", serviceType);
            // The hosted type must implement IRCNetDevService, or construction fails here.
            ParamCheck.IsInstanceOf(serviceType, typeof(JaldeMex.CCTV.IRCNetDevService));

            m_serviceType = serviceType;
            // GetProxy is virtual and called from this constructor, so an override runs before the
            // subclass constructor body and must not rely on subclass fields.
            m_proxy = this.GetProxy();
        }

        /// <summary>
        /// Creates a proxy for the service, overloadable to provide subclassed proxies.
        /// </summary>
        /// <returns>The proxy as a RemoteProxy type.</returns>
        protected virtual RCNetServiceProxy GetProxy()
        {
            return new RCNetServiceProxy(this, this.ServiceType);
        }

        /// <summary>
        /// Accessor to the parent device.
        /// </summary>
        protected RCNetDeviceBase Device
        {
            get { return m_device; }
        }

        /// <summary>
        /// Accessor to the service's proxy.
        /// </summary>
        protected RCNetServiceProxy Proxy
        {
            get { return m_proxy; }
            set { m_proxy = value; }
        }

		protected string NetworkAddress
		{
			get { return m_device.NetworkAddress; }
		}

		protected int NetworkPort
		{
			get
			{
				// -1 means the device has no network port parameter; FullNetworkAddress relies on
				// this value.
				int port = -1;
				if (m_device.GetParam("PelviVel.Devices.Param.NetworkPort.Integer") != null)
				{
					port = m_device.GetParam("PelviVel.Devices.Param.NetworkPort.Integer").AsInt32;
				}
				return port;
			}
		}

		protected string FullNetworkAddress
		{
			get 
			{
				// With a port set this gives the address, a colon and the port, e.g. port 8080
				// appends ":8080"; without one it gives the bare address.
				if (NetworkPort != -1)
				{
					return string.Format("{0}:{1}", NetworkAddress, NetworkPort);
				}

				return NetworkAddress;
			}
		}

        /// <summary>
        /// Represents the effective ID for the service.
        /// </summary>
        protected string ServiceID
        {
			// Device must already be hosted. The ID is the device ID followed directly by the
			// service type name, with no separator. Interning makes equal IDs share one string
			// instance.
			get { return String.Intern(this.Device.DeviceID + this.ServiceType.Name); }
        }

        /// <summary>
        /// Removes the service ID from a string.
        /// </summary>
        protected bool TryRemoveServiceID(string value, out string output)
        {
            output = null;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Only IDs that start with this service's ID are accepted; the remainder is handed
            // back unparsed.
            if (!value.StartsWith(ServiceID))
            {
                return false;
            }

            output = value.Substring(ServiceID.Length);
            return true;
        }

        /// <summary>
        /// Creates an endpoint ID, which is the service ID with the index appened.
        /// </summary>
        /// <param name="endpoint">The index of the endpoint.</param>
        /// <returns>The endpoint ID.</returns>
        protected string GetEndpointID(int endpoint)
        {
            // Index 7 gives ServiceID + "000007". Six digits is a minimum width, so larger indices
            // simply give longer IDs.
            return this.ServiceID + endpoint.ToString().PadLeft(6, '0');
        }

        /// <summary>
        /// Gets the endpoint index from the full endpoint ID.
        /// </summary>
        /// <param name="endpointID">The endpoint ID to parse.</param>
        /// <returns>On success, the endpoint index is returned.</returns>
        protected bool TryGetIndex(string endpointID, out int index)
        {
            index = -1;
            
            if (string.IsNullOrEmpty(endpointID))
            {
                return false;
            }
            
            string num = null;
            if (!TryRemoveServiceID(endpointID, out num))
            {
                return false;
            }
            
            // Leading zeros parse, so "000007" gives 7. The result is not checked against Count
            // here.
            if (!Int32.TryParse(num, out index))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets another service running on this device by service type.
        /// </summary>
        /// <param name="serviceType">the subclassed type for the service to look-up.</param>
        /// <returns>the actual instance of the service, or null if not found.</returns>
        protected IRCNetDevService GetService(Type serviceType)
        {
            return this.Device.GetService(serviceType);
        }

        /// <summary>
        /// Add a progress event.
        /// </summary>
        /// <param name="progressID"></param>
        /// <param name="progress"></param>
        protected void AddProgress(string progressID, RCProgress progress)
        {
            m_device.AddProgress(progressID, progress);
        }

        /// <summary>
        /// Updates a progress event.
        /// </summary>
        /// <param name="progressID"></param>
        /// <param name="progress"></param>
        protected void UpdateProgress(string progressID, RCProgress progress)
        {
            m_device.UpdateProgress(progressID, progress);
        }

        /// <summary>
        /// Removes a progress event.
        /// </summary>
        /// <param name="progressID"></param>
        protected void RemoveProgress(string progressID)
        {
            m_device.RemoveProgress(progressID);
        }

        /// <summary>
        /// Called when a host is set, can be overriden for custom actions.
        /// </summary>
        /// <param name="device"></param>
        protected virtual void OnHostSet(RCNetDeviceBase device)
        {
        }

        /// <summary>
        /// Called from the Device to cleanup the service.
        /// </summary>
        internal void Shutdown()
        {
            LOG.INFO(true, "Service {0} shutting down", this.ServiceType);
            base.BaseDispose();
            LOG.INFO(true, "Service {0} shutdown complete", this.ServiceType);
        }

        /// <summary>
        /// Called from the Device to host a service instance.
        /// </summary>
        internal void SetHostDevice(RCNetDeviceBase device)
        {
            LOG.INFO(true, "Service being hosted by device {0}", device);
            // Hosting happens under the sync lock, and a service can be hosted only once.
            using (base.SyncRoot.Enter())
            {
                ParamCheck.NotNull(device);
                if (m_device != null)
                {
                    LOG.ERROR(true, "Service has already been hosted by device {0}", m_device);
                    throw new InvalidOperationException("Service has already been hosted.");
                }

                // OnHostSet runs before m_device is assigned, so Device is still null inside an
                // override.
                this.OnHostSet(device);
                m_device = device;
            }
        }

        #region IRCNetDevService Members

        /// <summary>
        /// Accessor to the interface's host device.
        /// </summary>
        IRCNetDevice IRCNetDevService.Device
        {
            get { return m_device; }
        }

        /// <summary>
        /// Accessor to the service's proxy.
        /// </summary>
        IRCNetServiceProxy IRCNetDevService.Proxy
        {
            get { return this.Proxy; }
        }

        /// <summary>
        /// Executes a method by name. This is achieved by reading an objects
        /// interface to determine the names of the methods.
        /// </summary>
        object IRCNetDevService.ProxyExecute(String method, params object[] args)
        {
            // The lookup uses public methods of the runtime type, so a subclass exposes its
            // operations simply by declaring them public.
            MethodInfo m = this.GetType().GetMethod(method);
            if (m == null)
            {
                throw new ArgumentException(String.Format("This service does not expose an operation by the name {0}!", method));
            }

            ParameterInfo[] expectedArgs = m.GetParameters();
            // A null or empty args array passes for a parameterless operation. A non-empty array
            // is rejected for a parameterless operation.
            if (expectedArgs.Length == 0 && args != null && args.Length > 0)
            {
                throw new ArgumentException(String.Format("The operation {0} does not required parameters!", method));
            }

            if (args != null && expectedArgs.Length != args.Length)
            {
                throw new ArgumentException(String.Format("Incorrect number of parameters for the operation {0}!", method));
            }

            try
            {
                // Reflection wraps errors thrown by the operation in TargetInvocationException;
                // the catch rethrows the inner exception so callers see the operation's own error.
                return m.Invoke(this, args);
            }
            catch (Exception ex)
            {
                throw ex.InnerException;
            }
        }

        #endregion

        #region IDFDeviceService Members

        /// <summary>
        /// Accessor to the Type of the service being hosted by this instance.
        /// </summary>
        public Type ServiceType
        {
            get { return m_serviceType; }
        }

        /// <summary>
        /// Accessor to the progress events.
        /// </summary>
        /// <param name="progressID"></param>
        /// <returns></returns>
        public RCProgress GetProgress(string progressID)
        {
            return this.m_device.GetProgress(progressID);
        }

        /// <summary>
        /// Request value of some property defined in the XSD.
        /// This would include refreshable, monitor, remote properties, anything of parameter nature.
        /// </summary>
        /// <param name="paramName">The full Param name:
        /// "PelviVel.Devices.Param.\<Name\>.\<Type\>"
        /// </param>
        /// <returns></returns>
        public virtual RCParam GetServiceInfo(string paramName)
        {
            // The base service reports no parameters and returns null for every name.
            return null;
        }
        #endregion
    }
}
