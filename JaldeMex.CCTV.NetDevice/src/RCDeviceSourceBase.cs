using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice
{
    /// <summary>
    /// Base class for services implementing IRCDeviceSource.
    /// </summary>
    public abstract class RCDeviceSourceBase : RCNetServiceBase, IRCDeviceSource
    {
        /// <summary>
        /// Get the count of sub-devices.
        /// </summary>
        public abstract Int32 Count { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected RCDeviceSourceBase(Type serviceType, string deviceType)
            : base(serviceType)
        {
            ParamCheck.NotNullOrEmpty(deviceType);

            this.m_deviceType = deviceType;
            // The localized name is resolved once, at construction.
            this.m_deviceTypeName = RCConstLookup.GetLocalized(deviceType);
        }

        /// <summary>
        /// Give access to returning the friendly name of the device source
        /// (the subclassed service).
        /// </summary>
        protected string DeviceTypeName
        {
            get { return this.m_deviceTypeName; }
        }

        /// <summary>
        /// Returns, for a given index, the sub-device protocol
        /// type; i.e. the inputID.
        /// </summary>
        protected virtual Int32 GetInputID(Int32 index)
        {
            return index;
        }

        /// <summary>
        /// Provides a name string based on the device index. 
        /// By default will return the form:
        /// "{0}/{1}/{2} [NN]"
        ///   {0} = Device.FullName
        ///   {1} = RCNET.Constants.RCConstLookup.GetLocalizedPlural(DeviceType)
        ///   {2} = DeviceTypeName
        ///   [NN] = one-based index to at least two digits
        /// </summary>
        protected virtual string GetDeviceName(int index)
        {
            // Index 0 ends in "01" and index 11 ends in "12"; past 99 the number just grows wider.
            return string.Format("{0}/{1}/{2} {3:00}", this.Device.FullName,
                RCConstLookup.GetLocalizedPlural(this.DeviceType),
                this.DeviceTypeName, index + 1);
        }

        /// <summary>
        /// Provides a desc string based on the device index.
        /// By default will return the form:
        /// "DeviceName - {0} - {1}"
        ///   {0} = DeviceTypeName
        ///   {1} = one-based index
        /// </summary>
        protected virtual string GetDeviceDesc(int index)
        {
            return string.Format("{0} - {1} - {2}", 
				RCDevice.GetName(this.Device.FullName), this.DeviceTypeName, index + 1);
        }

        /// <summary>
        /// Gets the device properties for a given index.
        /// Defaulted to blank as this implementation is used
        /// for services exposing zero properties or pure event services.
        /// </summary>
        /// <param name="index">The index of sub device to get props for</param>
        /// <param name="list">The list to be filled with RCParam objects</param>
        /// <param name="isNew">Describes if the query is for a new device</param>
        protected virtual void GetDeviceParams(int index, List<RCParam> list, bool isNew)
        {
            // no op
        }

        /// <summary>
        /// Represents the full list of sub-devices.  The default implement
        /// calls GetDevice(i) for the count returned from Count.
        /// If this behaviour is not suitable, then the sub-class
        /// should override GetDeviceStructure with a more efficient implementation if
        /// possible as we are trying to obtain many sub-devices at onece rather than
        /// abstracting the code like the default version does.
        /// </summary>
        /// <param name="devs">The list to add the static sub-devices to.</param>
        protected virtual void SubGetDevices(List<RCDevice> devs)
        {
            // Count is re-read on every pass, and each GetDevice call checks its own range.
            for (Int32 i = 0; i < this.Count; i++)
            {
                devs.Add(this.GetDevice(i));
            }
        }

        /// <summary>
        /// Gets a list of events (as an array of strings) that this sub-device support.
        /// These are events that the sub-device can raise.
        /// </summary>
        /// <param name="index">The sub-device index for the query.</param>
        /// <returns>An array of strings containing all events this sub-device
        /// can report (regardless if it is going to do so).</returns>
        public virtual string[] GetRaisableEvents(int index)
        {
            return new string[] { };
        }

        /// <summary>
        /// Gets a list of events (as an array of strings) to rase for this sub-device.
        /// </summary>
        /// <param name="index">The sub-device index for the query.</param>
        /// <returns>An array of string containing all events that we should report
        /// the sub-device is interested in.</returns>
        public virtual string[] GetEventsToRaise(int index)
        {
            return new string[] { };
        }

        /// <summary>
        /// Gets the device type of the sub-device.
        /// </summary>
        public string DeviceType
        {
            get { return this.m_deviceType; }
        }

        /// <summary>
        /// Gets an RCDevice for a sub-device.
        /// </summary>
        public RCDevice GetDevice(int index)
        {
            // The index must lie within the current Count.
            ParamCheck.WithinRange(index, this.Count);

            bool isNew = false;
            RCDevice dev = RCNetDevMgr.Instance.GetRCDevice(this.GetDeviceID(index));

            if (dev != null)
            {
                // A fresh RCDevice is built only when the manager holds a deleted or unknown
                // placeholder. isNew is then passed to GetDeviceParams so subclasses can supply
                // initial values.
                if (dev.FullName == "Deleted/Deleted" || dev.DeviceID == "Unknown")
                {
                    isNew = true;
                    dev = new RCDevice(this.GetDeviceID(index),
                        this.m_deviceType,
                        this.GetDeviceTarget(index),
                        this.GetDeviceName(index),
                        this.GetDeviceDesc(index),
                        this.Device.DeviceID,
                        this.GetRaisableEvents(index));
                    dev.EventsToRaise = this.GetEventsToRaise(index);
                }
            }

            // The sub-device's event list is pushed to the parent device on every call, not only
            // for new devices.
            this.Device.SetEventsToRaise(dev.DeviceID, dev.EventsToRaise);

            // Set our properties
            dev["PelviVel.Devices.Param.InputID.Integer"] =
                new RCParam("PelviVel.Devices.Param.InputID.Integer", (long)this.GetInputID(index));
            dev["PelviVel.Devices.Param.Index.Integer"] =
                new RCParam("PelviVel.Devices.Param.Index.Integer", (long)index);
            dev["PelviVel.Devices.Param.NetworkAddress.String"] =
                new RCParam("PelviVel.Devices.Param.NetworkAddress.String", this.NetworkAddress);
            dev["PelviVel.Devices.Param.ContainerName.String"] =
                new RCParam("PelviVel.Devices.Param.ContainerName.String", this.Device.FullName);
            dev["PelviVel.Devices.Param.ContainerType.String"] =
                new RCParam("PelviVel.Devices.Param.ContainerType.String", this.Device.DeviceFriendlyName);

            // Subclass parameters are applied after the standard ones, so a subclass can overwrite
            // the same keys.
            List<RCParam> paramList = new List<RCParam>();
            this.GetDeviceParams(index, paramList, isNew);
            foreach (RCParam p in paramList)
            {
                dev[p.FullName] = p;
            }

            return dev;
        }

        /// <summary>
        /// Gets a sub-device based on device ID. This just resolves
        /// ID to index and calls through to GetDevice(int index).
        /// </summary>
        /// <param name="deviceID">The device ID of the sub device.</param>
        /// <returns>The sub-device.</returns>
        public RCDevice GetDevice(string deviceID)
        {
            int dummy;
            if (!TryGetIndex(deviceID, out dummy))
            {
                return null;
            }

            // The parsed index is range-checked inside GetDevice(int).
            return GetDevice(dummy);
        }

        /// <summary>
        /// Gets a device index based on an device ID.
        /// </summary>
        public int GetDeviceIndex(String deviceID)
        {
            int index;

            // -1 is returned for IDs from another service or with a non-numeric suffix. The index
            // is not checked against Count.
            if (!TryGetIndex(deviceID, out index))
                return -1;

            return index;
        }

        /// <summary>
        /// Gets a device ID for a sub-device index
        /// </summary>
        public string GetDeviceID(int index)
        {
            ParamCheck.WithinRange(index, this.Count);
            return GetEndpointID(index);
        }

        /// <summary>
        /// Gets the entire static list of sub-devices.
        /// </summary>
        public void GetDeviceStructure(List<RCDevice> devs)
        {
            this.SubGetDevices(devs);
        }

        /// <summary>
        /// Abstract to get the device target for a given sub-device index.
        /// </summary>
        /// <param name="index">The index of the device.</param>
        /// <returns>The device target of the sub-device.</returns>
        protected abstract string GetDeviceTarget(int index);

        #region Properties
        private string m_deviceType;
        private string m_deviceTypeName;
        #endregion
    }
}
