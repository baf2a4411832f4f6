/*
 * Gives the live-video source paths of a Raldetor device for a fixed input count. The path's codec
 * segment depends on the device's transport and codec. Every input reports the same four video and
 * comms events.
 */
using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Raldetor
{
	internal class RaldetorLiveService : RCLiveServiceBase 
	{
		private int m_inputCount;

		public RaldetorLiveService(int inputCount) : base() 
		{
			m_inputCount = inputCount;
		}

		protected override string GetDeviceTarget(int index) 
		{
			RCTransportType transport = Device.TransportType;
			// Only multicast with MPEG4 or H264 selects a codec. Any other transport or codec
			// falls through to the mpeg4 path.
			if (transport == RCTransportType.MULTICAST) 
			{
				switch(Device.CodecType) 
				{
					case RCCodecType.MPEG4: 
						return String.Format("/raldetor/{0}/video/source/mpeg4/{1}", NetworkAddress, index);
					case RCCodecType.H264: 
						return String.Format("/raldetor/{0}/video/source/h264/{1}",  NetworkAddress, index);
				}
			}
			return String.Format("/raldetor/{0}/video/source/mpeg4/{1}", NetworkAddress, index);
		}

		public override int Count 
		{
			get { return m_inputCount; }
		}

		public override string[] GetRaisableEvents(int index)
		{
			return new string[] { RCDevConst.Events.VideoRestored, RCDevConst.Events.VideoLost, 
					RCDevConst.Events.CommsRestored, RCDevConst.Events.CommsLost };
		}
	}
}
