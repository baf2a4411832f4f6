/*
 * Runs a Sytator NVE encoder as a network device. Construction fills in default credentials,
 * registers live, trigger and state services and starts keepalive checks; PTZ is registered only
 * if a subclass calls ConstructPtzService. Each health check is an HTTP parameter query, and the
 * event stream client is rebuilt when the device changes to connected. Records from that stream
 * are parsed into SytatorEventInfo and turned into motion, trigger or video events for input 0,
 * with the video status fetched over HTTP when it changes.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.IO;

using Galvoza.Core;
using Galvoza.Core.Data;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
    /// <summary>
    /// Base for Sytator NVE devices. Reachability is checked with an HTTP parameter query, and
    /// events arrive over a DataClient stream. All events are attributed to live input 0.
    /// </summary>
    internal abstract class SytatorNveDevBase : RCNetDeviceBase
    {
        /// <summary>
        /// Defaults for a missing username or password. The constructor stores them as parameters,
        /// and CreateEventConnection falls back to them again.
        /// </summary>
        private const string DEFAULT_USERNAME = "root";
        private const string DEFAULT_PASSWORD = "pass";
        /// <summary>
        /// Event stream path; {0} is the device's network address, on port 554.
        /// </summary>
        private const string EVENT_TARGET = "/sytator/NVE/TCP/{0}:554/data/source/event/0";

        /// <summary>
        /// Stored from the constructor; the services built there don't receive these counts.
        /// </summary>
        private int m_nVidInputCount;
        private int m_nTriggerCount;
        private int m_nOutputCount;
        private int m_nEncodersPerInput;

        protected SytatorNveLiveService m_liveSvc;
        protected SytatorNveStateService m_stateSvc;
        protected SytatorNveTrigSvc m_trigSvc;
        protected RCPtzService m_ptzSvc;

        /// <summary>
        /// Replaced on each reconnect and disposed in Dispose.
        /// </summary>
        protected DataClient m_eventClient;

        public SytatorNveDevBase(JaldeMex.CCTV.RCDevice device, 
            int videoInputs, int encodersPerInput, int outputs, int triggers)
             : base(device)
        {
            m_liveSvc = new SytatorNveLiveService();
            m_stateSvc = new SytatorNveStateService();
            m_trigSvc = new SytatorNveTrigSvc();

            m_nVidInputCount = videoInputs;
            m_nEncodersPerInput = encodersPerInput;

            m_nTriggerCount = triggers;
            m_nOutputCount = outputs;

            // A missing parameter is written back with its default, so later GetStringParam reads
            // find it.
            string strParam = GetStringParam(RCConstLookup.ParameterNames.Username);
            if (strParam == null)
            {
                strParam = SytatorNveDevBase.DEFAULT_USERNAME;
                SetParam(RCParam.FromStringPair(RCConstLookup.ParameterNames.Username, strParam));
            }

            strParam = GetStringParam(RCConstLookup.ParameterNames.Password);
            if (strParam == null)
            {
                strParam = SytatorNveDevBase.DEFAULT_PASSWORD;
                SetParam(RCParam.FromStringPair(RCConstLookup.ParameterNames.Password, strParam));
            }

            RegisterService(m_liveSvc);
            RegisterService(m_trigSvc);
            RegisterService(m_stateSvc);

            // The event connection isn't opened here; QueryDevice opens it when the Connected
            // state changes to true.
            StartKeepaliveCheck();
        }

        /// <summary>
        /// Raises an RCEvent that carries live input 0's device ID, the friendly name, fixed
        /// location and username strings and no parameters. The two-argument RaiseEvent calls in
        /// QueryDevice go to the base overload instead.
        /// </summary>
        private void RaiseEvent(string strEvType)
        {
            string strDevID = m_liveSvc.GetDeviceID(0);

            RCEvent ev = new RCEvent(strEvType, this.DeviceFriendlyName, 
                "UnknownLocation", 
                "UnknownUsername", 
                strDevID, new RCParam[] { });

            base.RaiseEvent(ev);
        }

        /// <summary>
        /// Handles each data block from the event client; the block must start with an event record
        /// at offset 0. The channel ID and minor type are not consulted, so every event goes to
        /// input 0 or trigger 0.
        /// </summary>
        private void OnDataReceived(object sender, DataEventArgs e)
        {
            SytatorEventInfo eventInfo = new SytatorEventInfo(e.Data, 0);

            string eventType = null;

            switch (eventInfo.EventType)
            {
                case SYTATOR_EVENT.MOTION_DETECTION:
                    if (m_liveSvc.CanRaiseEvent(0, RCConstLookup.DeviceEventNames.MotionDetection) == false)
                    {
                        LOG.INFO(true, "Ignoring motion event form device {0}", this.NetworkAddress);
                        return;
                    }
                    RaiseEvent(RCConstLookup.DeviceEventNames.MotionDetection);
                    break;

                case SYTATOR_EVENT.TRIGGER_INPUT:
                    eventType = RCConstLookup.DeviceEventNames.TriggerAlarm;
                    if (m_trigSvc.CanRaiseEvent(0, eventType) == false)
                    {
                        LOG.INFO(true, "Ignoring trigger eventfrom device {0}", this.NetworkAddress);
                        return;
                    }
                    RaiseEvent(eventType);
                    break;

                // The record only says that the status changed, so the current state is fetched; a
                // failed query counts as video lost.
                case SYTATOR_EVENT.VIDEO_STATUS_CHANGE:
                    bool vidState = QueryVideoStatus();
                    eventType = vidState ? RCConstLookup.DeviceEventNames.VideoRestored :
                        RCConstLookup.DeviceEventNames.VideoLost;
                    if (m_liveSvc.CanRaiseEvent(0, eventType) == false)
                    {
                        LOG.INFO(true, "Ignoring video event for device {0}", 
                            this.NetworkAddress);
                        return;
                    }
                    RaiseEvent(eventType);
                    break;

                // Other major types are dropped without logging.
                default:
                    return;
            }
        }

        /// <summary>
        /// Disposes any existing client first, so each connection transition leaves a single
        /// client. Failures are logged and leave the device marked disconnected, so the next
        /// keepalive check retries.
        /// </summary>
        private void CreateEventConnection()
        {
            // Connect to event channel here
            try
            {
                if (m_eventClient != null)
                {
                    m_eventClient.Dispose();
                }
                m_eventClient = new DataClient();
                m_eventClient.DataReceived += new DataEventHandler(OnDataReceived);

                List<NamedValue> connParams = new List<NamedValue>();

                // Same fallback as in the constructor, for a parameter removed since then.
                string userName = GetStringParam(RCConstLookup.ParameterNames.Username);
                if (userName == null)
                {
                    userName = SytatorNveDevBase.DEFAULT_USERNAME;
                }
                string password = GetStringParam(RCConstLookup.ParameterNames.Password);
                if (password == null)
                {
                    password = SytatorNveDevBase.DEFAULT_PASSWORD;
                }
                connParams.Add(new NamedValue("username", userName));
                connParams.Add(new NamedValue("password", password));

                m_eventClient.Connect(string.Format(EVENT_TARGET,
                    NetworkAddress), connParams.ToArray());
                m_eventClient.Start();
            }
            catch (Exception ex)
            {
                LOG.INFO(true, "Event connection failed for device {0}: {1}", this.NetworkAddress, ex.Message);
                m_stateSvc.SetState(RCConstLookup.StateNames.Connected, false);
            }
        }

        /// <summary>
        /// Reads the first line of the video status page and returns true only when the text after
        /// the first '=' trims to "video": "status=video" gives true, "status=novideo" false. A
        /// failed request, an empty body (a null line) or a line without '=' all give false.
        /// </summary>
        private bool QueryVideoStatus()
        {
            HttpWebResponse response = null;

            try
            {
                string url = string.Format("http://{0}/enc-cgi/view/videostatus.cgi?status=1",
                    this.NetworkAddress);

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                // NetworkCredential answers the server's authentication challenge instead of
                // sending a header up front.
                request.Credentials = new NetworkCredential(this.Username, this.Password);
                response = request.GetResponse() as HttpWebResponse;
            }
            catch
            {
                if (response != null)
                {
                    response.Close();
                }
                return false;
            }

            try
            {
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string line = sr.ReadLine();

                string[] parts = line.Split(new char[] { '=' });

                if (parts[1].Trim().Equals("video"))
                {
                    return true;
                }
            }
            catch
            {
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Health check behind IsDeviceAlive and DoDeviceReconnect. Any exception from the request,
        /// including the WebException for an error status, means the device is unreachable; the
        /// body of a successful response isn't read. It returns true whenever the request succeeds,
        /// even if the event connection then fails.
        /// </summary>
        private bool QueryDevice()
        {
            HttpWebResponse response = null;

            try
            {
                string deviceUrl = string.Format("http://{0}/enc-cgi/admin/param.cgi?action=list&Brand.Brand",
                    this.NetworkAddress);

                HttpWebRequest request = WebRequest.Create(deviceUrl) as HttpWebRequest;
                request.Credentials = new NetworkCredential(this.Username, this.Password);
                response = request.GetResponse() as HttpWebResponse;
            }
            catch
            {
                // CommsLost is raised only on the change from connected.
                if (m_stateSvc.GetState(RCConstLookup.StateNames.Connected))
                {
                    m_stateSvc.SetState(RCConstLookup.StateNames.Connected, false);

                    RaiseEvent(DeviceID, RCConstLookup.DeviceEventNames.CommsLost);
                }
                if (response != null)
                {
                    response.Close();
                }
                return false;
            }

            if (response != null)
            {
                response.Close();
            }
            // State is set before the event connection is recreated, and CommsRestored is raised
            // only after that, and only if the event connection succeeded.
            if (m_stateSvc.GetState(RCConstLookup.StateNames.Connected) == false)
            {
               
                m_stateSvc.SetState(RCConstLookup.StateNames.Connected, true);
                CreateEventConnection();
                if (m_stateSvc.GetState(RCConstLookup.StateNames.Connected))
                {
                    RaiseEvent(DeviceID, RCConstLookup.DeviceEventNames.CommsRestored);
                }
            }
            return (true);
        }

        /// <summary>
        /// Subclasses call this to add PTZ; "Direct" IP control comes first in the protocol list,
        /// ahead of the serial protocols.
        /// </summary>
        protected void ConstructPtzService(int inputs, int encodersPerInput)
        {
            m_ptzSvc = new RCPtzService(inputs, encodersPerInput);

            RegisterService(m_ptzSvc);

            m_ptzSvc.Init(
                    this, 
                    "/sytator/NVE/{0}/serial/sink/{1}", 
                    new RCDevPtzProtocol[]{
                        new RCDevPtzProtocol("Direct", "IP","direct"),
                        new RCDevPtzProtocol("All-View Serial", "Serial","allviewv1"),
                        new RCDevPtzProtocol("All-View V3 Serial", "Serial","overview"),
                        new RCDevPtzProtocol("BBV Serial", "Serial","bbv"),
                        new RCDevPtzProtocol("C-Dome Serial", "Serial","cdomev1"),
                        new RCDevPtzProtocol("Privaza-PT Serial", "Serial","ganzptv32"),
                        new RCDevPtzProtocol("Pelco D Serial", "Serial","pelcod"),
                        new RCDevPtzProtocol("Pelco P Serial", "Serial","pelcop"),
                        new RCDevPtzProtocol("Sensormatic Serial", "Serial","sensormatic"),
                        new RCDevPtzProtocol("Vicon Serial", "Serial","vicon")
                    });
        }

        /// <summary>
        /// Keepalive checks stop before the client is disposed, since a check that sees a reconnect
        /// would build a new client. The client is set to null so a second Dispose skips it, and
        /// the base is disposed even if either step throws.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    try
                    {
                        StopKeepaliveCheck();
                    }
                    finally
                    {
                        if (m_eventClient != null)
                        {
                            m_eventClient.Dispose();
                            m_eventClient = null;
                        }
                    }
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        protected internal override bool DoDeviceReconnect()
        {
            return QueryDevice();
        }

        protected internal override bool IsDeviceAlive
        {
            get
            {
                return QueryDevice();
            }
        }

        /// <summary>
        /// Returns the count given to the constructor, which doesn't change afterwards.
        /// </summary>
        public int VideoInputCount
        {
            get
            {
                return m_nVidInputCount;
            }
        }
        
        public int TriggerCount
        {
            get
            {
                return m_nTriggerCount;
            }
        }

        public int OutputCount
        {
            get
            {
                return m_nOutputCount;
            }
        }
    }
}
