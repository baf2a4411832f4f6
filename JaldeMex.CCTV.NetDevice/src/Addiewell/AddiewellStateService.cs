/*
 * Stores named boolean states for a device, starting with the connected and running states set to
 * false. SetState adds or overwrites any name, and GetState reads it back.
 */
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice.Addiewell {
    /// <summary>
    /// This service is used to supply device status information.
    /// Keeps Connected and Running status.
    /// </summary>
    internal sealed class AddiewellStateService : RCStateServiceBase
    {
        private Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();

        public AddiewellStateService()
        {
            m_stateMap["PelviVel.Devices.States.Connected"] = false;
            m_stateMap["PelviVel.Devices.States.Running"] = false;
        }

        #region RCStateServiceBase Members

        public override void SetState(string stateName, bool state)
        {
            m_stateMap[stateName] = state;
        }

        public override bool GetState(string stateName)
        {
            // A name that was never set reads as false instead of throwing.
            return m_stateMap.ContainsKey(stateName) && m_stateMap[stateName];
        }

        #endregion
    } // class
}
