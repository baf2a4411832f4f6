using System;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Lorvalia
{
/// <summary>
/// An output service for a fixed number of pins. It keeps its own record of the last state of each
/// pin, which is set through SetState.
/// </summary>
internal sealed class LorvaliaOutService : RCOutputServiceBase
{
    /// <summary>
    /// Number of outputs we are registered with
    /// </summary>
    int m_numOutputs;

    /// <summary>
    /// Array leving track of the states of our outputs
    /// </summary>
    bool[] m_stateMap;

    /// <summary>
    /// Initializes a new instance of the <c>LorvaliaOutService</c> class.
    /// </summary>
    /// <param name="outputs">The number of outputs registered</param>
    public LorvaliaOutService(int outputs)
    {
        m_numOutputs = outputs;
        // The array length matches m_numOutputs, which is what the bounds checks below rely on. A
        // negative count throws OverflowException here.
        m_stateMap = new bool[outputs];
        for (int i = 0; i < m_numOutputs; i++)
        {
            m_stateMap[i] = false;
        }
    }

    #region Private

    /// <summary>
    /// Gets the device managed by this service
    /// </summary>
    LorvaliaDevBase Device
    {
        get
        {
            return base.Device as LorvaliaDevBase;
        }
    }

    /// <summary>
    /// Gets our internal state map for the specified output
    /// </summary>
    /// <param name="index">Index of output</param>
    /// <returns>true/false</returns>
    private bool GetState(int index)
    {
        // An index out of range reads as false rather than throwing.
        if ((index < m_numOutputs) && (index >= 0))
        {
            return m_stateMap[index];
        }
        return false;
    }

    /// <summary>
    /// Sets the map for the specified output
    /// </summary>
    /// <param name="index">Index of output</param>
    /// <param name="state">The state to set</param>
    internal void SetState(int index, bool state)
    {
        // Writes to an index out of range are ignored without any error.
        if ((index < m_numOutputs) && (index >= 0))
        {
            m_stateMap[index] = state;
        }
    }

    #endregion
    #region RCDeviceSourceBase

    /// <summary>
    /// Gets target information for the source device at the specified index
    /// </summary>
    /// <param name="index">The index of the device</param>
    /// <returns>A string representing the device target</returns>
    protected override string GetDeviceTarget(int index)
    {
        // For example, output 2 gives the path "/lorvalia/<address>/bio/sink/2".
        return String.Format("/lorvalia/{0}/bio/sink/{1}", this.FullNetworkAddress, index);
    }

    #endregion

    #region IRCOutputProvider

    /// <summary>
    /// Gets the count of devices serviced by a particular instance
    /// </summary>
    /// <remarks>
    /// For most cases this will return <c>1</c> (single).
    /// In the case of multiple video input encoders, this will be the input count packaged into the API instance
    /// </remarks>
    public override int Count
    {
        get
        {
            return m_numOutputs;
        }
    }

    /// <summary>
    /// Gets the local device target for an output
    /// </summary>
    /// <param name="index">Index of the output pin</param>
    /// <returns>String representation of the device target</returns>
    public string OutputTarget(int index)
    {
        return GetDeviceTarget(index);
    }

    /// <summary>
    /// Begins an asynchronous call to <c>SetOutput</c>
    /// </summary>
    /// <param name="endpointID">The device index</param>
    /// <param name="state">The state of the output</param>
    /// <param name="callback">An <c>AsyncCallback</c> delegate</param>
    /// <param name="asyncState">A user provided object that will be returned to the callback method</param>
    public override void BeginSetOutput(
        string endpointID,
        bool state,
        AsyncCallback callback,
        object asyncState)
    {
        string method = "SetOutput";
        // The name "SetOutput" must match the name used in EndSetOutput so the asynchronous pair
        // can be matched.
        BeginInvoke(method, new Object[] { endpointID, state }, callback, asyncState);
    }

    /// <summary>
    /// Completes a call to <c>BeginSetOutput</c>
    /// </summary>
    /// <param name="asyncResult">The result of a call to <c>BeginSetOutput</c></param>
    public override void EndSetOutput(IAsyncResult asyncResult)
    {
        EndInvoke("SetOutput", asyncResult);
    }

    /// <summary>
    /// Sets the output state
    /// </summary>
    /// <param name="endpointID">The device index</param>
    /// <param name="state">The state of the output</param>
    public override void SetOutput(string endpointID, bool state)
    {
        // Get the index
        int index = GetDeviceIndex(endpointID);
        // A negative index from GetDeviceIndex is ignored. Note that this sends the state to the
        // device but does not update m_stateMap, so GetOutput only reflects calls made to
        // SetState.
        if (index >= 0)
        {
            Device.SetOutput(index, state);
        }
    }

    /// <summary>
    /// Gets the output state
    /// </summary>
    /// <param name="endpointID">The device index</param>
    /// <returns><c>true</c> if in state, <c>false</c> otherwise</returns>
    public override bool GetOutput(string endpointID)
    {
        int index = GetDeviceIndex(endpointID);
        // An endpoint that cannot be resolved reads as false.
        if (index >= 0)
        {
            return GetState(index);
        }
        return false;
    }

    #endregion
}
}
