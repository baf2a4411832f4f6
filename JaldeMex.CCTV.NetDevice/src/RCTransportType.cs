namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// Media transport a device is asked for; parsed, ignoring case, from the
	/// "PelviVel.Devices.Param.Transport.String" parameter (RCNetDeviceBase.TransportType).
	/// </summary>
	public enum RCTransportType
	{
		DEFAULT,
		HTTP,
		UDP,
		TCP,
		MULTICAST
	}

	/// <summary>
	/// Well-known transport settings.
	/// </summary>
	public static class RCTransportConst
	{
		public static class RTSP
		{
			/// <summary>
			/// RTSP port used when a device names none.
			/// </summary>
			public const int DefaultPort = 554;
		}
	}
}
