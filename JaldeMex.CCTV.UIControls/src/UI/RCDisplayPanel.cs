/*
 * Hosts a grid of display panes for a video-wall display device: it connects to the device,
 * asynchronously reads its current layout and its list of supported layouts, and builds one pane
 * per layout cell inside an inner layout panel. ConnectDisplay stores the device and its display
 * service and starts both requests. OnGotLayout hands the result to ChangeLayout, which either
 * builds or refreshes the panes, or assigns a new layout whose LayoutChanged event rebuilds them.
 * A System.Timers.Timer polls the current layout while connected, and each pane's context menu
 * pauses that polling while it is open. Public operations and the timer handler re-post themselves
 * to the UI thread, and every async callback checks the device in its AsyncState against
 * m_displayDevice before using the reply.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;


using JaldeMex.CCTV.Layout;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.Client;

using JaldeMex.CCTV.NetDevice.Galvoza;


namespace JaldeMex.CCTV.UI
{
    public class RCDisplayPanel : RCBaseControl
    {
        /// <summary>
        /// Name given to the layouts submenu so that RemovePaneDynamicMenu can find it by key and
        /// remove it when the menu closes.
        /// </summary>
        private const string ChangeLayoutMenuNameKey = "ChangeLayout";
        /// <summary>
        /// These string keys are used both to store handlers through AddHandler/RemoveHandler and
        /// to raise them through CallEventAsync.
        /// </summary>
        private const string ConnectedEvent = "ConnectedEvent";
        private const string ConnectFailedEvent = "ConnectFailedEvent";
        private const string DisconnectedEvent = "DisconnectedEvent";

        /// <summary>
        /// Milliseconds, because the value is written directly to System.Timers.Timer.Interval.
        /// </summary>
        public const int DefaultRefreshTimeInterval = 4000;
        public const bool DefaultDisplayDeviceSupport = true;

        #region Constructors
        /// <summary>
        /// Starts disconnected, with no supported layouts, panes not laid out and the built-in
        /// default images. The refresh timer is created disabled and only starts running once a
        /// layout change reaches ResetTimer.
        /// </summary>
        public RCDisplayPanel()
        {
            InitializeComponent();

            m_displayDevice = null;
            m_displayService = null;

            m_initPaneLayout = false;
            m_supportedLayouts = null;

            m_displayDeviceSupportEnabled = true;

            m_panelImages = new PanelImages();

            InitTimer();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDisplayPanel));
            this.m_layoutPanel = new JaldeMex.CCTV.Layout.RCLayoutPanel();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.m_layoutPanel, "m_layoutPanel");
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.LayoutChanged += new System.EventHandler(this.OnLayoutChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "RCDisplayPanel";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// ConnectDisplay needs the device manager through the DeviceManager property, so it is
        /// declared here before the base class adds its own required services.
        /// </summary>
        protected override void ListRequiredServices(TypeList list)
        {
            list.Add(typeof(IRCDeviceManager));

            base.ListRequiredServices(list);
        }

        #region Properties
        /// <summary>
        /// Each image property reads and writes the shared PanelImages instance that is handed to
        /// every pane. Assigning null restores the built-in image for that key, as done in
        /// SetImage.
        /// </summary>
        [DefaultValue(null), Category("Appearance")]
        public Image ConnectImage
        {
            get { return m_panelImages.GetImage(PanelImages.ConnectImage); }
            set { m_panelImages.SetImage(PanelImages.ConnectImage, value); }
        }
        [DefaultValue(null), Category("Appearance")]
        public Image DisconnectImage
        {
            get { return m_panelImages.GetImage(PanelImages.DisconnectImage); }
            set { m_panelImages.SetImage(PanelImages.DisconnectImage, value); }
        }
        [DefaultValue(null), Category("Appearance")]
        public Image EmptyImage
        {
            get { return m_panelImages.GetImage(PanelImages.EmptyImage); }
            set { m_panelImages.SetImage(PanelImages.EmptyImage, value); }
        }
        [DefaultValue(null), Category("Appearance")]
        public Image ErrorImage
        {
            get { return m_panelImages.GetImage(PanelImages.ErrorImage); }
            set { m_panelImages.SetImage(PanelImages.ErrorImage, value); }
        }
        [DefaultValue(null), Category("Appearance")]
        public Image NoSnapshotImage
        {
            get { return m_panelImages.GetImage(PanelImages.NoSnapshotImage); }
            set { m_panelImages.SetImage(PanelImages.NoSnapshotImage, value); }
        }

        /// <summary>
        /// Backing field for RefreshTimer. A new value is not applied to the timer until the next
        /// ClearTimer or ResetTimer call, and a value of 0 or less is never written to Interval.
        /// </summary>
        private int m_refresh_interval = RCDisplayPanel.DefaultRefreshTimeInterval;

        [DefaultValue(RCDisplayPanel.DefaultRefreshTimeInterval), Category("Behavior")]
        public int RefreshTimer
        {
            get { return m_refresh_interval; }
            set { m_refresh_interval = value; }
        }

        [DefaultValue(true), Category("Behavior")]
        public bool DisplayDeviceSupport
        {
            get { return m_displayDeviceSupportEnabled; }
            set { m_displayDeviceSupportEnabled = value; }
        }
        #endregion

        #region Operations
        /// <summary>
        /// When called off the UI thread, the call is queued with BeginInvoke and returns at once.
        /// Otherwise each pane in the layout panel is asked to refresh. An exception on one pane,
        /// such as a control that is not an RCDisplayPane making the cast yield null, ends the loop
        /// and is logged, so the panes after it are not refreshed.
        /// </summary>
        public void RefreshSnapshots()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RefreshSnapshotsDelegate(RefreshSnapshots));
                return;
            }
            try
            {
                for (int i = 0, count = m_layoutPanel.Count; i < count; i++)
                {
                    RCDisplayPane pane = m_layoutPanel.ControlAt(i) as RCDisplayPane;
                    pane.RefreshPane();
                }
            }
            catch (System.Exception x)
            {
                LOG.WARN(true, "Exception while refreshing snap shots: {0}", x.ToString());
            }
        }
        /// <summary>
        /// Polling is stopped while the layout is applied and restarted afterwards. If the layout
        /// matches the current one, panes are built only when they have not been laid out yet, and
        /// otherwise their snapshots are refreshed. A different layout is assigned to the inner
        /// panel, and its LayoutChanged event, wired to OnLayoutChanged, builds the panes.
        /// </summary>
        public void ChangeLayout(RCLayout layout)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ChangeLayoutDelegate(ChangeLayout), new object[] { layout });
                return;
            }
            ClearTimer();
            if (isLayoutSame(layout))
            {
                if (!isPanesLayedOut()) LayoutDisplayPanel();
                else RefreshSnapshots();
            }
            else
            {
                m_layoutPanel.ControlLayout = layout;
            }
            ResetTimer();
        }
        /// <summary>
        /// On a non-UI thread the call is queued, and because the caller has already returned, any
        /// exception from the queued call raises ConnectFailed instead. On the UI thread, failures
        /// are logged and rethrown as ConnectionException. Connected is raised as soon as both
        /// requests have started, before any layout has arrived.
        /// </summary>
        public void ConnectDisplay(RCDevice parent, RCDevice displayDev)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(delegate
                {
                    try
                    {
                        ConnectDisplay(parent, displayDev);
                    }
                    catch (System.Exception)
                    {
                        CallEventAsync(ConnectFailedEvent);
                    }
                }));
                return;
            }
            try
            {
                // The process-wide RCNetDevMgr gets a new DeviceQuery on every connect attempt,
                // backed by the current device manager client.
                RCNetDevMgr.Instance.DeviceQuery = new DeviceQuery(DeviceManager);
                if (SupportedDisplayDevice(displayDev))
                {
                    m_displayDevice = displayDev;
                    // The service comes from a VideoWall built around the parent device. The
                    // display device itself is passed as the async state so that replies can be
                    // matched to it later.
                    m_displayService = GetDisplayService(parent);

                    // Both requests run independently. The current-layout reply builds the panes,
                    // while the supported-layout list is only read when a pane menu opens.
                    m_displayService.BeginGetCurrentLayout(new AsyncCallback(OnGotLayout), m_displayDevice);
                    m_displayService.BeginGetLayouts(new AsyncCallback(OnGotLayouts), m_displayDevice);

                    CallEventAsync(ConnectedEvent);
                }
                else
                {
                    // Raised for a null device or one of another type. The first catch logs it and
                    // rethrows it unwrapped.
                    throw new ConnectionException("Device is not supported");
                }
            }
            catch (ConnectionException e)
            {
                LOG.ERROR(true, "Error attempting to connect to: {0}: {1}", displayDev.FullName, e.ToString());
                throw e;
            }
            catch (System.ApplicationException x)
            {
                LOG.ERROR(true, "Error attempting to connect to: {0}: {1}", displayDev.FullName, x.ToString());
                string message = string.Format("Problem connection to: {0}", displayDev.FullName);
                throw new ConnectionException(message, x);
            }
            catch (RCDisplayServiceBase.NetworkException x)
            {
                LOG.ERROR(true, "Error attempting to get layout for: {0}: {1}", displayDev.FullName, x.ToString());
                string message = string.Format("Could not connect to: {0}", displayDev.FullName);
                throw new ConnectionException(message, x);
            }
            catch (RCDisplayServiceBase.ServiceException x)
            {
                LOG.ERROR(true, "Error attempting to get layout for: {0}: {1}", displayDev.FullName, x.ToString());
                string message = string.Format("Problems getting layout for: {0}", displayDev.FullName);
                throw new ConnectionException(message, x);
            }
            catch (System.Exception x)
            {
                LOG.ERROR(true, "Error attempting connect to: {0}: {1}", displayDev.FullName, x.ToString());
                string message = string.Format("Problems getting layout for: {0}", displayDev.FullName);
                throw new ConnectionException(message, x);
            }
        }
        /// <summary>
        /// Delegates the comparison of the given layout with the inner panel's current layout to
        /// RCLayout.AreSame.
        /// </summary>
        public bool isLayoutSame(RCLayout layout)
        {
            return RCLayout.AreSame(layout, m_layoutPanel.ControlLayout);
        }
        /// <summary>
        /// Removes the panes and stops polling, then clears the device and the service. After that,
        /// late callbacks fail their device check and isConnected returns false. Disconnected is
        /// raised last.
        /// </summary>
        public void DisconnectDisplay()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DisconnectDisplayDelegate(DisconnectDisplay));
                return;
            }
            ClearLayout();
            m_displayService = null;
            m_displayDevice = null;

            CallEventAsync(DisconnectedEvent);
        }

        /// <summary>
        /// Only true while both the device and the service set by ConnectDisplay are still held.
        /// </summary>
        public bool isConnected()
        {
            if (m_displayDevice != null && m_displayService != null)
            {
                return true;
            }
            return false;
        }

        #region Events
        /// <summary>
        /// These events carry no Add/Remove logic of their own: handlers live in the base control's
        /// list under the string keys declared above.
        /// </summary>
        [Browsable(false),Category("PelviVel")]
        public event EventHandler Connected
        {
            add { AddHandler(ConnectedEvent, value); }
            remove { RemoveHandler(ConnectedEvent, value); }
        }
        [Browsable(false), Category("PelviVel")]
        public event EventHandler ConnectFailed
        {
            add { AddHandler(ConnectFailedEvent, value); }
            remove { RemoveHandler(ConnectFailedEvent, value); }
        }
        [Browsable(false), Category("PelviVel")]
        public event EventHandler Disconnected
        {
            add { AddHandler(DisconnectedEvent, value); }
            remove { RemoveHandler(DisconnectedEvent, value); }
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Looked up anew on each access. It is null if the service client is not an
        /// RCDeviceClient.
        /// </summary>
        private RCDeviceClient DeviceManager
        {
            get 
            {
                return GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient; 
            }
        }
        /// <summary>
        /// Creates a new VideoWall on every call and keeps it in videoWall. If the wall exposes no
        /// IRCDisplayService, the null result makes the first Begin call in ConnectDisplay throw,
        /// and the general catch there wraps that in ConnectionException.
        /// </summary>
        private IRCDisplayService GetDisplayService(RCDevice parent)
        {
            videoWall = new VideoWall(parent);
            IRCDisplayService ds = null;
            if (videoWall != null)
            {
                ds = videoWall.GetService(typeof(IRCDisplayService)) as IRCDisplayService;
            }
            else throw (new ApplicationException("Unable to derive the Display Services interface."));
            return ds;
        }
        /// <summary>
        /// Accepts a device only when its DeviceType equals the display type string exactly, using
        /// a case-sensitive ordinal comparison.
        /// </summary>
        private bool SupportedDisplayDevice(RCDevice displayDev)
        {
            bool result = false;
            if (displayDev != null)
            {
                if (displayDev.DeviceType == "PelviVel.Devices.Type.Display")
                    result = true;
            }
            return result;
        }
        private void DisplayMessageBox(string message) { MessageBox.Show(message); }
        /// <summary>
        /// Set by LayoutDisplayPanel and cleared by ClearLayout. ChangeLayout uses it to decide
        /// between building the panes and refreshing them.
        /// </summary>
        private bool isPanesLayedOut()
        {
            return m_initPaneLayout;
        }
        /// <summary>
        /// Stops the timer before removing panes, and nothing restarts it until the next
        /// ChangeLayout. The pane count is read once from the current layout.
        /// </summary>
        private void ClearLayout()
        {
            ClearTimer();
            for (int count = m_layoutPanel.ControlLayout.Count, index = 0; index < count; index++)
            {
                m_layoutPanel.RemoveAt(index);
            }
            m_initPaneLayout = false;
        }
        /// <summary>
        /// Creates one pane per layout cell, passing it the service, the layout, its cell index and
        /// the shared images. For example, a layout with Count 4 yields panes 0 to 3, and the
        /// Disconnect item on each pane carries that pane's index in its Tag. SuspendLayout and
        /// ResumeLayout batch the repositioning of the panes.
        /// </summary>
        private void LayoutDisplayPanel()
        {
            SuspendLayout();
            for (int i = 0; i < m_layoutPanel.ControlLayout.Count; i++)
            {
                RCDisplayPane pane = new RCDisplayPane(m_displayService, m_layoutPanel.ControlLayout, i, m_panelImages);
                AddPaneMenu(pane, i);
                pane.Enabled = true;
                m_layoutPanel.Insert(pane, i, true);
            }
            m_layoutPanel.Enabled = true;
            m_initPaneLayout = true;
            ResumeLayout(true);
        }
        /// <summary>
        /// Rebuilt each time a menu opens, so it reflects the latest m_supportedLayouts. Each
        /// item's Tag is its index into that array; for example, three layouts give Tags 0, 1 and
        /// 2, which OnChangeLayoutMenuItemClick uses to pick the layout. Without a list, a disabled
        /// Layouts entry is added instead.
        /// </summary>
        private void AddPaneDynamicMenu(ContextMenuStrip menu)
        {
            ToolStripMenuItem pane_item = null;
            if (m_supportedLayouts != null)
            { 
                int count = m_supportedLayouts.Length;
                ToolStripMenuItem[] changeItems = new ToolStripMenuItem[count];
                for (int i = 0; i < count; i++)
                {
                    changeItems[i] = new ToolStripMenuItem(m_supportedLayouts[i].DisplayName, null, new EventHandler(OnChangeLayoutMenuItemClick));
                    changeItems[i].Tag = i;
                }
                pane_item = new ToolStripMenuItem(Properties.Resources.DisplayPanelMenuLayouts, null, changeItems);
                pane_item.Name = ChangeLayoutMenuNameKey;
                if(count > 0)
                { 
                    pane_item.Enabled = true;
                }
                else
                {
                    pane_item.Enabled = false;
                }
            }
            else
            {
                pane_item = new ToolStripMenuItem(Properties.Resources.DisplayPanelMenuLayouts, null);
                pane_item.Name = ChangeLayoutMenuNameKey;
                pane_item.Enabled = false;
            }
            menu.Items.Add(pane_item);
        }
        /// <summary>
        /// Searches by the submenu's Name, including child items, and removes the matches. Without
        /// this, the next Opening would add a second Layouts entry.
        /// </summary>
        private void RemovePaneDynamicMenu(ContextMenuStrip menu)
        {
            ToolStripItem[] items = menu.Items.Find(ChangeLayoutMenuNameKey, true);
            if (items != null && items.Length > 0)
            { 
                foreach (ToolStripMenuItem item in items)
                {
                    menu.Items.Remove(item);
                }
            }
        }
        /// <summary>
        /// Disconnects through the parent viewer, and does nothing when the parent is not an
        /// RCViewer.
        /// </summary>
        private void OnDisconnectVideoWall(object sender, EventArgs e)
        {
            RCViewer diplayPanelBoundary = this.Parent as RCViewer;
            if (null != diplayPanelBoundary)
            {
                diplayPanelBoundary.Disconnect();
            }
        }
        /// <summary>
        /// Adds two items: one that disconnects the whole wall through the parent viewer, and one
        /// that disconnects only this pane, found through the index stored in its Tag.
        /// </summary>
        private void AddPaneStaticMenu(ContextMenuStrip menu, int paneIndex)
        {
            ToolStripMenuItem disconnectVideoWall = new ToolStripMenuItem("Disconnect Video Wall", null, new EventHandler(OnDisconnectVideoWall));
            menu.Items.Add(disconnectVideoWall);

            ToolStripMenuItem item = new ToolStripMenuItem(Properties.Resources.DisplayPanelMenuDisconnect, null, new EventHandler(OnDisconnectMenuItemClick));
            item.Tag = paneIndex;
            menu.Items.Add(item);

        }
        /// <summary>
        /// Each pane gets its own menu. Its Opening and Closing handlers add and remove the layouts
        /// submenu and pause polling while the menu is open.
        /// </summary>
        private void AddPaneMenu(RCDisplayPane pane, int paneIndex)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            AddPaneStaticMenu(menu, paneIndex);
            menu.Opening += new CancelEventHandler(OnPanelMenu_Opening);
            menu.Closing += new ToolStripDropDownClosingEventHandler(OnPanelMenu_Closing);
            pane.ContextMenuStrip = menu;
        }
        #region Asynchronous Event Handlers
        /// <summary>
        /// Raised by the inner layout panel, wired in InitializeComponent, after its ControlLayout
        /// has changed.
        /// </summary>
        private void OnLayoutChanged(object sender, EventArgs e)
        {
            LayoutDisplayPanel();
        }
        /// <summary>
        /// May run on whatever thread the service completes on; ChangeLayout re-posts itself to the
        /// UI thread. A reply is used only when the device in its AsyncState has the same DeviceID
        /// as the current device. Failures are logged and also shown in a message box.
        /// </summary>
        private void OnGotLayout(IAsyncResult asyncResult)
        {
            RCDevice device = asyncResult.AsyncState as RCDevice;
            if (device != null && m_displayDevice != null && device.DeviceID == m_displayDevice.DeviceID)
            {
                try
                {
                    RCLayout res = m_displayService.EndGetCurrentLayout(asyncResult);
                    ChangeLayout(res);
                }
                catch (RCDisplayServiceBase.NetworkException x)
                {
                    LOG.ERROR(true, "Error attempting to get layout for: {0}: {1}", m_displayDevice.FullName, x.ToString());
                    string message = string.Format(Properties.Resources.DisplayPanelConnectFailPattern, m_displayDevice.FullName, x.Message);
                    DisplayMessageBox(message);
                }
                catch (RCDisplayServiceBase.ServiceException x)
                {
                        
                    LOG.ERROR(true, "Error attempting to get layout for: {0}: {1}", m_displayDevice.FullName, x.ToString());
                    string message = string.Format(Properties.Resources.DisplayPanelGetLayoutFailPattern, m_displayDevice.FullName, x.Message);
                    DisplayMessageBox(message);
                }
                catch (System.Exception x)
                {
                    LOG.ERROR(true, "Error attempting to get layout for: {0}: {1}", m_displayDevice.FullName, x.ToString());
                    string message = string.Format(Properties.Resources.DisplayPanelGetLayoutFailPattern, m_displayDevice.FullName, x.Message);
                    DisplayMessageBox(message);
                }
            }
            else
            {
                // Replies for another device, or arriving after a disconnect, are still completed
                // with EndGetCurrentLayout and then discarded. Any exception is swallowed,
                // including the one thrown when the service has already been cleared.
                try
                {
                    m_displayService.EndGetCurrentLayout(asyncResult);
                }
                catch (System.Exception)
                {
                    // nothing
                }

                if (device != null)
                {
                    LOG.WARN(true, "Ignoring Callback: OnGotLayout: for device: {0}", device.FullName);
                }
                else
                {
                    LOG.WARN(true, "Ignoring Callback: OnGotLayout: no device");
                }
            }
            
        }
        /// <summary>
        /// Timer-driven counterpart of OnGotLayout. It uses the same device check and the same path
        /// through ChangeLayout, but failures are only logged, with no message box.
        /// </summary>
        private void OnRefreshLayout(IAsyncResult asyncResult)
        {
            RCDevice device = asyncResult.AsyncState as RCDevice;
            if (device != null && m_displayDevice != null && device.DeviceID == m_displayDevice.DeviceID)
            {
                try
                {
                    RCLayout res = m_displayService.EndGetCurrentLayout(asyncResult);
                    ChangeLayout(res);
                }
                catch (RCDisplayServiceBase.NetworkException x)
                {
                    LOG.ERROR(true, "Error attempting to refresh layout for: {0}: {1}", m_displayDevice.FullName, x.ToString());
                }
                catch (RCDisplayServiceBase.ServiceException x)
                {
                    LOG.ERROR(true, "Error attempting to refresh layout for: {0}: {1}", m_displayDevice.FullName, x.ToString());
                }
                catch (System.Exception x)
                {
                    LOG.ERROR(true, "Error attempting to refresh layout for: {0}: {1}", m_displayDevice.FullName, x.ToString());
                }
            }
            else
            {
                try
                {
                    m_displayService.EndGetCurrentLayout(asyncResult);
                }
                catch (System.Exception)
                {
                    // nothing
                }
                if (device != null)
                {
                    LOG.WARN(true, "Ignoring Callback: OnRefreshLayout: for device: {0}", device.FullName);
                }
                else
                {
                    LOG.WARN(true, "Ignoring Callback: OnRefreshLayout: no device");
                }
            }
        }
        /// <summary>
        /// An empty array is stored as null so that the menu shows a disabled Layouts entry. If the
        /// request fails, the previous list is kept. Replies for another device are ignored.
        /// </summary>
        private void OnGotLayouts(IAsyncResult asyncResult)
        {
            RCDevice device = asyncResult.AsyncState as RCDevice;
            if (device != null && m_displayDevice != null && device.DeviceID == m_displayDevice.DeviceID)
            {
                try
                {
                    RCLayout[] layouts = m_displayService.EndGetLayouts(asyncResult);
                    if (layouts.Length > 0) m_supportedLayouts = layouts;
                    else m_supportedLayouts = null;
                }
                catch (RCDisplayServiceBase.NetworkException x)
                {
                    LOG.WARN(true, "Exception attempting to get supported layouts: {0}", x.ToString());
                }
                catch (RCDisplayServiceBase.ServiceException x)
                {
                    LOG.WARN(true, "Exception attempting to get supported layouts: {0}", x.ToString());
                }
                catch (System.Exception x)
                {
                    LOG.WARN(true, "Exception attempting to get supported layouts: {0}", x.ToString());
                }
                
            }
        }

        #endregion
        #region Menu Event Handlers
        /// <summary>
        /// The pane index comes from the Tag set in AddPaneStaticMenu. If reading it fails, the log
        /// shows -1.
        /// </summary>
        private void OnDisconnectMenuItemClick(object sender, System.EventArgs e)
        {
            int pane = -1;
            try
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                pane = (int)item.Tag;
                RCDisplayPane disp_pane = m_layoutPanel.ControlAt(pane) as RCDisplayPane;
                disp_pane.Disconnect();
            }
            catch (System.Exception x)
            {
                LOG.WARN(true, "Exception while attempting to disconnect pane: {0} :{1}", pane, x.ToString());
            }
            
        }

        /// <summary>
        /// After the device confirms the change, the current layout is requested again, so the
        /// panes follow the layout the device reports through OnGotLayout rather than the one that
        /// was requested.
        /// </summary>
        private void OnSetLayout(IAsyncResult asyncResult)
        {
            RCDevice device = asyncResult.AsyncState as RCDevice;
            if (device != null && m_displayDevice != null && device.DeviceID == m_displayDevice.DeviceID)
            {
                try
                {
                    m_displayService.EndSetLayout(asyncResult);
                    m_displayService.BeginGetCurrentLayout(new AsyncCallback(OnGotLayout), m_displayDevice);
                }
                catch (System.Exception x)
                {
                    LOG.WARN(true, "Exception received while attempting to change layout: {0}", x.ToString());
                }
            }
        }

        /// <summary>
        /// The Tag indexes m_supportedLayouts as it stands when the item is clicked. A bad index or
        /// a null service ends in the catch and is only logged.
        /// </summary>
        private void OnChangeLayoutMenuItemClick(object sender, EventArgs e)
        {
            int item_no = -1;
            try
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                item_no = (int)item.Tag;
                if (m_supportedLayouts != null)
                {
                    m_displayService.BeginSetLayout(m_supportedLayouts[item_no], new AsyncCallback(OnSetLayout), m_displayDevice);
                }
                else
                {
                    LOG.WARN(true, "Attempted to change layout when no layouts are supported.");
                }
            }
            catch (System.Exception x)
            {
                LOG.WARN(true, "Exception received while attempting to change layout: {0}", x.ToString());
            }
        }
        /// <summary>
        /// Disables polling for as long as the menu is open, then appends the layouts submenu built
        /// from the current list.
        /// </summary>
        private void OnPanelMenu_Opening(object sender, CancelEventArgs e)
        {
            SuspendTimer();
            ContextMenuStrip menu = sender as ContextMenuStrip;
            AddPaneDynamicMenu(menu);
        }
        /// <summary>
        /// Removes the layouts submenu before polling is re-enabled.
        /// </summary>
        private void OnPanelMenu_Closing(object sender, CancelEventArgs e)
        {
            ContextMenuStrip menu = sender as ContextMenuStrip;
            RemovePaneDynamicMenu(menu);

            ResumeTimer();
        }

        #region Timer Methods
        /// <summary>
        /// Copies the current RefreshTimer value into Interval, when it is positive, before
        /// stopping, so the next start uses it.
        /// </summary>
        private void ClearTimer()
        {
            if (m_refresh_interval > 0)
                m_refresh_timer.Interval = m_refresh_interval;
            m_refresh_timer.Enabled = false;
            m_refresh_timer.Stop();
        }
        /// <summary>
        /// Reapplies the interval and restarts polling. For example, a RefreshTimer of 2000 gives
        /// an Elapsed event about every 2 seconds.
        /// </summary>
        private void ResetTimer()
        {
            if (m_refresh_interval > 0)
                m_refresh_timer.Interval = m_refresh_interval;
            m_refresh_timer.Enabled = m_refresh_interval > 0;
            // An interval of zero leaves the timer stopped, so periodic layout polling is off
            // when RefreshTimer is 0.
            if (m_refresh_interval > 0)
            {
                m_refresh_timer.Start();
            }
        }
        /// <summary>
        /// No SynchronizingObject is set, so Elapsed is raised on a thread-pool thread;
        /// OnRefreshTimer therefore re-posts itself to the UI thread.
        /// </summary>
        private void InitTimer()
        {
            m_refresh_timer = new System.Timers.Timer();
            m_refresh_timer.Interval = m_refresh_interval;
            m_refresh_timer.Elapsed += new ElapsedEventHandler(OnRefreshTimer);
            m_refresh_timer.Enabled = false;
        }
        private void SuspendTimer()
        {
            m_refresh_timer.Enabled = false;
        }
        private void ResumeTimer()
        {
            m_refresh_timer.Enabled = true;
        }
        /// <summary>
        /// Once on the UI thread, it does nothing while disconnected. Otherwise it starts one
        /// current-layout request, tagged with the current device, whose reply goes to
        /// OnRefreshLayout.
        /// </summary>
        private void OnRefreshTimer(object sender, ElapsedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new OnRefreshTimerDelegate(OnRefreshTimer), new object[] { sender, e });
                return;
            }
            if (m_displayService == null) return;
            m_displayService.BeginGetCurrentLayout(new AsyncCallback(OnRefreshLayout), m_displayDevice);
        }
        #endregion
        #endregion
        #endregion
        #region Nested Classes

        #region Panel Images class
        // ** Panel Images class **
        // This class is needed to aggregate the images for use by subordinate panes
        public class PanelImages
        {
            /// <summary>
            /// These keys are shared by the display panel's image properties and by panes that look
            /// up images in the dictionary.
            /// </summary>
            public const string ConnectImage = "connect";
            public const string DisconnectImage = "disconnect";
            public const string EmptyImage = "empty";
            public const string ErrorImage = "error";
            public const string NoSnapshotImage = "nosnapshot";

            private Dictionary<string, Image> m_imageList;
            /// <summary>
            /// The names and m_defaultImages are parallel arrays: name i pairs with default image
            /// i. Both the constructor and SetImage depend on that order.
            /// </summary>
            private string[] m_defaultImageNames = new string[]{ PanelImages.ConnectImage,
                PanelImages.DisconnectImage,
                PanelImages.EmptyImage,
                PanelImages.ErrorImage,
                PanelImages.NoSnapshotImage };
            private Image[] m_defaultImages = new Image[]{ Properties.Resources.connecting_pane,
                Properties.Resources.disconnect_pane,
                Properties.Resources.empty_pane,
                Properties.Resources.error_pane,
                Properties.Resources.nosnapshot_pane };

            public PanelImages()
            {
                m_imageList = new Dictionary<string, Image>();
                for(int i = 0; i < m_defaultImageNames.Length; i++)
                {
                    m_imageList.Add(m_defaultImageNames[i], m_defaultImages[i]);
                }
            }
            /// <summary>
            /// An unknown key or a null key throws inside the indexer; that exception is caught and
            /// null is returned.
            /// </summary>
            public Image GetImage(string imageName)
            {
                try
                {
                    return m_imageList[imageName];
                }
                catch (Exception)
                {
                    return null;
                }
            }
            /// <summary>
            /// Passing a null image for a known name restores its default, while a null image for
            /// an unknown name changes nothing. A non-null image adds or replaces the entry under
            /// any name. Errors, such as a null name, are swallowed.
            /// </summary>
            public void SetImage(string imageName, Image image)
            {
                try
                {
                    if (image == null)
                    {
                        for (int i = 0; i < m_defaultImageNames.Length; i++)
                        {
                            if (m_defaultImageNames[i] == imageName)
                            {
                                m_imageList[imageName] = m_defaultImages[i];
                                break;
                            }
                        }
                    }
                    else
                    {
                        m_imageList[imageName] = image;
                    }
                }
                catch
                {
                    // nothing
                }
            }
        }
        #endregion
        #region Connection Exception Class
        /// <summary>
        /// The single exception type thrown by ConnectDisplay; underlying failures are kept as
        /// InnerException.
        /// </summary>
        public class ConnectionException : Exception
        {
            public ConnectionException()
            : base()
            {}
            public ConnectionException(string message)
            : base(message)
            {}
            public ConnectionException(string message, Exception innerException)
            : base(message, innerException)
            {}
        }
        #endregion
        /// <summary>
        /// Adapter set on RCNetDevMgr by ConnectDisplay; each lookup is forwarded to the device
        /// client's GetDeviceInfo.
        /// </summary>
        private class DeviceQuery : IRCDeviceQuery
        {
            public DeviceQuery(RCDeviceClient client)
            {
                m_client = client;
            }
            public RCDevice GetDevice(string deviceID)
            {
                return m_client.GetDeviceInfo(deviceID);
            }
            private RCDeviceClient m_client;
        }
        #endregion
        #region Nested Types
        /// <summary>
        /// Used with BeginInvoke to re-post calls onto the UI thread with their arguments.
        /// </summary>
        private delegate void ChangeLayoutDelegate(RCLayout layout);
        private delegate void ConnectDisplayDelegate(RCDevice parent, RCDevice displayDev);
        private delegate void OnRefreshTimerDelegate(object sender, ElapsedEventArgs e);
        private delegate void RefreshSnapshotsDelegate();
        private delegate void DisconnectDisplayDelegate();
        #endregion

        #region Member Variables
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Holds the panes. Its ControlLayout is the layout that ChangeLayout compares against and
        /// that LayoutDisplayPanel builds from.
        /// </summary>
        private RCLayoutPanel m_layoutPanel;
        /// <summary>
        /// The last VideoWall created by GetDisplayService.
        /// </summary>
        private VideoWall videoWall;
        private bool m_initPaneLayout;

        private PanelImages m_panelImages;

        /// <summary>
        /// Set together with m_displayService in ConnectDisplay and cleared in DisconnectDisplay.
        /// Every async callback compares its AsyncState device with this one.
        /// </summary>
        private RCDevice m_displayDevice;
        private IRCDisplayService m_displayService;

        /// <summary>
        /// Null when no list has arrived or the device reported none. Otherwise it is the array
        /// whose indexes the layout menu items carry.
        /// </summary>
        private RCLayout[] m_supportedLayouts;

        /// <summary>
        /// Created in InitTimer. It stays disabled until ResetTimer runs after a layout change.
        /// </summary>
        private System.Timers.Timer m_refresh_timer;

        private bool m_displayDeviceSupportEnabled;
        #endregion
    }
}
