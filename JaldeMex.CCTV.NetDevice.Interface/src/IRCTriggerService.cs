namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>Marks a device service that raises events from triggers.</summary>
	public interface IRCTriggerService : IRCDeviceEventSource
	{
	}
}
