namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// Video codec a device is asked for; parsed, ignoring case, from the
	/// "PelviVel.Devices.Param.Codec.String" parameter (RCNetDeviceBase.CodecType).
	/// </summary>
	public enum RCCodecType
	{
		DEFAULT,
		MJPEG,
		MPEG4,
		H264
	}
}
