#region Using directives

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Xml.Serialization;

using VideoWall.Server.Modules;

using Galvoza.SDKs.NMClientSDK;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared.Events;
using Galvoza.Core.Data;

#endregion

namespace VideoWall.Server.Modules
{
    /// <summary>
    /// Summary description for Utility.
    /// </summary>
    internal class Utility
    {
        
	   /// <summary>
        /// Extract only the IP address from a target, i.e. target="/ip" -> returns "ip"
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string ExtractIPAddress(string target)
        {
            Match m = Regex.Match(target, @"(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})");

            // Groups[0] is the whole match, which here equals the captured group.
            if (m.Success && m.Groups.Count > 0)
                return m.Groups[0].Value;

            return null;
        }

        /// <summary>
        /// Extract only the I/O number from a target,
        /// i.e. target="/ip/io" -> returns "io"
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string ExtractInputNumber(string target)
        {
            // Only exactly two digits at the very end, after a slash, count: ".../12" gives "12",
            // while ".../123" or a trailing slash gives null.
            Match m = Regex.Match(target, @"/(\d{2,2})$");

            if (m.Success && m.Groups.Count == 2)
                return m.Groups[1].Value;

            return null;
        }

        /// <summary>
        /// Compare the two I/O values to see if they will 'match'
        /// in terms of event routing
        /// </summary>
        /// <param name="sourceInputNumber"></param>
        /// <param name="targetInputNumber"></param>
        /// <returns></returns>
        public static bool CompareInputs(string sourceInputNumber, string targetInputNumber)
        {
            bool match = false;
            // Only the first character decides: "12" and "15" match, but "12" and "22" do not. A
            // null argument throws.
            if ((sourceInputNumber.Length == 2) && (sourceInputNumber.Length == targetInputNumber.Length) &&
                (sourceInputNumber[0] == targetInputNumber[0]))
            {
                match = true;
            }

            if (System.Diagnostics.Debugger.IsAttached) 
                Console.WriteLine("Comparing source: {0} with target {1}. Matched: {2}",
                    sourceInputNumber, targetInputNumber, match.ToString());

            return match;
        }
    }

    /// <summary>
    /// Class used to keep track of a device which is monitored 
    /// for Events. Supports functionality to determine if a device
    /// is 'online' or 'offline', and provides methods to start and
    /// stop stream display.
    /// </summary>
    [Serializable]
    public class EventDevice : IDisposable
    {
        /// <summary>
        /// Used for two independent states: the event subscription (m_evtstate) and the video on
        /// the wall (m_vidState).
        /// </summary>
        public enum ConnectStates
        {
            UNKNOWN = 0,
            CONNECTING = 1,
            CONNECTED = 2,
            DISCONNECTED = 3
        }

        public MPDDevice Device
        {
            get { return m_device; }
            set { m_device = value; }
        }

        /// <summary>
        /// Stored on the wrapped device, so the value is serialized as part of Device rather than
        /// here.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get { return m_device.Name; }
            set { m_device.Name = value; }
        }

        public int Duration
        {
            get { return m_duration; }
            set { m_duration = value; }
        }

        public string IPAddress
        {
            get { return m_ipAddress; }
            set
            {
                m_ipAddress = value;
                m_evtTarget = "/lorvalia/" + m_ipAddress;
            }
        }

