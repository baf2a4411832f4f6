using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice
{
/// <summary>
/// Represents a service enabling access to live video supporting devices
/// </summary>
public abstract class RCLiveServiceBase : RCDeviceEventSourceBase, IRCLiveService
{
    /// <summary>
    /// Initializes a new instance of the <c>RCLiveServiceBase</c> class.
    /// </summary>
    protected RCLiveServiceBase()
        : base(typeof(IRCLiveService), RCDevConst.Types.Camera)
    {
    }

    /// <summary>
    /// Gets the param list required for registration or connection to the device
    /// </summary>
    /// <param name="index">The device index</param>
    /// <param name="list">A preallocated <c>RCParam</c> list to copy data to</param>
    /// <param name="isNew">Optional argument denoting whether this is a newly created device</param>
    protected override void GetDeviceParams(int index, List<RCParam> list, bool isNew)
    {
        // Credentials are added only when the device has them set, so a device without a username
        // or password contributes no entry.
        RCParam p = Device.GetParam(RCDevConst.Params.LoginName);
        if (p != null)
        {
            list.Add(p);
        }
        p = Device.GetParam(RCDevConst.Params.LoginPass);
        if (p != null)
        {
            list.Add(p);
        }
        p = Device.GetParam(RCDevConst.Params.PtzEnabledIndexes);
        if (p != null)
        {
            // Is there a PTZ service with this index?
            IList<string> list2 = p.AsStringArray;
            // Each index matches an entry in the PTZ index list. An index past the end of the
            // list, or an empty entry, means that input has no PTZ unit. For example, with the
            // list ["a", ""], index 1 gets no PTZ association.
            if (list2.Count > index && !String.IsNullOrEmpty(list2[index]))
            {
                // A PTZ entry is only linked when the device also exposes a PTZ service. Otherwise
                // the parameter is silently left out.
                IRCDeviceSource source = Device.GetService(typeof(IRCPtzService)) as IRCDeviceSource;
                if (source != null)
                {
                    list.Add(new RCParam(RCDevConst.Params.AssociatedPtzUnit, source.GetDeviceID(index)));
                }
            }
        }
        // The base parameters are appended after this class's entries, so credentials and PTZ
        // appear first in the list.
        base.GetDeviceParams(index, list, isNew);
    }

}
}
