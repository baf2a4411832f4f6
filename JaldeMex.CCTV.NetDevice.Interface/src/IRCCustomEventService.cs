namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>Marks a device service that raises custom events.</summary>
	public interface IRCCustomEventService : IRCDeviceEventSource
	{
	}
}
