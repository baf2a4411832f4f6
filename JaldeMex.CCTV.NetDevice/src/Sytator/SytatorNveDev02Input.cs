/*
 * Declares a two-input Sytator camera type whose configuration offers a username, password and
 * address, plus a choice of UDP, TCP, HTTP or Multicast transport and of MPEG4 or MJPEG codec. It
 * passes 2 video inputs, 1 encoder per input, 1 output and 1 input to the shared base. It then
 * builds PTZ for those inputs and sets a config URL made from the network address.
 */
using System;

using Galvoza.Core;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
    [RCNetDevice(DevTypeID, DevSubType)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    [RCDevConfigNetworkAddress(2)]
	[RCDevConfigTransportAttribute(3, new string[] {"UDP", "TCP", "HTTP", "Multicast"})]
	[RCDevConfigCodecAttribute(4, new string[] { "MPEG4", "MJPEG" })]
	internal sealed class SytatorNveDev02Input : SytatorNveDevBase
	{
		// Members
		public const string DevTypeID = "E052FF600EE740f49E41CCD91D313530";
        public const string DevSubType  = "PelviVel.Devices.SubType.Camera";
		public const int VideoInputs = 2;
		public const int EncodersPerInput = 1;
		public const int Outputs = 1;
		public const int Inputs = 1;

		// Construction
		public SytatorNveDev02Input(RCDevice device)
            : base(device, VideoInputs, EncodersPerInput, Outputs, Inputs)
		{
			// Build our PTZ
			ConstructPtzService(VideoInputs, EncodersPerInput);

			// Set the initial configuration - this can be changed later
			RCParam configUrl = new RCParam(RCConst.Param.Device.ConfigUrl, String.Format("http://{0}/", NetworkAddress));
			SetParam(configUrl);
		}
	}
}
