namespace JaldeMex.CCTV.NetDevice
{
/// <summary>
/// This is the base for services that hold named boolean states. Derived classes supply the storage
/// and the start/stop behaviour.
/// </summary>
public abstract class RCStateServiceBase : RCNetServiceBase, IRCStateService
{

    /// <summary>
    /// Initializes a new instance of the <c>RCStateServiceBase</c> class.
    /// </summary>
    protected RCStateServiceBase()
        : base(typeof(IRCStateService))
    {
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
    /// <remarks>
    /// This function MUST be implemented and is designed to be called by any nested program controls
    /// to direct changes in state values. It is not necessarily an RPC function, and instead may be called
    /// locally by RapidCCTV from within the same application address domain.
    /// </remarks>
    public abstract void SetState(string stateName, bool state);

    /// <summary>
    /// Gets the state of the specified state from the source
    /// </summary>
    /// <param name="stateName">The state definition to get</param>
    /// <returns>
    /// The current state value. <c>true</c> for on, <c>false</c> for off. Not all states need reflect
    /// this as an on/off flag. Check the definition of the state to determine specific context.
    /// </returns>
    public abstract bool GetState(string stateName);

    /// <summary>
    /// Starts the state management
    /// </summary>
    public virtual void Start() { }

    /// <summary>
    /// Stops the state management
    /// </summary>
    public virtual void Stop() { }

    #endregion
}
}
