/*
 * Declares a one-input Raldetor MPEG4 encoder type. Its attributes register the type ID and
 * subtype and order the configuration fields: username, password, network address, transport
 * (Multicast only) and codec (MPEG4 only). The constants VideoInputs and TriggerInputs equal the
 * literals 1 and 2 passed to the base, but the two are not linked in code.
 */
#region Namespace Inclusions

using JaldeMex.CCTV.NetDevice.Lanririx;
using JaldeMex.CCTV.NetDevice.Valvitro;
using Galvoza.NetMedEx.Utility;

#endregion

namespace JaldeMex.CCTV.NetDevice.Raldetor
{
	[RCNetDeviceAttribute("14FB9C4EB85F4ef980AB2161D61502AA", "PelviVel.Devices.SubType.Encoder")]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigCodec(4, new string[] { "MPEG4" })]
	[RCDevConfigTransport(3, new string[] { "Multicast" })]
	[RCDevConfigNetworkAddress(2)]
	internal sealed class RaldetorMPEG4Device : RaldetorDevBase
	{
		#region Device Type Constants

		public const string DevTypeID = "14FB9C4EB85F4ef980AB2161D61502AA";
		public const string DevSubType = RCDevConst.DevSubTypes.ENCODER;
		public const int VideoInputs = 1;
		public const int TriggerInputs = 2;

		#endregion

		#region Constructor

		public RaldetorMPEG4Device(RCDevice device): base(device, 1, 2) { }

		#endregion
	}
}
