/*
 * Keeps named on/off device states in a dictionary, with Connected and Running seeded as false.
 * SetState adds a name or overwrites its value, and GetState returns false for any name never set.
 */
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice.Lanririx 
{
	internal sealed class LanririxStateService : RCStateServiceBase 
	{
		private Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();
		
		public LanririxStateService()
		{
			m_stateMap[RCDevConst.States.Connected] = false;
			m_stateMap[RCDevConst.States.Running] = false;
		}

		public override void SetState(string stateName, bool state)
		{
			m_stateMap[stateName] = state;
		}

		public override bool GetState(string stateName)
		{
			return (m_stateMap.ContainsKey(stateName)) ? m_stateMap[stateName] : false;
		}
	}
}
