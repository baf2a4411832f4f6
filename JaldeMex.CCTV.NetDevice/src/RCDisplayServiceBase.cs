/*
 * Base for display services that exposes each operation in two forms: abstract Sync methods that a
 * concrete service implements, and Begin/End pairs that run them through the inherited BeginInvoke
 * and EndInvoke by method name. Most End methods unwrap a TargetInvocationException and rethrow
 * its inner exception, so callers see the ServiceException or NetworkException that the Sync
 * method raised. The interface's CanDisplayDevice admits only camera devices and then defers to
 * the subclass's own CanDisplayDevice.
 */
using System;

using JaldeMex.CCTV.Layout;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice
{
    abstract public class RCDisplayServiceBase : RCDeviceSourceBase, IRCDisplayService, IRCDeviceSource, IRCNetDevService
    {
        /// <summary>
        /// Passes the IRCDisplayService interface type and the display device type string to the
        /// device-source base.
        /// </summary>
        public RCDisplayServiceBase() : base(typeof(IRCDisplayService), "PelviVel.Devices.Type.Display")
        {
        }

        #region Exceptions

        /// <summary>
        /// Nested here so subclasses can throw it unqualified; the video wall service uses it for
        /// any failure other than a SOAP fault.
        /// </summary>
        public class ServiceException : Exception
        {
            public ServiceException() : base() {}
            public ServiceException(string message) : base(message) { }
            public ServiceException(string message, Exception innerException) : base(message, innerException) { }
        }

        /// <summary>
        /// Thrown by subclasses when the remote server returns a SOAP fault, with that fault kept
        /// as the inner exception.
        /// </summary>
        public class NetworkException : Exception
        {
            public NetworkException() : base() { }
            public NetworkException(string message) : base(message) { }
            public NetworkException(string message, Exception innerException) : base(message, innerException) { }
        }

        #endregion

        #region Asynchronous Methods

        /////////////
        // Setting Layout
        public IAsyncResult BeginSetLayout(RCLayout layout, AsyncCallback callback, Object asyncState)
        {
            // The string must exactly match the name of the abstract Sync member, and the argument
            // array must match its parameters in order; the same holds for every Begin and End
            // method below.
            return BeginInvoke("SyncSetLayout", new Object[] { layout }, callback, asyncState);
        }
        public void EndSetLayout(IAsyncResult asyncResult)
        {
            try
            {
                EndInvoke("SyncSetLayout", asyncResult);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rethrow anything that the base invoker decides to throw at us.
                throw e;
            }
        }

        public IAsyncResult BeginGetLayouts(AsyncCallback callback, Object asyncState)
        {
            return BeginInvoke("SyncGetLayouts", new Object[0], callback, asyncState);
        }
        public RCLayout[] EndGetLayouts(IAsyncResult asyncResult)
        {
            try
            {
                // The 'as' cast gives null instead of throwing if the invoker returns something
                // other than an RCLayout array.
                return EndInvoke("SyncGetLayouts", asyncResult) as RCLayout[];
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rethrow anything that the base invoker decides to throw at us.
                throw e.InnerException;
            }
        }
        public IAsyncResult BeginGetCurrentLayout(AsyncCallback callback, Object asyncState)
        {
            return BeginInvoke("SyncGetCurrentLayout", new Object[0], callback, asyncState);
        }
        public RCLayout EndGetCurrentLayout(IAsyncResult asyncResult)
        {
            try
            {
                return EndInvoke("SyncGetCurrentLayout", asyncResult) as RCLayout;
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rethrow anything that the base invoker decides to throw at us.
                throw e.InnerException;
            }
        }

        #endregion

        /// <summary>
        /// Subclass hook for device-specific checks; the interface method below calls it only after
        /// the device type has passed.
        /// </summary>
        abstract protected bool CanDisplayDevice(RCDevice device);

        #region IRCDisplayService Members

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IRCDisplayService reference
        /// and does not clash with the protected abstract method of the same name.
        /// </summary>
        bool IRCDisplayService.CanDisplayDevice(RCDevice device)
        {
            bool retVal = false;
            ParamCheck.NotNull(device);

            // Only the camera type is accepted; any other type is logged as a warning and rejected
            // without consulting the subclass.
            switch (device.DeviceType)
            {
                case "PelviVel.Devices.Type.Camera":
                    retVal = true;
                    break;

                default:
                    LOG.WARN(true, "Device type: {0}: Not supported", device.DeviceType);
                    retVal = false;
                    break;
            }

            // The subclass check runs only after the type test, e.g. a camera with an empty Target
            // is still rejected by the video wall service.
            if (retVal == true)
            {
                retVal = CanDisplayDevice(device);
            }
            return retVal;
        }

        abstract public bool CanChangeLayout { get; }


        /////////////
        // GetCurrentDevice
        public IAsyncResult BeginGetCurrentDevice(int index, AsyncCallback callback, Object asyncState)
        {
            // The panel index travels boxed in the argument array as SyncGetCurrentDevice's single
            // parameter.
            return BeginInvoke("SyncGetCurrentDevice", new Object[] { index }, callback, asyncState);
        }
        public RCDevice EndGetCurrentDevice(IAsyncResult asyncResult)
        {
            try
            {
                return EndInvoke("SyncGetCurrentDevice", asyncResult) as RCDevice;
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rethrow anything that the base invoker decides to throw at us.
                throw e.InnerException;
            }
        }
        /// <summary>
        /// Concrete services decide what makes two layouts equal; the video wall service defers to
        /// RCLayout.AreSame.
        /// </summary>
        abstract public bool isLayoutSame(RCLayout layout1, RCLayout layout2);

        /////////
        // GetSnapshot
        public IAsyncResult BeginGetSnapshot(int index, AsyncCallback callback, Object asyncState)
        {
            return BeginInvoke("SyncGetSnapshot", new Object[] { index }, callback, asyncState);
        }
        public byte[] EndGetSnapshot(IAsyncResult asyncResult)
        {
            try
            {
                // A null snapshot from the Sync method comes back here as null as well.
                return EndInvoke("SyncGetSnapshot", asyncResult) as byte[];
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rethrow anything that the base invoker decides to throw at us.
                throw e.InnerException;
            }
        }

        /////////
        // Connect
        public IAsyncResult BeginConnect(int index, RCDevice mediaSource, AsyncCallback callback, Object asyncState)
        {
            // The panel index and the media source are packed in that order, matching
            // SyncConnect's parameters.
            return BeginInvoke("SyncConnect", new Object[] { index, mediaSource }, callback, asyncState);
        }
        public void EndConnect(IAsyncResult asyncResult)
        {
            try
            {
                EndInvoke("SyncConnect", asyncResult);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rethrow anything that the base invoker decides to throw at us.
                throw e.InnerException;
            }
        }
        
        /////////
        // Disconnect
        public IAsyncResult BeginDisconnect(int index, AsyncCallback callback, Object asyncState)
        {
            return BeginInvoke("SyncDisconnect", new Object[] { index }, callback, asyncState);
        }
        public void EndDisconnect(IAsyncResult asyncResult)
        {
            try
            {
                // Returns nothing; its only job is to pass any error from SyncDisconnect on to the
                // caller.
                EndInvoke("SyncDisconnect", asyncResult);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rethrow anything that the base invoker decides to throw at us.
                throw e.InnerException;
            }
        }
                     
        #endregion

        #region Abstract members

        /// <summary>
        /// The Begin methods above dispatch to these by name, so renaming any of them breaks the
        /// asynchronous calls while direct calls still work.
        /// </summary>
        abstract public void SyncSetLayout(RCLayout layout);
        abstract public RCLayout[] SyncGetLayouts();
        abstract public RCLayout SyncGetCurrentLayout();
        abstract public RCDevice SyncGetCurrentDevice(int index);
        abstract public byte[] SyncGetSnapshot(int index);
        abstract public void SyncConnect(int index, RCDevice mediaSource);
        abstract public void SyncDisconnect(int index);

        #endregion
    }

}
