/*
 * Defines a video-wall device type. Its constructor points an MPD web-service client at MPD.asmx
 * on the device's network address and registers a VideoWallDisplayService. The client is exposed
 * to the rest of the assembly through DisplayServer.
 */
using System;

using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
    [JaldeMex.CCTV.NetDevice.RCNetDevice(DevTypeID, VideoWall.DevSubType)]
	public sealed class VideoWall : RCNetDeviceBase
	{
		public const string DevTypeID = "DD3019DA1FE44AD19F43140C7B8AC401";
		#region RCDevice Types
		public const string DevSubType = "PelviVel.Devices.SubType.VideoWall";
		#endregion

		#region Device Installation
		#region Device Settings
		private const int DefaultPort = 0;
        private const string MPDServiceName = "MPD.asmx";
        private const string MPDServiceType = "MPD.IMPDService";
		#endregion
		#endregion

        private MPDServer.MPD m_mpdSvr;
                
        public VideoWall( RCDevice device )
			: base( device )											
		{
			// Any failure while building the client or registering the service is only logged. The
			// device is still constructed, possibly with m_mpdSvr null or without its display
			// service.
			try
			{
                m_mpdSvr = new JaldeMex.CCTV.NetDevice.MPDServer.MPD();
                string url = string.Format( "http://{0}/{1}",
                    NetworkAddress, MPDServiceName );
                m_mpdSvr.Url = url;
                
                VideoWallDisplayService svc = new VideoWallDisplayService();
				RegisterService( svc );	
			}
			catch( Exception ex )
			{
				LOG.ERROR( true, "Unknown Exception: {0}", ex.ToString() );
            }
        }
        #region Internal Info
        /// <summary>
        /// Returns null if construction failed before the client was created.
        /// </summary>
        internal MPDServer.MPD DisplayServer
        {
            get 
            {
                return m_mpdSvr;
            }
        }
        #endregion
	}
}
