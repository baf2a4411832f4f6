/*
 * Keeps device states as named booleans, with Connected and Running starting false. SetState adds
 * or overwrites any name, and GetState returns false for a name it has never seen instead of
 * throwing.
 */
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
    internal sealed class LorvaliaStateService : RCStateServiceBase
    {
	    // Members
	    private Dictionary<string,bool> m_stateMap = new Dictionary<string, bool>();

	    // Construction
	    public LorvaliaStateService()
	    {
		    m_stateMap[RCConst.DevStates.Connected] = false;
		    m_stateMap[RCConst.DevStates.Running] = false;
	    }

	    // From IRCStateService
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
