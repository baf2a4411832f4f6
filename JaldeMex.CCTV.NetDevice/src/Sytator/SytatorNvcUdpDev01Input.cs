namespace JaldeMex.CCTV.NetDevice.Sytator
{
	/// <summary>
	/// One-input NVC encoder streamed over UDP (the "UDP NVC1000" and "UDP IPE1100" entries of the
	/// device dialog share this type ID). Serial and direct PTZ as on the other NVC encoders.
	/// </summary>
	[RCNetDevice(SytatorNvcUdpDev01Input.DevTypeID, SytatorNvcUdpDev01Input.DevSubType)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	[RCDevConfigTransport(3, "UDP")]
	[RCDevConfigCodec(4, "MPEG4", "MJPEG", "H264")]
	internal sealed class SytatorNvcUdpDev01Input : SytatorNvcDevBase
	{
		public const string DevTypeID = "28F629F5A5C348e78F87905ED9A85814";
		public const string DevSubType = "PelviVel.Devices.SubType.Encoder";
		public const int VideoInputs = 1;
		public const int EncodersPerInput = 2;
		public const int Outputs = 1;
		public const int Inputs = 1;

		public SytatorNvcUdpDev01Input(RCDevice device) : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs) {

			ConstructPtzService(VideoInputs, EncodersPerInput, true);

			RCParam param = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/", NetworkAddress));
			SetParam(param);
		}
	}
}
