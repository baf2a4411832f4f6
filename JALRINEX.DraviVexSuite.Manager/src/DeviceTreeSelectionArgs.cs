/*
 * Carries a device-tree selection either as a device, whose FullName becomes the location, or as a
 * location string alone with no device.
 */
using System;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV;

namespace JALRINEX.DraviVexSuite.Manager
{
    public class DeviceTreeSelectionArgs : EventArgs
    {
        RCDevice m_device;
        string m_location;

        public DeviceTreeSelectionArgs(RCDevice device)
        {
            ParamCheck.NotNull(device);
            m_location = device.FullName;
            m_device = device;
        }

        public DeviceTreeSelectionArgs(string location)
        {
            // A null location is stored as empty, so Location never returns null.
            if (location == null)
                location = String.Empty;

            m_location = location;
            m_device = null;
        }

        public RCDevice Device
        {
            get { return m_device; }
        }

        public string Location
        {
            get { return m_location; }
        }
    }
}
