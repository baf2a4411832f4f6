namespace JaldeMex.CCTV.NetDevice.Drarenex
{
	/// <summary>
	/// Live video service with one source per input. UDP and TCP name the RTSP transport in the
	/// target; HTTP (the default) leaves it out. MJPEG is chosen by the codec, MPEG4 otherwise.
	/// </summary>
	internal sealed class DrarenexLiveService : RCLiveServiceBase
	{
		private int m_inputs;

		public DrarenexLiveService(int inputs)
		{
			m_inputs = inputs;
		}

		protected override string GetDeviceTarget(int index)
		{
			string codec = Device.CodecType == RCCodecType.MJPEG ? "mjpeg" : "mpeg4";
			switch (Device.TransportType)
			{
				case RCTransportType.UDP:
				case RCTransportType.TCP:
					return string.Format("/drarenex/{0}/{1}/video/source/{2}/{3}", Device.TransportType, FullNetworkAddress, codec, index);
				default:
					return string.Format("/drarenex/{0}/video/source/{1}/{2}", FullNetworkAddress, codec, index);
			}
		}

		public override int Count
		{
			get { return m_inputs; }
		}
	}
}
