using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice.Uphall
{
    /// <summary>
    /// Provides a simple product driven state service.
    /// 
    /// Add state names within the constructor of this service.
    /// State names are set as supported and false initially.
    /// 
    /// Failure to meet this requirement will result in queries
    /// for a state name which has not been already added will return false.
    /// 
    /// For custom devices you may extend this service to support actual state
    /// checking against the device.  The base state service will always return
    /// the last set state for queries.
    /// </summary>
    internal sealed class UphallStateService : RCStateServiceBase
    {
        private Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();

        /// <summary>
        /// Seeds the two standard states as false, so they are known from the start.
        /// </summary>
        public UphallStateService()
        {
            m_stateMap["PelviVel.Devices.States.Connected"] = false;
            m_stateMap["PelviVel.Devices.States.Running"] = false;
        }

        #region Overridden State Service Functionality
        public override void SetState(string stateName, bool state)
        {
            // The indexer adds an unknown name instead of throwing, so any state name can be set.
            m_stateMap[stateName] = state;
        }

        public override bool GetState(string stateName)
        {
            // Names that were never set read as false, so a missing state looks the same as one
            // that is off.
            return (m_stateMap.ContainsKey(stateName)) ? m_stateMap[stateName] : false;
        }
        #endregion
    }
}
