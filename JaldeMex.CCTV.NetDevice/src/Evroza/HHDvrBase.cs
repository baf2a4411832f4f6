/*
 * Drives an Evroza DVR over HTTP. The constructor reads the camera and alarm-contact counts from
 * ad_variable.cgi, falling back to 16 for each. It sets the config URL and registers the library,
 * live, trigger, custom and PTZ services, then starts a background poll thread. Each poll asks
 * events.cgi for CSV events since m_lastTimestamp. ParseEvents turns the lines into HHAlarm
 * objects, which are filtered by m_lastEventID and routed by their text to the motion, trigger,
 * video-loss, video-restore or custom raisers. Each raiser asks its service whether the event may
 * be raised. QueryForHistoricEvents and the internal accessors give the library the same device
 * access.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Linq;
using System.Timers;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Galvoza.Core;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using JaldeMex.CCTV;

using Timer = System.Timers.Timer;

namespace JaldeMex.CCTV.NetDevice.Evroza
{
    [RCNetDevice(DevTypeID, DevSubType)]
    [RCDevConfigNetworkAddress(2)]
    [RCDevConfigUsername(0, false)]
    [RCDevConfigPassword(1, false)]
    internal class HHDvrBase : RCNetDeviceBase
    {
        public const string DevTypeID = "37C4FC6BFEB54280A003D94A1F588E3C";
        public const string DevSubType = "PelviVel.Devices.SubType.DVR";
        /// <summary>
        /// Used when no "HHDvrPollPeriod.TimeSpan" parameter is set.
        /// </summary>
        public const int DefaultPollMS = 1000;

        #region Members

        /// <summary>
        /// The lower-cased event-type text is searched for these substrings. Both the DS2 and the
        /// NAV sets are checked, so either style of text is classified.
        /// </summary>
        private const string DS2_VMD_TOKEN = "vmd";
        private const string DS2_ALARM_TOKEN = "zone";
        private const string DS2_VIDLOSS_TOKEN = "camera fail";
        private const string DS2_VIDRESTORE_TOKEN = "camera restore";

        private const string NAV_VMD_TOKEN = "activity";
        private const string NAV_ALARM_TOKEN = "response";
        private const string NAV_VIDLOSS_TOKEN = "camera fail";
        private const string NAV_VIDRESTORE_TOKEN = "camera restore";
        /// <summary>
        /// Matches each run of digits in trigger alarm text. AdjustAlarmInput acts only when there
        /// is exactly one run.
        /// </summary>
        private static Regex sm_navAlarmQuery = new Regex(@"\d+");

        /// <summary>
        /// Matched case-sensitively, unlike the classification tokens, which are compared against
        /// lower-cased text.
        /// </summary>
        private const string NO_EVENTS_TOKEN = "No matching records";


        private int m_vidInputs;       // How many inputs the device supports
        private int m_triggerCount;     // How many trigger alarms the camera has
        /// <summary>
        /// Start time of the current poll. The sleep is measured from here, so the period runs from
        /// the start of one poll to the start of the next.
        /// </summary>
        private DateTime m_lastPollUtc = DateTime.UtcNow;
        /// <summary>
        /// Starts at the construction time, so the first poll asks for the events since then, until
        /// the first non-empty batch of events replaces it with the newest event's timestamp.
        /// </summary>
        private long m_lastTimestamp = RCTimestamp.ToPosixTime(DateTime.UtcNow);

        /// <summary>
        /// Highest AlarmID raised so far. Entries at or below it are skipped. Starting at -1, a
        /// first event with ID 0 passes silently, while a first event with ID 5 logs "Missed events
        /// from 0 to 4".
        /// </summary>
        private long m_lastEventID = -1;
        

        private Thread m_thread;
        

        private HHLiveService m_liveSvc;
        private HHLibrary m_library;
        private HHTrigService m_trigSvc;
        private HHCustomService m_customSvc;
        private RCPtzService m_ptzSvc;
        
        #endregion

        #region Construction

        /// <summary>
        /// Both counts come from synchronous HTTP requests made before any service exists. Any
        /// failure, including a body int.Parse rejects, falls back to 16. Surrounding whitespace
        /// such as a trailing newline still parses.
        /// </summary>
        public HHDvrBase(RCDevice device) : base(device) {

            try {
                m_vidInputs = int.Parse(GetSystemParam("sys_cams"));
            } catch {
                m_vidInputs = 16;
            }

            try {
                m_triggerCount = int.Parse(GetSystemParam("alm_contacts"));
            } catch {
                m_triggerCount = 16;
            }


            RCParam configUrl = new RCParam(RCConst.Param.Device.ConfigUrl, String.Format("http://{0}", NetworkAddress));
            SetParam(configUrl);

            m_liveSvc = new HHLiveService();
            m_library = new HHLibrary(this);
            m_trigSvc = new HHTrigService();
            m_customSvc = new HHCustomService();

            RegisterService(m_library);
            RegisterService(m_liveSvc);
            RegisterService(m_trigSvc);
            RegisterService(m_customSvc);

            // Must come after m_vidInputs is set, because the PTZ service is sized by the camera
            // count.
            ConstructPtzService(m_vidInputs);

            // Start the polling thread
            m_thread = new Thread(ThreadPollFunction);
            // A background thread does not keep the process alive. The loop itself stops once the
            // device is disposing or disposed.
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        /// <summary>
        /// The path format has two placeholders filled in by RCPtzService, and "Direct" is the only
        /// protocol offered.
        /// </summary>
        private void ConstructPtzService(int inputs) {
            m_ptzSvc = new RCPtzService(inputs);
            RegisterService(m_ptzSvc);
            m_ptzSvc.Init(this, "/evroza/{0}/ptz/sink/{1}", new RCDevPtzProtocol("Direct", "IP", "direct"));
        }

        #endregion

        #region RCNetDeviceBase Methods

        #endregion

        #region Private methods

        /// <summary>
        /// Read on every loop iteration, so a change to the parameter takes effect on the next
        /// cycle.
        /// </summary>
        private TimeSpan PollPeriod {
            get {
                RCParam pollPeriod = GetParam("HHDvrPollPeriod.TimeSpan");
                if (pollPeriod == null)
                    return TimeSpan.FromMilliseconds(DefaultPollMS);
                else
                    return pollPeriod.AsTimeSpan;
            }
        }

        /// <summary>
        /// Connects to FullNetworkAddress when a port is configured (NetworkPort != -1), and
        /// otherwise to the address on port 80. It throws InvalidOperationException on a missing or
        /// non-OK response, otherwise returns the whole body text. The session is disposed in
        /// either case.
        /// </summary>
        public string GetSystemParam(string paramName) {

            HttpClientSession hcs = null;
            string paramTarget = string.Format("/ad_variable.cgi?variable={0}&type=http", paramName);
            try {
                hcs = new HttpClientSession(new NetNode(NetworkPort != -1 ? FullNetworkAddress : NetworkAddress + ":80"), null, false, Username, Password);
                WebMsgResponse msgResp = hcs.GetResponse(paramTarget);

                if (msgResp == null || msgResp.WebResponse == null || msgResp.WebResponse.StatusCode != (uint) HttpStatusCode.OK || msgResp.WebResponse.Content == null)
                    throw new InvalidOperationException(string.Format("Failed to Get System Parameter {0}", paramName));

                // Returned stream is a HTML page containing a single line with the value
                using (StreamReader sr = new StreamReader(msgResp.WebResponse.Content, Encoding.ASCII)) {
                    return sr.ReadToEnd();
                }
            }
            finally {
                if (hcs != null) hcs.Dispose();
            }
        }
        
        #endregion

        #region Alarm Handling Members

        /// <summary>
        /// An exception in one poll is logged and the loop carries on, while an abort leaves the
        /// loop. With a 1000 ms period, a poll taking 300 ms is followed by a 700 ms sleep. A poll
        /// taking 1200 ms gives a negative delay, so the next poll starts at once.
        /// </summary>
        private void ThreadPollFunction() {
            try {
                while (!IsDisposed && !IsDisposing) {
                    try {
                        m_lastPollUtc = DateTime.UtcNow;
                        FireLiveEvents();
                    }
                    catch (ThreadAbortException) {
                        // The thread has been explicitly killed - do any necessary cleanup and quit
                        break;
                    }
                    catch (Exception exp) {
                        LOG.ERROR(true, "Failed to query for new events: {0}", exp);
                    }

                    TimeSpan remainingDelay = m_lastPollUtc.Add(PollPeriod) - DateTime.UtcNow;
                    if (remainingDelay > TimeSpan.Zero) {
                        Thread.Sleep(remainingDelay);
                    }
                }
            }
            catch (Exception e) {
                LOG.ERROR(true, "Exception caught in polling thread: {0}", e.Message);
            }

            LOG.INFO(true, "Alarm monitoring thread is exiting");
        }

        /// <summary>
        /// Times become POSIX seconds and the range is their difference. For example, a start of
        /// 1000 and an end of 1600 give time=1000&amp;range=600. Unlike the live path, the entries
        /// are returned unfiltered and nothing is raised. Failures throw.
        /// </summary>
        internal List<HHAlarm> QueryForHistoricEvents(DateTime startTimeUTC, DateTime endTimeUTC) {

            HttpClientSession hcs = null;
            long startTime = RCTimestamp.ToPosixTime(startTimeUTC);
            long endTime = RCTimestamp.ToPosixTime(endTimeUTC);
            long timeRange = endTime - startTime;

            string historicTarget = string.Format("/events.cgi?mode=read&format=csv&time={0}&range={1}", startTime, timeRange);
            List<HHAlarm> alarms = null;
            try {
                hcs = new HttpClientSession(new NetNode(NetworkPort != -1 ? FullNetworkAddress : NetworkAddress + ":80"), null, false, Username, Password);
                WebMsgResponse msgResp = hcs.GetResponse(historicTarget);

                if (msgResp == null || msgResp.WebResponse == null || msgResp.WebResponse.StatusCode != (uint)HttpStatusCode.OK || msgResp.WebResponse.Content == null)
                    throw new InvalidOperationException("Failed to query fro historic events");

                alarms = ParseEvents(msgResp.WebResponse.Content);
            }
            finally {
                if (hcs != null) hcs.Dispose();
            }

            return alarms;
        }

        /// <summary>
        /// Asks for everything from m_lastTimestamp onward, with no range. That second can be
        /// returned again on the next poll, so repeats are dropped by the AlarmID check in the
        /// stream overload.
        /// </summary>
        internal void FireLiveEvents() {
            HttpClientSession hcs = null;
            string pollTarget = string.Format("/events.cgi?mode=read&format=csv&time={0}", m_lastTimestamp);
            try {
                hcs = new HttpClientSession(new NetNode(NetworkPort != -1 ? FullNetworkAddress : NetworkAddress + ":80"), null, false, Username, Password);
                WebMsgResponse msgResp = hcs.GetResponse(pollTarget);

                if (msgResp == null || msgResp.WebResponse == null || msgResp.WebResponse.StatusCode != (uint) HttpStatusCode.OK || msgResp.WebResponse.Content == null)
                    throw new InvalidOperationException("Failed to Query for System Events");

                // Read the alarm message from the device and process it
                FireLiveEvents(msgResp.WebResponse.Content);
            }
            finally {
                if (hcs != null) hcs.Dispose();
            }
        }

        /// <summary>
        /// Each line is split on commas. Lines with fewer than 9 fields are logged and skipped. A
        /// non-numeric field makes the parse throw, which discards the whole batch and reaches the
        /// poll loop's catch. The reader disposes the stream when done.
        /// </summary>
        internal List<HHAlarm> ParseEvents(Stream stream) {
            List<HHAlarm> messages = new List<HHAlarm>();

            using (StreamReader sr = new StreamReader(stream)) {
                string messageData;

                while ((messageData = sr.ReadLine()) != null) {
                    string[] splitData = messageData.Split(',');
                    if (splitData.Length < 9) {
                        LOG.WARN(true, "Event entry not formatted correctly: {0}", messageData);
                        continue;
                    }

                    /*
                    0  - UUID
                    1  - Input
                    2  - Event Type
                    3  - Seconds Since EPOCH
                    4  - Micro Seconds
                    5  - Time in 2009-12-16 15:32:20 Format
                    6  - ?
                    7  - Alarm ID
                    8  - Duration
                    */
                    RCTimestamp alarmTimestamp = RCTimestamp.FromPosixTime(long.Parse(splitData[3]), long.Parse(splitData[4]));
                    // The device numbers inputs from 1, so the value is made zero-based: "1"
                    // becomes 0, and "0" becomes -1, which IsAssociatedWithInput treats as having
                    // no input.
                    var alarm = new HHAlarm(alarmTimestamp, int.Parse(splitData[1]) - 1, splitData[2], int.Parse(splitData[7]), int.Parse(splitData[8]));
                    messages.Add(alarm);
                }
            }

            return messages;
        }
        
        /// <summary>
        /// A batch made only of the no-events entry is skipped. Otherwise each entry is checked
        /// against m_lastEventID and routed by its text. The timestamp for the next query is taken
        /// afterwards from the last entry in list order, whatever its kind.
        /// </summary>
        private void FireLiveEvents(Stream stream) {

            List<HHAlarm> events = ParseEvents(stream);
            
            // Special case for when there are no alarms - skip parsing
            bool noEvents = events.Count == 1 && events[0].IsNoEventsMessage;

            if (!noEvents) {
                foreach (HHAlarm alarm in events) {

                    // Event containing no-alarm message should not appear within an alarm array
                    if (alarm.IsNoEventsMessage) {
                        LOG.ERROR(true, "Received 'no-alarm' message in alarm array");
                        continue;
                    }

                    // Drops entries already raised, since the next query starting at the same
                    // second returns them again.
                    if (alarm.AlarmID <= m_lastEventID)
                        continue;

                    // If the event ID isn't contigous, we have missed some events from the previous query
                    if (alarm.AlarmID > m_lastEventID + 1) {
                        LOG.WARN(true, "Missed events from {0} to {1} inclusive", m_lastEventID + 1, alarm.AlarmID - 1);
                    }

                    // Updated before routing, so an event whose raiser throws is not tried again
                    // on later polls.
                    m_lastEventID = alarm.AlarmID;
                    
                    // The order matters. Text containing both a motion token and a trigger token
                    // is raised as motion, and text matching none of the four checks becomes a
                    // custom event.
                    if (alarm.IsMotionDetection) {
                        RaiseMDAlarm(alarm);
                    }
                    else if (alarm.IsTriggerEvent) {
                        RaiseTriggerAlarm(alarm);
                    }
                    else if (alarm.IsVideoLoss) {
                        RaiseVideoLossAlarm(alarm);
                    }
                    else if (alarm.IsVideoRestore) {
                        RaiseVideoRestoreAlarm(alarm);
                    }
                    else {
                        RaiseCustomAlarm(alarm);
                    }
                }
            }

            // Remember the latest timestamp for next batch of events
            if (events.Count > 0)
                m_lastTimestamp = RCTimestamp.ToPosixTime(events[events.Count - 1].Timestamp.UniversalTime);
        }

        /// <summary>
        /// Inputs outside 0 to m_vidInputs-1 are logged and dropped, for example input 16 on a
        /// 16-camera device. The live service then decides whether this input listens for motion.
        /// </summary>
        private void RaiseMDAlarm(HHAlarm alarm) {
            if (alarm.Input < 0 || alarm.Input >= m_vidInputs) {
                LOG.WARN(true, "Event from input '{0}' outside our range 0-{1}", alarm.Input, m_vidInputs - 1);
                return;
            }

            string devEvent = RCConst.CoreEvents.MotionDetection;
            if (!m_liveSvc.CanRaiseEvent(alarm.Input, devEvent)) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", devEvent, alarm.Input);
                return;
            }

            string deviceID = m_liveSvc.GetDeviceID(alarm.Input);
            RCEvent evt = new RCEvent(devEvent, DeviceFriendlyName, RCConst.GalvoZaKeys.UnknownLocation, RCConst.GalvoZaKeys.UnknownUsername, deviceID);
            RaiseEvent(evt);
        }

        /// <summary>
        /// The input is corrected before the range check against m_triggerCount, so "response 1" is
        /// checked as input 0.
        /// </summary>
        private void RaiseTriggerAlarm(HHAlarm alarm) {
            AdjustAlarmInput(ref alarm);

            if (alarm.Input < 0 || alarm.Input >= m_triggerCount) {
                LOG.WARN(true, "Event from alarm '{0}' outside our range 0-{1}", alarm.Input, m_triggerCount - 1);
                return;
            }

            string devEvent = RCDevConst.Events.TriggerAlarm;
            if (!m_trigSvc.CanRaiseEvent(alarm.Input, devEvent)) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", devEvent, alarm.Input);
                return;
            }

            string deviceID = m_trigSvc.GetDeviceID(alarm.Input);
            RCEvent evt = new RCEvent(devEvent, DeviceFriendlyName, RCConst.GalvoZaKeys.UnknownLocation, RCConst.GalvoZaKeys.UnknownUsername, deviceID);
            RaiseEvent(evt);
        }

        /// <summary>
        /// Builds the event name from the trimmed text and uses the first custom-service index that
        /// accepts it. Unlike the other raisers, it keeps the alarm's own timestamp and attaches
        /// the raw text and camera input as parameters.
        /// </summary>
        private void RaiseCustomAlarm(HHAlarm alarm) {

            string eventName = RCConst.CoreEvents.CustomEventName(alarm.AlarmText.Trim());

            // Custom events are accepted on all triggers - find out which listening device we are to use
            string deviceID = null;
            int i;
            for (i = 0; i < m_customSvc.Count; ++i) {
                if (m_customSvc.CanRaiseEvent(i, eventName)) {
                    deviceID = m_customSvc.GetDeviceID(i);
                    break;
                }
            }

            // No custom index accepts this event name, so it is logged and dropped.
            if (deviceID == null) {
                LOG.INFO(true, "Ignoring custom alarm {0}", eventName);
                return;
            }

            RCEvent evt = new RCEvent(RCObject.GetNewID(), alarm.Timestamp, eventName, DeviceFriendlyName, RCConst.GalvoZaKeys.UnknownLocation, RCConst.GalvoZaKeys.UnknownUsername, deviceID,
                RCParam.CustomParam("AlarmText", alarm.AlarmText),
                RCParam.CustomParam("CameraInput", (long)alarm.Input));

            RaiseEvent(evt);
        }

        /// <summary>
        /// Raised through the same live-service lookup as motion, using the parsed input.
        /// </summary>
        private void RaiseVideoLossAlarm(HHAlarm alarm) {
            string devEvent = RCConst.CoreEvents.VideoLost;
            if (!m_liveSvc.CanRaiseEvent(alarm.Input, devEvent)) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", devEvent, alarm.Input);
                return;
            }

            string deviceID = m_liveSvc.GetDeviceID(alarm.Input);
            RCEvent evt = new RCEvent(devEvent, DeviceFriendlyName, RCConst.GalvoZaKeys.UnknownLocation, RCConst.GalvoZaKeys.UnknownUsername, deviceID);
            RaiseEvent(evt);
        }

        private void RaiseVideoRestoreAlarm(HHAlarm alarm) {
            string devEvent = RCConst.CoreEvents.VideoRestored;
            if (!m_liveSvc.CanRaiseEvent(alarm.Input, devEvent)) {
                LOG.INFO(true, "Ignoring alarm {0} for input {1}", devEvent, alarm.Input);
                return;
            }

            string deviceID = m_liveSvc.GetDeviceID(alarm.Input);
            RCEvent evt = new RCEvent(devEvent, DeviceFriendlyName, RCConst.GalvoZaKeys.UnknownLocation, RCConst.GalvoZaKeys.UnknownUsername, deviceID);
            RaiseEvent(evt);
        }
        
        // Navigator alama packets are funny and include input numbers oddly - 'response 1', apparently means input 0 on a 16 channel device
        private void AdjustAlarmInput(ref HHAlarm alarm) {
            if (alarm.AlarmText.Contains(NAV_ALARM_TOKEN)) {
                var matches = sm_navAlarmQuery.Matches(alarm.AlarmText);
                if (matches.Count == 1) {
                    try {
                        alarm.Input = Math.Max(0, int.Parse(matches[0].Value) - 1);
                    }
                    catch {
                        LOG.WARN(true, "Cannot extract sensible input value from alarm_text {0}", alarm.AlarmText);
                    }
                }
            }
        }
        #endregion
        
        #region HHLibrary Accessor Methods

        /// <summary>
        /// Pass through to the base credentials at internal scope, as the other internal accessors
        /// here do.
        /// </summary>
        internal string Username {
            get {
                return base.Username;
            }
        }
        internal string Password {
            get {
                return base.Password;
            }
        }
        /// <summary>
        /// Looks up the device registered for a camera index through the live service.
        /// </summary>
        internal RCDevice GetLiveEndpoint(int index) {
            string liveID = m_liveSvc.GetDeviceID(index);
            return RCNetDeviceBase.GetRCDevice(liveID);
        }
        // Sample: "http://192.168.1.39/evroza/34808/video/source/mjpeg/0/1268332032000000000/jAjb"
        internal string GetPlaybackTarget(int index, string playID, DateTime startTimeUtc) {
            return string.Format("/evroza/{0}/video/source/mjpeg/{1}/{2}/{3}", FullNetworkAddress, index, startTimeUtc.ToLocalTime().Ticks, playID);
        }
        internal int TriggerCount { get { return m_triggerCount; } }
        internal int VidInputCount { get { return m_vidInputs; } }

        #endregion

        #region Nested Classes

        /// <summary>
        /// One parsed event entry. Input is settable so that AdjustAlarmInput can correct it after
        /// parsing. The classification properties test the lower-cased text on every call.
        /// </summary>
        internal sealed class HHAlarm {

            #region Members

            private RCTimestamp m_timestamp;
            private int m_input;
            private string m_alarmText;
            private int m_alarmID;
            private int m_duration;

            #endregion

            #region Construction
            
            public HHAlarm(RCTimestamp timestamp, int input, string alarmText, int alarmID, int duration) {
                m_timestamp = timestamp;
                m_input = input;
                m_alarmText = alarmText;
                m_alarmID = alarmID;
                m_duration = duration;
            }

            #endregion

            #region Accessors

            public RCTimestamp Timestamp {
                get { return m_timestamp; }
            }

            public int Input {
                get { return m_input; }
                set { m_input = value; }
            }

            public int AlarmID {
                get {
                    return m_alarmID;
                }
            }

            public int AlarmDuration {
                get {
                    return m_duration;
                }
            }

            public string AlarmText {
                get {
                    return m_alarmText;
                }
            }
            
            public bool IsMotionDetection {
                get {
                    return m_alarmText.ToLower().Contains(DS2_VMD_TOKEN) || m_alarmText.ToLower().Contains(NAV_VMD_TOKEN);
                }
            }

            public bool IsTriggerEvent {
                get {
                    // Excludes motion text itself, so it stays false for text that
                    // IsMotionDetection accepts, even on its own.
                    return !IsMotionDetection && (m_alarmText.ToLower().Contains(DS2_ALARM_TOKEN) || m_alarmText.ToLower().Contains(NAV_ALARM_TOKEN));
                }
            }

            public bool IsVideoLoss {
                get {
                    return m_alarmText.ToLower().Contains(DS2_VIDLOSS_TOKEN) || m_alarmText.ToLower().Contains(NAV_VIDLOSS_TOKEN);
                }
            }

            public bool IsVideoRestore {
                get {
                    return m_alarmText.ToLower().Contains(DS2_VIDRESTORE_TOKEN) || m_alarmText.ToLower().Contains(NAV_VIDRESTORE_TOKEN);
                }
            }
            
            /// <summary>
            /// False for entries whose wire input was 0 or less.
            /// </summary>
            public bool IsAssociatedWithInput {
                get {
                    return m_input >= 0;
                }
            }

            public bool IsNoEventsMessage {
                get {
                    return m_alarmText.Contains(NO_EVENTS_TOKEN);
                }
            }

            #endregion
        }
        #endregion
    }
}
