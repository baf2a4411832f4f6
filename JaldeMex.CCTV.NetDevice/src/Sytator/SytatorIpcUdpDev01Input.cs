namespace JaldeMex.CCTV.NetDevice.Sytator
{
	/// <summary>
	/// One-input NVC camera streamed over UDP (the "UDP IPC3500" H.264 and "UDP IPC3100" MPEG-4
	/// entries of the device dialog share this type ID). Direct PTZ as on the other NVC cameras.
	/// </summary>
	[RCNetDevice(SytatorIpcUdpDev01Input.DevTypeID, SytatorIpcUdpDev01Input.DevSubType)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	[RCDevConfigTransport(3, "UDP")]
	[RCDevConfigCodec(4, "H264", "MPEG4")]
	internal sealed class SytatorIpcUdpDev01Input : SytatorNvcDevBase
	{
		public const string DevTypeID = "3F765D4A726E4b728EDBC362DB881F5F";
		public const string DevSubType = "PelviVel.Devices.SubType.Camera";
		public const int VideoInputs = 1;
		public const int EncodersPerInput = 2;
		public const int Outputs = 1;
		public const int Inputs = 1;

		public SytatorIpcUdpDev01Input(RCDevice device) : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs) {

			ConstructPtzService(VideoInputs, EncodersPerInput, false);

			RCParam param = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/", NetworkAddress));
			SetParam(param);
		}
	}
}
