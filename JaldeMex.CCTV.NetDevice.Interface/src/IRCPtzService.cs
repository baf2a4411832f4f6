namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>Marks a device service that provides pan/tilt/zoom control of cameras.</summary>
	public interface IRCPtzService : IRCDeviceEventSource
	{
	}
}
