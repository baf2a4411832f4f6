/*
 * Lorvalia encoder device with one video input, one encoder per input, four trigger inputs and one
 * output, passed in that order to LorvaliaDevBase. It then builds the PTZ service and points
 * ConfigUrl at inner_frmset02.html on the device address.
 */
using System;
using System.Text;

namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
	[RCNetDeviceAttribute(LorvaliaDev01Input01Enc.DevTypeID, LorvaliaDev01Input01Enc.DevSubType)]
	[RCDevConfigUsernameAttribute(0, false)]
	[RCDevConfigPasswordAttribute(1, false)]
	[RCDevConfigNetworkAddressAttribute(2)]
	internal sealed class LorvaliaDev01Input01Enc : LorvaliaDevBase
	{
		public const string DevTypeID = "468E16D68F674500BED8A7C06E795EB0";
		public const string DevSubType = RCConst.DeviceSubType.Encoder;
		public const int VideoInputs = 1;
		public const int EncodersPerInput = 1;
		public const int TriggerInputs = 4;
		public const int Outputs = 1;

		public LorvaliaDev01Input01Enc(RCDevice device) : base(device, VideoInputs, EncodersPerInput, TriggerInputs, Outputs)
		{
			ConstructPtzService(1, 1);

			RCParam pConfUrl = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/inner_frmset02.html", NetworkAddress));
			SetParam(pConfUrl);
		}
	}
}
