using JaldeMex.CCTV.Devices;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An indicating that a particular device can provide statistics about itself.</summary>
	public interface IRCStatisticsService : IRCNetDevService
	{
		/// <summary>Retrieves basic device statistics.  See also GetDeviceStatistics().GetUserStatistics().</summary>
		/// <returns>The first available RCDevStatistics object that matches the properties of this device.</returns>
		RCDevStatistics GetDeviceStatistics();
	}
}
