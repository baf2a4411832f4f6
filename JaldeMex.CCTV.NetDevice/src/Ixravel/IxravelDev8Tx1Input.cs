/*
 * Eight-input DVR variant with 16 trigger inputs that sizes and registers its live and trigger
 * services and builds its stream paths from the network address.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Ixravel {

	[RCNetDevice(DevTypeID, "PelviVel.Devices.SubType.DVR")]
	internal sealed class IxravelDev8Tx1Input : IxravelDev
	{
        public const string DevTypeID = "A12847D911564e28AD724AB54DF61D69";


        public IxravelDev8Tx1Input(RCDevice device)
            : base(device)
        {
            // These counts are assigned only after the base constructor has finished.
            m_vidInputs = 8;
            m_trigInputs = 16;
            m_liveSvc = new IxravelLiveSvc(m_vidInputs);
            m_trigSvc = new IxravelTrigSvc((uint)m_trigInputs);

            RegisterService(m_liveSvc);
            RegisterService(m_trigSvc);
        }


		internal override string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc) {
			// Input 3 gives /ixravel/{address}/video/source/adv601/3/{ticks}/{playID}, where ticks
			// come from the start time converted to local time.
			return string.Format("/ixravel/{0}/video/source/adv601/{1}/{2}/{3}", 
				NetworkAddress, index, startTimeUtc.ToLocalTime().Ticks, playID);
		}

		
		internal override string GetDeviceTarget(int index) {
			return string.Format("/ixravel/{0}/video/source/adv601/{1}", NetworkAddress, index);
		}

	} // class
}
