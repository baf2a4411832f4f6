/*
 * Keeps a device's named boolean states in a dictionary. Connected and Running start false,
 * SetState adds or overwrites any name, and GetState reads false for a name never set.
 */
using System.Collections.Generic;

using Galvoza.Shared;

namespace JaldeMex.CCTV.NetDevice.Dechmont
{
    internal sealed class DechmontStateService : RCStateServiceBase
    {
        private Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();

        public DechmontStateService()
        {
            m_stateMap[RCConstLookup.StateNames.Connected] = false;
            m_stateMap[RCConstLookup.StateNames.Running] = false;
        }

        public override void SetState(string stateName, bool state)
        {
            m_stateMap[stateName] = state;
        }

        public override bool GetState(string stateName)
        {
            // An unknown name reads as false instead of throwing KeyNotFoundException.
            return m_stateMap.ContainsKey(stateName)?
                m_stateMap[stateName]:
                false;
        }
    }
}
