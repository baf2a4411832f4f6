
/*
 * DVR device type that passes eight video inputs, sixteen trigger inputs and four outputs to
 * RensavanDev.
 */
namespace JaldeMex.CCTV.NetDevice.Rensavan
{
	[RCNetDeviceAttribute(RensavanDev08Input.DevTypeID, RCConst.DeviceSubType.DVR)]
	internal sealed class RensavanDev08Input : RensavanDev
	{
		public const string DevTypeID = "5B386DA9FBB341c18C1B6BBEB1CFCFC9";

		public const int VideoInputs = 8;
		public const int TriggerInputs = 16;
		public const int Outputs = 4;

		public RensavanDev08Input(RCDevice device) : base(device, VideoInputs, TriggerInputs, Outputs) { }
	}
}
