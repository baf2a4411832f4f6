/*
 * Live-video service for a device with a caller-supplied input count, which builds one RTSP/UDP
 * MPEG-4 stream path from the network address and port.
 */
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Drabevex
{	
	internal class DrabevexLiveService : RCLiveServiceBase
	{
		private int m_inputCount;

		public DrabevexLiveService( int inputCount )
		{
			m_inputCount = inputCount;
		}

		protected override string GetDeviceTarget( int index )
		{
			// A port of -1 means unset and falls back to the RTSP default port.
			string fqAddr =
				string.Format( "{0}:{1}",
				NetworkAddress,
				( NetworkPort != -1 ? NetworkPort : RCTransportConst.RTSP.DefaultPort ) );
			return string.Format( "/mediastream/RTSP/UDP/{0}/video/source/mpeg4/media.amp", fqAddr );
		}

		#region Public Accessors
		public override int Count
		{
			get
			{
				return m_inputCount;
			}
		}
		#endregion
	}		
}
