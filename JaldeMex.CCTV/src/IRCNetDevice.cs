/*
 * Contract for a networked device: identity strings, an RCDevice record, services looked up by
 * System.Type, an Event raised through RCNetDeviceEventHandler, and per-deviceID lists of event
 * names. It is IDisposable, so holders should dispose it when done.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV {
    /// <summary>
    /// Handler shape for IRCNetDevice.Event: a sender object plus RCNetDeviceEventArgs.
    /// </summary>
    public delegate void RCNetDeviceEventHandler (
        object sender,
        RCNetDeviceEventArgs args);

    public interface IRCNetDevice : IDisposable {
        string DeviceTypeID { get; }

        string DeviceFriendlyName { get; }

        string DeviceID { get; }

        RCDevice DeviceInfo { get; }

        string NetworkAddress { get; }

        IRCNetDevService[] ListServices ();

        string FullName { get; }

        IRCNetDevService GetService (Type serviceType);

        /// <summary>
        /// Returns nothing, so results can only reach the caller through the List it passes in,
        /// which the caller creates and owns.
        /// </summary>
        void GetDeviceStructure (System.Collections.Generic.List<RCDevice> devs);

        event RCNetDeviceEventHandler Event;

        bool IsHandlingEvent (RCNetDeviceEventHandler handler);

        string[] GetRaisableEvents (string deviceID);

        /// <summary>
        /// GetEventsToRaise and SetEventsToRaise read and write string arrays for a deviceID
        /// parameter, next to GetRaisableEvents for the same parameter.
        /// </summary>
        string[] GetEventsToRaise (string deviceID);
        void SetEventsToRaise (string deviceID, string[] eventsToRaise);

        IRCServerEventSink EventSink {
            get;
        }

        string SubType {
            get;
        }
    }
}
