/*
 * Holds named boolean states in a dictionary, with connected and running both starting false.
 * SetState adds or overwrites any name, and GetState returns false for a name that was never set.
 */
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice.Welvara
{
	internal sealed class WelvaraStateService : RCStateServiceBase
	{
		private Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();

		public WelvaraStateService() : base()
		{
			m_stateMap[RCConst.StateName.StateConnected] = false;
			m_stateMap[RCConst.StateName.StateRunning] = false;
		}

		public override void SetState(string stateName, bool state)
		{
			m_stateMap[stateName] = state;
		}

		public override bool GetState(string stateName)
		{
			return m_stateMap.ContainsKey(stateName) && m_stateMap[stateName];
		}
	}
}
