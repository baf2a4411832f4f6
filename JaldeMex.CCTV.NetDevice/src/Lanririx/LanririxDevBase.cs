/*
 * Runs a Lanririx camera device. Construction registers live, state, trigger, single-output and
 * PTZ services, hooks the SDK motion and alarm events and starts keepalive checks. Each health
 * check pings the device, opens the SDK event connection on the first reachable ping, and flips
 * the Connected state with a CommsLost or CommsRestored event. Incoming SDK events are matched by
 * source path to a live input or trigger and raised again under that endpoint's device ID.
 * SetOutput drives the device output over HTTP under the device lock and records the result in the
 * output service.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;

using Galvoza.Shared;
using Galvoza.Shared.Events;
using Galvoza.Core;
using Galvoza.Core.Events;
using Galvoza.Core.Data;

using JaldeMex.CCTV.NetDevice;


namespace JaldeMex.CCTV.NetDevice.Lanririx
{
    /// <summary>
    /// Base for Lanririx devices. It registers the live, state, trigger, output and PTZ
    /// services, forwards SDK motion and alarm events, and tracks reachability by ping. Subclasses
    /// supply the per-input live target, name and description.
    /// </summary>
    internal abstract class LanririxDevBase : RCNetDeviceBase
    {
        public const string DevSubType = "PelviVel.Devices.SubType.Camera";

        /// <summary>
        /// Passed to the PTZ service as the encoder count for each video input.
        /// </summary>
        protected const int EncodersPerInput = 1;

        private LanririxLiveService m_liveSvc;
        private LanririxTrigSvc m_trigSvc;
        private LanririxStateService m_stateSvc;
        private LanririxOutSvc m_outSvc;

        /// <summary>
        /// Event source for both SDK handlers; DoInitialize opens the connection to it.
        /// </summary>
        private EventManager m_sdkEventMgr;

        private Ping m_ping;
        /// <summary>
        /// Set as soon as BeginConnect is issued and cleared by OnConnectComplete on failure; while
        /// it is false, every successful ping tries the connection again.
        /// </summary>
        private bool m_intialized;

        private RCPtzService m_ptzSvc;

        /// <summary>
        /// Subclasses supply these, and LanririxLiveService calls them back for each input index.
        /// </summary>
        internal abstract string GetLiveTarget(int index);
        internal abstract string GetDeviceName(int index);
        internal abstract string GetDeviceDesc(int index);
        
        protected LanririxDevBase(RCDevice device, int videoInputs)
            : base(device)
        {
            m_liveSvc = new LanririxLiveService(videoInputs);
            m_stateSvc = new LanririxStateService();
            m_trigSvc = new LanririxTrigSvc(videoInputs);
            // The device has a single output.
            m_outSvc = new LanririxOutSvc(1);

            RegisterService(m_liveSvc);
            RegisterService(m_stateSvc);
            RegisterService(m_trigSvc);
            RegisterService(m_outSvc);

            ConstructPtzService(videoInputs, EncodersPerInput);

            m_sdkEventMgr = EventManager.GetInstance();

            // Event handling
            m_sdkEventMgr.VideoMotionEvent += new global::Galvoza.Shared.Events.EventListenerDelegate(OnMotionTriggerEvent);
            m_sdkEventMgr.AlarmEvent += new global::Galvoza.Shared.Events.EventListenerDelegate(OnTriggerEvent);

            RCParam webPageParam = new RCParam(RCConstLookup.ParameterNames.ConfigUrl, 
                string.Format("http://{0}/", NetworkAddress));

            SetParam(webPageParam);

            m_ping = new Ping();

            StartKeepaliveCheck();
        }

        /// <summary>
        /// Builds the connect parameters from whichever of the username and password parameters
        /// exist, and passes null instead of an empty array when neither is set. The connect is
        /// asynchronous, so m_intialized goes true once the request is issued, before the outcome
        /// is known.
        /// </summary>
        private void DoInitialize()
        {
            List<NamedValue> param = new List<NamedValue>();

            RCParam username = GetParam("PelviVel.Devices.Param.Username.String");
            if (username != null)
            {
                param.Add(new NamedValue("username", username.AsString));
            }

            RCParam password = GetParam("PelviVel.Devices.Param.Password.String");
            if (password != null)
            {
                param.Add(new NamedValue("password", password.AsString));
            }

            try
            {
                m_sdkEventMgr.BeginConnect(EventMgrTarget, param.Count > 0?param.ToArray(): null, 
                    new AsyncCallback(OnConnectComplete), null);

                m_intialized = true;
            }
            catch(Exception ex)
            {
                // A synchronous failure leaves m_intialized false, so the next successful
                // QueryDevice tries again.
                LOG.ERROR(true, "Device {0} missing from the Network: {1}.", NetworkAddress, ex.Message);
            }
        }

        /// <summary>
        /// Health check behind both IsDeviceAlive and DoDeviceReconnect. It returns false only when
        /// both pings fail. Events are raised only when the Connected state changes, so repeated
        /// failures or repeated successes raise nothing more.
        /// </summary>
        private bool QueryDevice()
        {
            PingReply reply = m_ping.Send(this.NetworkAddress);

            if(reply.Status != IPStatus.Success)
            {
                // Possible spurious lost connection
                reply = m_ping.Send(this.NetworkAddress);
            }

            if (reply.Status != IPStatus.Success)
            {
                if (m_stateSvc.GetState(RCConstLookup.StateNames.Connected))
                {
                    m_stateSvc.SetState(RCConstLookup.StateNames.Connected, false);

                    RaiseEvent(DeviceID, RCConstLookup.DeviceEventNames.CommsLost);
                }
                return false;
            }

            // The SDK event connection is attempted only after the device has answered a ping.
            if(m_intialized == false)
            {
                DoInitialize();
            }

            if (m_stateSvc.GetState(RCConstLookup.StateNames.Connected) == false)
            {
                m_stateSvc.SetState(RCConstLookup.StateNames.Connected, true);

                RaiseEvent(DeviceID, RCConstLookup.DeviceEventNames.CommsRestored);
            }
            return(true);
        }

        /// <summary>
        /// Handlers are removed with new delegate instances, which works because delegate removal
        /// matches on target and method. The ping is disposed after the base, even if unsubscribing
        /// throws.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    m_sdkEventMgr.VideoMotionEvent -= new global::Galvoza.Shared.Events.EventListenerDelegate(OnMotionTriggerEvent);
                    m_sdkEventMgr.AlarmEvent -= new global::Galvoza.Shared.Events.EventListenerDelegate(OnTriggerEvent);
                }
            }
            finally
            {
                base.Dispose(isDisposing);

                if (isDisposing && m_ping != null)
                {
                    m_ping.Dispose();
                }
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

        private void OnMotionTriggerEvent(object sender, EventListenerArgs args)
        {
            // Any event name other than "devmotionstopped" counts as motion start.
            string eventType = RCConstLookup.DeviceEventNames.MotionDetection;
            if (args.Name == "devmotionstopped")
            {
                eventType = RCConstLookup.DeviceEventNames.MotionStopped;
            }

            for (int i = 0; i < this.m_liveSvc.Count; ++i)
            {
                // The first input whose motion path equals the event source takes the event; e.g.
                // input 0 matches "/lanririx/<addr>/video/source/0". A source that matches no
                // input is dropped.
                if (m_liveSvc.MotionTarget(i) == args.Source)
                {
                    if (m_liveSvc.CanRaiseEvent(i, eventType) == false)
                    {
                        // A filtered event ends the search without raising anything.
                        break;
                    }

                    string devID = m_liveSvc.GetDeviceID(i);
                    RaiseEvent(devID, eventType);
                    return;
                }
            }
        }

        private void OnTriggerEvent(object sender, EventListenerArgs args)
        {
            string eventType = RCConstLookup.DeviceEventNames.TriggerAlarm;

            // Only the alarm-on name is forwarded; every other name is ignored.
            if (args.Name != "devalarmtrue")
            {
                return;
            }

            for (int i = 0; i < this.m_trigSvc.Count; ++i)
            {
                // The first trigger whose alarm path equals the source takes the event, and a
                // filtered event raises nothing.
                if (m_trigSvc.GetAlarmTarget(i) == args.Source)
                {
                    if (m_trigSvc.CanRaiseEvent(i, eventType) == false)
                    {
                        break;
                    }

                    string devID = m_trigSvc.GetDeviceID(i);
                    RaiseEvent(devID, eventType);
                    return;
                }
            }
        }

        private string EventMgrTarget
        {
            get
            {
                // For example, "/lanririx/<FullNetworkAddress>".
                return string.Format("/lanririx/{0}", this.FullNetworkAddress);
            }
        }

        /// <summary>
        /// Failures here are logged and m_intialized is cleared, so QueryDevice makes another
        /// connect attempt on the next successful ping.
        /// </summary>
        private void OnConnectComplete(IAsyncResult asyncResult)
        {
            try
            {
                m_sdkEventMgr.EndConnect(asyncResult);
            }
            catch (Exception ex)
            {
                LOG.WARN(true, "Unable to listen for events for {0}:\n{1}", 
                    this.FullName, ex.ToString());

                m_intialized = false;
            }
        }

        /// <summary>
        /// Creates and registers the PTZ service, then gives it the serial sink path template and
        /// the list of protocols that can be chosen.
        /// </summary>
        protected void ConstructPtzService(int inputs, int encodersPerInput)
        {
            m_ptzSvc = new RCPtzService(inputs, encodersPerInput);

            RegisterService(m_ptzSvc);

            m_ptzSvc.Init(this, "/lanririx/{0}/serial/sink/{1}", new RCDevPtzProtocol[]
            {
                new RCDevPtzProtocol("All-View Serial", "Serial", "allviewv1"),
                new RCDevPtzProtocol("All-View V3 Serial", "Serial", "overview"),
                new RCDevPtzProtocol("BBV Serial", "Serial", "bbv"),
                new RCDevPtzProtocol("C-Dome Serial", "Serial", "cdomev1"),
                new RCDevPtzProtocol("Privaza-PT Serial", "Serial", "ganzptv32"),
                new RCDevPtzProtocol("Pelco D Serial", "Serial", "pelcod"),
                new RCDevPtzProtocol("Pelco P Serial", "Serial", "pelcop"),
                new RCDevPtzProtocol("Sensormatic Serial", "Serial", "sensormatic"),
                new RCDevPtzProtocol("Vicon Serial", "Serial", "vicon"),
            });                       
        }

        /// <summary>
        /// Runs under SyncRoot. Sends two authenticated HTTP requests and records the new state in
        /// the output service only when both return. Any exception, including the WebException for
        /// an error status, is swallowed and leaves the recorded state as it was.
        /// </summary>
        public void SetOutput(int output, bool fState)
        {
            using (SyncRoot.Enter())
            {
                try
                {
                    uint newMask = m_outSvc.StateMask;

                    if (fState)
                    {
                        // E.g. mask 1 with output 1 switched on gives 3.
                        newMask |= 1U << output;
                    }
                    else
                    {
                        newMask &= ~(1U << output);
                    }

                    HttpWebRequest request;

                    request = WebRequest.Create("http://" + NetworkAddress + "/vb.htm?setgiooutenable=0") as HttpWebRequest;

                    // Basic authorization header built by hand from the ASCII bytes of
                    // "username:password", so the credentials go with the request without waiting
                    // for a challenge.
                    string credentials = string.Format("{0}:{1}", Username, Password);
                    string encoded = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(credentials));
                    request.Headers.Add("Authorization", "basic " + encoded);

                    // Closing each response releases the connection; its body isn't read.
                    request.GetResponse().Close();

                    // Output type 0 when switching on, 1 when switching off.
                    request = WebRequest.Create("http://" + NetworkAddress + "/vb.htm?setgioouttype=" + (fState ? 0 : 1)) as HttpWebRequest;
                    request.Headers.Add("Authorization", "basic " + encoded);

                    request.GetResponse().Close();

                    m_outSvc.SetState(output, fState);
                }
                catch
                {
                }
            }
        }
    }
}
