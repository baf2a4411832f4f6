using System;


namespace JaldeMex.CCTV.NetDevice
{
/// <summary>
/// Represents a custom event service
/// </summary>
public abstract class RCCustomEventServiceBase : RCDeviceEventSourceBase, IRCCustomEventService
{

    /// <summary>
    /// Initializes a new instance of the <c>RCCustomEventServiceBase</c> class.
    /// </summary>
    protected RCCustomEventServiceBase()
        : base(typeof(IRCCustomEventService), RCDevConst.Types.EventSource)
    {
    }

    #region RCDeviceSourceBase

    /// <summary>
    /// Gets target information for the source device at the specified index
    /// </summary>
    /// <param name="index">The index of the device</param>
    /// <returns>A string representing the device target</returns>
    protected override string GetDeviceTarget(int index)
    {
        // Event sources have no media target, so null is returned.
        return null;
    }


    /// <summary>
    /// Gets the name of the source at the specified index
    /// </summary>
    /// <param name="index">The source index</param>
    /// <returns>A fully qualified device name containing only letters and numbers 0-9</returns>
    protected override string GetDeviceName(int index)
    {
        try
        {
            string[] events = GetRaisableEvents(index);
            // A per-event name is only built when the index raises exactly one event. Otherwise
            // the base naming is used.
            if (events.Length == 1)
            {
                string nameHeader = String.Format("{0}/{1}/", Device.FullName, RCConstLookup.GetLocalizedPlural(DeviceType));
                string name = events[0];
                string localizedName = RCConstLookup.GetLocalized(name);
                // If the localized event name gives an invalid location string, the base name is
                // used instead.
                if (RCDevice.IsValidLocationString(nameHeader + localizedName))
                {
                    return nameHeader + localizedName;
                }
            }
        }
        catch
        {
        }
        // Exceptions from the lookup or the event list also fall back to the base name, so this
        // method never fails because of them.
        return base.GetDeviceName(index);
    }

    /// <summary>
    /// Gets the description of the source at the specified index
    /// </summary>
    /// <param name="index">The source index</param>
    /// <returns>A string representing the device source description</returns>
    protected override string GetDeviceDesc(int index)
    {
        try
        {
            string[] events = GetRaisableEvents(index);
            if (events.Length == 1)
            {
                string name = events[0];
                // An example of the result is "DeviceName - TypeName - LocalizedEvent", for a
                // source that raises exactly one event.
                string desc = String.Format("{0} - {1} - {2}", RCDevice.GetName(Device.FullName), DeviceTypeName, RCConstLookup.GetLocalized(name));
                return desc;
            }
        }
        catch
        {
        }
        return base.GetDeviceDesc(index);
    }
    #endregion

    #region IRCDeviceEventSource

    /// <summary>
    /// Gets the event identifiers immediately raisable by the device at the specified index
    /// </summary>
    /// <param name="index">The index of the device source</param>
    /// <returns>An array of raisable event identifiers</returns>
    public abstract override string[] GetRaisableEvents(int index);

    #endregion
}
}
