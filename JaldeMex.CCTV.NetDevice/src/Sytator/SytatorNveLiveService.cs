/*
 * Live-video service for Sytator NVE devices. It reads its input count, transport and codec from
 * the owning SytatorNveDevBase. Every index advertises the same five events. The stream target
 * path is chosen first by transport and then by codec, with the index appended as the last path
 * segment.
 */
using System.Net;

using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
	internal class SytatorNveLiveService : RCLiveServiceBase
	{
		private SytatorNveDevBase Device
		{
			get
			{
				return base.Device as SytatorNveDevBase;
			}
		}

		/// <summary>
		/// The list does not depend on index, and a new array is built on each call.
		/// </summary>
		public override string[] GetRaisableEvents( int index )
		{			
            string[] evts = new string[]
				{
					RCConst.LiveEvents.MotionDetection,
					RCConst.LiveEvents.VideoRestored,
					RCConst.LiveEvents.VideoLost,
					RCConst.General.CommsRestored,
					RCConst.General.CommsLost
				};
			return evts;		
		}

		protected override string GetDeviceTarget( int index )
		{
			// Under HTTP, MPEG-4 and H.264 use TCP paths, while MJPEG and the default case drop
			// the transport segment.
			switch( Device.TransportType )
			{
				case RCTransportType.HTTP:
					switch( Device.CodecType )
					{
						case RCCodecType.MPEG4:
							return string.Format( "/sytator/NVE/TCP/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index );
						case RCCodecType.H264:
							return string.Format( "/sytator/NVE/TCP/{0}/video/source/h264/{1}", FullNetworkAddress, index );
						case RCCodecType.MJPEG:
							return string.Format( "/sytator/NVE/{0}/video/source/mjpeg/{1}", FullNetworkAddress, index );
						default:
							return string.Format( "/sytator/NVE/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index );
					}
				case RCTransportType.UDP:
					switch( Device.CodecType )
					{
						case RCCodecType.MPEG4:
							return string.Format( "/sytator/NVE/UDP/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index );
						case RCCodecType.H264:
							return string.Format( "/sytator/NVE/UDP/{0}/video/source/h264/{1}", FullNetworkAddress, index );
						case RCCodecType.MJPEG:
							return string.Format( "/sytator/NVE/UDP/{0}/video/source/mjpeg/{1}", FullNetworkAddress, index );
						default:
							return string.Format( "/sytator/NVE/UDP/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index );
					}
				// TCP has no default case, so an unlisted codec breaks out to the fallback below,
				// which produces the same TCP MPEG-4 path.
				case RCTransportType.TCP:
					switch( Device.CodecType )
					{
						case RCCodecType.MPEG4:
							return string.Format( "/sytator/NVE/TCP/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index );
						case RCCodecType.H264:
							return string.Format( "/sytator/NVE/TCP/{0}/video/source/h264/{1}", FullNetworkAddress, index );
						case RCCodecType.MJPEG:
							return string.Format( "/sytator/NVE/TCP/{0}/video/source/mjpeg/{1}", FullNetworkAddress, index );
					}
					break;
				case RCTransportType.MULTICAST:
					switch( Device.CodecType )
					{
						case RCCodecType.MPEG4:
							return string.Format( "/sytator/NVE/multicast/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index );
						case RCCodecType.H264:
							return string.Format( "/sytator/NVE/multicast/{0}/video/source/h264/{1}", FullNetworkAddress, index );
						case RCCodecType.MJPEG:
							return string.Format( "/sytator/NVE/multicast/{0}/video/source/mjpeg/{1}", FullNetworkAddress, index );
						default:
							return string.Format( "/sytator/NVE/multicast/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index );
					}
			}
			// Reached for an unlisted transport, or for TCP with an unlisted codec. Index 2, for
			// example, ends in /mpeg4/2.
			return string.Format( "/sytator/NVE/TCP/{0}/video/source/mpeg4/{1}", FullNetworkAddress, index ); 
		}

        protected override string GetDeviceName( int index )
        {
            // Naming is left unchanged to the base class.
            return base.GetDeviceName( index );
        }
        #region Public Accessors
		public override int Count
		{
			get
			{
				// Read from the device on each access, so it follows the device's current input
				// count.
				return Device.VideoInputCount;
			}
		}
		#endregion
	}
}
