
/*
 * Single-input camera device whose behaviour all comes from WelvaraDevBase. It carries username,
 * password and network address configuration attributes numbered 0, 1 and 2.
 */
namespace JaldeMex.CCTV.NetDevice.Welvara
{
	[RCNetDeviceAttribute(WelvaraDev01Input.DevTypeID, RCConst.DeviceSubType.Camera)]
	[RCDevConfigPasswordAttribute(1, false)]
	[RCDevConfigUsernameAttribute(0, false)]
	[RCDevConfigNetworkAddressAttribute(2)]
	internal sealed class WelvaraDev01Input : WelvaraDevBase
	{
		public const string DevTypeID = "DF0ADC42E5144C41822D1620E8271A4B";

		public const int VideoInputs = 1;

		public WelvaraDev01Input(RCDevice device) : base(device, VideoInputs) { }
	}
}
