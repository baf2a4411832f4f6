namespace JaldeMex.CCTV.NetDevice.Camusteel
{
/// <summary>
/// A service raising the custom event of a Camusteel device
/// </summary>
internal sealed class CamusteelCustomService : RCCustomEventServiceBase
{
    /// <summary>
    /// Initializes a new instance of the <c>CamusteelCustomService</c> class.
    /// </summary>
    public CamusteelCustomService()
    {
    }

    /// <summary>
    /// Gets the event identifiers immediately raisable by the device at the specified index
    /// </summary>
    /// <param name="index">The index of the device source</param>
    /// <returns>An array of raisable event identifiers</returns>
    public override string[] GetRaisableEvents(int index)
    {
        // A single event per source makes the base class derive the source name and description
        // from this identifier.
        return new string[]
        {
            "PelviVel.Event.CustomEvent"
        };
    }

    /// <summary>
    /// Gets the count of devices serviced by a particular instance
    /// </summary>
    public override int Count
    {
        get
        {
            // One event source is always exposed, whatever the device.
            return 1;
        }
    }
}
}
