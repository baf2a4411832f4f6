namespace JaldeMex.CCTV.NetDevice.Coulags
{
/// <summary>
/// A service raising the custom event of a Coulags device
/// </summary>
internal sealed class CoulagsCustomService : RCCustomEventServiceBase
{
    /// <summary>
    /// Initializes a new instance of the <c>CoulagsCustomService</c> class.
    /// </summary>
    public CoulagsCustomService()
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
