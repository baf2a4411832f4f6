using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Client
{
    /// <summary>Client-side wrapper of an RCDeviceServiceManager.</summary>
	public class RCDeviceServiceClient : RCServiceClient
	{
        /// <summary>
        /// Internal construction binds the base client to the device service manager interface,
        /// which the private Service getter casts back to.
        /// </summary>
        internal RCDeviceServiceClient(RCServerClient client, IRCClientService service)
            : base(client, typeof(IRCDeviceServiceManager), service)
        {
        }

        #region GetDeviceService

        /// <summary>
        /// Gets a value indicating whether the
        /// <see cref="M:GetDeviceService"/> can be used.
        /// </summary>
        public bool CanGetDeviceService
        {
            get { return CanCallMethod("GetDeviceService"); }
        }

        /// <summary>
        /// Begins an asynchronous call to GetDeviceService.
        /// </summary>
        /// <param name="deviceID">The device ID</param>
        /// <param name="service">The type of device service to get</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that references the
        /// asynchronous call.</returns>
        public IAsyncResult BeginGetDeviceService(
            string deviceID,
            Type service,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "GetDeviceService", new object[] { deviceID, service },
                callback, asyncState);
        }

        /// <summary>
        /// Gets a <see cref="System.Type"/> specific interface
        /// to the named device service.
        /// </summary>
        /// <param name="deviceID">The device ID</param>
        /// <param name="service">The kind of service to get</param>
        public IRCNetServiceProxy GetDeviceService(string deviceID, Type service)
        {
            ParamCheck.NotNullOrEmpty(deviceID);
            // The service type is required; it selects which device interface the server returns.
            ParamCheck.NotNull(service);
            return Service.GetDeviceService(Token, deviceID, service);
        }

        /// <summary>
        /// Ends a call to GetDeviceService.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public IRCNetServiceProxy EndGetDeviceService(IAsyncResult asyncResult)
        {
            return EndInvoke("GetDeviceService", asyncResult) as IRCNetServiceProxy;
        }
        #endregion

        #region ListDeviceServices

        /// <summary>
        /// Gets a value indicating whether
        /// <see cref="M:ListDeviceServices"/> can be used.
        /// </summary>
        public bool CanListDeviceServices
        {
            get { return CanCallMethod("ListDeviceServices"); }
        }

        /// <summary>
        /// Begins an asynchronous call to ListDeviceServices.
        /// </summary>
        /// <param name="deviceID">The device ID</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that references the
        /// asynchronous call.</returns>
        public IAsyncResult BeginListDeviceServices(
            string deviceID,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "ListDeviceServices", new object[] { deviceID },
                callback, asyncState);
        }

        /// <summary>
        /// Returns a list of servies offered by a device.
        /// </summary>
        /// <param name="deviceID">The device ID</param>
        public IRCNetServiceProxy[] ListDeviceServices(string deviceID)
        {
            ParamCheck.NotNullOrEmpty(deviceID);
            return Service.ListDeviceServices(Token, deviceID);
        }

        /// <summary>
        /// Ends a call to ListDeviceServices.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public IRCNetServiceProxy[] EndListDeviceServices(IAsyncResult asyncResult)
        {
            return EndInvoke("ListDeviceServices", asyncResult) as IRCNetServiceProxy[];
        }
        #endregion
        #region Service getter
        private IRCDeviceServiceManager Service
        {
            get { return base.Service as IRCDeviceServiceManager; }
        }
        #endregion
	}
}
