namespace JaldeMex.CCTV.NetDevice.Rensavan
{
	[RCNetDevice(RensavanDev04Input.DevTypeID, "PelviVel.Devices.SubType.DVR")]
	internal sealed class RensavanDev04Input : RensavanDev
	{
		public const string DevTypeID = "98539917C18649ED95FB9FABF1384E53";
		public const int VideoInputs = 4;
		public const int TriggerInputs = 16;
		public const int Outputs = 4;

		/// <summary>
		/// Passes 4 video inputs, 16 triggers and 4 outputs to RensavanDev in that order.
		/// </summary>
		public RensavanDev04Input(RCDevice device) : base(device, VideoInputs, TriggerInputs, Outputs) { }
	}
}
