/*
 * Declares a one-input device type with username, password and address settings at tab positions 0
 * to 2. BridgendDevBase supplies the rest.
 */
namespace JaldeMex.CCTV.NetDevice.Bridgend
{
	[RCNetDevice(BridgendDev01Input.DevTypeID)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	internal sealed class BridgendDev01Input : BridgendDevBase
	{
		public const string DevTypeID = "CA769A56858711DDA10EE24E56D89593";
		public const int VideoInputs = 1;

		public BridgendDev01Input(RCDevice device) : base(device, VideoInputs) { }
	}
}
