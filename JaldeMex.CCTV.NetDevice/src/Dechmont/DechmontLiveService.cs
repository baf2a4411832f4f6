namespace JaldeMex.CCTV.NetDevice.Dechmont
{
    /// <summary>
    /// Live video service with one source per input. H.264 sources name the RTSP transport
    /// (UDP unless TCP is chosen); every other codec is pulled as MJPEG.
    /// </summary>
    internal sealed class DechmontLiveService : RCLiveServiceBase
    {
        private int m_inputs;

        public DechmontLiveService(int inputs)
        {
            m_inputs = inputs;
        }

        protected override string GetDeviceTarget(int index)
        {
            if (Device.CodecType == RCCodecType.H264)
            {
                string transport = Device.TransportType == RCTransportType.TCP ? "TCP" : "UDP";
                return string.Format("/dechmont/{0}/{1}/video/source/h264/{2}", FullNetworkAddress, transport, index);
            }
            return string.Format("/dechmont/{0}/video/source/mjpeg/{1}", FullNetworkAddress, index);
        }

        public override int Count
        {
            get { return m_inputs; }
        }
    }
}
