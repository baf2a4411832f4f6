using System;

namespace JaldeMex.CCTV.NetDevice.Ixravel
{
	[RCNetDeviceAttribute(DevTypeID, IxravelDev.DevSubType)]
	internal sealed class IxravelDev16Tx2Input : IxravelDev
	{
		public const string DevTypeID			= ("9326A229905745CBA3CCCBD9B48DA0F1");

		#region Construction
		/// <summary>
		/// Constructs a Ixravel Device
		/// </summary>
		/// <param name="device"></param>
		public IxravelDev16Tx2Input(RCDevice device) : base(device)
		{
			/// Set devices num inputs
			m_vidInputs			= 16;
			// Indices 0-15 in the trigger loop and event range checks depend on these counts.
			m_trigInputs		= 16;

			// Create live svc object
			m_liveSvc			= new IxravelLiveSvc(m_vidInputs);
			// Set after the base constructor has already connected and started the keepalive.
			m_trigSvc			= new IxravelTrigSvc((uint)m_trigInputs);

			// Register live/trigger features
			RegisterService(m_liveSvc);
			RegisterService(m_trigSvc);
		}
		#endregion
		
		#region Playback Target
		/// <summary>
		/// Returns target for playback from a DVR
		/// </summary>
		/// <returns></returns>
		internal override string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc)
		{
			// The start time goes into the path as local-time ticks, not UTC.
			return String.Format("/ixravel/{0}/video/source/j2k/{1}/{2}/{3}", 
				NetworkAddress, index, startTimeUtc.ToLocalTime().Ticks.ToString(), playID);
		}
		internal override string GetDeviceTarget(int index)
		{
			return String.Format("/ixravel/{0}/video/source/j2k/{1}", NetworkAddress, index);
		}
		#endregion
	}
}
