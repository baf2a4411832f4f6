
/*
 * Capture device with a fixed count of four video inputs, served through a single registered
 * CaptureLiveSvc.
 */
namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	[RCNetDeviceAttribute(DevTypeID)]
	[RCDevConfigNetworkAddressAttribute(2)]
	internal sealed class CaptureDevice : RCNetDeviceBase
	{
		public const string DevTypeID = "28554FA5EFAD4561910BC0F2EB2CADD6";

		public const int VideoInputs = 4;

		private CaptureLiveSvc m_liveSvc;

		public CaptureDevice(JaldeMex.CCTV.RCDevice device) : base(device)
		{
			m_liveSvc = new CaptureLiveSvc(VideoInputs);
			RegisterService(m_liveSvc);
		}
	}
}
