using System;

namespace JaldeMex.CCTV.NetDevice.Ixravel
{
	[RCNetDeviceAttribute(DevTypeID, IxravelDev.DevSubType)]
	internal sealed class IxravelDev16Tx1Input : IxravelDev
	{
		public const string DevTypeID			= ("85DEDBB307C5401E8B427F1C6444423D");

		#region Construction
		/// <summary>
		/// Constructs a Ixravel Device
		/// </summary>
		/// <param name="device"></param>
		public IxravelDev16Tx1Input(RCDevice device) : base(device)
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
			// Same layout as the j2k variant, with adv601 as the codec segment and local-time
			// ticks for the start.
			return String.Format("/ixravel/{0}/video/source/adv601/{1}/{2}/{3}", 
				NetworkAddress, index, startTimeUtc.ToLocalTime().Ticks.ToString(), playID);
		}
		internal override string GetDeviceTarget(int index)
		{
			return String.Format("/ixravel/{0}/video/source/adv601/{1}", NetworkAddress, index);
		}
		#endregion
	}
}
