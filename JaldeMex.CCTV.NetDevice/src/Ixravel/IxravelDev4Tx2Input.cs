/*
 * Declares a DVR with 4 video inputs and 16 triggers, building j2k live and playback paths from
 * NetworkAddress and the input index.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Ixravel
{
	[RCNetDevice(IxravelDev4Tx2Input.DevTypeID, "PelviVel.Devices.SubType.DVR")]
	internal sealed class IxravelDev4Tx2Input : IxravelDev
	{
		public const string DevTypeID = "A7A53FFCF6164e95BF9CBF590CC9B828";

		public IxravelDev4Tx2Input(RCDevice device) : base(device)
		{
			m_vidInputs = 4;
			m_trigInputs = 16;
			// The counts must be assigned before these services are constructed, because each
			// service takes its count at construction.
			m_liveSvc = new IxravelLiveSvc(m_vidInputs);
			m_trigSvc = new IxravelTrigSvc((uint)m_trigInputs);

			RegisterService(m_liveSvc);
			RegisterService(m_trigSvc);
		}

		/// <summary>
		/// The start time is converted from UTC to local ticks before playID, so the path is
		/// "/ixravel/&lt;address&gt;/video/source/j2k/&lt;index&gt;/&lt;local
		/// ticks&gt;/&lt;playID&gt;".
		/// </summary>
		internal override string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc)
		{
			return string.Format("/ixravel/{0}/video/source/j2k/{1}/{2}/{3}", NetworkAddress, index, startTimeUtc.ToLocalTime().Ticks, playID);
		}

		internal override string GetDeviceTarget(int index){
			// The playback path extends this live path with local ticks and the playID.
			return string.Format("/ixravel/{0}/video/source/j2k/{1}", NetworkAddress, index);
		}
	}
}
