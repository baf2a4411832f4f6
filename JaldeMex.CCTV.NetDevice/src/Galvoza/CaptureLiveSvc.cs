/*
 * Live service whose count is fixed at construction. The target for each index is an RTSP-over-TCP
 * path to port 554 at the device address, ending in the index.
 */
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	internal class CaptureLiveSvc : RCLiveServiceBase
	{
		private int m_inputCount;

		public CaptureLiveSvc(int inputCount)
        {
			m_inputCount = inputCount;
        }

		protected override string GetDeviceTarget(int index)
        {
			return string.Format(@"/mediastream/RTSP/TCP/{0}:554/video/source/westwood/localhost/video/source/mpeg4/{1}", NetworkAddress, index);
        }

		public override int Count
        {
			get { return m_inputCount; }
        }
	}
}
