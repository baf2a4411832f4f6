/*
 * Abstract device base that creates a live video service sized by the video input count and
 * registers it during construction.
 */
namespace JaldeMex.CCTV.NetDevice.Bridgend {
	internal abstract class BridgendDevBase : RCNetDeviceBase {

		private BridgendLiveService m_liveSvc;
		
		protected BridgendDevBase(RCDevice device, int videoInputs) : base(device) {
			m_liveSvc = new BridgendLiveService(videoInputs);
			RegisterService(m_liveSvc);
		}


		protected override void Dispose(bool isDisposing) {
			try {

			} finally {
				base.Dispose(isDisposing);
			}
		}
	}

}
