namespace JaldeMex.CCTV.NetDevice
{
	/// <summary> The common interface for RCNetDevices that host configurable services.</summary>
	public interface IRCConfigService : IRCNetDevService
	{
		/// <summary>Retrieve the parameters needed to configure this service.</summary>
		/// <returns> The group of configuration parameters.</returns>
		RCParamGroup GetParams();

		/// <summary>Send the configuration parameters to this service.</summary>
		/// <param name="paramgroup"> A group of parameters for this service conforming to the parameters returned by
		///                           <see cref="JaldeMex.CCTV.NetDevice.IRCConfigService.GetParams"/>.</param>
		void SetParams(RCParamGroup paramgroup);
	}
}
