using System;

namespace JaldeMex.CCTV.NetDevice.Rensavan
{
	/// <summary>
	/// Live service with one video source per recorder input; the index is the recorder's input
	/// number, as in the playback targets.
	/// </summary>
	internal sealed class RensavanLiveSvc : RCLiveServiceBase
	{
		private int m_inputCount;

		public RensavanLiveSvc(int inputCount)
		{
			m_inputCount = inputCount;
		}

		protected override string GetDeviceTarget(int index)
		{
			return string.Format("/rensavan/{0}/udp/video/source/mpeg4/{1}",
				this.NetworkAddress, index);
		}

		/// <summary>
		/// The motion and video-loss events that RensavanDev raises for an input.
		/// </summary>
		public override string[] GetRaisableEvents(int index)
		{
			return new string[]
			{
				"PelviVel.Devices.Event.MotionDetection",
				"PelviVel.Devices.Event.MotionStopped",
				"PelviVel.Devices.Event.VideoLost",
				"PelviVel.Devices.Event.VideoRestored"
			};
		}

		public override int Count
		{
			get { return m_inputCount; }
		}
	}
}
