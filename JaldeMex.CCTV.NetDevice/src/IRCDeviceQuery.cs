namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// Looks up the configured RCDevice for an ID. The owner of the device store (the server's
	/// device manager, or a display panel) hands one to RCNetDevMgr.DeviceQuery.
	/// </summary>
	public interface IRCDeviceQuery
	{
		/// <summary>
		/// Returns the device with the given ID, or null when there is none.
		/// </summary>
		RCDevice GetDevice(string deviceID);
	}
}
