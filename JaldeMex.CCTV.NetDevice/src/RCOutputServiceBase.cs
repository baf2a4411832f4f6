using System;

namespace JaldeMex.CCTV.NetDevice
{
/// <summary>
/// Represents a service that exposes output devices for the associated device
/// </summary>
public abstract class RCOutputServiceBase : RCDeviceSourceBase, IRCOutputService
{
    /// <summary>
    /// Initializes a new instance of the <c>RCOutputServiceBase</c> class.
    /// It is immutable and defines the service type.
    /// </summary>
    /// <remarks>
    /// This is a protected type to ensure nothing other than the base device will extend its scope
    /// </remarks>
    protected RCOutputServiceBase()
        : base(typeof(IRCOutputService), RCDevConst.Types.Output)
    {
    }

    #region IRCOutputProvider Members

    /// <summary>
    /// Begins an asynchronous call to <c>SetOutput</c>
    /// </summary>
    /// <param name="endpointID">The device index</param>
    /// <param name="state">The state of the output</param>
    /// <param name="callback">An <c>AsyncCallback</c> delegate</param>
    /// <param name="asyncState">A user provided object that will be returned to the callback method</param>
    public abstract void BeginSetOutput(string endpointID, bool state, AsyncCallback callback, object asyncState);

    /// <summary>
    /// Sets the output state
    /// </summary>
    /// <param name="endpointID">The device index</param>
    /// <param name="state">The state of the output</param>
    public abstract void SetOutput(string endpointID, bool state);

    /// <summary>
    /// Completes a call to <c>BeginSetOutput</c>
    /// </summary>
    /// <param name="asyncResult">The result of a call to <c>BeginSetOutput</c></param>
    public abstract void EndSetOutput(IAsyncResult asyncResult);

    /// <summary>
    /// Gets the output state
    /// </summary>
    /// <param name="endpointID">The device index</param>
    /// <returns><c>true</c> if in state, <c>false</c> otherwise</returns>
    public abstract bool GetOutput(string endpointID);

    #endregion
}
}