        public string Input
        {
            get { return m_input; }
            set { m_input = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        [XmlIgnore]
        public bool IsValid
        {
            // Throws if Device is null.
            get { return Device.IsValid && !String.IsNullOrEmpty(m_ipAddress); }
        }

        private const int RECONNECT_TIMER_DWELL = 3000;

        private MPDDevice m_device;
        private string m_description;
        private string m_ipAddress;
        private string m_evtTarget;
        private int m_duration;
        private string m_input;
        private MPDParam[] m_params;
        // Timers
        private System.Timers.Timer m_timeout = null;
        private System.Timers.Timer m_reconnect = null;

        /// <summary>
        /// Both states start DISCONNECTED, so the first StartMonitoring call arms the reconnect
        /// timer.
        /// </summary>
        private EventDevice.ConnectStates m_evtstate = EventDevice.ConnectStates.DISCONNECTED;
        private EventDevice.ConnectStates m_vidState = EventDevice.ConnectStates.DISCONNECTED;

        private EventListener m_listener = null;

        private SafeLock m_lock = new SafeLock();

        protected bool m_fdisposed;

        /// <summary>
        /// Constructor: used for serialization. DO NOT USE THIS CONSTRUCTOR!
        /// </summary>
        public EventDevice()
        {
            // The serializer needs a parameterless constructor and assigns properties afterwards.
            // The IPAddress setter then rebuilds the event target.
            InternalConstructor(new MPDDevice(), 0, null);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">The main device to display</param>
        /// <param name="duration">How long to display the main device for when the event occurs</param>
        /// <param name="prms">Parameters used when connecting to the event source</param>
        public EventDevice(MPDDevice device, int duration, MPDParam[] prms)
        {
            InternalConstructor(device, duration, prms);
        }

        /// <summary>
        /// Internal constructor - construct object. Constructor should only be called by a 
        /// constructor or deserialize method.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="duration"></param>
        /// <param name="prms"></param>
        private void InternalConstructor(MPDDevice device, int duration, MPDParam[] prms)
        {
            m_device = device;
            m_duration = duration;

            // Address and input are derived only when the device has a target. Otherwise they stay
            // null, and IsValid is false until IPAddress is set.
            if (m_device.Target != null)
            {
                m_ipAddress = Utility.ExtractIPAddress(m_device.Target);
                m_input = Utility.ExtractInputNumber(m_device.Target);
                m_evtTarget = "/lorvalia/" + m_ipAddress;
            }

            m_params = prms;

            m_listener = new EventListener();
            m_listener.VideoMotionEvent += new EventListenerDelegate(OnVideoMotionEvent);

            m_timeout = new System.Timers.Timer();
            m_timeout.Enabled = false;
            m_timeout.AutoReset = false;
            // Duration counts in units of 100 ms: 50 gives 5000 ms.
            m_timeout.Interval = (m_duration > 0) ? (m_duration * 100) : Double.MaxValue;
            m_timeout.Elapsed += new System.Timers.ElapsedEventHandler(m_timeout_Elapsed);

            m_reconnect = new System.Timers.Timer();
            m_reconnect.Enabled = false;
            m_reconnect.AutoReset = false;
            // One-shot timer: m_reconnect_Elapsed restarts it itself, so the next attempt is
            // scheduled only after the previous one has finished.
            m_reconnect.Interval = RECONNECT_TIMER_DWELL;
            m_reconnect.Elapsed += new System.Timers.ElapsedEventHandler(m_reconnect_Elapsed);
        }

        /// <summary>
        /// Event Handler for Motion Detect event Timeout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_timeout_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                using (SyncRoot.Enter())
                {
                    // Stop the Timeout timer
                    m_timeout.Stop();

                    // Restores the motion interval, because a stop event may have left a different
                    // interval in place.
                    m_timeout.Interval = m_duration * 100;

                    // A channel below zero means no view shows this device.
                    int channel = Modules.Layout.FindViewContaining(m_device);
                    if (channel >= 0)
                    {
                        Modules.Control.Disconnect(channel);
                        // work-around, Control.Disconnect() is async
                        channel = Modules.Layout.FindViewContaining(m_device);
                        // When the device is still found, m_vidState keeps its value, and motion
                        // events only extend the countdown until a later check finds the device
                        // gone.
                        if (channel < 0)
                        {
                            m_vidState = ConnectStates.DISCONNECTED;
                        }				
                    }
                    else
                    {
                        m_vidState = ConnectStates.DISCONNECTED;
                    }
                }
            }
            catch (Exception ex)
            {
                MPDLog.ERROR("VideoWall EventDevice", "Exception caught in Timeout timer : {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns if device is connected (based on the internal list)
        /// </summary>
        /// <returns></returns>
        private bool IsConnected()
        {
            // Connection is judged by the listener's target list, not by m_evtstate.
            foreach (string s in m_listener.Targets)
            {
                if (s == m_evtTarget)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Event Handler for Reconnect (Repeating) timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_reconnect_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //change to avoid deadlock when calling SDK component
            try
            {
                // A valid device that is already connected, or an invalid one, falls through to
                // the restart, so checking continues every 3 s.
                if (IsValid && !IsConnected())
                {
                    // Start subscription to target
                    if (m_listener.IsDisposed)
                    {
                        MPDLog.ERROR("VideoWall EventDevice",
                            "Event Listener has been disposed");
                        // Returning here skips the restart at the end of the method, so polling
                        // stops until StartMonitoring is called again.
                        return;
                    }

                    // Any state other than DISCONNECTED also returns before the restart, which
                    // ends polling the same way.
                    if (m_evtstate != ConnectStates.DISCONNECTED)
                    {
                        MPDLog.INFO("VideoWall EventDevice", "EventDevice currently connecting!");
                        return;
                    }

                    using (SyncRoot.Enter())
                    {
                        // Marked before the SDK call so that a concurrent StartMonitoring does not
                        // arm the timer a second time.
                        m_evtstate = ConnectStates.CONNECTING;
                    }

                    NamedValue[] values = null;
                    if (m_params != null)
                    {
                        List<NamedValue> nvParams = new List<NamedValue>();
                        // Names are lowercased. A parameter that throws while converting, such as
                        // one with a null name, is skipped and logged. If none survive, values
                        // stays null.
                        foreach (MPDParam p in m_params)
                        {
                            try
                            {
                                nvParams.Add(new NamedValue(
                                     p.Name.ToLower(),
                                     p.Type,
                                     p.Value));
                            }
                            catch (Exception ex)
                            {
                                if (p.Name != null)
                                {
                                    MPDLog.WARN("VideoWall CheckConnection",
                                        "Connecting to {0}, ignoring parameter: {1}, exception while parsing: {2}",
                                        m_device.Target, p.Name, ex.ToString());
                                }
                                else
                                    MPDLog.WARN("VideoWall CheckConnection",
                                        "Connecting to {0}, ignoring parameter, exception: {1}",
                                        m_device.Target, ex.ToString());
                            }
                        }
                        if (nvParams.Count > 0)
                            values = nvParams.ToArray();
                    }

                    MPDLog.INFO("VideoWall EventDevice",
                        "Staring to monitor device : {0}", m_ipAddress.ToString());

                    // connect handles failure, ignore ret.value
                    m_listener.Connect(m_evtTarget, values);

                    // mask and adjust state based on actual
                    // SDK connection state
                    using (SyncRoot.Enter())
                    {
                        // The outcome comes from the listener's own flag, so a failed Connect
                        // leaves DISCONNECTED and the next tick tries again.
                        if (m_listener.IsConnected)
                        {
                            MPDLog.INFO("VideoWall EventDevice",
                                "EventDevice monitoring for : {0}", m_ipAddress.ToString());
                            m_evtstate = ConnectStates.CONNECTED;
                        }
                        else
                        {
                            MPDLog.INFO("VideoWall EventDevice",
                                "EventDevice FAILED to monitor : {0}", m_ipAddress.ToString());
                            m_evtstate = ConnectStates.DISCONNECTED;
                        }
                    }
                }
            }
            catch
            {
                MPDLog.ERROR("VideoWall EventDevice",
                       "EventDevice: failed to connect to {0}", m_ipAddress.ToString());

                // set back just in case, 
                // the assumption is that we are now disconnected
                using (SyncRoot.Enter())
                {
                    // Resetting here lets the next tick retry. The catch then falls through to the
                    // restart below.
                    m_evtstate = ConnectStates.DISCONNECTED;
                }
            }
            // Reached after success, failure and exceptions alike, but not after the early returns
            // above.
            m_reconnect.Start();
        }

        //accessor for the synchronization root of this class (for locking purposes)
        private SafeLock SyncRoot
        {
            //NOTE: some synchronized blocks internally call SDK. to avoid deadlock,those calls and the
            //      surrounding code were moved outside of synchronized blocks.
            get { return m_lock; }
        }

        /// <summary>
        /// Event Handler for Video Motion Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnVideoMotionEvent(object sender, EventListenerArgs args)
        {
            //change to avoid deadlock when calling SDK component
            try
            {
                string ipAddress = Utility.ExtractIPAddress(args.Source);
                string input = Utility.ExtractInputNumber(args.Source);
                // Only the base input of the channel counts: input "13" gives "10", so events
                // ending in "/10" match and events ending in "/13" do not. A null or empty m_input
                // throws, and the outer catch logs it.
                string checkSrc = m_input.Substring(0, 1) + "0";

                if ((ipAddress == m_ipAddress) && (input == checkSrc))
                {
                    using (SyncRoot.Enter())
                    {
                        // Every other event name is treated as motion stopped.
                        if (args.Name == "devmotiondetect")
                        {
                            MPDLog.DEBUG("VideoWall EventDevice",
                                "Video Motion Detect Received from : {0}, Input : {1}",
                                m_ipAddress.ToString(), m_input);

                            // Set the Timeout
                            m_timeout.Interval = m_duration * 100;
                            // Changing Interval on a running timer restarts its count, so each
                            // motion event extends the display until Duration passes with no new
                            // motion.
                            m_timeout.Start();

                            // When video is already connecting or connected, the countdown is only
                            // extended.
                            if (m_vidState != ConnectStates.DISCONNECTED)
                                return;
                        }
                        else
                        {
                            MPDLog.DEBUG("VideoWall EventDevice",
                                "Video Motion Stopped Received from : {0}, Input : {1}",
                                m_ipAddress.ToString(), m_input);

                            // On stopping event, restart timer to delay disconnection by
                            // specified delay
                            m_timeout.Interval = m_duration;
                            m_timeout.Start();
                            return;
                        }

                        // Try to connect to device
                        m_vidState = ConnectStates.CONNECTING;

                        try
                        {
                            // Connect without this device being stolen
                            Modules.Control.Connect(-1, m_device, false);
                            // Set only when Connect returns without throwing. A failure leaves
                            // DISCONNECTED, so the next motion event tries again.
                            m_vidState = ConnectStates.CONNECTED;
                        }
                        catch
                        {
                            MPDLog.ERROR("VideoWall EventDevice",
                                 "Failed to connect video for : {0}, Input : {1}",
                                 m_ipAddress.ToString(), m_input);
                            m_vidState = ConnectStates.DISCONNECTED;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MPDLog.ERROR("VideoWall EventDevice",
                         "OnVideoMotionEvent ERROR : {0}", ex.ToString());
            }
        }


        /// <summary>
        /// Close Connection to event listener and close connection to
        /// video source
        /// </summary>
        private void CleanUp()
        {
            // Runs before the listener is released, because StopMonitoring still uses it.
            StopMonitoring();
            if (m_timeout != null)
            {
                m_timeout.Stop();
                m_timeout.Dispose();
                m_timeout = null;
            }
            if (m_listener != null)
            {
                // Unsubscribed before disposal so that OnVideoMotionEvent is no longer called
                // through this listener.
                m_listener.VideoMotionEvent -= new EventListenerDelegate(OnVideoMotionEvent);
                m_listener.Dispose();
                m_listener = null;
            }
        }
        
        /// <summary>
        /// Start repeated timer to connect to event source.
        /// </summary>
        public void StartMonitoring()
        {
            //change to avoid deadlock when calling SDK component
            using (SyncRoot.Enter())
            {
                // UNKNOWN and DISCONNECTED both arm the timer. The first attempt comes
                // RECONNECT_TIMER_DWELL (3 s) later.
                if (m_evtstate != ConnectStates.CONNECTED && m_evtstate != ConnectStates.CONNECTING)
                {
                    MPDLog.INFO("VideoWall EventDevice", "Staring reconnect timer for device : " 
                        + m_ipAddress.ToString());
                    m_reconnect.Start();
                }
            }
        }

        /// <summary>
        /// Stop monitoring event IO
        /// </summary>
        public void StopMonitoring()
        {
            //change to avoid deadlock when calling SDK component
            try
            {
                // The timer stops first so that a pending tick does not start a new connect during
                // the unsubscribe.
                m_reconnect.Stop();
                m_listener.Disconnect(m_evtTarget);
                using (SyncRoot.Enter())
                {
                    m_evtstate = ConnectStates.DISCONNECTED;
                }
            }
            catch (Exception ex)
            {
                MPDLog.ERROR("VideoWall EventDevice", "EventDevice: Cannot unsubscribe: " + ex.Message);
            }

            // Runs even when unsubscribing failed, so the video is still taken off the wall.
            int channel = Modules.Layout.FindViewContaining(m_device);
            if (channel >= 0)
            {
                Modules.Control.Disconnect(channel);
                // work-around, Control.Disconnect() is async
                channel = Modules.Layout.FindViewContaining(m_device);
                if (channel < 0)
                {
                    using (SyncRoot.Enter())
                    {
                        m_vidState = ConnectStates.DISCONNECTED;
                    }
                }
            }
        }

        /// <summary>
        /// Determine whether or not the passed device is the
        /// same as this device
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsSameDevice(EventDevice other)
        {
            // A null other throws.
            return Device.IsSame(other.Device);
        }

        #region IDisposable Implementation

        ~EventDevice()
        {
            // Passes false, so the finalizer releases nothing. Timers and listener are freed only
            // through Dispose.
            InternalDispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            InternalDispose(true);
        }

        protected void InternalDispose(bool disposing)
        {
            lock (this)
            {
                // m_fdisposed makes repeated Dispose calls no-ops.
                if (disposing && !m_fdisposed)
                {
                    m_fdisposed = true;
                    CleanUp();
                }
            }
        }

        #endregion
    }
}
