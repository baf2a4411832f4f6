/*
 * Keeps named boolean device states in a dictionary. Connected and Running start false, and any
 * other name can be added later.
 */
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice.Cydaria
{
	internal sealed class CydariaStateService : RCStateServiceBase
	{
		#region Instance variables
		private Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();
		#endregion

		public CydariaStateService()
		{
			m_stateMap["PelviVel.Devices.States.Connected"] = false;
			m_stateMap["PelviVel.Devices.States.Running"] = false;
		}

		#region RCStateService Members
		public override void SetState(string stateName, bool state)
		{
			// The indexer assignment adds a missing name as well as overwriting an existing one.
			m_stateMap[stateName] = state;
		}

		public override bool GetState(string stateName)
		{
			// A name that was never set reads as false instead of throwing.
			return m_stateMap.ContainsKey(stateName) && m_stateMap[stateName];
		}
		#endregion
	}
}
