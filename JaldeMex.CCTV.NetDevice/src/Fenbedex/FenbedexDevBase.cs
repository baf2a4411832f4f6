/*
 * Abstract base for Fenbedex devices. The constructor creates and registers a live service sized
 * to the input count, and it sets default username and password values. It also sets a
 * configuration URL built from the device's network address. Subclasses supply the live target,
 * name and description for each index.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Fenbedex
{
	internal abstract class FenbedexDevBase : RCNetDeviceBase
	{
		private FenbedexLiveService m_liveSvc;

		internal abstract string GetLiveTarget(int index);
		internal abstract string GetDeviceName(int index);
		internal abstract string GetDeviceDesc(int index);

		protected FenbedexDevBase(RCDevice device, int videoInputs) : base(device)
		{
			m_liveSvc = new FenbedexLiveService(videoInputs);

			DefVal("PelviVel.Devices.Param.Username.String", "admin");
			DefVal("PelviVel.Devices.Param.Password.String", "admin");
			
			RCParam pConfUrl = new RCParam("PelviVel.Devices.Param.ConfigUrl.String", string.Format("http://{0}/cgi-bin/lang.cgi", NetworkAddress));
			SetParam(pConfUrl);

			RegisterService(m_liveSvc);
		}

		protected override void Dispose(bool isDisposing)
		{
			try
			{
			}
			finally
			{
				// The finally block makes base disposal run even if cleanup above throws.
				base.Dispose(isDisposing);
			}
		}

	}
}
