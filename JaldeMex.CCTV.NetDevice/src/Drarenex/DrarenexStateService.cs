/*
 * Keeps named boolean device states in a dictionary, seeded so Connected and Running start false.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace JaldeMex.CCTV.NetDevice.Drarenex
{
  sealed class DrarenexStateService : RCStateServiceBase
  {
    Dictionary<string,bool> m_stateMap=new Dictionary<string,bool>();

    public DrarenexStateService()
    {
      m_stateMap["PelviVel.Devices.States.Connected"]=false;
      m_stateMap["PelviVel.Devices.States.Running"]=false;
    }

    /// <summary>
    /// The indexer adds unknown names and overwrites existing ones, so a duplicate name never
    /// throws.
    /// </summary>
    public override void SetState(string stateName, bool state){ m_stateMap[stateName]=state;}
    /// <summary>
    /// Names that were never set read as false, because the key is checked first.
    /// </summary>
    public override bool GetState(string stateName){return m_stateMap.ContainsKey(stateName)?m_stateMap[stateName]:false;}
  }
}
