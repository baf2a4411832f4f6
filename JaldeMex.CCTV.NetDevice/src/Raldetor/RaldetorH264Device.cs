/*
 * Declares a single-input encoder with two trigger inputs.
 */
using System.Net.Sockets;
using System.Text;

namespace JaldeMex.CCTV.NetDevice.Raldetor 
{
	[RCNetDevice(RaldetorH264Device.DevTypeID, RaldetorH264Device.DevSubType)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	[RCDevConfigTransport(3, "Multicast")]
	[RCDevConfigCodec(4, "H264")]
	internal sealed class RaldetorH264Device : RaldetorDevBase
	{
		public const string DevTypeID = "23FE06CDC8E3424895559F808C9DA80A";
		public const string DevSubType = "PelviVel.Devices.SubType.Encoder";
		public const int VideoInputs = 1;
		public const int TriggerInputs = 2;

		public RaldetorH264Device(RCDevice device) : base(device, VideoInputs, TriggerInputs) { }
	}
}
