/*
 * Hosts a WebBrowser that shows the HTML map pages of the current mapset, served under the map
 * client's DocRoot. Setting Mapset fills RCMapAppletHandler's registry with one handler per map
 * object and navigates home; when a page finishes loading, its embedded object elements are bound
 * to those handlers by element id. OnNavigating filters every navigation: trigger URLs and camera
 * clicks become asynchronous device lookups that raise MapTrigger, URLs on another server are
 * refused, and allowed URLs are re-issued once with a security token header. HandleAlarm turns
 * alarm status changes into active or inactive alarm applets and can move the browser to the
 * alarm's page. Events are stored under string keys and raised through CallEventAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Layout;
using JaldeMex.CCTV.MapControls;

namespace JaldeMex.CCTV.UI
{
    public sealed partial class RCMapViewer : RCMapControl
    {
        /// <summary>
        /// Keys into the control's handler list, shared by the event accessors and the
        /// CallEventAsync calls; each trailing comment names the delegate type stored under that
        /// key.
        /// </summary>
        private const string TriggerEvent = "TriggerEvent";             // RCMapTriggerHandler
        private const string MapLoadedEvent = "MapLoadedEvent";         // EventHandler
        private const string PageTitleEvent = "PageTitleEvent";         // EventHandler
        private const string NoDeviceForTagEvent = "NoDeviceForTagEvent"; // EventHandler
        private const string MapAlarmClickEvent = "MapAlarmClickEvent"; // RCMapAlarmClickHandler

        /// <summary>
        /// Also used by the designer code as the browser's first Url, so both start from the same
        /// blank page.
        /// </summary>
        private const string BlankPageString = "about:blank";
        /// <summary>
        /// Header name sent with the user's token on every navigation that OnNavigating re-issues.
        /// </summary>
        private const string SecurityTokenHeader = "x-pelvivel-token";
        private RCMapset m_mapset;
        private Regex m_triggerRegex;
        /// <summary>
        /// Absolute URI of the navigation OnNavigating has just re-issued with the token header;
        /// null when none is pending.
        /// </summary>
        private string m_targetUrl;

        public delegate void GoUrlDelegate(Uri url);
        public delegate void GoNavDelegate();

        public RCMapViewer()
            : base()
        {
            // Must run first, because m_browser is created here and every later step uses it.
            this.InitializeComponent();

            // Going to the blank page also hides the browser and raises PageTitleEvent, so
            // PageTitle starts out empty.
            this.GoUrl(this.BlankPage);
            m_browser.DocumentTitleChanged += new EventHandler(this.OnDocumentTitleChanged);

            m_triggerRegex = new Regex(
               @"video://targets(?<trigger>(/[a-zA-Z0-9_.\-]+)+)(((\?)?$)|((\?(?<query>[^;:/&=?]+=[^;:/&=?]*)(&((?<query>[^;:/&=?]+=[^;:/&=?]*)))*)?$))",
               RegexOptions.Compiled);
        }

        /// <summary>
        /// Get the home page URI for loaded mapset, otherwise null.
        /// </summary>
        [Browsable(false)]
        private Uri HomePage
        {
            get
            {
                // With no mapset or map client there is no home page; CanGoHome and GoHome both
                // depend on this null.
                if (m_mapset == null || this.MapClient == null)
                {
                    return null;
                }

                // Builds "{DocRoot}/{mapset path}/index.htm"; a new Uri is made on each read, so
                // callers compare by value.
                return new Uri(string.Format("{0}/{1}/{2}", this.MapClient.DocRoot, m_mapset.Path, "index.htm"));
            }
        }

        #region Browser Handling

        private readonly char[] DELIMINS = new char[] { ' ', ',', '-', ';', ':', '@', '|', '\\', '/', '<', '>', '[', ']', '^', '$', '.', '?', '*', '+', '(', ')'};
        /// <summary>
        /// Decides each navigation in order: design-mode block, missing clients, trigger URLs,
        /// script history calls, server check, then the token re-issue. Each branch that handles
        /// the request sets e.Cancel so the browser does not also load it.
        /// </summary>
        private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
             //do not navigate until back in plugin if in design
            if (this.IsInDesign && m_browser.CanGoBack)
            {
                e.Cancel = true;
                return;
            }

            // The later steps read MapClient, DevClient and HomePage, so nothing is loaded until
            // all three are available.
            if (m_mapset == null || this.MapClient == null || this.DevClient == null)
            {
                e.Cancel = true;
                return;
            }

            //determine if trigger should be fired
            string url = e.Url.ToString();
            Match match = m_triggerRegex.Match(url);
            if (match.Success)
            {
                // The trigger path is used as the lookup key in RCMapAppletHandler.FindMapHandler.
                string trigger = match.Groups["trigger"].Value;

                this.HandleDeviceClick(trigger);

                e.Cancel = true;
                return;
            }

            // Script links for history back and forward are routed through GoBack and GoForward
            // instead of being run by the page.
            if (e.Url.Scheme.ToLower() == "javascript")
            {
                if (e.Url.PathAndQuery.ToLower().StartsWith("history.back"))
                {
                    this.GoBack();
                    e.Cancel = true;
                    return;
                }
                else if (e.Url.PathAndQuery.ToLower().StartsWith("history.forward"))
                {
                    this.GoForward();
                    e.Cancel = true;
                    return;
                }
            }
            //determine if the request should be handled (same Uri authority as home)
            // and ignore
            if (e.Url.Authority != this.HomePage.Authority)
            {
                // HomePage is not null here, because the check above already required a mapset and
                // a map client.
                LOG.WARN(true, "Cannot navigate away from the server: {0}", e.Url);
                e.Cancel = true;
                return;
            }
            //let the re-issued navigate through and clear the targetUrl
            if (e.Url.AbsoluteUri == m_targetUrl)
            {
                m_targetUrl = null;
                return;
            }

            //if navigate is required, store new targetUrl
            // and ignore current navigate in prep for new
            string headers =
                string.Format("{0}: {1}{2}", SecurityTokenHeader, this.MapClient.User.Token, Environment.NewLine);
            // Remembered before Navigate, because Navigate raises this handler again for the same
            // URI.
            m_targetUrl = e.Url.AbsoluteUri;
            m_browser.Navigate(e.Url, e.TargetFrameName, null, headers);
            e.Cancel = true;
        }

        /// <summary>
        /// Completion callback of BeginGetDeviceInfo, which can run off the UI thread.
        /// </summary>
        private void OnGotDeviceInfo(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                // Re-enters this method on the UI thread with the same async result, so
                // EndGetDeviceInfo and the event are both done there.
                this.BeginInvoke(new AsyncCallback(this.OnGotDeviceInfo), asyncResult);
                return;
            }

            try
            {
                RCDevice device = this.DevClient.EndGetDeviceInfo(asyncResult);

                // Subscribers of MapTrigger receive the device looked up for the clicked tag.
                this.CallEventAsync(TriggerEvent, new RCMapTriggerArgs(device));
            }
            catch (Exception fault)
            {
                // A failed lookup is passed to the base control's exception handling instead of
                // escaping the callback.
                this.HandleException(fault);
            }
        }
        
        private void OnNavigated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs after a map page loads, linking each embedded applet object to the handler
        /// registered for it by the Mapset setter.
        /// </summary>
        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            //bind map applets with client handlers
            HtmlElementCollection objs = m_browser.Document.GetElementsByTagName("object");
            foreach (HtmlElement obj in objs)
            {
                // The element's members are reached late bound through its IDispatch.
                dynamic proxy = obj.DomElement;
                // Reads the object property of the element's DOM node, the control embedded in the
                // page; elements whose control is not an RCMapApplet are skipped.
                RCMapApplet target = proxy.@object as RCMapApplet;
                if (target != null)
                {
                    try
                    {
                        // The element's id is the key under which the proxy is attached; a failure
                        // is logged and the remaining elements are still bound.
                        RCMapAppletHandler.SetMapAppletProxy(proxy.id, target);
                    }
                    catch (Exception fault)
                    {
                        LOG.ERROR(true, "Failed to create handler for map applet: {0}", fault.Message);
                    }
                }
            }

            // Raised after every object element has been tried, so MapPageLoaded subscribers see
            // bound applets.
            this.CallEventAsync(MapLoadedEvent, new EventArgs());
        }

        protected override void ListRequiredServices(TypeList list)
        {
            // Declares the device manager service, which DevClient looks up through
            // GetServiceClient.
            list.Add(typeof(IRCDeviceManager));

            base.ListRequiredServices(list);
        }

        #endregion Browser Handling

        #region Map Control Handlers
        private void OnAlarmClick(object sender, EventArgs e)
        {
            IRCMapAlarm mapAlarm = sender as IRCMapAlarm;
            // Checks for a non-empty alarm ID before building RCMapAlarmClickArgs, whose
            // constructor passes that ID to ParamCheck.NotNullOrEmpty.
            if (mapAlarm != null && !string.IsNullOrEmpty(mapAlarm.AlarmID))
            {
                this.CallEventAsync(MapAlarmClickEvent, new RCMapAlarmClickArgs(mapAlarm.AlarmID));
            }
        }

        private void OnCameraClick(object sender, EventArgs e)
        {
            IRCMapCamera mapCamera = sender as IRCMapCamera;
            if (mapCamera == null)
            {
                return;
            }

            // A camera's ObjectID is used as the lookup key, the same way a trigger path from a
            // URL is.
            this.HandleDeviceClick(mapCamera.ObjectID);
        }

        /// <summary>
        /// Called when a control requests device info; fires an event.
        /// </summary>
        private void HandleDeviceClick(string trigger)
        {
            // Only handlers of the camera object type with a non-empty ObjectParam lead to a
            // device lookup; ObjectParam is passed as the device ID. Any other match raises
            // NoDeviceForTag.
            RCMapAppletHandler handler = RCMapAppletHandler.FindMapHandler(trigger);
            if (handler.ObjectType != "PelviVel.Mapping.Type.Camera" || string.IsNullOrEmpty(handler.ObjectParam))
            {
                LOG.WARN(true, "Unhandled map tag encountered: {0}", trigger);
                this.CallEventAsync(NoDeviceForTagEvent, new EventArgs());
                return;
            }

            // The result is delivered to OnGotDeviceInfo, which raises MapTrigger.
            this.DevClient.BeginGetDeviceInfo(handler.ObjectParam,
                new AsyncCallback(this.OnGotDeviceInfo), null);
        }
        #endregion Map Control Handlers

        #region ReferenceMap Handlers

        private void OnDocumentTitleChanged(object sender, EventArgs e)
        {
            this.CallEventAsync(PageTitleEvent, new EventArgs());
        }

        [Browsable(false)]
        private RCDeviceClient DevClient
        {
            get { return this.GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient; }
        }

        /// <summary>
        /// Hard refresh the entire map, i.e. get updated details
        /// for devices and whatnot.
        /// </summary>
        private void RefreshHomePage()
        {
            // GoHome changes page only when the browser is not already at home; the complete
            // refresh then reloads the page without using cached content.
            this.GoHome();
            m_browser.Refresh(WebBrowserRefreshOption.Completely);
            return;
        }

        /// <summary>
        /// Obtain all cameras using this device.
        /// </summary>
        private IRCMapCamera[] GetCameras(string deviceID)
        {
            // Collects camera-type applets whose ObjectParam equals the device ID; returns an
            // empty array when there are none.
            List<IRCMapCamera> cameras = new List<IRCMapCamera>();
            foreach (RCMapAppletHandler mapApplet in RCMapAppletHandler.ListMapApplets())
            {
                    if (mapApplet.ObjectType == "PelviVel.Mapping.Type.Camera"
                        && mapApplet.ObjectParam == deviceID)
                    {
                        IRCMapCamera mapCamera = mapApplet as IRCMapCamera;
                        if (mapCamera != null)
                        {
                            cameras.Add(mapCamera);
                        }
                    }
                }
            return cameras.ToArray();
        }

        /// <summary>
        /// Obtain all alarms using this resource.
        /// </summary>
        private IRCMapAlarm[] GetAlarms(string alarmType, string resourceID)
        {
            // Selects alarm-type applets by ObjectParam alone, compared with the resource ID.
            List<IRCMapAlarm> alarms = new List<IRCMapAlarm>();
            foreach (RCMapAppletHandler mapApplet in RCMapAppletHandler.ListMapApplets())
            {
                if (mapApplet.ObjectType == "PelviVel.Mapping.Type.Alarm"
                    && mapApplet.ObjectParam == resourceID)
                {
                    IRCMapAlarm mapAlarm = mapApplet as IRCMapAlarm;
                    if (mapAlarm != null)
                    {
                        alarms.Add(mapAlarm);
                    }
                }
            }
            return alarms.ToArray();
        }

        /// <summary>
        /// Returns the applet registered under the object's key only when its ObjectID matches and
        /// it is an alarm implementing IRCMapAlarm; otherwise null.
        /// </summary>
        private IRCMapApplet GetMapApplet(RCMapObject mapObj)
        {
            //get map handler
            IRCMapApplet obj = RCMapAppletHandler.GetMapApplet(mapObj.ObjectKey);
            // verify
            if (obj.ObjectID == mapObj.ObjectID && obj.ControlType == RCMapControlType.Alarm && obj is IRCMapAlarm)
            {
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Find the MapHandler for an alarm by matching the passed ID.
        /// </summary>
        private RCMapAppletHandler FindMapObject(string alarmTag, string paramString)
        {
            // An alarm handler matches when its ObjectParam equals the resource ID and its
            // ObjectID contains the tag as a substring. With tag "A1", IDs "Door-A1" and "A10"
            // both match, giving two results.
            List<RCMapAppletHandler> foundAlarms = new List<RCMapAppletHandler>();

            //get list of all handlers
            foreach (RCMapAppletHandler obj in RCMapAppletHandler.ListMapHandlers())
            {
                if(obj.ObjectType == "PelviVel.Mapping.Type.Alarm"
                    && obj.ObjectParam == paramString
                    && obj.ObjectID.Contains(alarmTag)) 
                {
                    foundAlarms.Add(obj);
                }
            }

            // Only a single match is returned; zero or several matches reach the throw below,
            // which the callers catch and log.
            if (foundAlarms.Count == 1)
            {
                return foundAlarms[0];
            }

            throw new Exception("Can not match alarms to duplicate map object IDs!");

        }

        private const float SEARCH_WEIGHTING = 0.3f;

        private void AutoNavigatePage(string page)
        {
            // Builds "{DocRoot}/{mapset path}/{page}" and navigates there only when AutoNavigate
            // is on and the browser is not already showing that exact URI.
            if (this.AutoNavigate)
            {
                Uri newURI = new Uri(string.Format("{0}/{1}/{2}", this.MapClient.DocRoot, m_mapset.Path, page));

                //don't bother reloading the same page!
                if (m_browser.Url.AbsoluteUri != newURI.AbsoluteUri)
                {
                    GoUrl(newURI);
                }
            }
        }

        /// <summary>
        /// Find the MapHandler for an alarm by matching the passed ID.
        /// </summary>
        private RCMapAppletHandler FindAlarm(string alarmID)
        {
            // Finds the first handler whose alarm applet currently carries this alarm ID, which
            // ActivateAlarms and DeactivateAlarms stamp on it; returns null when none does.
            foreach (RCMapAppletHandler obj in RCMapAppletHandler.ListMapHandlers())
            {
                IRCMapAlarm alarm = obj as IRCMapAlarm;
                if (alarm != null && alarm.AlarmID == alarmID)
                {
                    return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// Find the MapHandler for an RCEvent by matching the specific resource id
        /// </summary>
        private RCMapAppletHandler FindAlarm(RCEvent evnt)
        {
            // Without the alarm tag parameter the event cannot be tied to one map object, so null
            // is returned; with it, FindMapObject may throw when the match is not single.
            RCParam alarmtag = evnt.GetParam("PelviVel.Devices.Param.AlarmTag.String");
            if (alarmtag != null)
            {
                return this.FindMapObject(alarmtag.AsString, evnt.ResourceID);
            }

            return null;
        }

        /// <summary>
        /// Safely activate alarms control.
        /// </summary>
        private void ActivateAlarms(RCAlarm alarm)
        {
            try
            {
                // With FilterByObjectID one applet is chosen by the event's alarm tag and
                // resource; otherwise every alarm applet bound to the event's resource is
                // activated.
                if (this.FilterByObjectID)
                {
                    RCMapAppletHandler mapAlarm = this.FindAlarm(alarm.Event);
                    if (mapAlarm != null)
                    {
                        AutoNavigatePage(mapAlarm.ObjectPage);
                        IRCMapAlarm mapApplet = mapAlarm as IRCMapAlarm;
                        if (mapApplet != null)
                        {
                            mapApplet.Active = true;
                            // Stamping the alarm ID lets FindAlarm(string) and DeactivateAlarms
                            // find this applet later.
                            mapApplet.AlarmID = alarm.AlarmID;
                        }
                    }
                }
                else
                {
                    IRCMapAlarm[] alarms = GetAlarms(alarm.Event.EventType, alarm.Event.ResourceID);
                    foreach (IRCMapAlarm mapApplet in alarms)
                    {
                        mapApplet.Active = true;
                        mapApplet.AlarmID = alarm.AlarmID;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so one bad alarm does not stop HandleAlarm's
                // caller.
                LOG.WARN(true, "Map Viewer had a problem activating an alarm : ID = {0}, Status = {1} : {2}", alarm.AlarmID, alarm.Status, ex.ToString());
            }
        }

        /// <summary>
        /// Safely de-activate alarms control.
        /// </summary>
        private void DeactivateAlarms(RCAlarm alarm)
        {
            try
            {
                if (this.FilterByObjectID)
                {
                    // Looks up by the ID stamped at activation first, then falls back to the
                    // event's tag and resource.
                    RCMapAppletHandler mapAlarm = this.FindAlarm(alarm.AlarmID);
                    if (mapAlarm == null)
                    {
                        mapAlarm = this.FindAlarm(alarm.Event);
                    }
                    if (mapAlarm != null)
                    {
                        AutoNavigatePage(mapAlarm.ObjectPage);
                        IRCMapAlarm mapApplet = mapAlarm as IRCMapAlarm;
                        if (mapApplet != null)
                        {
                            mapApplet.Active = false;
                            // In this mode the applet keeps the alarm ID after being made
                            // inactive.
                            mapApplet.AlarmID = alarm.AlarmID;
                        }
                    }
                }
                else
                {
                    IRCMapAlarm[] alarms = GetAlarms(alarm.Event.EventType, alarm.Event.ResourceID);
                    foreach (IRCMapAlarm mapApplet in alarms)
                    {
                        // Only applets stamped with this alarm ID are cleared, so an applet
                        // showing another alarm on the same resource stays active.
                        if (mapApplet.AlarmID == alarm.AlarmID)
                        {
                            mapApplet.Active = false;
                            mapApplet.AlarmID = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WARN(true, "Map Viewer had a problem deactivating an alarm : ID = {0}, Status = {1} : {2}", alarm.AlarmID, alarm.Status, ex.ToString());
            }
        }


        protected override void OnMapsetDeleted(RCMapEventArgs args)
        {
            // Clearing Mapset empties the applet registry and, with no home page left, GoHome
            // shows the blank page.
            if (m_mapset != null && m_mapset.MapsetID == args.Mapset.MapsetID)
            {
                this.Mapset = null;
            }
            base.OnMapsetDeleted(args);
        }

        protected override void OnMapsetUpdated(RCMapEventArgs args)
        {
            if (m_mapset != null && m_mapset.MapsetID == args.Mapset.MapsetID)
            {
                try
                {
                    // Re-assigning a mapset with the same ID rebuilds its applet handlers but does
                    // not navigate, because the setter sees it as the same map.
                    this.Mapset = args.Mapset;
                }
                catch (Exception fault)
                {
                    this.HandleException(fault);
                }
            }
            base.OnMapsetUpdated(args);
        }
        #endregion ReferenceMap Handlers

        #region Public interface

        [Browsable(false)]
        public Uri BlankPage
        {
            // A new Uri on each read; GoUrl compares it with ==, which System.Uri compares by
            // value.
            get { return new Uri(BlankPageString); }
        }

        /// <summary>
        /// Navigate to specified URL.
        /// </summary>
        /// <param name="url">The URL to navigate to.</param>
        public void GoUrl(Uri url)
        {
            //ensure we are invoking this on parent thread (may cause problems with controls)
            if (this.InvokeRequired)
            {
                // Runs synchronously on the browser's thread; the caller waits until the
                // navigation has been started.
                m_browser.Invoke(new GoUrlDelegate(this.GoUrl), url);
                return;
            }

            try
            {
                //navigate to new page
                m_browser.Url = url;
                m_browser.Visible = true;

                //if navigating to blank, hide the browser
                if (url == this.BlankPage)
                {
                    // A hidden browser makes PageTitle return an empty string, so the title event
                    // is raised for subscribers to pick up the change.
                    m_browser.Visible = false;
                    this.CallEventAsync(PageTitleEvent, new EventArgs());
                }
            }
            catch (Exception fault)
            {
                LOG.WARN(true, "Problem navigating to URL : {}", fault.ToString());
            }
        }

        public void HandleAlarm(RCAlarm alarm)
        {
            try
            {
                // Status names other than these three cases leave the map unchanged.
                switch (alarm.Status)
                {
                    case "Unacknowledged":
                        this.ActivateAlarms(alarm);
                        break;
                    case "Acknowledged":
                        // An acknowledged alarm keeps its applet state; only the page of its
                        // applet is shown when AutoNavigate is on.
                        RCMapAppletHandler mapAlarm = this.FindAlarm(alarm.AlarmID);
                        if (mapAlarm == null)
                        {
                            mapAlarm = this.FindAlarm(alarm.Event);
                        }
                        if (mapAlarm != null)
                        {
                            AutoNavigatePage(mapAlarm.ObjectPage);
                        }
                        break;
                    case "Handled":
                        this.DeactivateAlarms(alarm);
                        break;
                }
            }
            catch (Exception ex)
            {
                LOG.WARN(true, "Map Viewer had a problem handling an alarm : ID = {0}, Status = {1} : {2}", alarm.AlarmID, alarm.Status, ex.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the ContextMenu associated with this control. 
        /// </summary>
        [Category("Behavior")]
        [Browsable(true)]
        public override ContextMenuStrip ContextMenuStrip
        {
            // Forwarded to the browser, which fills the control and whose own context menu is
            // turned off in the designer code.
            get { return m_browser.ContextMenuStrip; }
            set { m_browser.ContextMenuStrip = value; }
        }

        [Category("PelviVel"), Browsable(true), DefaultValue(false)]
        public bool FilterByObjectID
        {
            // Chooses how alarms are matched to applets in ActivateAlarms and DeactivateAlarms.
            get { return m_filterObject; }
            set { m_filterObject = value; }
        }
        private bool m_filterObject = false;

        [Browsable(true), Category("PelviVel"), DefaultValue(false)]
        public bool AutoNavigate
        {
            // Lets alarm handling switch the browser to the page holding the alarm's applet.
            get { return m_autoNavigate; }
            set { m_autoNavigate = value; }
        }
        private bool m_autoNavigate = false;

        [Browsable(false)]
        public RCMapset Mapset
        {
            get { return m_mapset; }
            // Rebuilds all applet handlers on every assignment, then navigates home only when the
            // mapset ID differs from the previous one.
            set
            {
                //determine if the mapset has changed
                // NB: this doesn't pick up changes made to the mapset itself
                bool isSame = (value != null) && (m_mapset != null) && (m_mapset.MapsetID == value.MapsetID);

                m_mapset = value;

                //always clear mapset and register all new
                RCMapAppletHandler.ClearMapApplets();
                if (m_mapset != null)
                {
                    foreach (RCMapObject mapObject in m_mapset.MapObjects)
                    {
                        //ensure the applet can be created
                        IRCMapApplet applet = RCMapAppletHandler.CreateHandler(
                            mapObject.ObjectKey,
                            mapObject.ObjectType,
                            mapObject.ObjectID,
                            mapObject.ObjectParam,
                            mapObject.ObjectPage);

                        // Camera and alarm applets get click handlers; other control types are
                        // registered without one.
                        switch (applet.ControlType)
                        {
                            case RCMapControlType.Camera:
                                applet.Click += new EventHandler(this.OnCameraClick);
                                break;
                            case RCMapControlType.Alarm:
                                applet.Click += new EventHandler(this.OnAlarmClick);
                                break;
                        }
                    }
                }

                //navigate to homepage, only if the map changed
                if (!isSame)
                {
                    this.GoHome();
                }
            }
        }

        [Browsable(false)]
        public string PageTitle
        {
            // Empty while the browser is hidden, which GoUrl does for the blank page.
            get { return m_browser.Visible ? m_browser.DocumentTitle : string.Empty; }
        }

        /// <summary>
        /// Notification that the page title has changed.
        /// </summary>
        [Category("Property Changed"), Browsable(true)]
        public event EventHandler PageTitleChanged
        {
            add { this.AddHandler(PageTitleEvent, value); }
            remove { this.RemoveHandler(PageTitleEvent, value); }
        }




        [Browsable(false)]
        public bool CanGoBack { get { return m_browser.CanGoBack; } }

        [Browsable(false)]
        public bool CanGoForward { get { return m_browser.CanGoForward; } }

        public void GoBack()
        {
            // Marshals to the UI thread and waits; browser failures are logged, not thrown.
            if (this.InvokeRequired)
            {
                this.Invoke(new GoNavDelegate(this.GoBack));
                return;
            }

            try
            {
                m_browser.GoBack();
            }
            catch (Exception fault)
            {
                LOG.WARN(false, "Failed to Go Back: {0}", fault);
            }
        }

        public void GoForward()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new GoNavDelegate(this.GoForward));
                return;
            }

            try
            {
                m_browser.GoForward();
            }
            catch (Exception fault)
            {
                LOG.WARN(false, "Failed to Go Forward: {0}", fault);
            }
        }

        [Browsable(false)]
        public bool CanGoHome { get { return (this.HomePage != null && m_browser.Url != this.HomePage); } }

        /// <summary>
        /// Three cases: go home when possible, show the blank page when there is no home page, and
        /// do nothing when already home.
        /// </summary>
        public void GoHome()
        {
            try
            {
                if (this.CanGoHome)
                {
                    this.GoUrl(this.HomePage);
                }
                else if (this.HomePage == null)
                {
                    this.GoUrl(this.BlankPage);
                }
            }
            catch (Exception fault)
            {
                LOG.WARN(false, "Failed to GoHome: {0}", fault);
            }
        }

        /// <summary>
        /// Notification when an mapped tag is not associated with any device.
        /// </summary>
        [Category("PelviVel"), Browsable(true)]
        public event EventHandler NoDeviceForTag
        {
            add { this.AddHandler(NoDeviceForTagEvent, value); }
            remove { this.RemoveHandler(NoDeviceForTagEvent, value); }
        }

        #endregion Public interface

        #region More interface

        [Category("PelviVel"), Browsable(true)]
        public event RCMapTriggerHandler MapTrigger
        {
            add { this.AddHandler(TriggerEvent, value); }
            remove { this.RemoveHandler(TriggerEvent, value); }
        }

        [Category("PelviVel"), Browsable(true)]
        public event EventHandler MapPageLoaded
        {
            add { this.AddHandler(MapLoadedEvent, value); }
            remove { this.RemoveHandler(MapLoadedEvent, value); }
        }

        [Category("PelviVel"), Browsable(true)]
        public event RCMapAlarmClickHandler MapAlarmClick
        {
            add { this.AddHandler(MapAlarmClickEvent, value); }
            remove { this.RemoveHandler(MapAlarmClickEvent, value); }
        }

        /// <summary>
        /// Clears every camera's highlight first, so only the given device stays highlighted; a
        /// non-camera device leaves the map with no highlight.
        /// </summary>
        public void HighlighDevice(RCDevice device, System.Drawing.Color color, float width)
        {
            //un-highlight any camera
            foreach (IRCMapApplet mapApplet in RCMapAppletHandler.ListMapApplets())
            {
                IRCMapCamera mapCamera = mapApplet as IRCMapCamera;
                if (mapCamera != null)
                {
                    mapCamera.ClearHighlight();
                }
            }

            //find cameras specifically
            if (device.DeviceType == "PelviVel.Devices.Type.Camera")
            {
                IRCMapCamera[] cameras = this.GetCameras(device.DeviceID);
                foreach (IRCMapCamera mapCamera in cameras)
                {
                    //highlight this camera
                    try
                    {
                        // A camera that fails is logged and the rest are still highlighted.
                        mapCamera.Highlight(color, width);
                    }
                    catch (Exception fault)
                    {
                        LOG.ERROR(true, "Failed to highlight camera: {0}", fault);
                    }
                }
            }
        }
        #endregion
    }


    //---------------------------------------------------------------------
    //
    // EVENT ARGUEMENTS
    //

    /// <summary>
    /// Arguements for an RCMapAlarmClickHandler.
    /// </summary>
    public class RCMapAlarmClickArgs : EventArgs
    {
        private string m_alarmID;

        /// <summary>
        /// Internal, so only code in this assembly, such as OnAlarmClick, builds these arguments.
        /// </summary>
        internal RCMapAlarmClickArgs(string alarmID)
        {
            ParamCheck.NotNullOrEmpty(alarmID);

            m_alarmID = alarmID;
        }

        public string AlarmID
        {
            get { return m_alarmID; }
        }
    }



    /// <summary>
    /// VPLayout
    /// Wrapper for a specific, named Layout.
    /// </summary>
    public class VPLayout
    {
        /// <summary>
        /// A display name kept apart from the wrapped layout's own name.
        /// </summary>
        private string m_name;
        private RCLayout m_layout;

        /// <summary>
        /// Get/set layout name, not Layout.Name
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The actual layout object for this layout.
        /// </summary>
        public RCLayout Layout
        {
            get { return m_layout; }
            set { m_layout = value; }
        }

        public VPLayout(string name, RCLayout lay)
        {
            m_name = name;
            m_layout = lay;
        }
    }
}
