/*
 * Abstract statistics service registered under IRCStatisticsService; subclasses supply the device
 * statistics through GetDeviceStatistics.
 */
namespace JaldeMex.CCTV.NetDevice
{
	public abstract class RCStatisticsServiceBase : RCNetServiceBase, IRCStatisticsService
	{
		protected RCStatisticsServiceBase()
			: base(typeof(IRCStatisticsService))
		{
		}

		#region IRCStatisticsService Members
		public abstract JaldeMex.CCTV.Devices.RCDevStatistics GetDeviceStatistics();
		#endregion
	}
}
