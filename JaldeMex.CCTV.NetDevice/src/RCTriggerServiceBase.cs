using System;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice
{
    /// <summary>
    /// Base class for services implementing IRCTriggerService.
    /// </summary>
    public abstract class RCTriggerServiceBase : RCDeviceEventSourceBase, IRCTriggerService
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        protected RCTriggerServiceBase()
            : base(typeof(IRCTriggerService), "PelviVel.Devices.Type.Trigger")
        {
        }

        /// <summary>
        /// Gets a list of events (as an array of strings) that this sub-device support.
        /// These are events that the sub-device can raise.  This type of event
        /// service is any object the raises JaldeMex events.
        /// </summary>
        /// <param name="index">The sub-device index for the query.</param>
        /// <returns>An array of strings containing all events this sub-device
        /// can report (regardless if it is going to do so).</returns>
        public override string[] GetRaisableEvents(int index)
        {
            // Every trigger index reports the same single alarm event, and no range check is made.
            return new string[]
            {
                "PelviVel.Devices.Event.TriggerAlarm"
            };
        }
    }
}
