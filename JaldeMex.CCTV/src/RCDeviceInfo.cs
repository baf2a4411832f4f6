namespace JaldeMex.CCTV
{
    /// <summary>
    /// Wraps an RCDevice; ContainerID, FullName and Target write through to the device, while the
    /// other setters discard the value.
    /// </summary>
    public class RCDeviceInfo
    {
        RCDevice m_device;

        public RCDeviceInfo()
        {
            // The default constructor wraps RCDevice.UnknownDevice, so setting ContainerID,
            // FullName or Target changes that shared instance.
            m_device = RCDevice.UnknownDevice;
        }

        public RCDeviceInfo(RCDevice device)
        {
            m_device = device;
        }

        /// <summary>
        /// Gets or sets the ID of the container this
        /// device lives in. Can be null or empty
        /// if there is no container. May be modified
        /// to map devices to containers.
        /// </summary>
        public string ContainerID
        {
            get { return m_device.ContainerID; }
            set { m_device.ContainerID = value; }
        }

        /// <summary>
        /// Gets the description of this device
        /// </summary>
        public string Description
        {
            get { return m_device.Description; }
            // Assignments are ignored; the value always comes from the device.
            set { }
        }
        /// <summary>
        /// Gets the ID of this device
        /// </summary>
        public string DeviceID
        {
            get { return m_device.DeviceID; }
            set { }
        }
        /// <summary>
        /// Gets the type name of this device
        /// </summary>
        public string DeviceType
        {
            get { return m_device.DeviceType; }
            set { }
        }
        /// <summary>
        /// Gets or sets the user-friendly name of this device.
        /// </summary>
        public string FullName
        {
            get { return m_device.FullName; }
            set { m_device.FullName = value; }
        }

        /// <summary>
        /// Gets or sets the target (IP address/hostname, etc)
        /// on which the device is located.
        /// </summary>
        public string Target
        {
            get { return m_device.Target; }
            set { m_device.Target = value; }
        }
    }
}
