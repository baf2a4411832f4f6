/*
 * Single-input Howden device. It registers a one-input HowdenLiveService and sets ConfigUrl to the
 * sub.html page at the device's network address.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	[RCNetDeviceAttribute(DevTypeID)]
	[RCDevConfigUsernameAttribute(0, false)]
	[RCDevConfigPasswordAttribute(1, false)]
	[RCDevConfigNetworkAddressAttribute(2)]
	internal sealed class HowdenDevice : RCNetDeviceBase
	{
		public const string DevTypeID = "297E7C7F951E4E74ACDA783129C19F10";

		public const int VideoInputs = 1;

		private HowdenLiveService m_liveSvc;

		public HowdenDevice(JaldeMex.CCTV.RCDevice device) : base(device)
		{
			m_liveSvc = new HowdenLiveService(VideoInputs);
			RegisterService(m_liveSvc);

			// NetworkAddress is read only after the base constructor has run.
			RCParam pConfUrl = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/sub.html", NetworkAddress));
			SetParam(pConfUrl);
		}
	}
}
