namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>Marks a device service that provides live video from cameras.</summary>
	public interface IRCLiveService : IRCDeviceEventSource
	{
	}
}
