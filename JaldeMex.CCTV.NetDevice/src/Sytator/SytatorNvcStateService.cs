using System;
using System.Collections.Generic;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Sytator
{

internal sealed class SytatorNvcStateService : RCStateServiceBase
{
    #region Private
    /// <summary>
    /// The GPIO calls
    /// </summary>
    Dictionary<string, bool> m_stateMap = new Dictionary<string, bool>();
    #endregion

    /// <summary>
    /// Initializes a new instance of the <c>SytatorNvcStateService</c> class.
    /// </summary>
    public SytatorNvcStateService()
    {
        // The connected and running states are present from the start, so both read as false
        // before any SetState call.
        m_stateMap[RCConst.Devices_States_Connected] = false;
        m_stateMap[RCConst.Devices_States_Running] = false;
    }

    #region IRCStateSender Members

    /// <summary>
    /// Sets internal management of state representation
    /// </summary>
    /// <param name="stateName">The state name to set</param>
    /// <param name="state">
    /// The state value to set. <c>true</c> for on, <c>false</c> for off. Not all states need reflect
    /// this as an on/off flag. Check the definition of the state to determine specific context.
    /// </param>
    public override void SetState(string stateName, bool state)
    {
        // An assignment through the indexer adds an unknown state name rather than throwing. A
        // null name would throw ArgumentNullException.
        m_stateMap[stateName] = state;
    }

    /// <summary>
    /// Gets the state of the specified state from the source
    /// </summary>
    /// <param name="stateName">The state definition to get</param>
    /// <returns>
    /// The current state value. <c>true</c> for on, <c>false</c> for off. Not all states need reflect
    /// this as an on/off flag. Check the definition of the state to determine specific context.
    /// </returns>
    public override bool GetState(string stateName)
    {
        // An unknown state name reads as false rather than throwing KeyNotFoundException.
        return (m_stateMap.ContainsKey(stateName) ? m_stateMap[stateName] : false);
    }

    /// <summary>
    /// Starts the state management
    /// </summary>
    public override void Start()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Stops the state management
    /// </summary>
    public override void Stop()
    {
        throw new NotImplementedException();
    }

    #endregion
}
}
