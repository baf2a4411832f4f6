/*
 * Runs the main window shown after login. The constructor registers the video, map, config and
 * recordings views and their viewports on one shared view controller, and tool buttons then switch
 * between those views. The device tree, alarm stack, playback toolbar and timeline are kept in
 * step with whichever video viewer is selected. OnLoad restores the user's saved view and layout
 * from the server, and the first OnActivated run docks the map and video views before returning to
 * the saved view. Live video is gated by a CPU average sampled every two seconds, playback by user
 * and group permissions, and an inactivity monitor locks the screen until the user logs in again.
 * On close, the view, layout and per-slot devices are written as a byte array in the same field
 * order that GetSavedLayout reads back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using JALRINEX.DraviVexSuite.Manager.Controls;
using JALRINEX.DraviVexSuite.Manager.Dialogs;
using JALRINEX.DraviVexSuite.Manager.Properties;
using JALRINEX.DraviVexSuite.Manager.Views;
using JALRINEX.DraviVexSuite.ClientUI;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Layout;
using Galvoza.NetMedEx.Utility;

namespace JALRINEX.DraviVexSuite.Manager {
    /// <summary>
    /// 
    /// </summary>
    public class MainForm : BaseAsyncForm {

        #region Event Names

        /// <summary>
        /// Keys under which subscribers of the public events are stored through the base class's
        /// AddHandler and RemoveHandler, and under which CallEvent and CallEventAsync raise them.
        /// </summary>
        private const string ClientLoggedInEvent = "ClientLoggedInEvent";
        private const string ClientLoggedOutEvent = "ClientLoggedOutEvent";
        private const string DeviceTreeSelectionChangedEvent = "DeviceTreeSelectionChangedEvent";
        #endregion

        #region Private Constants

        private const string LayoutPath = "layout.conf";
        /// <summary>
        /// Limit on the averaged CPU percentage, used when the system setting cannot be read in the
        /// constructor; above it, live video authorisation is refused.
        /// </summary>
        private const float DefaultMaxCPUUtilisation = 80.0f;

        /// <summary>
        /// Names of the viewports registered in the constructor. VPFull and VPSpot share one
        /// multi-view viewport hosted in two different panels, so the same video viewers appear in
        /// either the full-screen or the spot area.
        /// </summary>
        private const string VPFull = "MainForm.FullViewPort";
        private const string VPSpot = "MainForm.SpotViewPort";
        private const string VPControls = "MainForm.ControlsViewPort";
        private const string VPConfig = "MainForm.ConfigViewPort";

        #endregion

        #region private static member variables

        /// <summary>
        /// The one live instance, set in the constructor and cleared in OnClosing once a close is
        /// allowed; Instance throws while it is null.
        /// </summary>
        private static MainForm sm_instance;

        #endregion

        #region private member variables

        /// <summary>
        /// Shared view controller that owns the viewports and raises ViewSelected for every view
        /// click.
        /// </summary>
        private RCViewController m_viewCtrl;

        /// <summary>
        /// Indexed by the Layouts enum, so the persisted layout integer and
        /// VPLayoutEventArgs.LayoutIndex must fall in 0 to Layouts.COUNT - 1.
        /// </summary>
        private VPLayout[] m_layouts;

        /// <summary>
        /// Starts as a 3-by-1 placeholder and is replaced in OnLoad from the persisted layout
        /// index; each later video docking uses whatever it holds.
        /// </summary>
        private VPLayout m_curVidLayout;
        private VPLayout m_lastVidLayout;

        // Has viewport spotlighted a view
        private bool m_fSpotSet;
        /// <summary>
        /// Popup menus shown under the video, playback and user tool buttons; their selection
        /// events drive layout changes, exit and password changes.
        /// </summary>
        private LayoutMenu m_layoutMenu;
        private UserMenu m_userMenu;
        /// <summary>
        /// Viewer whose toolbar and timeline are currently docked in the form; null until the first
        /// video view is selected.
        /// </summary>
        private DraviVexViewer m_curVidView;

        /// <summary>
        /// Created in OnLoad, so the InactivityTimeout setter and OnInactivityReactivated depend on
        /// OnLoad having run.
        /// </summary>
        private InactivityMonitor m_inactivityMonitor;
        /// <summary>
        /// Running CPU average, which starts at 1 so the first sample is folded in rather than
        /// taken alone.
        /// </summary>
        private float m_averageCpu = 1.0f;
        private float m_maxCpu = DefaultMaxCPUUtilisation;
        /// <summary>
        /// Result of the last CPU check, which becomes the answer to live video authorisation
        /// requests.
        /// </summary>
        private bool m_allowConnection = true;
        private PerformanceCounter m_cpuCounter;
        private PerformanceCounter m_ramCounter;
        /// <summary>
        /// Set to true during the first activation so that the next video docking loads the saved
        /// per-slot devices exactly once.
        /// </summary>
        private bool m_firstVideoView = false;
        /// <summary>
        /// Lock object that ReturnViewer holds while it checks and clears the spotlight state.
        /// </summary>
        private object syncRoot = new Object();
        private bool m_firstActivation = true;
        /// <summary>
        /// Last view other than Config, which the form returns to when the config screen closes and
        /// restores on first activation.
        /// </summary>
        private View m_previousView;

        /// <summary>
        /// Persisted user layout. PersistUserLayout and GetSavedLayout write and read it field by
        /// field, and DeviceViews maps a viewport slot number to the device ID shown there.
        /// </summary>
        [Serializable]
        class LayoutPersist
        {
            private int m_view;
            private int m_layout;
            private Dictionary<int, string> m_deviceViews;
            public int View { get { return m_view; } set { m_view = value; }}
            public int Layout { get { return m_layout; } set { m_layout = value; } }
            public Dictionary<int, string> DeviceViews { get { return m_deviceViews; } set { m_deviceViews = value; } }
        }

        /// <summary>
        /// Must be set before any ShowView call, because ShowView writes the current view into it;
        /// OnLoad sets it before its first ShowView.
        /// </summary>
        private LayoutPersist m_persistedLayout;

        // Cross session sync playback
        private bool m_fSyncPlayback;

        #endregion

        #region Constructors

        /// <summary>
        /// 
        /// </summary>
        public MainForm() : base() {
            // The single-instance rule is checked only when IsInRuntime is true, so a second
            // construction at run time throws while other construction skips the check.
            if ((IsInRuntime == true) &&
                (sm_instance != null)) {
                string msg = "Cannot initialise MainForm class more than once.";
                throw new InvalidOperationException(msg);
            }

            // A logged-in client is a precondition, since the status strip, permissions and server
            // settings below all read it.
            ParamCheck.True(Program.Client.IsLoggedIn);

            Program.Client.LoggedIn += OnClientLoggedIn;
            Program.Client.LoggedOut += OnClientLoggedOut;

            // The instance must be published and the viewer given the client before
            // InitializeComponent and the view registrations that follow can use them.
            sm_instance = this;
            // Static constructor cannot handle user access rights
            DraviVexViewer.SetStaticClient(Program.Client);

            InitializeComponent();

            Icon = Resources.icon_main;

            // Each view type is registered with the controller before any viewport can be docked
            // with it in ShowView.
            m_viewCtrl = RCViewController.GetInstance();
            DraviVexViewer.Register();
            MapView.Register();
            ConfigView.Register();
            // The config view reports its own closing through this delegate, which sends the form
            // back to m_previousView.
            ConfigView.MainFormInform = new ConfigView.MainFormInformDelegate(OnConfigScreenClosed);
            RecordingsView.Register();
            
            // Every view click goes through OnViewSelected, and every action a view asks
            // permission for goes through RequestAuthorisation.
            m_viewCtrl.ViewSelected += OnViewSelected;
            m_viewCtrl.AuthoriseAction = RequestAuthorisation;

            // The array length comes from Layouts.COUNT (6), and each slot is filled at its enum
            // index so that persisted layout integers map straight back to a layout.
            m_layouts = new VPLayout[(int)Layouts.COUNT];
            m_layouts[(int)Layouts.OneUp] = new VPLayout("Single", RCLayouts.OneUp);
            m_layouts[(int)Layouts.TwoByTwo] = new VPLayout("Quad", RCLayouts.TwoByTwo);
            m_layouts[(int)Layouts.OnePlusFive] = new VPLayout("1 + 5", RCLayouts.OnePlusFive);
            m_layouts[(int)Layouts.ThreeByThree] = new VPLayout("3 x 3", RCLayouts.ThreeByThree);
            m_layouts[(int)Layouts.TwoTopPlusEight] = new VPLayout("2 + 8", RCLayouts.TwoTopPlusEight);
            m_layouts[(int)Layouts.FourByFour] = new VPLayout("4 x 4", RCLayouts.FourByFour);

            // Placeholder layout that only lives until OnLoad sets the real one.
            m_curVidLayout = new VPLayout("Unused", RCLayouts.GetUniformLayout(3, 1));
            m_lastVidLayout = m_layouts[(int)Layouts.OneUp];

            // CompareViewers orders the viewers in this viewport so that connected video viewers
            // come before disconnected ones and non-viewer controls.
            RCMultiViewPort vidViewPort = new RCMultiViewPort("PelviVel.Views.Type.LocalVideo", m_layouts);
            vidViewPort.Comparison = CompareViewers;
            m_viewCtrl.RegisterViewPort(VPSpot, vidViewPort, m_viewSplit.Panel1);
            // VPFull and VPSpot register the same viewport object, so the video views move between
            // the spot panel and the full panel rather than being duplicated.
            m_viewCtrl.RegisterViewPort(VPFull, vidViewPort, m_fullPanel);
            m_viewCtrl.RegisterViewPort(VPControls, m_fullViewPort, m_fullPanel);
            RCViewPort configViewPort = new RCViewPort("PelviVel.Views.Type.Custom.Config");
            m_viewCtrl.RegisterViewPort(VPConfig, configViewPort, m_fullPanel);


            m_deviceTree.RootName = Resources.MainFormDevTreeRootName;
            // Only cameras, displays and outputs appear in the tree; outputs are the devices that
            // get the on/off context menu.
            m_deviceTree.FilterDeviceTypes = new string[] {
                    "PelviVel.Devices.Type.Camera",
                    "PelviVel.Devices.Type.Display",
                    "PelviVel.Devices.Type.Output"
                };

            // Fills the status labels right away, because the logged-in precondition above means
            // the strip has something to show before any login event arrives.
            UpdateStatusStrip();

            m_layoutMenu = new LayoutMenu();
            m_layoutMenu.LayoutSelected += OnLayoutMenuSelected;
            m_userMenu = new UserMenu();
            m_userMenu.ItemSelected += OnUserItemSelected;

            //create a server watching thread
            try {
                // If a counter or the CPU setting cannot be read, the catch swallows the error and
                // the monitor timer is never started. OnMonitorTimer then never runs,
                // m_allowConnection stays true, and m_maxCpu keeps its last value.
                m_cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                m_ramCounter = new PerformanceCounter("Memory", "Available MBytes");

                // The setting is read as a double and narrowed to float; for example, a stored 90
                // lets the average reach 90.0 before live video is refused.
                m_maxCpu = (float)SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.MaxCPUUsage.Integer").AsDouble;
                m_monitorTimer.Start();
            } catch { }
        }
        #endregion

        #region public static properties

        /// <summary>
        /// 
        /// </summary>
        [Browsable( false )]
        public static MainForm Instance {
            // Throws until the constructor has run, and again after a permitted close has cleared
            // the instance.
            get {
                if (sm_instance == null) {
                    string msg = "MainForm class has not been initialised";
                    throw new InvalidOperationException( msg );
                }

                return sm_instance;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// 
        /// </summary>
        [ Browsable( true ), Category( "Client" ) ]
        public event EventHandler LoggedIn {
            // Handlers are kept in the base class's keyed handler store under ClientLoggedInEvent;
            // OnClientLoggedIn raises them with CallEventAsync.
            add {
                AddHandler(ClientLoggedInEvent, value);
            }

            remove {
                RemoveHandler(ClientLoggedInEvent, value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [ Browsable( true ), Category( "Client" ) ]
        public event EventHandler LoggedOut {
            // Raised from OnClientLoggedOut through CallEventAsync, and only while the form
            // instance is still set.
            add {
                AddHandler(ClientLoggedOutEvent, value);
            }

            remove {
                RemoveHandler(ClientLoggedOutEvent, value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [ Browsable( true ), Category( "Client" ) ]
        public event DeviceTreeSelectionHandler DeviceTreeSelectionChanged {
            // Raised synchronously through CallEvent from OnDeviceTreeLocationSelected, carrying
            // either the selected device or the location path.
            add {
                this.AddHandler(DeviceTreeSelectionChangedEvent, value);
            }

            remove {
                this.RemoveHandler(DeviceTreeSelectionChangedEvent, value);
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Takes seconds and converts to milliseconds, so 300 becomes 300000; it requires the
        /// monitor that OnLoad creates.
        /// </summary>
        public double InactivityTimeout {
            set {
                m_inactivityMonitor.Interval = 1000.0f * value;
            }
        }

        /// <summary>
        /// Passed straight to the view controller, which applies it across every view.
        /// </summary>
        public bool ControlAspect {
            set {
                m_viewCtrl.GlobalAspect(value);
            }
        }

        /// <summary>
        /// Read by other code to check the CPU gate that OnMonitorTimer last computed.
        /// </summary>
        public bool AllowConnection {
            get {
                return m_allowConnection;
            }
        }

        /// <summary>
        /// Replaces the limit read from system settings; it takes effect at the next monitor tick.
        /// </summary>
        public float MaxCPUUtilisation {
            set {
                m_maxCpu = value;
            }
        }
        #endregion

        #region helper functions

        /// <summary>
        /// Permissions can be precomputed here if we want to.
        /// </summary>
        /// <param name="ctrl1"></param>
        /// <param name="ctrl2"></param>
        /// <returns></returns>
        int CompareViewers(Control ctrl1, Control ctrl2)
        {
            // The comparison sorts connected viewers first. Two controls that are not viewers
            // compare equal, a viewer sorts before a non-viewer (-1), and among viewers a
            // connected one sorts first. For example, connected A against disconnected B gives -1.
            if (ctrl1 == ctrl2)
                return 0;

            DraviVexViewer view1 = ctrl1 as DraviVexViewer;
            DraviVexViewer view2 = ctrl2 as DraviVexViewer;
            if (view1 == null)
            {
                if (view2 != null)
                    return 1;
                else
                    return 0;
            }
            else if (view2 == null)
                return -1;

            // Two viewers with the same connection state compare equal, so their relative order is
            // left to the caller's sort.
            if (view1.Viewer.IsConnected && view2.Viewer.IsConnected)
                return 0;
            else if (view1.Viewer.IsConnected)
                return -1;
            else if (view2.Viewer.IsConnected)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Answers controller authorisation requests. Playback goes through the permission check,
        /// live video uses the CPU gate and sync playback uses the remembered toolbar flag; any
        /// other action name is allowed.
        /// </summary>
        bool RequestAuthorisation(string action, object authObject)
        {
            bool fSuccess = false;
            switch (action)
            {
                case "JALRINEX.DraviVexSuite2.AuthActions.PlayBack":
                    // The auth object is cast to a string device ID, so a playback request must
                    // pass one.
                    fSuccess = RequestPlaybackAuthorization((string)authObject);
                    break;
                case "JALRINEX.DraviVexSuite2.AuthActions.LiveVideo":
                    fSuccess = m_allowConnection;
                    break;
                case "PelviVel.Views.AuthActionsSyncPlayback":
                    fSuccess = m_fSyncPlayback;
                    break;
                default:
                    fSuccess = true;
                    break;
            }

            return fSuccess;
        }

        bool RequestPlaybackAuthorization(string strDeviceID)
        {
            try
            {
                // Reads the first group returned for the current user; an empty result throws
                // inside the try and ends as a refusal.
                RCGroupQuery grpquery = new RCGroupQuery();
                grpquery.UserID = Program.UserClient.User.UserID;
                RCGroup group = Program.UserClient.QueryGroups(grpquery)[0];
                // Administrators, and users whose group grants create-playback on this device,
                // pass without a prompt.
                if (Program.Client.User.HasPermissions(new string[] { "PelviVel.Permission.Administration" }) ||
                    group.HasResourcePermission(strDeviceID, "PelviVel.Devices.Permission.CanCreatePlaybacks"))
                    return true;
                else if (Program.Client.User.HasPermissions(new string[] { "PelviVel.Users.Permission.CanViewWithSupervision" }))
                {
                    // Users with the supervised-view permission may still pass if the supervisor
                    // dialog returns Yes; any other dialog result falls through to a refusal.
                    ViewerAuthenticationDlg dlg = new ViewerAuthenticationDlg(Program.Client);
                    DialogResult result = dlg.ShowDialog();
                    if (result == DialogResult.Yes)
                        return true;
                }
            }
            catch (Exception)
            {
                // Any failure, whether a query error or an index or cast error, is treated as a
                // refusal rather than passed on to the view controller.
                return false;
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnToolButtonExportClick( object sender, EventArgs e) {
            // Checks the export button, clears the other tool buttons, then docks the recordings
            // view with its timeline hidden.
            ToggleToolButtons(sender as RCHoverButton);
            ShowView(View.Recordings);
        }

        /// <summary>
        /// 
        /// </summary>
        void UpdateStatusStrip() {
            // The user, server ID and server version labels depend on login state, while the
            // client version label is filled in every case.
            if (Program.Client.IsLoggedIn == true) {
                m_statusLoggedIn.Text = String.Format(Resources.MainFormStatusLoggedInPattern, Program.Client.User.Username,
                    Program.Client.ServerInfo.ServerID);
            }
            else {
                m_statusLoggedIn.Text = Resources.MainFormStatusNotLoggedIn;
            }

            m_statusClientVersion.Text = String.Format(Resources.MainFormStatusClientVersionPattern,
                AssemblyVersion.VersionString);

            if (Program.Client.IsLoggedIn == true) {
                m_statusServerVersion.Text = String.Format(Resources.MainFormStatusServerVersionPattern,
                    Program.Client.ServerInfo.ProductVersion);
            }
            else {
                m_statusServerVersion.Text = Resources.MainFormStatusNotLoggedIn;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnClientLoggedIn( object sender, EventArgs args ) {
            // Login events can arrive off the UI thread, so the call is re-posted through
            // BeginInvoke and the real work runs only on the form's thread.
            if (InvokeRequired) {
                BeginInvoke(new EventHandler(OnClientLoggedIn), sender, args);
                return;
            }

            UpdateStatusStrip();
            m_toolButtonUser.Enabled = true;

            // Subscribers to LoggedIn are notified after the status strip and user button have
            // been updated.
            CallEventAsync(ClientLoggedInEvent);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnClientLoggedOut(object sender, EventArgs args)
        {
            if (InvokeRequired)
            {
                // Posted back to the UI thread like the login handler, so the message box below is
                // owned by the form's thread.
                BeginInvoke(new EventHandler(OnClientLoggedOut), sender, args);
                return;
            }

            // Once a permitted close has cleared the instance, a late logout does nothing, so no
            // message box appears while the form is closing.
            if (sm_instance != null)
            {
                UpdateStatusStrip();
                m_toolButtonUser.Enabled = false;
                CallEventAsync(ClientLoggedOutEvent);

                MessageBox.Show(this, Resources.MainFormMsgServerLoggedOut, Resources.MainFormCaptionServerLoggedOut, MessageBoxButtons.OK,
                      MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Maps a view to the tool button that represents it, or null for a view without one, which
        /// leaves every button unchecked.
        /// </summary>
        RCHoverButton GetToolButton(View view)
        {
            RCHoverButton button = null;
            switch (view)
            {
                case Manager.MainForm.View.Video:
                    button = m_toolButtonLayout;
                    break;
                case View.Map:
                    button = m_toolButtonMap;
                    break;
                case View.Config:
                    button = m_toolButtonConfig;
                    break;
                case View.Recordings:
                    button = m_toolButtonExport;
                    break;
            }
            return button;
        }

        void ToggleToolButtons(View view)
        {
            // Looks up the button for the view, then checks that button and unchecks all others.
            RCHoverButton selectedButton = GetToolButton(view);
            ToggleToolButtons(selectedButton);
        }

        void ToggleToolButtons(RCHoverButton selected)
        {
            // The foreach casts every child of m_toolPanel to RCHoverButton, so the panel must
            // hold only those buttons, as InitializeComponent sets up.
            foreach (RCHoverButton toolButton in m_toolPanel.Controls)
                if (toolButton == selected)
                    toolButton.Checked = true;
                else
                    toolButton.Checked = false;
        }

        /// <summary>
        /// Undoes a double-click spotlight so the viewer returns to its slot in the layout before
        /// the view or layout changes.
        /// </summary>
        private void ReturnViewer()
        {
            lock (syncRoot)
            {
                // The spotlight lives on whichever shared viewport is visible: VPFull while the
                // full panel hides the normal controls, otherwise VPSpot.
                string viewPort = FullScreen ? VPFull : VPSpot;
                if (m_fSpotSet)
                {
                    m_viewCtrl.SetViewPortSpot(viewPort, null);
                    m_fSpotSet = false;
                }
            }
        }

        /// <summary>
        /// Revert big viewer to small viewer
        /// </summary>
        /// <param name="view"></param>
        void ShowView(View view)
        {
            // A spotlighted viewer is returned first, so a view or layout change never starts with
            // one viewer still enlarged.
            ReturnViewer();

            // Show specified view
            switch (view)
            {
                case View.Video:
                    // Live video uses the current layout, while the map, config and recordings
                    // views below always use the single-slot layout.
                    m_viewCtrl.DockViewPortWithView(VPSpot, "PelviVel.Views.Type.LocalVideo", m_curVidLayout);
                    // The per-slot devices saved on the server are applied the first time video is
                    // docked after OnActivated sets the flag, and never again.
                    if (m_firstVideoView == true) {
                        m_firstVideoView = false;
                        GetSavedViews();
                    }
                    ShowTimeLine(true);
                    break;

                case View.Map:
                    m_viewCtrl.DockViewPortWithView(VPSpot, "PelviVel.Views.Type.Map", m_layouts[(int)Layouts.OneUp]);
                    ShowTimeLine(true);
                    break;

                case View.Config:
                    m_viewCtrl.DockViewPortWithView(VPConfig, "PelviVel.Views.Type.Custom.Config", m_layouts[(int)Layouts.OneUp]);
                    ShowTimeLine(true);
                    break;
                case View.Recordings:
                    m_viewCtrl.DockViewPortWithView(VPSpot, "PelviVel.Views.Type.Custom.Recordings", m_layouts[(int)Layouts.OneUp]);
                    // Recordings is the only view that collapses the timeline panel.
                    ShowTimeLine(false);
                    break;
            }

            // The persisted view follows every ShowView call, so OnClosing saves whatever view was
            // last shown.
            m_persistedLayout.View = (int)view;

            // Config is left out so that closing the config screen can return to the view the user
            // came from.
            if (view != View.Config)
                m_previousView = view;
        }

        void ShowTimeLine(bool show)
        {
            // Collapsed equal to show means the panel's state is wrong for the request, so only
            // then is it flipped; for example, show=true with a collapsed panel expands it.
            if (m_viewSplit.Panel2Collapsed == show)
                m_viewSplit.Panel2Collapsed = !show;
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnToolButtonMapClick( object sender, EventArgs e) {
            // Checks the map button and unchecks the others, then docks the map view.
            ToggleToolButtons(sender as RCHoverButton);
            ShowView(View.Map);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnToolButtonConfigClick( object sender, EventArgs e) {
            // Config doesn't show as selected toolbutton
            ShowView(View.Config);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnToolButtonUserClick( object sender, EventArgs e) {
            // The user button is checked while its menu drops down underneath it.
            ToggleToolButtons(sender as RCHoverButton);
            m_userMenu.Show(sender as Control, DockStyle.Bottom);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnUserItemSelected( object sender, UserMenuEventArgs e) {
            // Only the Exit and ChangePassword commands are handled; any other command is ignored.
            switch (e.Command) {
                case "Exit":
                    // Close goes through OnClosing, so the permission check and exit confirmation
                    // still apply.
                    Close();
                    break;

                case "ChangePassword":
                    OnChangePassword();
                    break;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnChangePassword() {
            // Password change runs in two stages: the old password's hash is added to the user's
            // history here, and OnSetPasswordComplete trims the history on success or drops the
            // added entry on failure.
            ChangeOwnPasswordDlg dlg = new ChangeOwnPasswordDlg();

            // Nothing happens unless the dialog returns OK.
            if (dlg.ShowDialog(this) == DialogResult.OK) {
                // Without a user service client, neither the history nor the password can be
                // updated, so the attempt stops with a failure message.
                if (Program.UserClient == null)
                {
                    MessageBox.Show(this, Resources.UserConfigMsgPasswordChangeFail, Resources.UserConfigCaptionPasswordChangeFail, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    return;
                }

                //query current user info.
                RCUser[] users =
                    Program.UserClient.QueryUsers(new RCUserQuery(new string[] { Program.Client.User.UserID }));
                //check password history
                RCParam pwhistory = users[0]["JALRINEX.DraviVexSuite2.Param.PasswordHistory.String"];
                // The history is a newline-separated list of password hashes, read from the user's
                // parameter.
                string pwHistory = "";
                if (pwhistory != null)
                {
                    // Empty lines are dropped, so a blank entry written for an empty old password
                    // never counts as a history item.
                    string[] pass = pwhistory.AsString.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string p in pass)
                    {
                        // The new password is hashed with the same SecureHash scheme as the stored
                        // entries and compared against each one; any match stops the change before
                        // anything is written.
                        if (p == RCPassHasher.HashPassword(RCPassHasher.SecureHash, dlg.NewPassword))
                        {
                            //new password can't be the same as any of the existing password history
                            MessageBox.Show(this, Resources.UserConfigMsgPasswordInHistory, Resources.UserConfigCaptionPasswordChangeFail, MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                            // Returning here leaves both the history and the password unchanged.
                            return;
                        }
                    }

                    //grablong the history
                    pwHistory = pwhistory.AsString;
                }
                //update password history with the old password's hash (none for an empty one, which the server refuses)
                users[0].SetParam("JALRINEX.DraviVexSuite2.Param.PasswordHistory.String", pwHistory +
                    (dlg.OldPassword.Length == 0 ? "" : RCPassHasher.HashPassword(RCPassHasher.SecureHash, dlg.OldPassword)) + '\n');

                //begin executions
                Program.UserClient.UpdateUser(users[0]);
                // The history update above is sent before this call, so the old hash is already
                // stored when OnSetPasswordComplete runs.
                Program.UserClient.BeginSetUserPassword(Program.Client.User.UserID, dlg.OldPassword, dlg.NewPassword,
                    OnSetPasswordComplete, null);
            }
        }

        private void OnSetPasswordComplete(IAsyncResult asyncResult)
        {
            // The async completion arrives on another thread and is marshalled synchronously with
            // Invoke, so the queries and message boxes below run on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new AsyncCallback(OnSetPasswordComplete), asyncResult);
                return;
            }

            // The user is queried again so that the history includes the entry that
            // OnChangePassword appended.
            RCUser[] users = Program.UserClient.QueryUsers(new RCUserQuery(new string[] {Program.Client.User.UserID}));
            RCParam pwhistory = users[0]["JALRINEX.DraviVexSuite2.Param.PasswordHistory.String"];
            // The system-wide number of history entries to keep; when it is null, the history is
            // not trimmed.
            RCParam historyCount = SystemSettings.GetSystemSetting(Program.DeviceClient,
                                                                   "JALRINEX.DraviVexSuite2.Param.PasswordHistoryCount.Integer");

            // If the user has no history parameter, pass holds a single empty string; the success
            // path then trims nothing, and the failure path skips its rewrite.
            string pwHistory = "";
            string[] pass = new string[]{""};
            if (pwhistory != null)
            {
                pass = pwhistory.AsString.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            try
            {
                // This call throws if the password change failed, which sends control to the catch
                // block that undoes the history entry.
                Program.UserClient.EndSetUserPassword(asyncResult);
                //assume password is successfully set.
                //clean up history and store it
                if (historyCount != null && historyCount.AsInt16 < pass.Length)
                {
                    // Keeps only the newest historyCount entries. For example, with 5 entries and
                    // a count of 3, i runs from 2 to 4, so entries 2, 3 and 4 are kept.
                    for (int i = pass.Length - historyCount.AsInt16; i < pass.Length; i++)
                        pwHistory += pass[i] + '\n';
                    users[0].SetParam("JALRINEX.DraviVexSuite2.Param.PasswordHistory.String", pwHistory);
                    Program.UserClient.UpdateUser(users[0]);
                }

                MessageBox.Show(this, Resources.UserConfigMsgPasswordChangeSuccess, Resources.UserConfigCaptionPasswordChangeSuccess, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
            }
            catch
            {
                //remove the additional password history
                if (pwhistory != null)
                {
                    // Rewrites every entry except the last, which is the hash OnChangePassword
                    // appended. For example, the entries a, b, c become a, b.
                    for (int i = 0; i < pass.Length - 1; i++)
                        pwHistory += pass[i] + '\n';
                    users[0].SetParam("JALRINEX.DraviVexSuite2.Param.PasswordHistory.String", pwHistory);
                    Program.UserClient.UpdateUser(users[0]);
                }

                MessageBox.Show(this, Resources.UserConfigMsgPasswordChangeFail, Resources.UserConfigCaptionPasswordChangeFail, MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        void OnDeviceTreeLocationSelected( object sender, EventArgs e) {
            // Wired to both RootSelected and LocationSelected, so a selected device wins and the
            // location path is sent otherwise.
            DeviceTreeSelectionArgs args;

            String location = m_deviceTree.SelectedLocation;
            RCDevice device = m_deviceTree.SelectedDevice;

            if (device != null)
                args = new DeviceTreeSelectionArgs(device);
            else
                args = new DeviceTreeSelectionArgs(location);

            // Subscribers run synchronously inside the tree's selection event.
            CallEvent(DeviceTreeSelectionChangedEvent, args);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnFormClosing( object sender, FormClosingEventArgs e) {
            // When the client is no longer logged in, the form closes without a permission check
            // or prompt.
            if (Program.Client.IsLoggedIn == false) {
                return;
            }

            // Users who are neither admins nor holders of the close-application permission are
            // silently refused.
            if (!Program.IsAdminUser && !Program.UserClient.User.HasPermissions(new string[] { "JALRINEX.DraviVexSuite2.Perm.CloseApp" })) {
                e.Cancel = true;
                return;
            }

            // If user would like to exit...
            if (ConfirmExit()) {
                // Okay... continue normal behaviour
            }
            else {
                // Otherwise cancel exit
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        bool ConfirmExit() {
            // The No button is the default, so pressing Enter keeps the application open.
            DialogResult result = MessageBox.Show(Resources.MainFormMsgConfirmExit, Resources.MainFormCaptionConfirmExit,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

            return (result == DialogResult.Yes);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnViewSelected( object sender, ViewPortEventArgs e) {
            // Only local-video views that are DraviVexViewer instances change the toolbar,
            // timeline and spotlight; other view clicks are ignored here.
            if (e.View.ViewType == "PelviVel.Views.Type.LocalVideo" && e.View is DraviVexViewer) {
                DraviVexViewer view = e.View as DraviVexViewer;
                // The toolbar and timeline are re-docked only when a different viewer is selected.
                if (m_curVidView != view) {
                    SelectView(view);
                }

                // The timeline is enabled only while the selected viewer plays back recorded
                // video.
                if (m_curVidView.Viewer.IsPlayback == true) {
                    StatePlayback();
                }
                else {
                    StateLive();
                }

                // A double-click toggles the spotlight: the first one enlarges this viewer in the
                // visible viewport, and the next one returns it to its slot.
                if (m_curVidView.DoubleClicked == true) {
                    string vpFrom = FullScreen ? VPFull : VPSpot;
                    if (m_fSpotSet == true) {
                        m_viewCtrl.SetViewPortSpot(vpFrom, null);
                        m_fSpotSet = false;
                    }
                    else {
                        m_viewCtrl.SetViewPortSpot(vpFrom, ((IRCView)m_curVidView).Name);
                        m_fSpotSet = true;
                    }
                }

                // The flag is cleared every time, so a later single click does not toggle the
                // spotlight again.
                m_curVidView.DoubleClicked = false;
            }
        }

        /// <summary>
        /// Select a different DraviVexViewer
        /// </summary>
        /// <param name="newView"></param>
        private void SelectView(DraviVexViewer newView) {
            // The old toolbar's handlers are detached and its sync-playback choice is kept, so the
            // next toolbar inherits it and RequestAuthorisation can answer sync requests.
            if (m_curVidView != null) {
                PlaybackToolbar oldToolbar = m_curVidView.Toolbar;
                oldToolbar.PlaySelected -= OnPlaybackSelected;
                oldToolbar.PtzSelected -= OnPtzSelected;
                m_fSyncPlayback = oldToolbar.SynchronisedPlayback;
            }

            m_curVidView = newView;

            // Each viewer owns its toolbar and timeline, and the form hosts only the selected
            // viewer's pair, replacing whatever was docked before.
            PlaybackToolbar toolbar = m_curVidView.Toolbar;
            m_toolbarPanel.Controls.Clear();
            toolbar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left |
                AnchorStyles.Right;
            m_toolbarPanel.Controls.Add(toolbar, 0, 0);
            toolbar.PlaySelected += OnPlaybackSelected;
            toolbar.PtzSelected += OnPtzSelected;
            toolbar.SynchronisedPlayback = m_fSyncPlayback;

            PlaybackTimeLine timeLine = m_curVidView.TimeLine;
            m_viewSplit.Panel2Collapsed = false;
            // Panel2 is the fixed panel, so this leaves a 32-pixel timeline strip; a
            // 600-pixel-high split puts the splitter at 568.
            m_viewSplit.SplitterDistance = m_viewSplit.Height - 32;
            m_viewSplit.Panel2.Controls.Clear();
            m_viewSplit.Panel2.Controls.Add(timeLine);
            timeLine.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// 
        /// </summary>
        private void StateLive() {
            // In live mode the timeline stays visible but cannot be used.
            m_viewSplit.Panel2.Enabled = false;
        }

        private void StatePlayback() {
            m_viewSplit.Panel2.Enabled = true;
        }

        private void OnPtzSelected( object sender, EventArgs e) {
            // The timeline is disabled only when the sender is a PlaybackToolbar.
            PlaybackToolbar toolbar = (sender as PlaybackToolbar);
            if (toolbar != null) 
            {
                StateLive();
            }
        }

        private void OnPlaybackSelected(object sender, EventArgs e)
        {
            // Enables the timeline when the toolbar switches to playback.
            StatePlayback();
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnToolButtonVideoClick( object sender, EventArgs e) {
            // Adds the live state without removing the playback state, then switches the device
            // tree to live mode and reloads its devices before the layout menu opens.
            Program.Client.AppState.AddState("PelviVel.AppStates.LiveVideo");
            m_deviceTree.PlaybackMode = false;
            m_deviceTree.RefreshDevices();

            ToggleToolButtons(sender as RCHoverButton);
            m_layoutMenu.Show(sender as Control, DockStyle.Bottom);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnToolButtonPlaybackClick( object sender, EventArgs e) {
            // Any live video is stopped before playback mode is entered, and the live state is
            // removed so that only playback remains.
            if (Program.Client.AppState.HasLive()) {
                m_viewCtrl.StopAllVideo();
            }

            Program.Client.AppState.AddState("PelviVel.AppStates.Playback");
            Program.Client.AppState.RemoveState("PelviVel.AppStates.LiveVideo");
            // The tree is reloaded in playback mode before the layout menu is offered, so the
            // devices shown match the new mode.
            m_deviceTree.PlaybackMode = true;
            m_deviceTree.RefreshDevices();

            ToggleToolButtons(sender as RCHoverButton);
            m_layoutMenu.Show(sender as Control, DockStyle.Bottom);
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnLayoutMenuSelected( object sender, VPLayoutEventArgs e) {
            // Return current viewer to viewport...
            ReturnViewer();
            // LayoutIndex indexes m_layouts directly and must be a Layouts value below COUNT; it
            // is also stored so the choice is saved at close.
            m_curVidLayout = m_layouts[e.LayoutIndex];
            m_persistedLayout.Layout = e.LayoutIndex;
            ShowView(View.Video);
            // Runs after docking so that the new layout's slots can be checked for the active
            // viewer.
            SwitchViewer();
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnInactivityReactivated(object sender, EventArgs e)
        {
            // The monitor is paused while the login dialog is shown, so it cannot fire again in
            // the middle of a re-login.
            m_inactivityMonitor.Enabled = false;

            ScreenSaverLoginDlg loginDlg = new ScreenSaverLoginDlg(Program.Client.User.Username);

            bool retry = true;

            // Loops until the dialog is cancelled, the locked user logs in again, or an
            // administrator ends the application.
            while (retry == true)
            {
                if (loginDlg.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        RCUserInfo user = Program.UserClient.AuthenticateUser(loginDlg.Username,
                                                                              loginDlg.Password);

                        if (user == null)
                        {
                            // A failed authentication is turned into the same exception as a wrong
                            // user, so both show a message and the dialog is shown again.
                            throw new System.Security.SecurityException(Resources.LoginMsgInvalidDetails);
                        }

                        // Only the user who was locked out can unlock the screen; after that the
                        // loop ends and monitoring resumes.
                        if (user.Username == Program.Client.User.Username)
                        {
                            retry = false;
                            m_inactivityMonitor.Locked = false;
                        }
                        else
                        {
                            if (user.HasPermissions(new string[] { "PelviVel.Permission.Administration" }))
                            {
                                CancelEventArgs args = new CancelEventArgs();
                                // Another user with the administration permission may exit the
                                // application. If the exit is cancelled, retry is still true, so
                                // the dialog is shown again.
                                Application.Exit(args);
                                if (args.Cancel == false)
                                {
                                    // Returns without re-enabling the monitor, because the
                                    // application is exiting.
                                    return;
                                }
                            }
                            else
                            {
                                throw new System.Security.SecurityException(Resources.ScreensaverMsgNotLoggedInOrAdmin);
                            }
                        }
                    }
                    catch (System.Security.SecurityException se)
                    {
                        MessageBox.Show(this, se.Message, Resources.ScreensaverCaptionAuthFail, MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                    }
                }
                else
                {
                    // Cancelling leaves the loop without clearing Locked, and only re-enables the
                    // monitor.
                    retry = false;
                }
            }

            m_inactivityMonitor.Enabled = true;
        }

        private void OnToolButtonFullClick(object sender, EventArgs e)
        {
            ToggleToolButtons(sender as RCHoverButton);
            // Docks the video views in the full panel with the current layout; Escape in
            // ProcessCmdKey reverses this.
            m_viewCtrl.DockViewPortWithView(VPFull, "PelviVel.Views.Type.LocalVideo", m_curVidLayout);
        }

        private void OnMonitorTimer(object sender, EventArgs e)
        {
            // The timer is stopped while sampling and re-enabled at the end, so each 2000 ms
            // interval counts from the end of this handler.
            m_monitorTimer.Enabled = false;

            float currentCPU = m_cpuCounter.NextValue();
            // Halves toward each new sample. For example, an average of 60 and a sample of 100
            // give 80, which is still within a limit of 80, so live video stays allowed.
            if (m_averageCpu > 0)
                m_averageCpu = (m_averageCpu + currentCPU) / 2;

            // The gate compares the average rather than the single sample, so one short spike
            // above the limit does not refuse connections on its own.
            if (m_averageCpu <= m_maxCpu)
            {
                m_allowConnection = true;
            }
            else
            {
                m_allowConnection = false;
            }

            string cpu = m_averageCpu.ToString("F2");
            // Available memory in megabytes is shown next to the CPU average, which uses two
            // decimals.
            string ram = m_ramCounter.NextValue().ToString();
            m_statusProcessorRam.Text = string.Format(Resources.ProcessorAndRamUsage, cpu, ram);
            
            m_monitorTimer.Enabled = true;
        }

        private void GetSavedLayout()
        {
            //get the layout from server
            try
            {
                // Reads the byte layout that PersistUserLayout writes: Int32 view, Int32 layout,
                // Int32 count, then count pairs of an Int32 slot and a length-prefixed string
                // device ID.
                RCParam param = Program.Client.GetUserParam("JALRINEX.DraviVexSuite2.Param.PersistedLayout.ByteArray");
                byte[] obj = param.AsObject as byte[];
                MemoryStream stream = new MemoryStream(obj);
                BinaryReader reader = new BinaryReader(stream);
                LayoutPersist persist = new LayoutPersist();
                persist.View = reader.ReadInt32();
                persist.Layout = reader.ReadInt32();
                persist.DeviceViews = new Dictionary<int, string>();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int key = reader.ReadInt32();
                    persist.DeviceViews[key] = reader.ReadString();
                }
                m_persistedLayout = persist;
                stream.Close();
            }
            catch (Exception)
            {
                // A missing parameter, a non-byte value or truncated data all end up here and give
                // the defaults: video view, quad layout and no saved devices.
                m_persistedLayout = new LayoutPersist();
                m_persistedLayout.DeviceViews = new Dictionary<int, string>();
                m_persistedLayout.View = (int)View.Video;
                m_persistedLayout.Layout = (int) Layouts.TwoByTwo;
            }
        }

        private void GetSavedViews()
        {
            // Looks up each saved device ID on the server and places the device in its saved slot
            // of the full viewport.
            RCDeviceClient deviceClient =
                (RCDeviceClient)Program.Client.GetServiceClient(typeof(IRCDeviceManager));

            foreach (KeyValuePair<int, string> kvp in m_persistedLayout.DeviceViews)
            {
                try
                {
                    RCDevice device = deviceClient.GetDeviceInfo(kvp.Value);
                    // Devices that no longer exist return null and are skipped; any lookup error
                    // is swallowed, so the remaining slots still load.
                    if (device != null)
                    {
                        m_viewCtrl.SetViewPortDevice(VPFull, kvp.Key, device);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void OnActivated(object sender, EventArgs e)
        {
            // Runs once. m_previousView is captured first, because the ShowView calls overwrite
            // it.
            if (m_firstActivation == true)
            {
                m_firstActivation = false;
                View prev = m_previousView;
                // Docks the map and then the video view once. The video pass runs before the flag
                // is set, so the saved devices load at the next video docking, which is this call
                // when prev is Video.
                ShowView(View.Map);
                ShowView(View.Video);
                m_firstVideoView = true;
                ShowView(prev);
                // Also leaves the persisted view set to prev, since ShowView records every view it
                // shows.
                ToggleToolButtons(prev);
            }
        }

        private void OnConfigScreenClosed()
        {
            // Called through ConfigView.MainFormInform; m_previousView never holds Config, so this
            // leaves the config screen.
            ShowView(m_previousView);
            ToggleToolButtons(m_previousView);
        }

        protected override void OnLoad(EventArgs e)
        {
            // The image keys are the names the device tree uses to pick icons for each device type
            // and state.
            m_deviceTree.ImageListContainer = components;
            m_deviceTree.ImageListItems = new List<RCImageListItem>(new RCImageListItem[] {
                new RCImageListItem("PelviVel.Devices.Images.Group", Resources.devices_group),
                new RCImageListItem("PelviVel.Devices.Images.GroupSelected", Resources.devices_group_selected),
                new RCImageListItem("PelviVel.Devices.Images.Camera", Resources.devices_camera),
                new RCImageListItem("PelviVel.Devices.Images.CameraCommsLost", Resources.devices_camera_commslost),
                new RCImageListItem("PelviVel.Devices.Images.CameraSelected", Resources.devices_camera_selected),
                new RCImageListItem("PelviVel.Devices.Images.CameraCommsLostSelected", Resources.devices_camera_commslost),
                new RCImageListItem("PelviVel.Devices.Images.Trigger", Resources.devices_eventsource),
                new RCImageListItem("PelviVel.Devices.Images.TriggerSelected", Resources.devices_eventsource_selected),
                new RCImageListItem("PelviVel.Devices.Images.ComplexDevice", Resources.devices_other),
                new RCImageListItem("PelviVel.Devices.Images.ComplexDevice", Resources.devices_selected),
                new RCImageListItem("PelviVel.Devices.Images.Ptz", Resources.devices_ptz),
                new RCImageListItem("PelviVel.Devices.Images.Monitor", Resources.devices_monitor),
                new RCImageListItem("PelviVel.Devices.Images.Unknown", Resources.application_server),
                new RCImageListItem("PelviVel.Devices.Images.TreeRoot", Resources.devices_root),
                new RCImageListItem("PelviVel.Devices.Images.Output", Resources.outputicon),
                new RCImageListItem("PelviVel.Devices.Images.OutputSet", Resources.outputseticon),
                new RCImageListItem("PelviVel.Devices.Images.OutputCommsLost", Resources.outputcommslosticon)
            });
            // The tree and alarm stack need the logged-in client before they can list devices and
            // alarms.
            m_deviceTree.ShowCommsLostInAllChildren = true;
            m_deviceTree.SetClient(Program.Client);
            m_alarmStack.SetClient(Program.Client);

            // Always add live + playback state
            Program.Client.AppState.AddState("PelviVel.AppStates.LiveVideo");
            // Both states are set at startup; the video and playback buttons then add and remove
            // them.
            Program.Client.AppState.AddState("PelviVel.AppStates.Playback");

            // The splitter positions saved by OnClosing are restored from the application
            // settings.
            m_splitDevTreeMainView.SplitterDistance = Settings.Default.MainFormLeftPanelWidth;
            m_splitDevTreeAlarms.SplitterDistance = Settings.Default.MainFormLeftTopPanelHeight;

            // Defaults are set before the optional server load, so m_persistedLayout is never null
            // here even when loading is switched off or fails.
            m_persistedLayout = new LayoutPersist();
            m_persistedLayout.DeviceViews = new Dictionary<int,string>();
            m_persistedLayout.View = (int)View.Video;
            m_persistedLayout.Layout = (int) Layouts.TwoByTwo;
            RCParam loadPersistedLayout = SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.LoadPersistedLayout.Bool");
            // The server copy is used only when the system setting is on and
            // Program.IsDraviVexFull is true.
            if (loadPersistedLayout != null && loadPersistedLayout.AsBoolean && Program.IsDraviVexFull)
            {
                GetSavedLayout();
            }
            // The stored layout integer must be within 0 to 5, or this array lookup throws.
            m_curVidLayout = m_layouts[m_persistedLayout.Layout];
            View v = (View)m_persistedLayout.View;
            
            // A saved Config view is replaced by Video unless the user has the administration
            // permission.
            if (v == View.Config && 
                !Program.UserClient.User.HasPermissions(new string[] { "PelviVel.Permission.Administration" }))
                v = View.Video;

            // Video is docked first whatever was saved; the saved view is shown on first
            // activation through m_previousView.
            ShowView(View.Video);

            // Overwrites the Video value that the ShowView call above just recorded.
            m_previousView = v;

            // Turn on/off timeline & remove viewer
            PlaybackToolbar toolbar = new PlaybackToolbar(null);
            m_toolbarPanel.Controls.Clear();
            toolbar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left |
                AnchorStyles.Right;
            m_toolbarPanel.Controls.Add(toolbar, 0, 0);

            PlaybackTimeLine timeLine = new PlaybackTimeLine(null);
            m_viewSplit.Panel2Collapsed = false;
            m_viewSplit.SplitterDistance = m_viewSplit.Height - 32;
            // The placeholder timeline starts disabled, matching live mode.
            m_viewSplit.Panel2.Enabled = false;
            m_viewSplit.Panel2.Controls.Clear();
            m_viewSplit.Panel2.Controls.Add(timeLine);
            timeLine.Dock = DockStyle.Fill;

            // Connect inactivity monitor
            m_inactivityMonitor = new InactivityMonitor();
            // Monitor events are delivered on the form's thread, so OnInactivityReactivated can
            // show dialogs directly.
            m_inactivityMonitor.SynchronizingObject = this;
            m_inactivityMonitor.Enabled = true;
            // The system setting is in seconds and is converted to milliseconds, the same as in
            // InactivityTimeout.
            m_inactivityMonitor.Interval = 1000.0f * SystemSettings.GetSystemSetting(Program.DeviceClient,
                "JALRINEX.DraviVexSuite2.Param.InactivityTimeout.Integer").AsDouble;
            m_inactivityMonitor.Reactivated += OnInactivityReactivated;
            // only operator and alarm users will poll alarms
            if (!Program.UserClient.User.HasPermissions(new string[] { "PelviVel.Alarms.Permission.CanPollAlarms" }))
                if (!Program.UserClient.User.HasPermissions(new string[] { "PelviVel.Permission.Administration" }))
                    m_splitDevTreeAlarms.Panel2Collapsed = true;

            //disabled buttons in DraviVex Lite
            m_toolButtonMap.Enabled = Program.IsDraviVexFull;
            // Config stays available unless Program.IsDraviVexFull is false and the username is
            // exactly "operator".
            m_toolButtonConfig.Enabled = Program.IsDraviVexFull || !Program.UserClient.User.Username.Equals("operator");

            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            // Activating the form raises Activated, so OnActivated's first-run view setup happens
            // once the form is on screen.
            Activate();
            base.OnShown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // OnFormClosing is called here instead of through the FormClosing event. A plain
            // CancelEventArgs is wrapped so its Cancel flag can be read back.
            FormClosingEventArgs closingArgs = e as FormClosingEventArgs ?? new FormClosingEventArgs(CloseReason.None, e.Cancel);
            OnFormClosing(this, closingArgs);
            e.Cancel = closingArgs.Cancel;
            // A refused close still reaches the base handler with Cancel set, but nothing is saved
            // and the instance stays published.
            if (e.Cancel)
            {
                base.OnClosing(e);
                return;
            }

            // Cleared before saving, so a logout arriving during shutdown no longer shows its
            // message box.
            sm_instance = null;

            Settings.Default.MainFormLeftPanelWidth = m_splitDevTreeMainView.SplitterDistance;
            Settings.Default.MainFormLeftTopPanelHeight = m_splitDevTreeAlarms.SplitterDistance;

            // Splitter positions are saved locally on every permitted close; the layout is saved
            // on the server only when Program.IsDraviVexFull is true.
            Settings.Default.Save();

            if (Program.IsDraviVexFull)
            {
                //cached all the last layout and views
                LayoutPersist persist = new LayoutPersist();
                // View and layout are copied before the ShowView calls below, which would
                // otherwise overwrite the persisted view with Video.
                persist.Layout = m_persistedLayout.Layout;
                persist.View = m_persistedLayout.View;
                switch(persist.View)
                {
                    case (int)View.Config:
                    case (int)View.Map:
                    case (int)View.Recordings:
                        //sometimes App is closed in config/map/recordinggs screen.
                        //in that case we just saved the previous saved view/layout/deviceviews
                        ShowView(View.Video);
                        break;
                }

                // Slot-to-device map of the live viewers in the full viewport.
                persist.DeviceViews = m_viewCtrl.GetViewPortLiveDevices(VPFull);
                //FIX for DraviVex Lite, remove invisible devices from the persist
                List<int> removeList = new List<int>();
                foreach (KeyValuePair<int, string> kvp in persist.DeviceViews)
                {
                    DraviVexViewer viewer = m_viewCtrl.GetViewFromViewPort(VPFull, kvp.Key) as DraviVexViewer;
                    // Viewers still starting video or playback are dropped from the saved map, so
                    // only settled views are restored next time.
                    if (viewer.State == ViewState.STARTING_PLAYBACK ||
                        viewer.State == ViewState.STARTING_VIDEO)
                    {
                        removeList.Add(kvp.Key);
                    }
                }

                foreach (int i in removeList)
                {
                    persist.DeviceViews.Remove(i);
                }

                switch (persist.View)
                {
                    case (int)View.Config:
                    case (int)View.Map:
                    case (int)View.Recordings:
                        //sometimes App is closed in config/map/recordinggs screen.
                        //in that case we just saved the previous saved view/layout/deviceviews
                        ShowView((View)persist.View);
                        break;
                }

                try
                {
                    // The write is sent asynchronously; only exceptions thrown while building or
                    // sending it are logged, and closing continues either way.
                    PersistUserLayout(persist);
                }
                catch (System.Exception ex)
                {
                    RCLog.WARN("MainForm", "Failed to save layout.conf file: {0}.", ex.Message);
                }
            }

            base.OnClosing(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape leaves full screen by docking the controls viewport again and the video views
            // back into the spot panel. The key is always passed on to the base class afterwards.
            if (keyData == Keys.Escape)
            {
                // If full screen...
                if (FullScreen == true) {
                    ToggleToolButtons(View.Video);

                    m_viewCtrl.DockViewPort(VPControls);
                    m_viewCtrl.DockViewPortWithView(VPSpot, "PelviVel.Views.Type.LocalVideo", m_curVidLayout);
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Save the viewport layout, devices and view of the user on the server
        /// </summary>
        /// <param name="persist"></param>
        void PersistUserLayout( LayoutPersist persist)
        {
            // Writes the format that GetSavedLayout reads, in the same field order. Any change
            // here needs the matching change there, or saved layouts fall back to the defaults.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(persist.View);
            writer.Write(persist.Layout);
            writer.Write(persist.DeviceViews.Count);
            foreach (KeyValuePair<int, string> kvp in persist.DeviceViews)
            {
                writer.Write(kvp.Key);
                // Null device IDs are written as empty strings, because BinaryWriter.Write(string)
                // rejects null.
                writer.Write(kvp.Value ?? "");
            }
            writer.Flush();

            //send the layout down to server
            byte[] data = stream.ToArray();
            stream.Close();
            RCParam user = new RCParam("JALRINEX.DraviVexSuite2.Param.PersistedLayout.ByteArray", data);
            // The bytes are sent to the server as a user parameter; the form does not wait for the
            // result.
            Program.Client.SetUserParamAsync(user);
        }

        #endregion

        #region Output implementation
        private void OnTriggerOutputClicked(object sender, EventArgs e)
        {
            ToolStripDropDownItem menuItemClicked = (sender as ToolStripDropDownItem);
            // The device comes from the menu's Tag, which OnDeviceRightClicked sets before showing
            // the menu; both menu items share this handler.
            RCDevice device = menuItemClicked.Owner.Tag as RCDevice;
            if (device != null && device.DeviceType == "PelviVel.Devices.Type.Output")
            {
                try
                {
                    RCDeviceServiceClient deviceServiceClient =
                        Program.Client.GetServiceClient(typeof(IRCDeviceServiceManager)) as RCDeviceServiceClient;
 
                    // The match is a substring of each service's type name, and ServiceExecute
                    // lists the services again and runs the method on each one that matches.
                    IRCNetServiceProxy[] services = deviceServiceClient.ListDeviceServices(device.DeviceID);
                    foreach (IRCNetServiceProxy service in services)
                    {
                        if (service.ServiceType.ToString().Contains("IRCOutputService"))
                        {
                            // Perform a remote function with parameter(s)
                            ServiceExecute(device.DeviceID, "IRCOutputService",
                                "BeginSetOutput", new object[] { device.DeviceID, menuItemClicked == m_menuSwitchON, null, null });
                        }
                    }
                }
                catch (Exception ex)
                {
                    RCLog.WARN("MainForm", "Encountered a problem while retrieving outputservice for device {0}: {1}", device.DeviceID, ex.Message);
                }
            }
        }

        private void OnDeviceRightClicked(object sender, RCTargetEventArgs e)
        {
            //show context menu when an output device is right clicked
            RCDevice device = e.Target as RCDevice;
            // Only output devices get the context menu; right-clicking anything else does nothing.
            if (device != null && device.DeviceType == "PelviVel.Devices.Type.Output")
            {
                m_treeContextMenu.Tag = device;
                m_treeContextMenu.Show(Control.MousePosition);
            }
        }

        private void ServiceExecute(string deviceID, string serviceName, string method, params object[] args)
        {
            try
            {
                RCDeviceServiceClient deviceServiceClient =
                    Program.Client.GetServiceClient(typeof(IRCDeviceServiceManager)) as RCDeviceServiceClient;
                // Every service whose type name contains serviceName is called with the same
                // method and arguments; errors are logged and not rethrown.
                IRCNetServiceProxy[] services = deviceServiceClient.ListDeviceServices(deviceID);
                foreach (IRCNetServiceProxy service in services)
                {
                    if (service.ServiceType.ToString().Contains(serviceName))
                    {
                        // Perform a remote function with parameter(s)
                        service.Execute(method, args);
                    }
                }
            }
            catch (Exception ex)
            {
                RCLog.WARN("MainForm", "Encountered a problem while executing a service for device {0}: {1}", deviceID, ex.Message);
            }
        }

        #endregion
        /// <summary>
        /// Values index m_layouts and are stored as integers in the saved layout, so reordering
        /// them changes how saved data is read; COUNT must stay last.
        /// </summary>
        enum Layouts
        {
            OneUp = 0,
            TwoByTwo,
            OnePlusFive,
            ThreeByThree,
            TwoTopPlusEight,
            FourByFour,

            COUNT // 6
        };

        /// <summary>
        /// Stored as an integer in the saved layout and compared as integers in OnClosing, so
        /// values must keep their order.
        /// </summary>
        enum View
        {
            Video = 0,
            Map,
            Config,
            Recordings
        }
        #region private member properties
        /// <summary>
        /// True when the normal controls viewport is hidden, which is the state the full-view
        /// button and Escape switch between.
        /// </summary>
        private bool FullScreen {
            get {
                return !m_fullViewPort.Visible;
            }
        }
        #endregion

        /// <summary>
        /// If the active viewer is not part of the current layout, select the first viewer
        /// </summary>
        private void SwitchViewer()
        {
            // Check for the presence of the current view
            bool viewPresent = false;
            // Searches the slots of the new layout in the full viewport for the active viewer,
            // comparing by ViewID.
            for (int i = 0; i < m_curVidLayout.Layout.Count; i++)
            {
                DraviVexViewer view = m_viewCtrl.GetViewFromViewPort(VPFull, i) as DraviVexViewer;
                if (m_curVidView != null && view != null && view.ViewID == m_curVidView.ViewID)
                {
                    viewPresent = true;
                    break;
                }
            }

            // Select the first viewer if active viewer is not present in new layout
            if (viewPresent == false)
            {
                // If the active viewer is not in the new layout, the first slot's viewer is
                // clicked so that the toolbar and timeline follow a visible viewer; an empty first
                // slot leaves things as they are.
                DraviVexViewer view = m_viewCtrl.GetViewFromViewPort(VPFull, 0) as DraviVexViewer;
                if (view != null)
                {
                    view.DoClick();
                }
            }
        }
        #region Windows Form Designer generated code

        private SplitContainer m_splitDevTreeMainView;
        private RCDeviceTree m_deviceTree;
        private StatusStrip m_statusStrip;
        /// <summary>
        /// Contains the whole normal UI and is hidden in full screen, which is how the FullScreen
        /// property tells the two states apart.
        /// </summary>
        private RCViewPort m_fullViewPort;
        private ToolStripStatusLabel m_statusLoggedIn;
        private ToolStripStatusLabel m_statusClientVersion;
        private ToolStripStatusLabel m_statusServerVersion;
        private SplitContainer m_splitDevTreeAlarms;
        private AlarmStack m_alarmStack;
        /// <summary>
        /// Holds only RCHoverButton controls, as ToggleToolButtons requires.
        /// </summary>
        private FlowLayoutPanel m_toolPanel;
        private RCHoverButton m_toolButtonUser;
        private RCHoverButton m_toolButtonLayout;
        private RCHoverButton m_toolButtonMap;
        private RCHoverButton m_toolButtonConfig;
        private TableLayoutPanel m_toolbarPanel;
        /// <summary>
        /// Panel1 hosts the spot video viewport, and the fixed Panel2 hosts the selected viewer's
        /// timeline.
        /// </summary>
        private SplitContainer m_viewSplit;
        private RCHoverButton m_toolButtonExport;
        private RCHoverButton m_toolButtonFull;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Ticks every 2000 ms on the UI thread, but only if the constructor managed to start it.
        /// </summary>
        private System.Windows.Forms.Timer m_monitorTimer;
        private ToolStripStatusLabel m_statusProcessorRam;
        private Panel m_fullPanel;
        private RCHoverButton m_toolButtonPlayback;
        /// <summary>
        /// Shown for output devices; its Tag carries the right-clicked device to
        /// OnTriggerOutputClicked.
        /// </summary>
        private ContextMenuStrip m_treeContextMenu;
        private ToolStripMenuItem m_menuSwitchON;
        private ToolStripMenuItem m_menuSwitchOFF;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The container owns the timer and the context menu, so disposing it releases them
            // with the form.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree: the full panel holds the full viewport, the viewport holds the
        /// main split, and the left side holds the tool buttons, the tree and alarms. It wires
        /// clicks, tree events and Activated to the handlers above, and starts with the timeline
        /// panel collapsed.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_splitDevTreeMainView = new System.Windows.Forms.SplitContainer();
            this.m_toolbarPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_toolPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_toolButtonUser = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_toolButtonLayout = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_toolButtonFull = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_toolButtonMap = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_toolButtonConfig = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_toolButtonExport = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_toolButtonPlayback = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.m_splitDevTreeAlarms = new System.Windows.Forms.SplitContainer();
            this.m_deviceTree = new JaldeMex.CCTV.UI.RCDeviceTree();
            this.m_alarmStack = new JALRINEX.DraviVexSuite.Manager.Controls.AlarmStack();
            this.m_viewSplit = new System.Windows.Forms.SplitContainer();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_statusLoggedIn = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_statusProcessorRam = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_statusClientVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_statusServerVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_fullViewPort = new JaldeMex.CCTV.UI.RCViewPort();
            this.m_monitorTimer = new System.Windows.Forms.Timer(this.components);
            this.m_fullPanel = new System.Windows.Forms.Panel();
            this.m_treeContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_menuSwitchON = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menuSwitchOFF = new System.Windows.Forms.ToolStripMenuItem();
            this.m_splitDevTreeMainView.Panel1.SuspendLayout();
            this.m_splitDevTreeMainView.Panel2.SuspendLayout();
            this.m_splitDevTreeMainView.SuspendLayout();
            this.m_toolPanel.SuspendLayout();
            this.m_splitDevTreeAlarms.Panel1.SuspendLayout();
            this.m_splitDevTreeAlarms.Panel2.SuspendLayout();
            this.m_splitDevTreeAlarms.SuspendLayout();
            this.m_viewSplit.SuspendLayout();
            this.m_statusStrip.SuspendLayout();
            this.m_fullViewPort.SuspendLayout();
            this.m_fullPanel.SuspendLayout();
            this.m_treeContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_splitDevTreeMainView
            // 
            this.m_splitDevTreeMainView.BackColor = System.Drawing.Color.FromArgb(35, 40, 45);
            resources.ApplyResources(this.m_splitDevTreeMainView, "m_splitDevTreeMainView");
            this.m_splitDevTreeMainView.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.m_splitDevTreeMainView.Name = "m_splitDevTreeMainView";
            // 
            // m_splitDevTreeMainView.Panel1
            // 
            this.m_splitDevTreeMainView.Panel1.BackColor = System.Drawing.Color.FromArgb(35, 40, 45);
            this.m_splitDevTreeMainView.Panel1.Controls.Add(this.m_toolbarPanel);
            this.m_splitDevTreeMainView.Panel1.Controls.Add(this.m_toolPanel);
            this.m_splitDevTreeMainView.Panel1.Controls.Add(this.m_splitDevTreeAlarms);
            // 
            // m_splitDevTreeMainView.Panel2
            // 
            this.m_splitDevTreeMainView.Panel2.BackColor = System.Drawing.Color.FromArgb(35, 40, 45);
            this.m_splitDevTreeMainView.Panel2.Controls.Add(this.m_viewSplit);
            resources.ApplyResources(this.m_splitDevTreeMainView.Panel2, "m_splitDevTreeMainView.Panel2");
            // 
            // m_toolbarPanel
            // 
            this.m_toolbarPanel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.m_toolbarPanel, "m_toolbarPanel");
            this.m_toolbarPanel.Name = "m_toolbarPanel";
            // 
            // m_toolPanel
            // 
            this.m_toolPanel.Controls.Add(this.m_toolButtonUser);
            this.m_toolPanel.Controls.Add(this.m_toolButtonLayout);
            this.m_toolPanel.Controls.Add(this.m_toolButtonFull);
            this.m_toolPanel.Controls.Add(this.m_toolButtonMap);
            this.m_toolPanel.Controls.Add(this.m_toolButtonConfig);
            this.m_toolPanel.Controls.Add(this.m_toolButtonExport);
            this.m_toolPanel.Controls.Add(this.m_toolButtonPlayback);
            resources.ApplyResources(this.m_toolPanel, "m_toolPanel");
            this.m_toolPanel.Name = "m_toolPanel";
            // 
            // m_toolButtonUser
            // 
            resources.ApplyResources(this.m_toolButtonUser, "m_toolButtonUser");
            this.m_toolButtonUser.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_toolButtonUser.ImageDisable")));
            this.m_toolButtonUser.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_toolButtonUser.ImageHover")));
            this.m_toolButtonUser.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_toolButtonUser.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_user;
            this.m_toolButtonUser.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_toolButtonUser.ImageNormal")));
            this.m_toolButtonUser.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_toolButtonUser.ImageSelected")));
            this.m_toolButtonUser.MultiClipSpacer = 1;
            this.m_toolButtonUser.Name = "m_toolButtonUser";
            this.m_toolButtonUser.Click += new System.EventHandler(this.OnToolButtonUserClick);
            // 
            // m_toolButtonLayout
            // 
            resources.ApplyResources(this.m_toolButtonLayout, "m_toolButtonLayout");
            this.m_toolButtonLayout.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_toolButtonLayout.ImageDisable")));
            this.m_toolButtonLayout.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_toolButtonLayout.ImageHover")));
            this.m_toolButtonLayout.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_toolButtonLayout.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_layout;
            this.m_toolButtonLayout.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_toolButtonLayout.ImageNormal")));
            this.m_toolButtonLayout.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_toolButtonLayout.ImageSelected")));
            this.m_toolButtonLayout.MultiClipSpacer = 1;
            this.m_toolButtonLayout.Name = "m_toolButtonLayout";
            this.m_toolButtonLayout.Click += new System.EventHandler(this.OnToolButtonVideoClick);
            // 
            // m_toolButtonFull
            // 
            resources.ApplyResources(this.m_toolButtonFull, "m_toolButtonFull");
            this.m_toolButtonFull.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_toolButtonFull.ImageDisable")));
            this.m_toolButtonFull.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_toolButtonFull.ImageHover")));
            this.m_toolButtonFull.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_toolButtonFull.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_full;
            this.m_toolButtonFull.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_toolButtonFull.ImageNormal")));
            this.m_toolButtonFull.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_toolButtonFull.ImageSelected")));
            this.m_toolButtonFull.MultiClipSpacer = 1;
            this.m_toolButtonFull.Name = "m_toolButtonFull";
            this.m_toolButtonFull.Click += new System.EventHandler(this.OnToolButtonFullClick);
            // 
            // m_toolButtonMap
            // 
            resources.ApplyResources(this.m_toolButtonMap, "m_toolButtonMap");
            this.m_toolButtonMap.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_toolButtonMap.ImageDisable")));
            this.m_toolButtonMap.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_toolButtonMap.ImageHover")));
            this.m_toolButtonMap.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_toolButtonMap.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_maps;
            this.m_toolButtonMap.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_toolButtonMap.ImageNormal")));
            this.m_toolButtonMap.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_toolButtonMap.ImageSelected")));
            this.m_toolButtonMap.MultiClipSpacer = 1;
            this.m_toolButtonMap.Name = "m_toolButtonMap";
            this.m_toolButtonMap.Click += new System.EventHandler(this.OnToolButtonMapClick);
            // 
            // m_toolButtonConfig
            // 
            resources.ApplyResources(this.m_toolButtonConfig, "m_toolButtonConfig");
            this.m_toolButtonConfig.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_toolButtonConfig.ImageDisable")));
            this.m_toolButtonConfig.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_toolButtonConfig.ImageHover")));
            this.m_toolButtonConfig.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_toolButtonConfig.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_config;
            this.m_toolButtonConfig.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_toolButtonConfig.ImageNormal")));
            this.m_toolButtonConfig.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_toolButtonConfig.ImageSelected")));
            this.m_toolButtonConfig.MultiClipSpacer = 1;
            this.m_toolButtonConfig.Name = "m_toolButtonConfig";
            this.m_toolButtonConfig.Click += new System.EventHandler(this.OnToolButtonConfigClick);
            // 
            // m_toolButtonExport
            // 
            resources.ApplyResources(this.m_toolButtonExport, "m_toolButtonExport");
            this.m_toolButtonExport.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_toolButtonExport.ImageDisable")));
            this.m_toolButtonExport.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_toolButtonExport.ImageHover")));
            this.m_toolButtonExport.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_toolButtonExport.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_backup;
            this.m_toolButtonExport.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_toolButtonExport.ImageNormal")));
            this.m_toolButtonExport.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_toolButtonExport.ImageSelected")));
            this.m_toolButtonExport.MultiClipSpacer = 1;
            this.m_toolButtonExport.Name = "m_toolButtonExport";
            this.m_toolButtonExport.Click += new System.EventHandler(this.OnToolButtonExportClick);
            // 
            // m_toolButtonPlayback
            // 
            resources.ApplyResources(this.m_toolButtonPlayback, "m_toolButtonPlayback");
            this.m_toolButtonPlayback.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_toolButtonPlayback.ImageDisable")));
            this.m_toolButtonPlayback.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_toolButtonPlayback.ImageHover")));
            this.m_toolButtonPlayback.ImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_toolButtonPlayback.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.mm_playback;
            this.m_toolButtonPlayback.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_toolButtonPlayback.ImageNormal")));
            this.m_toolButtonPlayback.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_toolButtonPlayback.ImageSelected")));
            this.m_toolButtonPlayback.MultiClipSpacer = 1;
            this.m_toolButtonPlayback.Name = "m_toolButtonPlayback";
            this.m_toolButtonPlayback.Click += new System.EventHandler(this.OnToolButtonPlaybackClick);
            // 
            // m_splitDevTreeAlarms
            // 
            resources.ApplyResources(this.m_splitDevTreeAlarms, "m_splitDevTreeAlarms");
            this.m_splitDevTreeAlarms.BackColor = System.Drawing.Color.FromArgb(35, 40, 45);
            this.m_splitDevTreeAlarms.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.m_splitDevTreeAlarms.Name = "m_splitDevTreeAlarms";
            // 
            // m_splitDevTreeAlarms.Panel1
            // 
            this.m_splitDevTreeAlarms.Panel1.BackColor = System.Drawing.Color.FromArgb(35, 40, 45);
            this.m_splitDevTreeAlarms.Panel1.Controls.Add(this.m_deviceTree);
            resources.ApplyResources(this.m_splitDevTreeAlarms.Panel1, "m_splitDevTreeAlarms.Panel1");
            // 
            // m_splitDevTreeAlarms.Panel2
            // 
            this.m_splitDevTreeAlarms.Panel2.Controls.Add(this.m_alarmStack);
            resources.ApplyResources(this.m_splitDevTreeAlarms.Panel2, "m_splitDevTreeAlarms.Panel2");
            // 
            // m_deviceTree
            // 
            this.m_deviceTree.AllowDrop = true;
            this.m_deviceTree.BackColor = System.Drawing.SystemColors.Window;
            this.m_deviceTree.CanRearrange = false;
            resources.ApplyResources(this.m_deviceTree, "m_deviceTree");
            this.m_deviceTree.ForeColor = System.Drawing.SystemColors.Control;
            this.m_deviceTree.Name = "m_deviceTree";
            this.m_deviceTree.SelectedDevice = null;
            this.m_deviceTree.DeviceRightClicked += new JaldeMex.CCTV.UI.RCTargetEventHandler(this.OnDeviceRightClicked);
            this.m_deviceTree.RootSelected += new System.EventHandler(this.OnDeviceTreeLocationSelected);
            this.m_deviceTree.LocationSelected += new System.EventHandler(this.OnDeviceTreeLocationSelected);
            // 
            // m_alarmStack
            // 
            resources.ApplyResources(this.m_alarmStack, "m_alarmStack");
            this.m_alarmStack.BackColor = System.Drawing.Color.FromArgb(173, 183, 194);
            this.m_alarmStack.Name = "m_alarmStack";
            // 
            // m_viewSplit
            // 
            resources.ApplyResources(this.m_viewSplit, "m_viewSplit");
            this.m_viewSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.m_viewSplit.Name = "m_viewSplit";
            this.m_viewSplit.Panel2Collapsed = true;
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.BackColor = System.Drawing.Color.FromArgb(35, 40, 45);
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_statusLoggedIn,
            this.m_statusProcessorRam,
            this.m_statusClientVersion,
            this.m_statusServerVersion});
            resources.ApplyResources(this.m_statusStrip, "m_statusStrip");
            this.m_statusStrip.Name = "m_statusStrip";
            // 
            // m_statusLoggedIn
            // 
            this.m_statusLoggedIn.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.m_statusLoggedIn.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.user;
            resources.ApplyResources(this.m_statusLoggedIn, "m_statusLoggedIn");
            this.m_statusLoggedIn.Name = "m_statusLoggedIn";
            this.m_statusLoggedIn.Spring = true;
            // 
            // m_statusProcessorRam
            // 
            this.m_statusProcessorRam.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.m_statusProcessorRam.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.record_refresh;
            this.m_statusProcessorRam.Name = "m_statusProcessorRam";
            resources.ApplyResources(this.m_statusProcessorRam, "m_statusProcessorRam");
            // 
            // m_statusClientVersion
            // 
            this.m_statusClientVersion.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.m_statusClientVersion.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.application_client;
            this.m_statusClientVersion.Name = "m_statusClientVersion";
            resources.ApplyResources(this.m_statusClientVersion, "m_statusClientVersion");
            // 
            // m_statusServerVersion
            // 
            this.m_statusServerVersion.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.m_statusServerVersion.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.application_server;
            this.m_statusServerVersion.Name = "m_statusServerVersion";
            resources.ApplyResources(this.m_statusServerVersion, "m_statusServerVersion");
            // 
            // m_fullViewPort
            // 
            this.m_fullViewPort.BackColor = System.Drawing.Color.FromArgb(35, 40, 45);
            this.m_fullViewPort.Controls.Add(this.m_splitDevTreeMainView);
            resources.ApplyResources(this.m_fullViewPort, "m_fullViewPort");
            this.m_fullViewPort.Mode = JaldeMex.CCTV.UI.RCViewPortMode.RVPM_FULLSCREEN;
            this.m_fullViewPort.Name = "m_fullViewPort";
            // 
            // m_monitorTimer
            // 
            this.m_monitorTimer.Interval = 2000;
            this.m_monitorTimer.Tick += new System.EventHandler(this.OnMonitorTimer);
            // 
            // m_fullPanel
            // 
            this.m_fullPanel.Controls.Add(this.m_fullViewPort);
            resources.ApplyResources(this.m_fullPanel, "m_fullPanel");
            this.m_fullPanel.Name = "m_fullPanel";
            // 
            // m_treeContextMenu
            // 
            this.m_treeContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuSwitchON,
            this.m_menuSwitchOFF});
            this.m_treeContextMenu.Name = "m_treeContextMenu";
            resources.ApplyResources(this.m_treeContextMenu, "m_treeContextMenu");
            // 
            // m_menuSwitchON
            // 
            this.m_menuSwitchON.Name = "m_menuSwitchON";
            resources.ApplyResources(this.m_menuSwitchON, "m_menuSwitchON");
            this.m_menuSwitchON.Click += new System.EventHandler(this.OnTriggerOutputClicked);
            // 
            // m_menuSwitchOFF
            // 
            this.m_menuSwitchOFF.Name = "m_menuSwitchOFF";
            resources.ApplyResources(this.m_menuSwitchOFF, "m_menuSwitchOFF");
            this.m_menuSwitchOFF.Click += new System.EventHandler(this.OnTriggerOutputClicked);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.Controls.Add(this.m_fullPanel);
            this.Controls.Add(this.m_statusStrip);
            this.Name = "MainForm";
            this.Activated += new System.EventHandler(this.OnActivated);
            this.m_splitDevTreeMainView.Panel1.ResumeLayout(false);
            this.m_splitDevTreeMainView.Panel2.ResumeLayout(false);
            this.m_splitDevTreeMainView.ResumeLayout(false);
            this.m_toolPanel.ResumeLayout(false);
            this.m_splitDevTreeAlarms.Panel1.ResumeLayout(false);
            this.m_splitDevTreeAlarms.Panel2.ResumeLayout(false);
            this.m_splitDevTreeAlarms.ResumeLayout(false);
            this.m_viewSplit.ResumeLayout(false);
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.m_fullViewPort.ResumeLayout(false);
            this.m_fullPanel.ResumeLayout(false);
            this.m_treeContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
