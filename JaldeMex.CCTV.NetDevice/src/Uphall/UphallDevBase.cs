/*
 * Drives one networked camera-style device over HTTP. It tracks the device's digital inputs,
 * digital outputs, motion and video-signal state in four registered services and turns changes
 * into events. After a one-second delay, Initialize probes the model name to choose between two
 * URL and value schemes. It then tries to open a two-connection event tunnel that pushes
 * XML-framed state messages, which ConsumeMessage reassembles and ProcessMessage maps to service
 * state and events. A periodic keepalive check reports liveness and reconnects when needed. If the
 * tunnel is refused with a 404, inputs and outputs are instead polled over plain HTTP on every
 * liveness check. Tunnel setup, output setting and the initial timer run under m_lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice.Uphall
{
    #region Documentation

    /// <summary>
    /// Implements a Uphall device.
    /// </summary>

    #endregion Documentation
    internal abstract class UphallDevBase : RCNetDeviceBase
    {
        #region Constructor(s) / Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="UphallDevBase"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="videoInputs">The video inputs.</param>
        /// <param name="encodersPerInput">The encoders per input.</param>
        /// <param name="outputs">The outputs.</param>
        /// <param name="triggers">The triggers.</param>
        protected UphallDevBase(RCDevice device, int videoInputs, int encodersPerInput, int outputs, int triggers)
            :
            base(device)
        {
            // The counts passed in size each service, and the query loops below walk those counts:
            // QueryInputs walks the trigger service and QueryOutputs walks the output service.
            this.m_liveSvc = new UphallLiveService(videoInputs, encodersPerInput);
            this.m_outSvc = new UphallOutService(outputs);
            this.m_trigSvc = new UphallTrigService(triggers);
            this.m_stateSvc = new UphallStateService();

            // All four services are registered with the base device before the scheduler is
            // created, so they exist before Initialize can raise events against them.
            this.RegisterService(this.m_liveSvc);
            this.RegisterService(this.m_trigSvc);
            this.RegisterService(this.m_outSvc);
            this.RegisterService(this.m_stateSvc);

            // m_node is the single endpoint shared by every HTTP session and by the raw TCP event
            // channel.
            this.m_node = new NetNode(this.FullNetworkAddress);

            // An address given without a port ends up as 0, so standard HTTP port 80 is used in
            // that case.
            if (this.m_node.Port == 0)
            {
                this.m_node.Port = 80;
            }

            // The first contact with the device is deferred to OnInitialTimer one second after
            // construction, so the constructor itself does no network I/O.
            this.m_poller = new Scheduler.RCScheduler(1000);
            this.m_schedArgs = this.m_poller.Schedule(TimeSpan.FromSeconds(1), this.OnInitialTimer, null);
        }
        #endregion Constructor(s) / Destructor

        #region Public Methods

        /// <summary>
        /// Outputs are numbered from 0 by the caller. For output 0 set on, old firmware gets
        /// "/cgi-bin/setdo.cgi?do1=H" and newer firmware gets "/cgi-bin/dido/setdo.cgi?do0=1".
        /// Every exception, including a failed request, is swallowed, so the caller cannot tell
        /// whether the change took effect.
        /// </summary>
        public void SetOutput(int output, bool state)
        {
            // The lock serialises this request with tunnel setup and initialisation, which also
            // touch m_oldFirmware and m_hostFields.
            using (m_lock.Enter())
            {
                try
                {
                    // The session is built with the same credentials as the other requests; only
                    // the old-firmware path also sends the explicit Host header list.
                    HttpClientSession session = new HttpClientSession(this.m_node, this.OnHttpEvent, false, this.Username, this.Password);

                    StringBuilder sb = new StringBuilder("/cgi-bin");

                    // m_oldFirmware is set by FindModel during Initialize, so before
                    // initialisation this always takes the newer-firmware branch.
                    if (this.m_oldFirmware)
                    {
                        sb.Append("/setdo.cgi?do");
                        sb.Append(output + 1);
                        sb.Append("=");
                        sb.Append(state ? "H" : "L");

                        session.SendRequest(sb.ToString(), this.m_hostFields);
                    }
                    else
                    {
                        // Newer firmware numbers outputs from 0 and uses 1/0 rather than H/L.
                        sb.Append("/dido/setdo.cgi?do");
                        sb.Append(output);
                        sb.Append("=");
                        sb.Append(state ? "1" : "0");

                        session.SendRequest(sb.ToString());
                    }

                    // Re-reads the outputs right after the set so the output service's cached
                    // state, and any OutputUpdated event, reflect what the device reports rather
                    // than what was requested.
                    this.QueryOutputs();
                }
                catch
                {

                }
            }
        }

        #endregion Public Methods


        #region Private Methods

        /// <summary>
        /// Resets m_oldFirmware first, so a model that stops matching on a later probe falls back
        /// to the newer-firmware scheme. Exceptions from the request are not caught here and
        /// propagate to Initialize.
        /// </summary>
        private void FindModel()
        {
            this.m_oldFirmware = false;

            using (HttpClientSession session = new HttpClientSession(this.m_node, this.OnHttpEvent, false, this.Username, this.Password))
            {
                // The response is only parsed when it is text/plain with a non-empty body;
                // otherwise model stays empty and the firmware is treated as new.
                WebMsgResponse resp = session.GetResponse("/cgi-bin/admin/getparam.cgi?system_modelname", new List<WebHeaderField>() { new WebHeaderField(FieldType.FT_HOST, base.NetworkAddress) });

                string model = String.Empty;
                if ((resp != null) && (resp.WebResponse.ContentType == "text/plain") && (resp.WebResponse.ContentSize > 0))
                {
                    model = ASCIIEncoding.ASCII.GetString(resp.WebResponse.Content.ToArray());

                    // The body is a key=value line. A body such as "name='ABC'" splits into "name"
                    // and "'ABC'", and trimming spaces and single quotes leaves ABC. A body with
                    // no '=' keeps the whole text as the model.
                    string[] splits = model.Split(new char[] { '=' });
                    if (splits.Length >= 2)
                    {
                        model = splits[1].Trim(new char[] { ' ', '\'' });
                    }
                }

                // Only these two model-name prefixes select the old-firmware URL and value scheme;
                // every other model, including an empty one, uses the newer scheme.
                if (model.StartsWith("ZN-PT304") || model.StartsWith("ZN-YH305"))
                {
                    this.m_oldFirmware = true;
                }
            }
        }

        /// <summary>
        /// Builds the event tunnel from two connections that share one session cookie. The raw TCP
        /// connection sends the POST header and then receives the device's pushed messages in
        /// OnSendEvent. The HttpClientSession posts data toward the device, namely the subscription
        /// and the keepalives. A failure on the TCP side is logged and rethrown to Initialize.
        /// </summary>
        private void OpenEventTunnel()
        {
            using (this.m_lock.Enter())
            {

                // A GUID in "N" format is 32 hex digits; the first 22 become the cookie that ties
                // the two tunnel connections together.
                this.m_sessCookie = Guid.NewGuid().ToString("N").Substring(0, 22);


                // Both header lists embed m_sessCookie, so they must be regenerated after the new
                // cookie is made, or the two connections would carry a stale cookie.
                this.GenerateRecvFields();
                this.GenerateSendFields();


                uint tcpProtOptions = 0x1; //enable HTTP
                tcpProtOptions |= 0x10000; //disable follow redirection

                // The POST targets channel 0 on the tunnel CGI and, with the options above, is
                // serialised by hand and written to the raw TCP connection rather than sent
                // through an HTTP session.
                WebMessage channelMsg = new WebMessage((uint)MethodType.MT_POST, 0, this.m_node.ToString(), "/cgi-bin/admin/ctrlevent.cgi?channel=0", WebMsgUrlType.HTTP.ToString(), tcpProtOptions);
                channelMsg.AddHeaderField((uint)FieldType.FT_HOST, this.m_node.ToString());
                channelMsg.AddHeaderField((uint)FieldType.FT_USER_AGENT, "CS HTTP Client (" + AssemblyVersion.Version + ")");
                if (this.m_sendFields != null)
                {
                    foreach (WebHeaderField whf in this.m_sendFields)
                    {
                        channelMsg.AddHeaderField(whf.Index, whf.Value);
                    }
                }
                // Basic authorisation is added only when both username and password are non-null;
                // otherwise the request goes out unauthenticated.
                if ((this.Username != null) && (this.Password != null))
                {
                    string authString = WebMessage.GenerateAuthorisation(WebAuthentication.AUTH_BASIC, channelMsg.MethodName, null, "/cgi-bin/admin/ctrlevent.cgi?channel=0", null, null, this.Username, this.Password);
                    channelMsg.AddHeaderField((uint)FieldType.FT_AUTHORIZATION, authString);
                }

                try
                {
                    // Any previous send channel is closed and cleared first, so a reconnect never
                    // leaves two listeners feeding OnSendEvent.
                    if (this.m_eventChannelSend != null)
                    {
                        try
                        {
                            this.m_eventChannelSend.Close();
                        }
                        finally
                        {
                            this.m_eventChannelSend = null;
                        }
                    }
                    // create the send event channel
                    this.m_eventChannelSend = new TcpConn(String.Format("Uphall Event Listener {0}", this.m_node.ToString()), this.m_node);
                    // TCP keepalive is turned off because liveness of the tunnel is checked by
                    // QueryKeepAlive posting data on the other connection.
                    this.m_eventChannelSend.TcpKeepalive = false;

                    // When the TCP connection drops, the handler clears both the open and
                    // initialised flags, so the next QueryKeepAlive falls through to polling and
                    // re-runs Initialize.
                    this.m_eventChannelSend.ConnectionLost += new EventHandler(this.OnEventChannelSendConnectionLost);

                    // This is set before the request is sent, so a reply in OnSendEvent can still
                    // clear it afterwards.
                    this.m_eventChannelOpen = true;

                    byte[] packet = channelMsg.Serialise(false);
                    this.m_eventChannelSend.Send(packet, 0, packet.Length);
                    // Receiving starts only after the header is sent; the device's first reply on
                    // this connection is the tunnel accept or refusal handled in OnSendEvent.
                    this.m_eventChannelSend.StartReceive(this.OnSendEvent);
                }
                catch (Exception ex)
                {
                    // The exception is rethrown after logging so Initialize's inner catch can mark
                    // the tunnel closed; the receive-side connection below is not set up in that
                    // case.
                    LOG.ERROR(true, "Uphall failed to initiate Event Channel: {0}", ex.ToString());

                    throw;
                }

                // The old posting session is disposed and cleared before a new one replaces it,
                // mirroring the send-channel reset above.
                if (this.m_eventChannelRecv != null)
                {
                    try
                    {
                        this.m_eventChannelRecv.Dispose();
                    }
                    finally
                    {
                        this.m_eventChannelRecv = null;
                    }
                }

                // This session is created in the mode that differs from the one-shot request
                // sessions elsewhere, and it keeps the body open; later PostData calls in
                // OnSendEvent and QueryKeepAlive write into it.
                this.m_eventChannelRecv = new HttpClientSession(this.m_node, this.OnRecvEvent, true, this.Username, this.Password);
                this.m_eventChannelRecv.PostRequest("/cgi-bin/admin/ctrlevent.cgi", this.m_recvFields, System.Text.Encoding.ASCII.GetBytes("channel=0"), 32767); //Only upto 32767 on Uphall
            }
        }

        /// <summary>
        /// Raised by the send channel; clearing m_initialized as well as m_eventChannelOpen makes
        /// the next keepalive re-probe the model and try to reopen the tunnel.
        /// </summary>
        private void OnEventChannelSendConnectionLost(object sender, EventArgs e)
        {
            this.m_eventChannelOpen = false;
            this.m_initialized = false;
        }

        /// <summary>
        /// Runs once from the scheduler. It starts the periodic liveness check at 30 seconds and
        /// then performs the first initialisation, both under the lock.
        /// </summary>
        private void OnInitialTimer(JaldeMex.CCTV.Scheduler.RCScheduleArgs args)
        {
            using (this.m_lock.Enter())
            {
                //Setup the Keepalive every 30 seconds
                this.StartKeepaliveCheck(KEEPALIVE_POLL_TIME_MS);

                this.Initialize();
            }
        }

        // Retrieve the current state of the digital inputs
        private void QueryInputs()
        {
            using (HttpClientSession session = new HttpClientSession(this.m_node, this.OnHttpEvent, false, this.Username, this.Password))
            {
                WebMsgResponse response;

                // Old firmware uses an unprefixed CGI path and needs the explicit Host header
                // built in Initialize; newer firmware uses the dido path.
                if (this.m_oldFirmware)
                {
                    response = session.GetResponse("/cgi-bin/getdi.cgi", this.m_hostFields);
                }
                else
                {
                    //query Digital Input Output
                    response = session.GetResponse("/cgi-bin/dido/getdi.cgi");
                }

                // Responses that are missing, not text/plain or text/html, or empty are ignored
                // without error.
                if ((response != null) && (response.WebResponse != null))
                {
                    if ((response.WebResponse.ContentType == "text/plain") || (response.WebResponse.ContentType == "text/html"))
                    {
                        if (response.WebResponse.Content != null)
                        {
                            string state = Encoding.ASCII.GetString(response.WebResponse.Content.ToArray());
                            if (!String.IsNullOrEmpty(state))
                            {
                                // Inputs are matched as substrings of the body, for example
                                // "di0=1" on newer firmware or "di1=H" on old firmware for input
                                // 0.
                                for (int i = 0; i < this.m_trigSvc.Count; i++)
                                {
                                    string check = String.Format("di{0}={1}", this.m_oldFirmware ? i + 1 : i, this.m_oldFirmware ? "H" : "1");

                                    // No per-input state is kept on this path, so every poll that
                                    // sees an input active raises TriggerAlarm again, subject to
                                    // the trigger service's CanRaiseEvent. An inactive input
                                    // raises nothing.
                                    if (state.Contains(check))
                                    {
                                        if (!String.IsNullOrEmpty("PelviVel.Devices.Event.TriggerAlarm") && this.m_trigSvc.CanRaiseEvent(i, "PelviVel.Devices.Event.TriggerAlarm"))
                                        {
                                            string devID = this.m_trigSvc.GetDeviceID(i);
                                            this.RaiseEvent(devID, "PelviVel.Devices.Event.TriggerAlarm");
                                        }
                                    }
                                }
                            }

                        }

                    }
                }
            }
        }

        // Retrieve the current state of the digital outputs
        private void QueryOutputs()
        {
            using (HttpClientSession session = new HttpClientSession(this.m_node, this.OnHttpEvent, false, this.Username, this.Password))
            {
                WebMsgResponse response;

                if (this.m_oldFirmware)
                {
                    response = session.GetResponse("/cgi-bin/getdo.cgi", this.m_hostFields);
                }
                else
                {
                    response = session.GetResponse("/cgi-bin/dido/getdo.cgi");
                }

                if ((response != null) && (response.WebResponse != null))
                {
                    if ((response.WebResponse.ContentType == "text/plain") || (response.WebResponse.ContentType == "text/html"))
                    {
                        if (response.WebResponse.Content != null)
                        {
                            string state = Encoding.ASCII.GetString(response.WebResponse.Content.ToArray());
                            if (!String.IsNullOrEmpty(state))
                            {
                                // Each output's value is the single character after its last
                                // "doN=" in the body. On newer firmware "do0=1" reads as on for
                                // output 0; on old firmware the same output is read from "do1=".
                                for (int i = 0; i < this.m_outSvc.Count; i++)
                                {
                                    string check = String.Format("do{0}=", this.m_oldFirmware ? i + 1 : i);
                                    if (state.Contains(check))
                                    {
                                        // Substring of length 1 throws if the key is the last
                                        // thing in the body; IsDeviceAlive and SetOutput both
                                        // swallow that exception.
                                        string value = state.Substring(state.LastIndexOf(check) + check.Length, 1);
                                        if (value == (this.m_oldFirmware ? "L" : "0"))
                                        {
                                            // OutputUpdated is raised only on a change from the
                                            // cached state; the cache is then written either way.
                                            // A character other than the two known values leaves
                                            // the state untouched.
                                            if (this.m_outSvc.GetState(i)) //Ignore if already that state
                                            {
                                                this.RaiseEvent(this.m_outSvc.GetDeviceID(i), "PelviVel.Devices.Event.OutputUpdated");
                                            }

                                            this.m_outSvc.SetState(i, false);

                                        }
                                        else if (value == (this.m_oldFirmware ? "H" : "1"))
                                        {
                                            if (!this.m_outSvc.GetState(i)) //Ignore if already that state
                                            {
                                                this.RaiseEvent(this.m_outSvc.GetDeviceID(i), "PelviVel.Devices.Event.OutputUpdated");
                                            }

                                            this.m_outSvc.SetState(i, true);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        // Retrieve any pending events from the device
        private void QueryEvents()
        {
            //Do nothing as all Alarm events are sent via an open tunnel 
        }

        /// <summary>
        /// Returns whether the device is reachable and keeps the Connected state in step, raising
        /// CommsLost or CommsRestored only on a change. With the tunnel open, the test is whether a
        /// keepalive can be posted on it. Otherwise, or once that post fails, the device is polled
        /// over HTTP and re-initialised if needed.
        /// </summary>
        private bool QueryKeepAlive()
        {
            if (this.m_eventChannelOpen)
            {
                try
                {
                    // A tunnel counts as usable only if both connections exist and the TCP side is
                    // still connected and not closed; anything else is funnelled into the catch
                    // below.
                    if ((this.m_eventChannelSend == null) || (this.m_eventChannelRecv == null) || (this.m_eventChannelSend.IsClosed || !this.m_eventChannelSend.IsConnected))
                    {
                        throw new Exception("event channels are not open!");
                    }

                    // Posts a fixed keepalive payload on the posting connection. Any exception
                    // here clears the open and initialised flags, so the polling branch below runs
                    // in the same call.
                    this.m_eventChannelRecv.PostData(System.Text.Encoding.ASCII.GetBytes("/x08b3B0aW9uPjxrZWVwYWxpdmUvPjwvb3B0aW9uPg==")); //convert this base64 encoded string to ASCII
                }
                catch
                {
                    this.m_eventChannelOpen = false;
                    this.m_initialized = false;
                }
            }

            // Reached when the tunnel was never opened, was refused, or was just found dead above;
            // the model-name request serves as a plain reachability probe.
            if (!this.m_eventChannelOpen)
            {
                try
                {
                    using (HttpClientSession session = new HttpClientSession(this.m_node, this.OnHttpEvent, false, this.Username, this.Password))
                    {
                        // Initialize may reopen the tunnel and sets Connected true itself; the
                        // probe below still runs and decides the return value.
                        if (!this.m_initialized) // This is a reconnection attempt in general case so should not be needed
                        {
                            this.Initialize();
                        }

                        WebMsgResponse resp;
                        // The probe uses the same model-name key as FindModel on old firmware and
                        // a differently named key on newer firmware; only whether a response
                        // arrives matters here.
                        if (this.m_oldFirmware)
                        {
                            resp = session.GetResponse("/cgi-bin/admin/getparam.cgi?system_modelname", new List<WebHeaderField>() { new WebHeaderField(FieldType.FT_HOST, base.NetworkAddress) });
                        }
                        else
                        {
                            resp = session.GetResponse("/cgi-bin/admin/getparam.cgi?system_info_modelname");
                        }

                        // A null response means unreachable. Connected is cleared and CommsLost
                        // raised only if the device was marked connected, so repeated failures
                        // raise one event.
                        if (resp == null)
                        {
                            if (this.m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
                            {
                                this.m_stateSvc.SetState("PelviVel.Devices.States.Connected", false);
                                this.RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsLost");
                            }

                            return false;
                        }
                        else if (resp != null)
                        {
                            // Any non-null response counts as alive, whatever its status or
                            // content.
                            if (!this.m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
                            {
                                this.m_stateSvc.SetState("PelviVel.Devices.States.Connected", true);
                                this.RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsRestored");
                            }

                            return true;
                        }
                    }
                }
                catch
                {
                    // A thrown error during re-initialisation or the probe is treated like no
                    // response.
                    if (this.m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
                    {
                        this.m_stateSvc.SetState("PelviVel.Devices.States.Connected", false);
                        this.RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsLost");
                    }

                    return false;
                }
            }

            // Reached only when the tunnel keepalive post succeeded, so the device is marked
            // connected if it was not already.
            if (!this.m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
            {
                this.m_stateSvc.SetState("PelviVel.Devices.States.Connected", true);
                this.RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsRestored");
            }

            return true;
        }

        /// <summary>
        /// Passed as the event callback to every one-shot HTTP session; events from those sessions
        /// are not acted on.
        /// </summary>
        private void OnHttpEvent(MessageTransport trans, TransportEvent evt, WebMessage msg)
        {
        }
        #endregion Private Methods

        #region Event Handlers
        /// <summary>
        /// Handles every chunk received on the raw TCP tunnel connection. The first reply decides
        /// the tunnel's fate. After that, chunks are device messages passed to ConsumeMessage for
        /// reassembly.
        /// </summary>
        private void OnSendEvent(byte[] data, int length, DateTime timestamp)
        {
            if ((data != null) && (length != 0))
            {
                string recv = System.Text.Encoding.ASCII.GetString(data, 0, length);
                if (!String.IsNullOrEmpty(recv))
                {
                    // The accept line carries a result; "=1" means accepted. The base64
                    // subscription is then posted on the other connection so the device starts
                    // pushing di, do, motion and video-signal messages.
                    if (recv.Contains("http tunnel accept"))
                    {
                        if (recv.Contains("=1"))
                        {
                            this.m_eventChannelRecv.PostData(System.Text.Encoding.ASCII.GetBytes(this.SubScribe()));
                        }
                        else
                        {
                            LOG.DEBUG(false, "Uphall Tunnel creation FAILED! - message: {0}", recv);
                            this.m_eventChannelOpen = false;
                        }
                    }
                    else if (recv.Contains("HTTP/1.1 404 Not Found"))
                    {
                        // A 404 means the device has no tunnel support. The liveness check is
                        // restarted at 5 seconds, and m_eventChannelPossible is cleared so
                        // Initialize stops trying the tunnel. IsDeviceAlive then polls inputs and
                        // outputs on each check. Nothing in this class sets the flag back to true.
                        this.StopKeepaliveCheck();
                        this.StartKeepaliveCheck(QUERY_POLL_TIME_MS);
                        this.m_eventChannelPossible = false;
                        this.m_eventChannelOpen = false;
                    }
                    else
                    {
                        // Chunks can split or join messages, so they go through the buffering
                        // parser rather than straight to ProcessMessage.
                        this.ConsumeMessage(recv);
                    }
                }
            }
        }

        /// <summary>
        /// Passed as the event callback for the posting session; its events are not acted on,
        /// because pushed data arrives on the TCP connection instead.
        /// </summary>
        private void OnRecvEvent(MessageTransport trans, TransportEvent evt, WebMessage msg)
        {
        }
        #endregion Event Handlers


        #region RCNetDeviceBase Overrides
        /// <summary>
        /// Called by the base device for liveness. When the device answers but no tunnel is open,
        /// this is also where inputs and outputs are polled, so polling only happens in fallback
        /// mode. Errors from polling are swallowed and do not change the returned liveness.
        /// </summary>
        protected internal override bool IsDeviceAlive
        {
            get
            {
                var rval = QueryKeepAlive();
                if (rval && !this.m_eventChannelOpen)
                {
                    try
                    {
                        this.QueryEvents();

                        // Each query is skipped when its service was built with a count of zero,
                        // avoiding a pointless HTTP request.
                        if (this.m_trigSvc.Count > 0)
                        {
                            this.QueryInputs();
                        }

                        if (this.m_outSvc.Count > 0)
                        {
                            this.QueryOutputs();
                        }
                    }
                    catch
                    {

                    }
                }

                return rval;
            }
        }

        /// <summary>
        /// Reconnection uses the same check as liveness, which re-runs Initialize when
        /// m_initialized is false.
        /// </summary>
        protected internal override bool DoDeviceReconnect()
        {
            return QueryKeepAlive();
        }
        #endregion RCNetDeviceBase Overrides


        #region Generic Event methods
        /// <summary>
        /// Helper method to create and raise an event.
        /// </summary>
        /// <param name="devID">The device identifier.</param>
        /// <param name="eventType">The event type.</param>
        /// <param name="paramArr">The param arr.</param>
        protected virtual void RaiseEvent(string devID, string eventType, params RCParam[] paramArr)
        {
            // Location and username are fixed placeholders; only the event type, device name,
            // device identifier and optional parameters vary.
            RCEvent ev = new RCEvent(eventType, this.DeviceFriendlyName, "UnknownLocation", "UnknownUsername", devID, paramArr);
            RaiseEvent(ev);
        }
        /// <summary>
        /// Specifies which DeviceSpecific events this device supports.
        /// Only generated when the device starts.
        /// </summary>
        /// <returns></returns>
        public virtual string[] DeviceSpecificEventsToRaise()
        {
            // Returns an empty array, so by default no device-specific events are declared.
            return new string[] { };
        }
        #endregion Generic Event methods

        #region Private Methods
        /// <summary>
        /// Probes the firmware, marks the device initialised and connected, raising CommsRestored
        /// every time, and then tries the tunnel if it has not been refused. A tunnel failure is
        /// logged and leaves the device connected in polling mode. A failure before that goes to
        /// the base class's OnConnectionLost.
        /// </summary>
        private void Initialize()
        {
            try
            {
                this.FindModel();

                // m_hostFields is built only for old firmware and is only read on old-firmware
                // paths, so it may stay null otherwise.
                if (this.m_oldFirmware)
                {
                    this.m_hostFields = new List<WebHeaderField>() { new WebHeaderField(FieldType.FT_HOST, this.NetworkAddress.ToString()) };
                }

                // The flag is set before the tunnel attempt, so a failed tunnel does not make the
                // next keepalive re-run Initialize.
                this.m_initialized = true;
                this.m_stateSvc.SetState("PelviVel.Devices.States.Connected", true);
                this.RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsRestored");

                // Skipped for good once OnSendEvent has seen a 404.
                if (this.m_eventChannelPossible)
                {
                    try
                    {
                        this.OpenEventTunnel();
                    }
                    catch
                    {
                        LOG.WARN(true, "Opening Event tunnel for Vivotek device at {0} failed.", this.NetworkAddress);
                        this.m_eventChannelOpen = false;
                    }
                }
            }
            catch
            {
                LOG.WARN(true, "Initial Connection to Vivotek device at {0} failed.", this.NetworkAddress);
                this.OnConnectionLost();
            }
        }

        /// <summary>
        /// Headers for the tunnel POST sent on the raw TCP connection; they carry the shared
        /// cookie, so this must run after m_sessCookie is set.
        /// </summary>
        private void GenerateSendFields()
        {
            this.m_sendFields = new List<WebHeaderField>(new WebHeaderField[] {   new WebHeaderField(FieldType.FT_USER_AGENT, "TunnelClient"),
                                                                                new WebHeaderField(FieldType.FT_COOKIE, this.m_sessCookie),
                                                                                new WebHeaderField(FieldType.FT_CONTENT_TYPE, "application/x-vvtk-tunnelled"),
                                                                                new WebHeaderField(FieldType.FT_PRAGMA, "no-cache"),
                                                                                new WebHeaderField(FieldType.FT_CACHE_CONTROL, "no-cache"),
                                                                                new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"),
                                                                                new WebHeaderField(FieldType.FT_HOST, this.NetworkAddress) });
        }

        /// <summary>
        /// Headers for the posting session. The declared content length of 32767 matches the length
        /// passed to PostRequest in OpenEventTunnel, and both must stay at or below 32767.
        /// </summary>
        private void GenerateRecvFields()
        {
            this.m_recvFields = new List<WebHeaderField>(new WebHeaderField[] {   new WebHeaderField(FieldType.FT_EXPIRES, "sun, 9 Jan 1972 00:00:00 GMT"),
                                                                                new WebHeaderField(FieldType.FT_COOKIE, this.m_sessCookie),
                                                                                new WebHeaderField(FieldType.FT_CONTENT_TYPE, "application/x-vvtk-tunnelled"),
                                                                                new WebHeaderField(FieldType.FT_PRAGMA, "no-cache"),
                                                                                new WebHeaderField(FieldType.FT_CACHE_CONTROL, "no-cache"),
                                                                                new WebHeaderField(FieldType.FT_USER_AGENT, "TunnelClient"),
                                                                                new WebHeaderField(FieldType.FT_CONTENT_LENGTH, "32767"),
                                                                                new WebHeaderField(FieldType.FT_CONNECTION, "Keep-Alive"),
                                                                                new WebHeaderField(FieldType.FT_HOST, this.NetworkAddress) });
        }

        /// <summary>
        /// Produces the subscription as the device expects it: the XML is encoded as ISO-8859-1,
        /// prefixed with four fixed bytes, and the whole block is base64-encoded. For example, 100
        /// bytes of XML become 104 bytes, which encode to 140 base64 characters.
        /// </summary>
        private string SubScribe()
        {
            string ans = this.AssembleSubscribeString();

            // ISO-8859-1 maps each character of the XML to exactly one byte, so the byte count
            // equals the string length.
            Encoding enc = Encoding.GetEncoding("iso-8859-1");
            byte[] subInfo = enc.GetBytes(ans);

            byte[] newbytes = new byte[subInfo.Length + 4]; //apend the 4 bytes to the start of this package 255 130 2 17
            newbytes[0] = 255;
            newbytes[1] = 130;
            newbytes[2] = 2;
            newbytes[3] = 17;
            Buffer.BlockCopy(subInfo, 0, newbytes, 4, subInfo.Length);

            // Encoding the whole buffer, prefix included, matters; encoding only the XML would
            // drop the prefix bytes.
            System.String toReturn = System.Convert.ToBase64String(newbytes);

            return toReturn;
        }

        /// <summary>
        /// Opening tags come from the Message constants while the closing tags are literal, so
        /// changing a constant needs the matching closing tag changed too. Each subscription is for
        /// source 0 only, which is the only index ProcessMessage uses.
        /// </summary>
        private string AssembleSubscribeString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<request>");
            sb.AppendLine("<subscribe>");
            sb.AppendLine(MessageDI);
            sb.AppendLine("<source>0</source>");
            sb.AppendLine("<status>trigger,rising,normal</status>");
            sb.AppendLine("<delay>5</delay>");
            sb.AppendLine("</di>");
            sb.AppendLine(MessageDO);
            sb.AppendLine("<source>0</source>");
            sb.AppendLine("<status>trigger,normal</status>");
            sb.AppendLine("<delay>10</delay>");
            sb.AppendLine("</do>");
            sb.AppendLine(MessageMotion);
            sb.AppendLine("<source>0</source>");
            sb.AppendLine("<status>trigger,normal</status>");
            sb.AppendLine("<delay>5</delay>");
            sb.AppendLine("<duration>");
            sb.AppendLine("<expiretime>60</expiretime>");
            sb.AppendLine("</duration>");
            sb.AppendLine("</motion>");
            sb.AppendLine(MessageVideoLoss);
            sb.AppendLine("<source>0</source>");
            sb.AppendLine("<status>trigger,rising,normal</status>");
            sb.AppendLine("<delay>5</delay>");
            sb.AppendLine("<duration>");
            sb.AppendLine("<expiretime>60</expiretime>");
            sb.AppendLine("</duration>");
            sb.AppendLine("</visignal>");
            sb.AppendLine("</subscribe>");
            sb.AppendLine("</request>");

            return sb.ToString();
        }

        /// <summary>
        /// Reassembles "&lt;message&gt;...&lt;/message&gt;" frames from arbitrary chunks. Leftover
        /// text from the previous call is prepended, and each complete frame is passed to
        /// ProcessMessage. Example:
        /// "&lt;message&gt;&lt;do&gt;trigger&lt;/do&gt;&lt;/message&gt;&lt;mess" processes one
        /// frame and then stores "&lt;mess"; the next chunk "age&gt;...&lt;/message&gt;" completes
        /// it.
        /// </summary>
        private void ConsumeMessage(string message)
        {
            StringBuilder sb = new StringBuilder();
            // The stored text is taken out and cleared before re-appending, so it is never counted
            // twice.
            if (!String.IsNullOrEmpty(this.m_buffer))
            {
                sb.Append(this.m_buffer);
                this.m_buffer = String.Empty;
            }

            sb.Append(message);
            message = sb.ToString();

            // The loop stops when no complete frame remains; every exit path sets breakout.
            int startIdx = 0, endIdx = message.Length - 1;
            bool breakout = false;
            while (!breakout && (message.Length > 0))
            {
                startIdx = message.IndexOf(MessageOpen);
                // The end tag is searched from the start tag onward, so an end tag that comes
                // before the start tag is skipped. When there is no start, the search begins at 0.
                endIdx = message.IndexOf(MessageEnd, Math.Max(startIdx, 0));

                if ((startIdx >= 0) && (endIdx >= 0)) //both indexes were found
                {
                    // endIdx is moved past the end tag, so the substring includes the whole frame
                    // and text before the start tag is dropped.
                    endIdx += MessageEnd.Length;
                    this.ProcessMessage(message.Substring(startIdx, endIdx - startIdx));
                    // Only text after the processed frame carries on; if nothing is left, the loop
                    // ends with the buffer empty.
                    int leftIn = message.Length - endIdx;
                    if (leftIn > 0)
                    {
                        message = message.Substring(endIdx, leftIn);
                    }
                    else
                    {
                        breakout = true;
                    }
                }
                else if (startIdx >= 0) //end Index not found in this message
                {
                    // A frame that is started but not finished is kept whole for the next chunk.
                    breakout = true; //nothing left to do with this message
                    this.m_buffer += message; //store for future process
                    // Only the last 200 characters are kept, so a pending frame longer than that
                    // loses its opening tag and is later discarded by the end-only branch.
                    if (this.m_buffer.Length > BUFFER_MAXSIZE)
                    {
                        this.m_buffer = this.m_buffer.Substring(this.m_buffer.Length - BUFFER_MAXSIZE, BUFFER_MAXSIZE); //store just the last characters
                    }
                }
                else if (endIdx >= 0) //If Start Idx is not present, but end index is. Discard
                {
                    // An end tag with no start tag means the beginning was lost, and the text is
                    // dropped.
                    breakout = true; //nothing further to do so breakout and ignore this message
                }
                else //neither index (MessageOpen nor MessageEnd) is present
                {
                    // Text with neither tag is kept, because it may hold the first part of a tag
                    // split across chunks.
                    breakout = true;
                    this.m_buffer += message; //store and wait for future process
                    if (this.m_buffer.Length > BUFFER_MAXSIZE)
                    {
                        this.m_buffer = this.m_buffer.Substring(this.m_buffer.Length - BUFFER_MAXSIZE, BUFFER_MAXSIZE); //store just the last characters
                    }
                }
            }
        }

        /// <summary>
        /// Classifies one complete frame by substring, testing DO, then DI, then motion, then video
        /// signal; the first match wins. Within each, "trigger" is tested before "normal", so a
        /// frame containing both counts as a trigger. Only index 0 of each service is updated.
        /// </summary>
        private void ProcessMessage(string message)
        {
            // DO events are raised on any state change without a CanRaiseEvent check, unlike the
            // other three kinds.
            if (message.Contains(MessageDO))
            {
                int idx = 0;

                if (message.Contains("trigger"))
                {
                    if (!m_outSvc.GetState(idx))
                    {
                        this.m_outSvc.SetState(idx, true);
                        this.RaiseEvent(this.m_outSvc.GetDeviceID(idx), "PelviVel.Devices.Event.OutputUpdated");
                    }

                    LOG.DEBUG(false, "Uphall DO Trigger");
                }
                else if (message.Contains("normal"))
                {
                    if (m_outSvc.GetState(idx))
                    {
                        this.m_outSvc.SetState(idx, false);
                        this.RaiseEvent(this.m_outSvc.GetDeviceID(idx), "PelviVel.Devices.Event.OutputUpdated");
                    }

                    LOG.DEBUG(false, "Uphall DO Normal");
                }
                else
                {
                    LOG.DEBUG(false, "Unknown Uphall DO Message: {0}", message);
                }
            }
            else if (message.Contains(MessageDI)) //If DI (Alarm)
            {
                // DI trigger sets the trigger state and raises TriggerAlarm only on the change
                // from inactive. DI normal only clears the state and raises no event.
                int idx = 0;

                if (message.Contains("trigger"))
                {
                    if (!m_trigSvc.GetState(idx))
                    {
                        m_trigSvc.SetState(0, true);
                        string eventTrigType = "PelviVel.Devices.Event.TriggerAlarm";
                        if (!String.IsNullOrEmpty(eventTrigType) && this.m_trigSvc.CanRaiseEvent(idx, eventTrigType))
                        {
                            string devID = this.m_trigSvc.GetDeviceID(idx);
                            this.RaiseEvent(devID, eventTrigType);
                        }
                    }

                    LOG.DEBUG(false, "Uphall DI Trigger");
                }
                else if (message.Contains("normal"))
                {
                    if (m_trigSvc.GetState(idx))
                    {
                        m_trigSvc.SetState(0, false);
                    }

                    LOG.DEBUG(false, "Uphall DI Normal");
                }
                else
                {
                    LOG.DEBUG(false, "Unknown Uphall DI Message: {0}", message);
                }
            }
            else if (message.Contains(MessageMotion)) //If Motion
            {
                // Motion start and stop each raise their event only on a state change, and only if
                // the live service allows it for input 0.
                int idx = 0;

                if (message.Contains("trigger"))
                {
                    if (!m_liveSvc.GetMotionState(idx))
                    {
                        m_liveSvc.SetMotionState(idx, true);

                        string eventMotType = "PelviVel.Devices.Event.MotionDetection";
                        if (this.m_liveSvc.CanRaiseEvent(idx, eventMotType))
                        {
                            string devID = this.m_liveSvc.GetDeviceID(idx);
                            this.RaiseEvent(devID, eventMotType);
                        }
                    }

                    LOG.DEBUG(false, "Uphall Motion Trigger");
                }
                else if (message.Contains("normal"))
                {
                    if (m_liveSvc.GetMotionState(idx))
                    {
                        m_liveSvc.SetMotionState(idx, false);

                        string eventNormal = "PelviVel.Devices.Event.MotionStopped";
                        if (this.m_liveSvc.CanRaiseEvent(idx, eventNormal))
                        {
                            string devID = this.m_liveSvc.GetDeviceID(idx);
                            this.RaiseEvent(devID, eventNormal);
                        }
                    }

                    LOG.DEBUG(false, "Uphall Motion Normal");
                }
                else
                {
                    LOG.DEBUG(false, "Unknown Uphall Motion Message: {0}", message);
                }
            }
            else if (message.Contains(MessageVideoLoss)) //If Video Loss
            {
                // Video loss mirrors motion: VideoLost and VideoRestored are raised only on a
                // change of the cached video state and only when permitted.
                int idx = 0;

                if (message.Contains("trigger"))
                {
                    if (!m_liveSvc.GetVideoState(idx))
                    {
                        m_liveSvc.SetVideoState(idx, true);

                        string eventVideoLost = "PelviVel.Devices.Event.VideoLost";
                        if (this.m_liveSvc.CanRaiseEvent(idx, eventVideoLost))
                        {
                            string devID = this.m_liveSvc.GetDeviceID(idx);
                            this.RaiseEvent(devID, eventVideoLost);
                        }
                    }

                    LOG.DEBUG(false, "Uphall VideoLoss Trigger");
                }
                else if (message.Contains("normal"))
                {
                    if (m_liveSvc.GetVideoState(idx))
                    {
                        m_liveSvc.SetVideoState(idx, false);

                        string eventVideoRestored = "PelviVel.Devices.Event.VideoRestored";
                        if (this.m_liveSvc.CanRaiseEvent(idx, eventVideoRestored))
                        {
                            string devID = this.m_liveSvc.GetDeviceID(idx);
                            this.RaiseEvent(devID, eventVideoRestored);
                        }
                    }

                    LOG.DEBUG(false, "Uphall videoLoss Normal");
                }
                else
                {
                    LOG.DEBUG(false, "Unknown Uphall VideoLoss Message: {0}", message);
                }
            }
            else
            {
                LOG.DEBUG(false, "Unknown Uphall Message: {0}", message);
            }

        }
        #endregion Private Methods

        #region RCNetDeviceBase Overrides

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary> 
        /// <param name="isDisposing">Whether object is disposing.</param>
        protected override void Dispose(bool isDisposing)
        {
            // Cleanup order is liveness check first, so no keepalive runs against half-closed
            // channels, then the posting session, then the TCP connection. base.Dispose runs in
            // finally even if one of these throws.
            try
            {
                if (isDisposing)
                {
                    // Stopping the periodic check first keeps QueryKeepAlive from re-running
                    // Initialize and reopening the tunnel during disposal.
                    this.StopKeepaliveCheck();

                    // Each channel field is nulled in a finally block, so a throwing Dispose or
                    // Close still leaves no stale reference.
                    if (this.m_eventChannelRecv != null)
                    {
                        try
                        {
                            this.m_eventChannelRecv.Dispose();
                        }
                        finally
                        {
                            this.m_eventChannelRecv = null;
                        }
                    }

                    if (this.m_eventChannelSend != null)
                    {
                        try
                        {
                            this.m_eventChannelSend.Close();
                        }
                        finally
                        {
                            this.m_eventChannelSend = null;
                        }
                    }
                }
            }
            finally
            {
                // Call the base Dispose method.
                base.Dispose(isDisposing);
            }
        }
        #endregion RCNetDeviceBase Overrides


        #region Member Data
        /// <summary>
        /// The KEEPALIVE_POLL_TIME_MS
        /// </summary>
        private const int KEEPALIVE_POLL_TIME_MS = 30000;
        /// <summary>
        /// Liveness interval used after the device refuses the tunnel, so fallback polling happens
        /// every 5 seconds instead of every 30.
        /// </summary>
        private const int QUERY_POLL_TIME_MS = 5000;

        /// <summary>
        /// The four services hold the cached input, output, motion, video and connection state that
        /// decides whether a change raises an event.
        /// </summary>
        private UphallLiveService m_liveSvc;
        private UphallOutService m_outSvc;
        private UphallTrigService m_trigSvc;
        private UphallStateService m_stateSvc;
        /// <summary>
        /// Guards tunnel setup, initialisation from the timer, and output setting; the keepalive
        /// and push handlers do not take it.
        /// </summary>
        private SafeLock m_lock = new SafeLock();
        private JaldeMex.CCTV.Scheduler.RCScheduler m_poller;
        private JaldeMex.CCTV.Scheduler.RCScheduleArgs m_schedArgs;
        /// <summary>
        /// Raw TCP side of the tunnel: it carries the POST header out and delivers the device's
        /// pushed text to OnSendEvent.
        /// </summary>
        private TcpConn m_eventChannelSend;
        /// <summary>
        /// HTTP side of the tunnel: a long-running POST body into which the subscription and
        /// keepalives are written.
        /// </summary>
        private HttpClientSession m_eventChannelRecv;
        private NetNode m_node;

        /// <summary>
        /// Selects the old URL paths, 1-based numbering, H/L values and explicit Host header.
        /// </summary>
        private bool m_oldFirmware;
        /// <summary>
        /// Cleared when the tunnel breaks, so the next keepalive re-runs Initialize.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// True from just before the tunnel request is sent until a refusal, lost connection or
        /// failed keepalive; while true, liveness uses the tunnel instead of HTTP polling.
        /// </summary>
        private bool m_eventChannelOpen;
        /// <summary>
        /// Shared by both tunnel connections' Cookie headers; regenerated on each OpenEventTunnel.
        /// </summary>
        private string m_sessCookie;
        /// <summary>
        /// Starts true and is cleared only when OnSendEvent sees a 404, after which Initialize no
        /// longer tries the tunnel.
        /// </summary>
        private bool m_eventChannelPossible = true;
        private List<WebHeaderField> m_sendFields;
        private List<WebHeaderField> m_recvFields;
        /// <summary>
        /// Holds a single Host header naming the device address.
        /// </summary>
        private List<WebHeaderField> m_hostFields; //for old firmware only

        /// <summary>
        /// Carries an incomplete frame or stray text between ConsumeMessage calls, capped at
        /// BUFFER_MAXSIZE characters.
        /// </summary>
        private string m_buffer = String.Empty;
        private const int BUFFER_MAXSIZE = 200;

        /// <summary>
        /// Frame delimiters for pushed messages; the four tags below both classify frames and open
        /// the subscription sections.
        /// </summary>
        private const string MessageOpen = "<message>";
        private const string MessageEnd = "</message>";
        private const string MessageDI = "<di>";
        private const string MessageDO = "<do>";
        private const string MessageMotion = "<motion>";
        private const string MessageVideoLoss = "<visignal>";

        #endregion Member Data
    }
}
