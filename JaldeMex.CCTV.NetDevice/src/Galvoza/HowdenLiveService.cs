/*
 * Exposes inputCount live sources. Every index maps to the same RTSP path on port 7070.
 */
using System.Net.Sockets;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	internal class HowdenLiveService : RCLiveServiceBase
	{
		private int m_inputCount;
		public HowdenLiveService(int inputCount)
		{
			m_inputCount = inputCount;
		}

		protected override string GetDeviceTarget(int index)
		{
            // The index is not part of the path, so every source resolves to one stream.
            return string.Format("/mediastream/RTSP/UDP/{0}:7070/video/source", NetworkAddress);	// Default path for RTSP - this is quite odd...
		}

		#region Information accessors
		public override int Count {
			get {
				return m_inputCount;
			}
		}
		#endregion

	}
}
