/*
 * Declares a two-input encoder with two encoders per input, one output and one input. It offers
 * three transports and three codecs, and adds PTZ and a configuration URL at construction.
 */
namespace JaldeMex.CCTV.NetDevice.Sytator
{
	[RCNetDevice(SytatorNvcDev02InputDirectSerialPtz.DevTypeID, SytatorNvcDev02InputDirectSerialPtz.DevSubType)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	[RCDevConfigTransport(3, "UDP", "TCP", "Multicast")]
	[RCDevConfigCodec(4, "MPEG4", "MJPEG", "H264")]
	internal sealed class SytatorNvcDev02InputDirectSerialPtz : SytatorNvcDevBase
	{
		public const string DevTypeID = "781F7D7D5C904184857511F6E03DA401";
		/* Device information */
		public const string DevSubType = "PelviVel.Devices.SubType.Encoder";
		public const int VideoInputs = 2;
		public const int EncodersPerInput = 2;
		public const int Outputs = 1;
		public const int Inputs = 1;

		public SytatorNvcDev02InputDirectSerialPtz(RCDevice device) : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs) {

			// This runs after the base constructor, which already received VideoInputs.
			ConstructPtzService(VideoInputs, 2, true);

			RCParam param = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/", NetworkAddress)); 
			SetParam(param);
		}
	}
}
