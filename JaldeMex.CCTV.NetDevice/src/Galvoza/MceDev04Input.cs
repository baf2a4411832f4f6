/*
 * Declares a four-input device whose only service is an MceLiveSvc, registered in the constructor.
 */
namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	[RCNetDevice(MceDev04Input.DevTypeID)]
	[RCDevConfigUsername(0, false)]
	[RCDevConfigPassword(1, false)]
	[RCDevConfigNetworkAddress(2)]
	internal sealed class MceDev04Input : RCNetDeviceBase
	{
		public const string DevTypeID = "A6BCC257337D48C995636DCBDDED5793";
		public const int VideoInputs = 4;

		private MceLiveSvc m_liveSvc;

		public MceDev04Input(RCDevice device) : base(device) { 
			// The literal 4 matches VideoInputs. Changing one without the other would make them
			// disagree.
			m_liveSvc = new MceLiveSvc(4);
			RegisterService(m_liveSvc);
		}
	}
}
