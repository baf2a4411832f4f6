using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using JALRINEX.DraviVexSuite.ClientUI.Properties;

using JaldeMex.CCTV.UI;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Utility;
using JaldeMex.CCTV.Client;
using System.Reflection;
using System.Timers;
using System.Globalization;

namespace JALRINEX.DraviVexSuite.ClientUI
{
    /// <summary>
    /// 
    /// Control to extend the JaldeMex RCViewer, adding PTZ control function.
    /// 
    /// </summary>
    public class DraviVexViewer : RCAsyncControl, IRCView, IRCPlayerControl, IRCPlayer
    {
        // ----------------------------------------------------------------
        // Constants
        // ----------------------------------------------------------------
        //
        private const String UnhandledOpEvent = "UnhandledOpEvent";
        /// <summary>
        /// Key into the base class handler list. The Selected accessors and CallEventAsync must use
        /// this same string.
        /// </summary>
        private const String SelectedEvent = "SelectedEvent";

        /// <summary>
        /// Licence parameter name. If it is present, the static constructor starts the demo
        /// countdown.
        /// </summary>
        private const String DraviVexDemoParam = "JALRINEX.DraviVexSuite.DemoTimeout.TimeSpan";

        /// <summary>
        /// The same string is used to register the type and is returned by ViewType, so the two
        /// always agree.
        /// </summary>
        private const String VIEW_TYPE = "PelviVel.Views.Type.LocalVideo";

        // ----------------------------------------------------------------
        // Private members
        // ----------------------------------------------------------------
        //
        private System.ComponentModel.IContainer components;
        private RCViewer m_rcViewer;
        private RCPtzUnit m_ptzUnit;
        private System.Windows.Forms.ToolTip m_toolTip;
        private System.Windows.Forms.ContextMenuStrip m_vidMenu;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.Panel m_highlightPanel;
        private System.Windows.Forms.ToolStripMenuItem digitalZoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem snapshotToolStripMenuItem;
        private System.Windows.Forms.Label m_labelSourceName;

        // Static reference to the last Client to connect to the Server used by this Control
        private static RCServerClient sm_client = null;

        // Index used for Unique ID used by this specific instance of the Control
        private static int sm_index = 0;

        // True if the Control is currently being used by the Standalone player EXE. False otherwise
        private bool m_isStandalonePlayer = false;

        // Current PTZ settings
        // Caution should be taken changing these values
        private double m_pan = 0;
        /// <summary>
        /// m_pan and m_tilt hold percentages from -100 to 100, rounded to one decimal, with tilt
        /// positive upwards.
        /// </summary>
        private double m_tilt = 0;
        /// <summary>
        /// This holds the raw wheel delta while optical zoom is running, or 0 when it is not. A
        /// value of 0 lets OnMouseWheel send the first zoom request.
        /// </summary>
        private double m_zoom = 0;

        // Mouse button down state
        private bool m_mouseDown = false;

        // Timer to fake the zoom motion
        private System.Threading.Timer m_zoomTimer;

        // Digital zoom port
        private Rectangle m_zoomPort = Rectangle.Empty;

        // Associated PTZ Id
        private String m_ptzId = null;

        // Double click flag
        private bool m_fDblClicked = false;

        // The GUID from the groups file
        private Guid m_id;
        private Guid m_groupID = System.Guid.Empty;

        // Sync Playback Event Handler
        private SyncPlaybackHandler m_playbackNotifier;

        // Authorisation Action event Handler
        private AuthActionHandler m_authActionEvent = null;

        // Device recording infomation
        private RCDevRec[] m_recordings = null;
        private RCDevRec m_selectedRecording = null;
        private RCDevice m_device = null;
        private RCServerClient m_client = null;

        // Playback bar
        private PlaybackToolbar m_playBar = null;

        // Playback time line
        private PlaybackTimeLine m_timeLine = null;

        // Validation State
        private ViewState m_state = ViewState.Idle;

        // Highlighted State
        private bool m_highlight;

        // Keep aspect ration of stream
        private bool m_controlAspect = false;

        // Name
        private String m_strName = "DraviVex View #" + (System.Threading.Interlocked.Increment(ref sm_index)).ToString();

        // Loss of target comms
        private bool m_commsAreLost = false;

        // DraviVex Demo Mode
        private static bool sm_isDemo = false;
        private static System.Timers.Timer sm_demoTimer = null;
        private static System.Drawing.Image sm_demoImage = null;

        // Demo timeout notification
        private static event EventHandler sm_demoTimeout;

        /// <summary>
        /// Sinbleton property used to set the ServerClient instance.
        /// 
        /// </summary>
        /// <param name="client">RCServerClient reference</param>
        public static void SetStaticClient(RCServerClient client)
        {
            //Set the sm_client singleton if there is no client
            if (sm_client == null)
            {
                // The first client set wins. Later calls are ignored, so every view picks up the
                // same shared client in OnLoad.
                sm_client = client;
            }
        }

        /// <summary>
        ///  Registration function called by Control Library loader during initialisation
        /// </summary>
        public static void Register()
        {
            //This Control does not have a Client attached during initialisation and therefore cannot
            //use the RCViewController.ViewTypeCreator mechanism

            RCViewController.GetInstance().RegisterViewType(VIEW_TYPE, typeof(DraviVexViewer), true);
        }

        /// <summary>
        /// This runs once per process and is shared by every view. Demo mode is armed only when the
        /// licence parameter exists. Any exception is swallowed, because a throwing type
        /// initializer would make the class unusable.
        /// </summary>
        static DraviVexViewer()
        {
            try
            {
                RCParam param = RCUILib.GetLicenseParam(DraviVexDemoParam);
                if (param != null)
                {
                    sm_demoTimer = new System.Timers.Timer();
                    // The interval is the licence TimeSpan in milliseconds, so 30 minutes gives
                    // 1,800,000. A value of zero or less makes the Interval setter throw, which
                    // the catch below absorbs.
                    sm_demoTimer.Interval = param.AsTimeSpan.TotalMilliseconds;
                    // AutoReset false makes the timeout fire once.
                    sm_demoTimer.AutoReset = false;
                    // Elapsed runs on a thread-pool thread, so every instance handler must marshal
                    // to the UI thread.
                    sm_demoTimer.Elapsed += new ElapsedEventHandler(OnDemoTimeOut);
                    sm_demoTimer.Start();

                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    // The name must match the embedded resource exactly, including its namespace
                    // prefix.
                    Stream _imageStream = _assembly.GetManifestResourceStream("JALRINEX.DraviVexSuite.ClientUI.invalid.png");
                    sm_demoImage = new Bitmap(_imageStream);
                }
            } 
            catch { }
        }

        /// <summary>
        /// The flag is set before the event is raised, so any DisplayState call that runs
        /// afterwards overlays the demo image. Subscribers receive a null sender.
        /// </summary>
        private static void OnDemoTimeOut(object sender, ElapsedEventArgs e)
        {
            sm_isDemo = true;
            if (sm_demoTimer != null)
            {
                sm_demoTimer.Stop();
            }
            if (sm_demoTimeout != null)
            {
                sm_demoTimeout(null, new EventArgs());
            }
        }

        private static bool IsDemo { get { return sm_isDemo; } }
        private static Image DemoImage { get { return sm_demoImage; } }

        #region Designed Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DraviVexViewer));
            this.m_rcViewer = new JaldeMex.CCTV.UI.RCViewer();
            this.m_vidMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.digitalZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.snapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ptzUnit = new JaldeMex.CCTV.UI.RCPtzUnit();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_highlightPanel = new System.Windows.Forms.Panel();
            this.m_labelSourceName = new System.Windows.Forms.Label();
            this.m_vidMenu.SuspendLayout();
            this.m_highlightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_rcViewer
            // 
            this.m_rcViewer.AllowDrop = true;
            resources.ApplyResources(this.m_rcViewer, "m_rcViewer");
            this.m_rcViewer.BackColor = System.Drawing.Color.Black;
            this.m_rcViewer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_rcViewer.ContextMenuStrip = this.m_vidMenu;
            this.m_rcViewer.DisconnectButton = null;
            this.m_rcViewer.FastFowardButton = null;
            this.m_rcViewer.FullScreen = false;
            this.m_rcViewer.FullScreenButton = null;
            this.m_rcViewer.GotoEndButton = null;
            this.m_rcViewer.GotoStartButton = null;
            this.m_rcViewer.IgnorePlaybackDrops = true;
            this.m_rcViewer.Logo = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.logo_viewer;
            this.m_rcViewer.MaintainAspect = false;
            this.m_rcViewer.Name = "m_rcViewer";
            this.m_rcViewer.OverlayPlacement = JaldeMex.CCTV.UI.RCAnchor.Center;
            this.m_rcViewer.PauseButton = null;
            this.m_rcViewer.PlaybackStartOffsetFromEnd = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.m_rcViewer.PlaybackStartOffsetFromStart = System.TimeSpan.Parse("-10675199.02:48:05.4775808");
            this.m_rcViewer.PlayBackwardButton = null;
            this.m_rcViewer.PlayForwardButton = null;
            this.m_rcViewer.RecordButton = null;
            this.m_rcViewer.RewindButton = null;
            this.m_rcViewer.ScaleLogo = true;
            this.m_rcViewer.SnapShotButton = null;
            this.m_rcViewer.Speed = 0;
            this.m_rcViewer.StepBackwardButton = null;
            this.m_rcViewer.StepForwardButton = null;
            this.m_rcViewer.StopButton = null;
            this.m_rcViewer.VideoOverlay = null;
            this.m_rcViewer.VideoWallConnectImage = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.videowall_connecting_pane;
            this.m_rcViewer.VideoWallDisconnectImage = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.videowall_disconnect_pane;
            this.m_rcViewer.VideoWallEmptyImage = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.videowall_empty_pane;
            this.m_rcViewer.VideoWallErrorImage = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.videowall_error_pane;
            this.m_rcViewer.VideoWallNoSnapshotImage = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.videowall_nosnapshot_pane;
            this.m_rcViewer.Watermark = null;
            this.m_rcViewer.ZoomRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.m_rcViewer.ConnectionFailed += new RCTargetEventHandler(OnViewerConnectionFailed);
            this.m_rcViewer.Snapshot += new RCSnapshotHandler(this.OnViewerSnapshot);
            this.m_rcViewer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnViewerMouseUp);
            this.m_rcViewer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnViewerMouseMove);
            this.m_rcViewer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnViewerMouseDown);
            // 
            // m_vidMenu
            // 
            this.m_vidMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.disconnectToolStripMenuItem,
            this.digitalZoomToolStripMenuItem,
            this.snapshotToolStripMenuItem});
            this.m_vidMenu.Name = "m_vidMenu";
            resources.ApplyResources(this.m_vidMenu, "m_vidMenu");
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            resources.ApplyResources(this.disconnectToolStripMenuItem, "disconnectToolStripMenuItem");
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.OnMenuDisconnectClick);
            // 
            // digitalZoomToolStripMenuItem
            // 
            this.digitalZoomToolStripMenuItem.CheckOnClick = true;
            this.digitalZoomToolStripMenuItem.Name = "digitalZoomToolStripMenuItem";
            resources.ApplyResources(this.digitalZoomToolStripMenuItem, "digitalZoomToolStripMenuItem");
            this.digitalZoomToolStripMenuItem.Click += new System.EventHandler(this.OnMenuDigitalZoom);
            // 
            // snapshotToolStripMenuItem
            // 
            this.snapshotToolStripMenuItem.Name = "snapshotToolStripMenuItem";
            resources.ApplyResources(this.snapshotToolStripMenuItem, "snapshotToolStripMenuItem");
            this.snapshotToolStripMenuItem.Click += new System.EventHandler(this.OnMenuSnapshot);
            // 
            // m_ptzUnit
            // 
            this.m_ptzUnit.BackColor = System.Drawing.Color.FromArgb(((byte)(255)), ((byte)(255)), ((byte)(128)));
            resources.ApplyResources(this.m_ptzUnit, "m_ptzUnit");
            this.m_ptzUnit.Name = "m_ptzUnit";
            this.m_ptzUnit.PTZTimeout = 0;
            this.m_ptzUnit.Disconnected += new System.EventHandler(this.OnPtzDisconnected);
            // 
            // m_highlightPanel
            // 
            this.m_highlightPanel.BackColor = System.Drawing.Color.Black;
            this.m_highlightPanel.Controls.Add(this.m_labelSourceName);
            this.m_highlightPanel.Controls.Add(this.m_rcViewer);
            resources.ApplyResources(this.m_highlightPanel, "m_highlightPanel");
            this.m_highlightPanel.Name = "m_highlightPanel";
            // 
            // m_labelSourceName
            // 
            resources.ApplyResources(this.m_labelSourceName, "m_labelSourceName");
            this.m_labelSourceName.BackColor = System.Drawing.Color.Black;
            this.m_labelSourceName.ForeColor = System.Drawing.Color.White;
            this.m_labelSourceName.Name = "m_labelSourceName";
            // 
            // DraviVexViewer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_highlightPanel);
            this.Controls.Add(this.m_ptzUnit);
            this.DoubleBuffered = true;
            this.Name = "DraviVexViewer";
            this.m_vidMenu.ResumeLayout(false);
            this.m_highlightPanel.ResumeLayout(false);
            this.m_highlightPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// 
        /// Constructor
        /// 
        /// </summary>
        public DraviVexViewer()
            : base()
        {
            // Each instance adds a handler to the static demo-timeout event in this constructor.
            // Dispose must remove it, or the static event keeps the control reachable and calls it
            // after disposal.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            //Create a unique ID persisted for the lifetime of this control
            m_id = System.Guid.NewGuid();

            //Register the event to recognise when demo timeout occurs
            sm_demoTimeout += new EventHandler(OnDemoTimeout);

            //Designer code
            this.InitializeComponent();

            //Instantiate the PlaybackToolBar Toolbar
            m_playBar = new PlaybackToolbar(this);
            m_playBar.PlaySelected += new EventHandler(OnPlaySelected);
            m_playBar.PtzSelected += new EventHandler(OnPtzSelected);
            m_playBar.LiveSelected += new EventHandler(OnLiveSelected);
            m_playBar.DateTimeChange += new EventHandler(OnDateTimeChange);

            //Instantiate the PlaybackTimeLine
            m_timeLine = new PlaybackTimeLine(this);
            m_timeLine.TimeLine.Viewer = m_rcViewer;

            // Caution: Infect style of "Text!yyyy:MM:dd HH:mm:ss fff" is "Text!yyyy年--月--日--HH时--mm分--ss秒",
            // you only input "Text!yyyy--年--月--日--HH时--mm分--ss秒", you are wrong!

            // Fix date format
            // For DateTimeFormat Check "http://msdn.microsoft.com/en-us/library/0c899ak8%28VS.80%29.aspx"
            string format = String.Format("{0} {1}",
                DateTimeFormatInfo.CurrentInfo.ShortDatePattern,
                DateTimeFormatInfo.CurrentInfo.LongTimePattern);

            //Add the sub second fraction
            if (!format.Contains("f"))
            {
                // A fraction of a second is appended after the last seconds specifier, and only
                // when the pattern has none yet. For en-US, "M/d/yyyy h:mm:ss tt" becomes
                // "M/d/yyyy h:mm:ss.fff tt". A pattern with no 's' is left unchanged.
                int last = format.LastIndexOf("s");
                if (last >= 0)
                {
                    // The culture's decimal separator is used, so de-DE gives "dd.MM.yyyy
                    // HH:mm:ss,fff". The separator is copied into the format as a literal.
                    String milliFormat = String.Format("{0}fff",
                        NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                    format = format.Insert(last + 1, milliFormat);
                }
            }

            m_playBar.VideoClock.Format = format;

            //Instantiate the zoom timer
            m_zoomTimer = new System.Threading.Timer(OnZoomTimer, null, -1, -1);

            //Register for the Viewer events
            m_rcViewer.Connected += new EventHandler(OnViewerConnected);
            m_rcViewer.Disconnected += new EventHandler(OnViewerDisconnected);
            m_rcViewer.BeforeConnect += new RCCancelConnectHandler(OnViewerBeforeConnect);
            m_rcViewer.PlayStarted += new EventHandler(OnPlayStarted);
            m_rcViewer.PlayStopped += new EventHandler(OnPlayStopped);
            m_rcViewer.PlaybackNotifications += new SyncPlaybackHandler(this.ForwardPlaybackNotification);
            m_rcViewer.PlaySpeedChanged += new EventHandler(OnPlaySpeedChanged);
            this.m_rcViewer.DoubleClick += new EventHandler(OnViewerDoubleClick);

            //Register for the viewer UI events
            m_playBar.SpeedSlider.Scroll += new EventHandler(OnSpeedSetRequest);

            //Viewer control plumbing
            m_rcViewer.PlayForwardButton = m_playBar.ButtonPlayForward;
            m_rcViewer.PlayBackwardButton = m_playBar.ButtonPlayReverse;
            m_rcViewer.PauseButton = m_playBar.ButtonStopPause;
            m_rcViewer.GotoStartButton = m_playBar.ButtonSkipBack;
            m_rcViewer.GotoEndButton = m_playBar.ButtonSkipForward;
            m_rcViewer.StepForwardButton = m_playBar.ButtonStepForward;
            m_rcViewer.StepBackwardButton = m_playBar.ButtonStepBack;
            m_rcViewer.DragDrop += new System.Windows.Forms.DragEventHandler(OnRCViewerDragDrop);

            //Clock plumbing 
            m_playBar.VideoClock.Viewer = m_rcViewer;

            //Create PTZ Unit wrapper for UI entry
            m_ptzUnit.PTZProvider = new RCPtzTranslator(m_rcViewer.PTZControl);
        }

        /// <summary>
        /// 
        /// RCViewer drop callback
        /// 
        /// </summary>
        private void OnRCViewerDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Check the drag data type and that we have a client
            if (e.Data.GetDataPresent(typeof(RCDragOperation)) &&
                e.Data.GetDataPresent(typeof(RCDevice)) && DevClient != null)
            {
                // Drop operation metadata
                RCDragOperation rcOperation = e.Data.GetData(typeof(RCDragOperation)) as RCDragOperation;

                // Is this a recording?
                if (rcOperation.IsRecording)
                {
                    // The single device dragged
                    RCDevice device = e.Data.GetData(typeof(RCDevice)) as RCDevice;

                    // Go for the recordings
                    RCDevRecQuery rec_query = new RCDevRecQuery();
                    // The recording query is left empty, so only the single dragged device filters
                    // the results.
                    RCDeviceQuery dev_query = new RCDeviceQuery();
                    dev_query.DeviceList = new String[] { device.DeviceID };

                    // Fire the query async
                    DevClient.BeginQueryRecordings(dev_query, rec_query, new AsyncCallback(OnDropQueryRecordingsComplete), null);
                }
            }
        }

        /// <summary>
        /// 
        /// Destructor
        /// 
        /// </summary>
        ~DraviVexViewer()
        {
            //Prevent memory leaks by clearing ptz id string
            DisconnectPtz();
            m_ptzId = null;
        }

        // Playback notification from JaldeMex to any subscribers
        private void ForwardPlaybackNotification(Object viewer, PlaybackInfoEventArgs playbackActionInformation)
        {
            // Only the highlighted view forwards notifications while synchronised, so a single
            // view drives the shared playback.
            if (IsSyncingPlayback && m_highlight && m_playbackNotifier != null)
            {
                m_playbackNotifier(this, playbackActionInformation);
            }
        }

        // Playback notification from JaldeMex to any subscribers
        private void OnPlaySpeedChanged(Object sender, EventArgs e)
        {
            // Put the speed back on the slider
            for (int _slider = 0; _slider < 9; ++_slider)
            {
                // This compares exact doubles against the same table GetSliderSpeed produces, so
                // only speeds taken from that table move the slider. Any other speed leaves the
                // slider where it is.
                if (GetSliderSpeed(_slider) == m_rcViewer.Speed)
                {
                    if (m_playBar.SpeedSlider.Value != _slider)
                    {
                        m_playBar.SpeedSlider.Value = _slider;
                    }
                    break;
                }
            }
        }

        // Speed adjustment callback
        private void OnSpeedSetRequest(object sender, EventArgs e)
        {
            // set the player to the new rate
            double speed = GetSliderSpeed(m_playBar.SpeedSlider.Value);
            if (m_rcViewer.Speed != speed)
            {
                m_rcViewer.Speed = speed;
            }
        }

        // Convert a slider value to a playback speed
        private double GetSliderSpeed(int sliderValue)
        {
            //Are we in fast-forward or rewind mode?
            double sign = Math.Sign(m_rcViewer.Speed);
            // The direction comes from the current speed, so moving the slider keeps forward or
            // reverse play. A stopped speed of 0 is treated as forward.
            if (sign == 0)
            {
                sign = 1;
            }

            // Positions 0-4 run from one third of normal speed up to 1x, in sixths: 1/3, 1/2, 2/3,
            // 5/6, 1. Positions 5-8 run from a quarter of MaxSpeed up to MaxSpeed. With MaxSpeed
            // 16, position 6 gives 8x, or -8x while rewinding. Any other position gives 0.
            switch (sliderValue)
            {
                case 0: return sign * 2.0D / 6.0D;
                case 1: return sign * 3.0D / 6.0D;
                case 2: return sign * 4.0D / 6.0D;
                case 3: return sign * 5.0D / 6.0D;
                case 4: return sign * 1.0D / 1.0D;
                case 5: return sign * m_rcViewer.MaxSpeed * 1.0D / 4.0D;
                case 6: return sign * m_rcViewer.MaxSpeed * 1.0D / 2.0D;
                case 7: return sign * m_rcViewer.MaxSpeed * 3.0D / 4.0D;
                case 8: return sign * m_rcViewer.MaxSpeed;
                default: return 0;
            }
        }

        private void OnDemoTimeout(object sender, EventArgs e)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                // The handler is raised on the timer thread. BeginInvoke queues it on the UI
                // thread without blocking the timer.
                BeginInvoke(new EventHandler(OnDemoTimeout), new object[] { sender, e });
                return;
            }

            SetDemoMode();
        }

        private void OnViewerBeforeConnect(object sender, RCCancelConnectArgs e)
        {
            //Player standalone EXE does not have a connection to the server
            //and therefore cannot do any authorisation. 

            if (IsStandalonePlayer)
            {
                // With no server there is nothing to authorise against, so both the state check
                // and the permission check are skipped.
                return;
            }

            //Defaults
            String serviceAction = "";
            String captionText = "";
            String stateRequired = "";

            //Default parameters to request authorisation
            String parameters = null;

            //What sort of target is this?
            if (e.Target is RCDevPlayback)
            {
                // Playback is authorised against the recorded camera's device ID. Live video
                // passes no parameter.
                serviceAction = "JALRINEX.DraviVexSuite2.AuthActions.PlayBack";
                captionText = Resources.ViewerMsgDontHavePermission;
                parameters = (e.Target as RCDevPlayback).Recording.Device.DeviceID;
                stateRequired = "PelviVel.AppStates.Playback";
            }
            else
            {
                serviceAction = "JALRINEX.DraviVexSuite2.AuthActions.LiveVideo";
                captionText = Resources.ViewerMsgVideoTooBusy;
                stateRequired = "PelviVel.AppStates.LiveVideo";
            }

            //Have we got the correct ApplicationState?
            if (!m_client.AppState.HasState(stateRequired))
            {
                // If the application state does not allow this mode, the connect is cancelled
                // without a message. The message box is shown only when authorisation is refused.
                e.Cancel = true;
                return;
            }

            //Request authorisation from the controlling View
            if (RequestAuthorisation(serviceAction, parameters))
            {
                //Apply aspect setting
                m_rcViewer.MaintainAspect = m_controlAspect;
            }
            else
            {
                //Cancel connection
                e.Cancel = true;

                //User is failing permission checks
                MessageBox.Show(this,
                          captionText,
                          Resources.ViewerCaptionVideoConnectionFailed,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning);
            }
        }

        private void OnDateTimeChange(object sender, EventArgs e)
        {
            // Fix Bug: 0000062
            // Keep displayed playback clock updated (and within bounds) to the selected date off the control
            DateTime changed = m_playBar.SelectedDateTime.ToUniversalTime();

            // Compare with the current bounds of the Viewer
            if (changed < m_rcViewer.StartTimeUtc)
            {
                // The picked time is clamped into [StartTimeUtc, EndTimeUtc] in UTC. A time before
                // the recording starts seeks to its first frame.
                changed = m_rcViewer.StartTimeUtc;
            }
            else if (changed > m_rcViewer.EndTimeUtc)
            {
                changed = m_rcViewer.EndTimeUtc;
            }

            // Set the Viewer to the new time
            m_rcViewer.SetPositionAbsolute(changed);

            // Tell the Timeline to rview to in new one
            m_timeLine.ViewDateTime(changed);
        }

        /// <summary>
        /// Playstart callback
        /// </summary>
        private void OnPlayStarted(object sender, EventArgs e)
        {
            //we dont need to manage device control
            if (!m_rcViewer.IsPlayback)
            {
                // Live streams also raise PlayStarted. Only playback gets the watermark, the Play
                // state and the timeline reset.
                return;
            }

            // Apply Watermark
            if (m_isStandalonePlayer || SystemSettings.GetSystemSetting(DevClient, "JALRINEX.DraviVexSuite2.Param.ShowWatermark.Bool").AsBoolean)
            {
                // The standalone player always shows the watermark. Otherwise the server setting
                // decides.
                Viewer.Watermark = "RapidCCTVWatermark";
            }
            else
            {
                Viewer.Watermark = null;
            }

            //Update the UI
            DisplayState(ViewState.Play);

            //Set the correct local playback time in the tool bar
            m_playBar.SelectedDateTime = m_rcViewer.StartTimeUtc.ToLocalTime();

            //Reset the Timeline
            m_timeLine.Reset();
        }

        /// <summary>
        /// Playstop callback
        /// </summary>
        private void OnPlayStopped(object sender, EventArgs e)
        {
            // When playback ends the stream is disconnected, and OnViewerDisconnected returns the
            // view to Idle.
            m_rcViewer.Disconnect();
        }

        /// <summary>
        /// Switch to live
        /// </summary>
        private void OnLiveSelected(object sender, EventArgs e)
        {
            //Disconnect PTZ
            if (m_state == ViewState.Ptz)
            {
                // In PTZ the stream is already live, so "live" only leaves PTZ. Otherwise the
                // stored device is reconnected after authorisation.
                DisconnectPtz();
            }
            else
            {
                if (RequestAuthorisation("JALRINEX.DraviVexSuite2.AuthActions.LiveVideo", null))
                {
                    AsyncStartDevice();
                }
            }
        }

        /// <summary>
        /// PTZ
        /// </summary>
        private void OnPtzSelected(object sender, EventArgs e)
        {
            //Connect the PTZ unit
            AsyncStartPtz();
        }

        /// <summary>
        /// Switch to play
        /// </summary>
        private void OnPlaySelected(object sender, EventArgs e)
        {
            //Request authorisation to play back
            if (RequestAuthorisation("JALRINEX.DraviVexSuite2.AuthActions.PlayBack", m_device.DeviceID) &&
                m_recordings != null && m_recordings.Length >= 1)
            {
                //User now wants to select a recording from the list
                if (m_recordings.Length > 1)
                {
                    //Let the user select from the recordings specific to this camera
                    RecMenu recSelect = new RecMenu();

                    //Populate the data
                    foreach (RCDevRec rec in m_recordings)
                    {
                        //Get the recorders
                        RCDevice[] recorders = DevClient.QueryDevices(new RCDeviceQuery( new String[] { rec.RecorderID }));
                        // A recording whose recorder lookup returns nothing is left out of the
                        // menu.
                        if (recorders.Length > 0)
                        {
                            // The label is "recorder : dd/MM/yy HH:mm" in local time, with "*"
                            // added while the recording is still running. The date format is fixed
                            // whatever the culture.
                            recSelect.Add(rec, String.Format("{0} : {1} {2}", recorders[0].Name, rec.StartUtc.ToLocalTime().ToString("dd/MM/yy HH:mm"),(rec.HasFinished ? "" : "*")));
                        }
                    }

                    recSelect.RecSelected += new RecSelectedEventHandler(OnRecSelected);

                    //Show the menu
                    recSelect.Show(sender as Control, DockStyle.Right);
                }
                else
                {
                    // With exactly one recording, play starts without showing the menu.
                    m_selectedRecording = m_recordings[0];
                    //Fire the play off!
                    AsyncStartPlayback();
                }
            }
        }

        // Rec select callback
        private void OnRecSelected(object sender, RecSelectedEventArgs e)
        {
            m_selectedRecording = e.Recording;
            AsyncStartPlayback();
        }

        /// <summary>
        /// 
        /// Winforms plotting
        /// 
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            //Singleton if needed
            if (sm_client != null)
            {
                SetClient(sm_client);
            }

            //Call the base class implementation
            base.OnLoad(e);
        }

        /// <summary>
        /// 
        /// ServerClient Setter
        /// 
        /// </summary>
        /// <param name="client">RCServerClient reference</param>
        public void SetClient(RCServerClient client)
        {
            // No need to set a new client
            if (m_client != null)
            {
                // Each instance keeps its first client, so a shared client set in OnLoad does not
                // replace one given earlier.
                return;
            }

            // Set the client
            m_client = client;

            //Set the child controls client variables
            m_rcViewer.SetClient(m_client);

            //Extra to only use in the live mode control board not the player EXE
            if (!IsStandalonePlayer)
            {
                // The standalone player has no server, so it never gets the PTZ or timeline client
                // or the server settings.
                m_ptzUnit.SetClient(m_client);
                m_timeLine.TimeLine.SetClient(m_client);

                //Get the control aspect setting
                this.ControlAspect = SystemSettings.GetSystemSetting(this.DevClient, "JALRINEX.DraviVexSuite2.Param.KeepAspectRatio.Bool").AsBoolean;

                //Get the time delta for the playback start from the end of the video
                m_rcViewer.PlaybackStartOffsetFromEnd = TimeSpan.FromSeconds(SystemSettings.GetSystemSetting(this.DevClient, "JALRINEX.DraviVexSuite2.Param.PlaybackOffsetTime.Integer").AsDouble);

                //Get the PTZ timeout setting
                this.PtzInitInterval();
            }
        }

        // Restored callback
        private void OnReconnect(IAsyncResult asyncResult)
        {
            // The restart is always a live connection to m_device, the camera recorded on the last
            // device connect.
            m_rcViewer.EndDisconnect(asyncResult);
            ConnectLive(m_device);
        }

        // Event raised when comms were lost but they have been restored
        private void PrivOnCommsRestored(Object sender, RCDevClientEventArgs args)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new RCDevClientEventHandler(PrivOnCommsRestored), new object[] { sender, args });
                return;
            }

            // Only the first args.DeviceID.Length characters are compared, so this matches
            // whenever m_device.DeviceID begins with args.DeviceID. A restore with no earlier loss
            // flagged for this device is ignored.
            if (m_device != null && 
                String.Compare(m_device.DeviceID, 0, args.DeviceID, 0, args.DeviceID.Length) == 0 && 
                m_commsAreLost)
            {
                //Deregister   
                if (DevClient != null)
                {
                    // Unsubscribe before restarting the stream. OnViewerConnected subscribes both
                    // handlers again on every connect, so without this each restore would stack
                    // another pair and trigger several reconnects.
                    DevClient.CommsLost -= new RCDevClientEventHandler(PrivOnCommsLost);
                    DevClient.CommsRestored -= new RCDevClientEventHandler(PrivOnCommsRestored);
                }

                //Restart the stream
                m_rcViewer.BeginDisconnect(new AsyncCallback(OnReconnect), null);
            }
        }

        // Event raised when comms are lost
        private void PrivOnCommsLost(Object sender, RCDevClientEventArgs args)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new RCDevClientEventHandler(PrivOnCommsLost), new object[] { sender, args });
                return;
            }

            if (m_device != null &&
                String.Compare(m_device.DeviceID, 0, args.DeviceID, 0, args.DeviceID.Length) == 0)
            {
                // This is read by PrivOnCommsRestored, which only reconnects after a loss flagged
                // here.
                m_commsAreLost = true;
            }
        }

        private void PtzInitInterval()
        {
            if (HasPtz)
            {
                // This is the server timeout setting when a PTZ unit is associated, otherwise 0.
                m_ptzUnit.PTZTimeout = SystemSettings.GetSystemSetting(this.DevClient, "JALRINEX.DraviVexSuite2.Param.PTZTimeout.Integer").AsInt32;
            }
            else
            {
                m_ptzUnit.PTZTimeout = 0;
            }
        }

        /// <summary>
        /// 
        /// Helper function used to raise the <see cref="StateChanged"/> event
        /// 
        /// </summary>
        private void NotifyStateChange()
        {
            if (m_stateChanged != null)
            {
                m_stateChanged(this, new ViewEventArgs(m_state, m_highlight));
            }
        }

        /// <summary>
        /// 
        /// Gets the intermediate for communicating with the VideoManager service
        /// 
        /// </summary>
        private RCDeviceClient DevClient
        {
            get
            {
                // Returns null with no client or when not logged in. The service client is looked
                // up on every access.
                if (m_client != null && m_client.IsLoggedIn)
                {
                    return (RCDeviceClient)m_client.GetServiceClient(typeof(IRCDeviceManager));
                }
                return null;
            }
        }

        /// <summary>
        /// 
        /// Gets the intermediate for communicating with the UserManager service
        /// 
        /// </summary>
        private RCUserClient UserClient
        {
            get
            {
                if (m_client != null && m_client.IsLoggedIn)
                {
                    return (RCUserClient)m_client.GetServiceClient(typeof(IRCUserManager));
                }
                return null;
            }
        }

        /// <summary>
        /// 
        /// Gets the state of Title display control
        /// 
        /// </summary>
        private bool ShowCameraTitle
        {
            get
            {
                try
                {
                    // Any failure reading the setting, such as no logged-in client, hides the
                    // title.
                    return SystemSettings.GetSystemSetting(DevClient, "JALRINEX.DraviVexSuite2.Param.ShowCameraTitle.Bool").AsBoolean;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 
        /// Helper function used to update the control state
        /// 
        /// </summary>
        /// <param name="state">The next state of the control</param>
        private void DisplayState(ViewState state)
        {
            //Update the internal state as a warmup
            m_state = state;
            // The state is stored first, because NotifyStateChange and UpdateBorder below read
            // m_state.
            switch (m_state)
            {
                //No TS
                case ViewState.Idle:
                    {
                        m_rcViewer.VideoOverlay = null;
                        disconnectToolStripMenuItem.Visible = false;
                        snapshotToolStripMenuItem.Visible = false;
                        ResetDigitalZoom(false);
                        m_labelSourceName.Visible = false;
                        m_labelSourceName.Text = "";
                        break;
                    }
                //TS Connected to a live stream
                case ViewState.Live:
                    {
                        //Only revert to no overaly if we are turning off digital zoom
                        if (!digitalZoomToolStripMenuItem.Checked)
                        {
                            m_rcViewer.VideoOverlay = null;
                        }

                        //Menu options
                        digitalZoomToolStripMenuItem.Visible = true;
                        disconnectToolStripMenuItem.Visible = true;
                        snapshotToolStripMenuItem.Visible = true;

                        m_labelSourceName.Visible = this.ShowCameraTitle;
                        if (m_rcViewer.IsDevice)
                        {
                            m_labelSourceName.Text = m_rcViewer.Device.FullName;
                        }
                        break;
                    }
                //TS Connected to a live stream, with the PTZ active
                case ViewState.Ptz:
                    {
                        // PTZ and digital zoom exclude each other, so entering PTZ also resets and
                        // hides the zoom menu.
                        m_rcViewer.OverlayPlacement = JaldeMex.CCTV.UI.RCAnchor.TopLeft;
                        m_rcViewer.VideoOverlay = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.ptz_overlay;

                        ResetDigitalZoom(false);
                        break;
                    }
                //TS Connected to a recording stream
                case ViewState.Play:
                    {
                        //Menu options
                        digitalZoomToolStripMenuItem.Visible = true;
                        disconnectToolStripMenuItem.Visible = true;
                        snapshotToolStripMenuItem.Visible = true;

                        m_rcViewer.VideoOverlay = digitalZoomToolStripMenuItem.Checked ?
                            global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.digizoom_overlay :
                            null;

                        // Fix Bug: 0000011
                        // Added camera title and registered for camera changed events
                        m_labelSourceName.Visible = this.ShowCameraTitle;
                        m_labelSourceName.Text = m_rcViewer.Playback.Name;
                        break;
                    }
            }

            //Update the combination of overlays
            NotifyStateChange();

            //The border indicates if the view is currently being manipulated by the control board
            UpdateBorder();

            //Overlay the demo mode image
            if (IsDemo)
            {
                // The switch above replaced VideoOverlay, so the demo image is composed again on
                // every state change.
                SetDemoMode();
            }
        }

        /// <summary>
        /// The earlier overlay is centred on a copy of the demo image. A 200x100 overlay on a
        /// 640x480 demo image is drawn at (220,190). A larger overlay gets negative offsets and is
        /// clipped.
        /// </summary>
        private Image MakeDemoOverlay(Image lower)
        {
            if (lower == null)
            {
                // With no overlay, the shared static image itself is returned rather than a copy.
                return DemoImage;
            }

            //Make a copy of the invalid image
            Bitmap composite = new Bitmap(DemoImage);
            Graphics graphics = Graphics.FromImage(composite);
            graphics.DrawImage(
                lower,
                (composite.Width - lower.Width) / 2,
                (composite.Height - lower.Height) / 2,
                lower.Width,
                lower.Height);

            return composite;
        }

        private void SetDemoMode()
        {
            // This composes on top of whatever overlay is currently set, so callers run it after
            // setting their own overlay.
            m_rcViewer.VideoOverlay = MakeDemoOverlay(m_rcViewer.VideoOverlay);
            m_rcViewer.OverlayPlacement = RCAnchor.Fill;
        }

        /// <summary>
        /// 
        /// RCViewer connect callback
        /// 
        /// </summary>
        private void OnViewerConnected(object sender, EventArgs e)
        {
            //Update internal device reference and get PTZ mapping info if available.
            if (m_rcViewer.IsDevice)
            {
                // This part should really be in the PtzTranslator Class
                m_ptzId = m_rcViewer.Device.GetStringValue("PelviVel.Devices.Param.AssociatedPtzUnit.String", null);
                // The PTZ id is only known once a device is connected, so the timeout set by
                // SetClient is worked out again here.
                PtzInitInterval();
            }

            //Revert to valid
            DisplayState(ViewState.Live);

            // Broadcast reference for list removal
            this.CallEventAsync(SelectedEvent);

            //General
            m_recordings = null;

            //Query the recordings
            if (Viewer.IsDevice)
            {
                // Set the device to query
                m_device = Viewer.Device;

                // Query the recordings
                QueryRecordings();
            }

            //Connect to events
            if (DevClient != null)
            {
                // Comms flags start fresh for each connection. The matching unsubscribe happens in
                // PrivOnCommsRestored.
                m_commsAreLost = false;
                DevClient.CommsRestored -= new RCDevClientEventHandler(PrivOnCommsRestored);
                DevClient.CommsLost -= new RCDevClientEventHandler(PrivOnCommsLost);
                DevClient.CommsRestored += new RCDevClientEventHandler(PrivOnCommsRestored);
                DevClient.CommsLost += new RCDevClientEventHandler(PrivOnCommsLost);
            }
        }

        /// <summary>
        /// 
        /// Helper function for conencting to a PTZ service
        /// 
        /// </summary>
        private void AsyncStartPtz()
        {
            if (m_ptzId != null)
            {
                m_ptzUnit.BeginConnect(m_ptzId, new AsyncCallback(OnPtzConnectComplete), m_ptzId);
            }
        }

        /// <summary>
        /// 
        /// RCViewer disconnect callback
        /// 
        /// </summary>
        private void OnViewerDisconnected(object sender, EventArgs e)
        {
            //Check if this is part of a larger operation (Disconnect+=>Connect)
            if (m_rcViewer.IsConnected || m_rcViewer.IsConnecting)
            {
                //Reset the digital zoom so that the new stream doesnt have post operations done to it
                ResetDigitalZoom(true);
            }
            else
            {
                //remove the video overlay and return to default state
                m_labelSourceName.Visible = false;
                // The view is fully idle, not being switched to another target, so the title,
                // aspect and zoom are all cleared.
                m_labelSourceName.Text = "";

                m_rcViewer.MaintainAspect = false;
                ResetDigitalZoom(false);
                DisplayState(ViewState.Idle);
            }
        }

        /// <summary>
        /// 
        /// Helper function for disconnecting the PTZ service
        /// 
        /// </summary>
        private void DisconnectPtz()
        {
            if (this.HasPtz)
            {
                m_ptzUnit.BeginDisconnect(new AsyncCallback(this.OnPtzDisconnectComplete), null);
            }
        }

        /// <summary>
        /// 
        /// RCPtzUnit connect callback
        /// 
        /// </summary>
        private void OnPtzConnectComplete(IAsyncResult asyncResult)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnPtzConnectComplete), new object[] { asyncResult });
                return;
            }

            try
            {
                // EndConnect raises any connect error. The toolbar gets the unit and the state
                // changes only on success. On failure the state stays as it was.
                m_ptzUnit.EndConnect(asyncResult);

                m_playBar.PTZUnit = m_ptzUnit;
                DisplayState(ViewState.Ptz);
            }
            catch (Exception e)
            {
                // The innermost exception is logged because the SDK errors arrive wrapped.
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                }
                RCLog.WARN("DraviVexViewer", "PTZ Connection Error: {0}\n{1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// 
        /// RCPtzUnit disconnect callback
        /// 
        /// </summary>
        private void OnPtzDisconnected(object sender, EventArgs e)
        {
            // The next state follows whatever the viewer is still connected to.
            m_playBar.PTZUnit = null;
            if (m_rcViewer.IsConnected)
            {
                if (m_rcViewer.IsPlayback)
                {
                    DisplayState(ViewState.Play);
                }
                else
                {
                    DisplayState(ViewState.Live);
                }
            }
            else
            {
                DisplayState(ViewState.Idle);
            }
        }

        /// <summary>
        /// 
        /// RCPtzUnit disconnect callback
        /// 
        /// </summary>
        private void OnPtzDisconnectComplete(IAsyncResult asyncResult)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnPtzDisconnectComplete), new object[] { asyncResult });
                return;
            }

            try
            {
                m_ptzUnit.EndDisconnect(asyncResult);
            }
            catch (Exception e)
            {
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                }
                // The handler is called directly so the toolbar and view state leave PTZ even
                // though the disconnect failed.
                RCLog.WARN("DraviVexViewer", "PTZ Disconnect Error: {0}\n{1}", e.Message, e.StackTrace);

                //Try to revert to a valid state configuration
                OnPtzDisconnected(this, new EventArgs());
            }
        }

        private void OnViewerMouseDown(object sender, MouseEventArgs e)
        {
            // Viewer mouse events go through this control's overrides. The coordinates stay
            // relative to m_rcViewer, which is what the PTZ and zoom maths expect.
            this.OnMouseDown(e);
        }

        private void OnViewerMouseMove(object sender, MouseEventArgs e)
        {
            this.OnMouseMove(e);
        }

        private void OnViewerMouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        private void OnViewerSnapshot(object sender, RCSnapshotArgs e)
        {
            // at the moment considering its a image ...
            if (e.Snapshot != null)
            {
                // we should store to the Desktop in anys case so ...
                String savePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                // but if we are not standalone we can override this default with servers sys setting
                if (!m_isStandalonePlayer)
                {
                    // Outside the standalone player, the server snapshot path replaces the Desktop
                    // default.
                    savePath = SystemSettings.GetSystemSetting(this.DevClient, "JALRINEX.DraviVexSuite2.Param.SnapshotLocation.StringPath").AsString;
                }

                // base folder
                savePath = Path.Combine(savePath, Resources.ViewerClipsBaseFolder);
                
                // subfolders
                String subfolder = "Unknown";

                if (m_isStandalonePlayer)
                {
                    subfolder = Resources.ViewerClipsFromExported;
                }
                else if (e.HasPlayback)
                {
                    // "/" is replaced so source names do not create extra nested folders.
                    subfolder = Path.Combine(Resources.ViewerClipsFromRecordings, e.Playback.Name.Replace("/", "_"));
                } 
                else if (e.HasDevice)
                {
                    subfolder = Path.Combine(Resources.ViewerClipsFromLiveDevices, e.Device.FullName.Replace("/", "_"));
                }
                else
                {
                    subfolder = Path.Combine(Resources.ViewerClipsFromOtherSources, e.Target.ResourceID);
                }

                // sub folder is added to path
                savePath = Path.Combine(savePath, subfolder);

                // and then if it does not exist the folder is created
                if (!Directory.Exists(savePath))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(savePath);
                }

                // build the file name
                savePath = Path.Combine(savePath, e.TimestampUtc.ToString("yyyy-MM-dd-HH-mm-ss-fff"));

                // build the complete save path to include image name and extension.
                savePath = Path.ChangeExtension(savePath, ".jpg");

                // save image as jpg to the path were the user wants it 
                e.Snapshot.Save(savePath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// 
        /// Helper function to indicate if PTZ is possible
        /// 
        /// </summary>
        private bool CanSendPtz
        {
            // PTZ needs a connected unit and a live, non-full-screen stream. Playback never sends
            // PTZ.
            get
            {
                //Check gates
                return m_ptzUnit != null && m_ptzUnit.IsConnected && m_rcViewer.IsLiveStream && !m_rcViewer.FullScreen;
            }
        }

        /// <summary>
        /// 
        /// Helper function responsible for polling the onscreen PTZ and 
        /// translating it into commands for the service
        /// 
        /// </summary>
        private void SendPtz()
        {
            if (CanSendPtz)
            {
                // Pan and tilt are scaled down as the camera zooms in, by the square root of the
                // last reported zoom and never below 1. For example, LastZoom 4 gives a factor of
                // 2, so a pan of 50 is sent as 25. A LastZoom of 1 or less leaves the values as
                // they are.
                double zoomFactor = 1.0;
                if (m_ptzUnit.LastZoom > 0)
                {
                    zoomFactor = Math.Sqrt(m_ptzUnit.LastZoom);
                    if (zoomFactor < 1) zoomFactor = 1;
                }
                m_ptzUnit.SyncControlPtz(m_pan / zoomFactor, m_tilt / zoomFactor, m_zoom);
                // This blocks the calling thread for 50 ms after each command, which limits
                // mouse-drag PTZ to about 20 commands a second.
                Thread.Sleep(50);
            }
        }

        private void ProcessPtzMouseEvent(MouseEventArgs e)
        {
            // Determine the axis of the vieport
            double halfWidth = (double)m_rcViewer.ClientRectangle.Width / 2;
            double halfHeight = (double)m_rcViewer.ClientRectangle.Height / 2;
            // The offset is taken from the viewer centre. With a 640x480 viewer, a press at
            // (480,120) gives dx 160 and dy -120, so pan is 50.0 and tilt is 50.0. Screen Y grows
            // downwards, so the tilt sign is flipped and up is positive. The edges map to ±100,
            // rounded to one decimal.
            double dx = e.X - halfWidth;
            double dy = e.Y - halfHeight;

            //Convert to the %ptz used by the service
            m_pan = Math.Round(dx / halfWidth * 100.0, 1);
            m_tilt = Math.Round(dy / halfHeight * -100.0, 1);

            //Dispatch
            this.SendPtz();
        }

        /// <summary>
        /// 
        /// Helper function responsible for moving the digitally zoomed area
        /// following the mouse position
        /// 
        /// </summary>
        private void ProcessDigitalZoomMouseEvent(MouseEventArgs e)
        {
            //Validate we are able to adjust the zoom
            if (m_zoomPort == Rectangle.Empty || m_zoomPort == m_rcViewer.VideoRectangle)
            {
                // Panning needs a port that has been zoomed in. An empty port, or one covering the
                // whole video, leaves nothing to move.
                return;
            }

            // Determine the axis of the vieport
            double halfWidth = (double)m_rcViewer.ClientRectangle.Width / 2;
            double halfHeight = (double)m_rcViewer.ClientRectangle.Height / 2;
            double dx = e.X - halfWidth;
            double dy = e.Y - halfHeight;

            //Shift the zoomed port
            m_zoomPort.X += (int)Math.Round(dx / halfWidth * 100.0, 1);
            // The port moves in proportion to the press offset from the viewer centre, up to 100
            // px per event. In a 640 px wide viewer, a press at x=480 moves it 50 px right.
            m_zoomPort.Y += (int)Math.Round(dy / halfHeight * 100.0, 1);

            // Cap the port to the underlying video rectangle
            if (m_zoomPort.Width > m_rcViewer.VideoRectangle.Width ||
                m_zoomPort.Height > m_rcViewer.VideoRectangle.Height)
            {
                // A port larger than the video collapses to the whole video. Otherwise each edge
                // is clamped inside the video rectangle.
                m_zoomPort = m_rcViewer.VideoRectangle;
            }
            else
            {
                if (m_zoomPort.Right > m_rcViewer.VideoRectangle.Right)
                {
                    m_zoomPort.X = m_rcViewer.VideoRectangle.Right - m_zoomPort.Width;
                }
                if (m_zoomPort.Bottom > m_rcViewer.VideoRectangle.Bottom)
                {
                    m_zoomPort.Y = m_rcViewer.VideoRectangle.Bottom - m_zoomPort.Height;
                }
                if (m_zoomPort.X < m_rcViewer.VideoRectangle.X)
                {
                    m_zoomPort.X = m_rcViewer.VideoRectangle.X;
                }
                if (m_zoomPort.Y < m_rcViewer.VideoRectangle.Y)
                {
                    m_zoomPort.Y = m_rcViewer.VideoRectangle.Y;
                }
            }

            //Adjust the zoomed port
            m_rcViewer.ZoomRectangle = m_zoomPort;
        }

        /// <summary>
        /// 
        /// Zoom timer callback
        /// 
        /// </summary>
        private void OnZoomTimer(Object state)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new System.Threading.TimerCallback(OnZoomTimer), new object[] { state });
                return;
            }

            //Stop zooming
            try
            {
                // Setting zoom to 0 also re-arms the first-notch send in OnMouseWheel. The current
                // pan and tilt are sent together with the stop.
                m_zoom = 0;
                SendPtz();
            }
            catch (Exception e)
            {
                //Log and ignore
                RCLog.WARN("DraviVexViewer", "Failed to stop zooming: {0}", e.ToString());
            }
        }

        /// <summary>
        /// 
        /// Callback for command list selection
        /// 
        /// </summary>
        private void OnPresetSelected(object sender, RCCommandItemArgs args)
        {
            //Run the preset
            if (CanSendPtz)
            {
                //Marshal the data
                int value = (int)args.Data;
                // args.Data must be a boxed int, or the unboxing cast throws InvalidCastException.
                m_ptzUnit.SyncGenericOp("PTZ_PresetSeekPreset", value);
            }
        }

        /// <summary>
        /// 
        /// Callback for command list selection
        /// 
        /// </summary>
        private void OnPresetSet(object sender, RCCommandItemArgs args)
        {
            //Save the preset
            if (CanSendPtz)
            {
                //Marshal the data
                int value = (int)args.Data;
                m_ptzUnit.SyncGenericOp("PTZ_PresetDefinePreset", value);
            }
        }

        /// <summary>
        /// 
        /// Callback for command list selection
        /// 
        /// </summary>
        private void OnPresetUnset(object sender, RCCommandItemArgs args)
        {
            if (CanSendPtz)
            {
                //Marshal the data
                int value = (int)args.Data;
            }
        }

        /// <summary>
        /// 
        /// Helper function to set the back colour of the panel based on the current 
        /// state and selected status.
        /// 
        /// </summary>
        private void UpdateBorder()
        {
            switch (m_state)
            {
                case ViewState.Idle:
                case ViewState.Ptz:
                case ViewState.Live:
                    {
                        // Live, PTZ and idle views share the blue/black border. Playback uses
                        // green, brighter when selected.
                        m_highlightPanel.BackColor = m_highlight ? Color.DarkBlue : Color.Black;
                        break;
                    }
                case ViewState.Play:
                    {
                        m_highlightPanel.BackColor = m_highlight ? Color.LightGreen : Color.Green;
                        break;
                    }
                default:
                    {
                        m_highlightPanel.BackColor = Color.DarkGray;
                        break;
                    }
            }
        }

        // Highlight callback
        private void OnHighlight(bool highlight)
        {
            // The border is only repainted when the selection actually changes.
            if (m_highlight != highlight)
            {
                m_highlight = highlight;

                // Update the border
                this.UpdateBorder();
            }
        }

        /// <summary>
        /// 
        /// Helper procedure to clean up after DigitalZoom operation
        /// 
        /// </summary>
        private void ResetDigitalZoom(bool MenuVisible)
        {
            digitalZoomToolStripMenuItem.Checked = false;
            digitalZoomToolStripMenuItem.Visible = MenuVisible;
            // Both rectangles are cleared so the next wheel zoom starts again from the full video
            // rectangle.
            m_rcViewer.ZoomRectangle = Rectangle.Empty;
            m_zoomPort = Rectangle.Empty;
        }

        /// <summary>
        /// 
        /// Menu action callback
        /// 
        /// </summary>
        private void OnMenuDisconnectClick(object sender, EventArgs e)
        {
            //Disconnect PTZ as they are tied together
            DisconnectPtz();
            // Clear the id only after DisconnectPtz has run. DisconnectPtz checks HasPtz, which
            // reads m_ptzId, so clearing it first would skip the PTZ disconnect.
            m_ptzId = null;

            //Fire off the viewer shutdown
            Viewer.BeginDisconnect(new AsyncCallback(OnDisconnectComplete), null);
        }

        /// <summary>
        /// 
        /// RCViewer disconnect callback
        /// 
        /// </summary>
        private void OnDisconnectComplete(IAsyncResult asyncResult)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnDisconnectComplete), new object[] { asyncResult });
                return;
            }

            try
            {
                Viewer.EndDisconnect(asyncResult);
            }
            catch (Exception e)
            {
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                }
                RCLog.WARN("DraviVexViewer", "Disconnect Error: {0}\n{1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// 
        /// Menu action callback
        /// 
        /// </summary>
        private void OnMenuDigitalZoom(object sender, EventArgs e)
        {
            // With CheckOnClick set, Checked has already been toggled when Click is raised, so
            // this reads the new state. Digital zoom and PTZ exclude each other, so turning zoom
            // on drops the PTZ link.
            if (digitalZoomToolStripMenuItem.Checked)
            {
                m_rcViewer.OverlayPlacement = JaldeMex.CCTV.UI.RCAnchor.TopLeft;
                m_rcViewer.VideoOverlay = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.digizoom_overlay;

                //Disconnect PTZ Unit
                DisconnectPtz();
            }
            else
            {
                m_rcViewer.VideoOverlay = null;

                ResetDigitalZoom(true);
            }

            //Demo needs a new overlay
            if (IsDemo)
            {
                // The overlay was just replaced, so the demo image must be applied again.
                SetDemoMode();
            }
        }

        /// <summary>
        /// 
        /// Menu action callback
        /// 
        /// </summary>
        private void OnMenuSnapshot(object sender, EventArgs e)
        {
            // A new button is handed to the viewer as its snapshot trigger and clicked at once.
            // Each call replaces the previous trigger.
            Button snap = new Button();
            m_rcViewer.SnapShotButton = snap;
            snap.PerformClick();
        }

        /// <summary>
        /// Recordings query callback
        /// </summary>
        /// <param name="result"></param>
        private void OnQueryRecordingsComplete(IAsyncResult result)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnQueryRecordingsComplete), new object[] { result });
                return;
            }

            //Wrap up the operation and get the result
            RCDevRecQueryResult rcResult = DevClient.EndQueryRecordings(result);

            //Load the recordings
            if (rcResult.Recordings.Length >= 1)
            {
                // An empty result keeps m_recordings as it was, which is null after a fresh
                // connect, so playback is not offered.
                m_recordings = rcResult.Recordings;
            }

            //Refresh the state to reflect
            NotifyStateChange();
        }

        /// <summary>
        /// Recordings query callback for a dropped device
        /// </summary>
        /// <param name="result"></param>
        private void OnDropQueryRecordingsComplete(IAsyncResult result)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnDropQueryRecordingsComplete), new object[] { result });
                return;
            }

            //Wrap up the operation and get the result
            RCDevRecQueryResult rcResult = DevClient.EndQueryRecordings(result);

            //If there are more than 1 recordings pick one otherwise fire off the play
            if (rcResult.Recordings.Length > 1)
            {
                //Order them by newest to oldest
                List<RCDevRec> recs = new List<RCDevRec>(rcResult.Recordings);
                // Newest end time first, so the most recent recording tops the menu.
                recs.Sort(delegate(RCDevRec target1, RCDevRec target2)
                {
                    return Comparer<DateTime>.Default.Compare(target2.EndUtc, target1.EndUtc);
                }
                );

                RecMenu recSelect = new RecMenu();

                //Populate the data
                foreach (RCDevRec rec in recs)
                {
                    //Get the recorders
                    RCDevice[] recorders = DevClient.QueryDevices(new RCDeviceQuery(new String[] {rec.RecorderID}));
                    if (recorders.Length > 0)
                    {
                        recSelect.Add(rec, String.Format("{0} : {1} {2}", recorders[0].Name, rec.StartUtc.ToLocalTime().ToString("dd/MM/yy HH:mm"),(rec.HasFinished ? "" : "*")));
                    }
                }

                recSelect.RecSelected += new RecSelectedEventHandler(OnRecSelected);

                //Show the menu
                recSelect.Show(this, DockStyle.Fill);
            }
            else if (rcResult.Recordings.Length == 1)
            {
                // With exactly one recording, play starts directly. With none, nothing happens.
                m_selectedRecording = rcResult.Recordings[0];

                //Fire the play off!
                AsyncStartPlayback();
            }
        }

        /// <summary>
        /// 
        /// RCViewer playback notification
        /// 
        /// </summary>
        private void OnPlaybackStarted(IAsyncResult result)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnPlaybackStarted), new object[] { result });
                return;
            }

            //Wrap up the operation and get the result
            Viewer.EndStartPlayback(result);
            //Set speed to normal speed
            m_playBar.SpeedSlider.Value = 4;

            // Slider position 4, set above, is 1x in GetSliderSpeed. Play is shown only after
            // EndStartPlayback returned without throwing.
            DisplayState(ViewState.Play);
        }

        /// <summary>
        /// 
        /// RCViewer connect notification
        /// 
        /// </summary>
        private void OnDeviceStarted(IAsyncResult result)
        {
            //Handle events on another thread
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnDeviceStarted), new object[] { result });
                return;
            }

            //Wrap up the operation and get the result
            Viewer.EndConnect(result);

            //Available to playback from live mode
            m_playBar.ButtonPlayForward.Enabled = true;
        }

        /// <summary>
        /// 
        /// Helper function to start the live stream
        /// 
        /// </summary>
        private void AsyncStartDevice()
        {
            if (m_device != null)
            {
                Viewer.BeginConnect(m_device, new AsyncCallback(OnDeviceStarted), null);
            }
        }

        /// <summary>
        /// 
        /// Helper function to start the playback stream
        /// 
        /// </summary>
        private void AsyncStartPlayback()
        {
            if (m_selectedRecording == null)
            {
                // Callers must pick a recording first, from the menu or the single-result path.
                throw new ArgumentNullException("m_selectedRecording");
            }

            Viewer.BeginStartPlayback(m_selectedRecording, new AsyncCallback(OnPlaybackStarted), null);
        }

        /// <summary>
        /// Connect a view to a device
        /// </summary>
        /// <param name="device">Device for the view</param>
        private void ConnectLive(RCDevice device)
        {
            m_rcViewer.BeginConnect(device, new AsyncCallback(EndConnectLive), null);
        }

        private void EndConnectLive(IAsyncResult asyncResult)
        {
            m_rcViewer.EndConnect(asyncResult);
        }

        /// <summary>
        /// 
        /// Helper function to simulate a player click
        /// 
        /// </summary>
        public void DoClick()
        {
            // A button of None skips PTZ and digital zoom but still marks the mouse down and
            // raises Selected.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0);
            this.OnMouseDown(e);
        }

        /// <summary>
        /// 
        /// Overrides the internal mouse down event to permit PTZ
        /// 
        /// </summary>
        /// <param name="e">Mouse button magic</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // This seems to get called even if the mouse is over a list box so need to check which control we 
            // are in before doing this
            m_mouseDown = true;

            // Only a left press inside the video area steers. The right and bottom edges are
            // excluded. Digital zoom takes priority over PTZ, and any button still selects the
            // view.
            if (e.Button == MouseButtons.Left)
            {
                // Check if we are clicking inside the video frame
                if (e.X >= m_rcViewer.VideoRectangle.Left &&
                    e.X < m_rcViewer.VideoRectangle.Right &&
                    e.Y >= m_rcViewer.VideoRectangle.Top &&
                    e.Y < m_rcViewer.VideoRectangle.Bottom)
                {
                    if (digitalZoomToolStripMenuItem.Checked)
                    {
                        this.ProcessDigitalZoomMouseEvent(e);
                    }
                    else if (CanSendPtz)
                    {
                        this.ProcessPtzMouseEvent(e);
                    }
                }
            }

            //Tell the subscribers that this has been selected
            this.CallEventAsync(SelectedEvent);

            //Call the base class implementation
            base.OnMouseDown(e);
        }

        /// <summary>
        /// 
        /// Overrides the internal mouse moves events to permit PTZ
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // A drag only steers after a press that this control saw.
            if (m_mouseDown && e.Button == MouseButtons.Left)
            {
                if (digitalZoomToolStripMenuItem.Checked)
                {
                    this.ProcessDigitalZoomMouseEvent(e);
                }
                else if (CanSendPtz)
                {
                    this.ProcessPtzMouseEvent(e);
                }
            }
            
            //Call the base class implementation
            base.OnMouseMove(e);
        }

        /// <summary>
        /// 
        /// Overrides the internal mouse up events to permit PTZ
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Releasing stops the PTZ and zeroes all three values so the next press starts from
            // rest. The mouse-down flag is cleared in every case.
            if (e.Button == MouseButtons.Left && !digitalZoomToolStripMenuItem.Checked && CanSendPtz)
            {
                m_pan = 0;
                m_tilt = 0;
                m_zoom = 0;
                m_ptzUnit.SyncStopPtz();
            }
            m_mouseDown = false;
        }

        /// <summary>
        /// 
        /// Overrides the mouse wheel event to allow for digital zooming 
        /// and optical zoom
        /// 
        /// </summary>
        /// <param name="e">Mouse wheel state</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // While paused, the wheel steps frames instead of zooming: forward one frame, or back
            // one I-frame.
            if (m_rcViewer.IsPaused)
            {
                if (e.Delta > 0)
                {
                    m_rcViewer.StepOneFrameForward();
                }
                else
                {
                    m_rcViewer.StepOneIFrameBackward();
                }
            }
            else if (digitalZoomToolStripMenuItem.Checked)
            {
                //Initalise once
                if (m_zoomPort == Rectangle.Empty)
                {
                    // The port is taken from the video rectangle on first use after
                    // ResetDigitalZoom cleared it.
                    m_zoomPort = m_rcViewer.VideoRectangle;
                }
                //Calculate the zoom factors
                int deltaX = Math.Max(10, (int)Math.Round((double)(m_zoomPort.Width * 0.1))) * Math.Sign(e.Delta);
                // Each notch changes the port by 10% of its size, at least 10 px, with the sign of
                // the wheel delta. Half the change goes to X and Y so the port stays centred. For
                // example, a 640x480 port at (0,0) zoomed in one notch becomes 576x432 at (32,24).
                int deltaY = Math.Max(10, (int)Math.Round((double)(m_zoomPort.Height * 0.1))) * Math.Sign(e.Delta);

                //Too small to be practical
                if (m_zoomPort.Width < deltaX || m_zoomPort.Height < deltaY)
                {
                    // This only stops zooming in. For a negative delta the step is negative and
                    // can never exceed the port size.
                    return;
                }

                //Adjust the centre point of the zoomed area
                m_zoomPort.X += deltaX / 2;
                m_zoomPort.Y += deltaY / 2;
                m_zoomPort.Width -= deltaX;
                m_zoomPort.Height -= deltaY;

                // Cap the port to the underlying video rectangle
                if (m_zoomPort.Width > m_rcViewer.VideoRectangle.Width ||
                    m_zoomPort.Height > m_rcViewer.VideoRectangle.Height)
                {
                    // If growing the port passes the video size, it resets to the whole video,
                    // which is fully zoomed out. Mouse panning then does nothing until the wheel
                    // zooms in again.
                    m_zoomPort = m_rcViewer.VideoRectangle;
                }
                else
                {
                    if (m_zoomPort.Right > m_rcViewer.VideoRectangle.Right)
                    {
                        m_zoomPort.X = m_rcViewer.VideoRectangle.Right - m_zoomPort.Width;
                    }
                    if (m_zoomPort.Bottom > m_rcViewer.VideoRectangle.Bottom)
                    {
                        m_zoomPort.Y = m_rcViewer.VideoRectangle.Bottom - m_zoomPort.Height;
                    }

                    if (m_zoomPort.X < m_rcViewer.VideoRectangle.X)
                    {
                        m_zoomPort.X = m_rcViewer.VideoRectangle.X;
                    }

                    if (m_zoomPort.Y < m_rcViewer.VideoRectangle.Y)
                    {
                        m_zoomPort.Y = m_rcViewer.VideoRectangle.Y;
                    }
                }
                try
                {
                    // Update the viewer
                    m_rcViewer.ZoomRectangle = m_zoomPort;
                }
                catch(ArgumentException)
                {
                    
                }
            }

            // Both optical and digital zoom can occur at the same time
            if (CanSendPtz)
            {
                // Optical zoom starts on the first notch with the raw wheel delta, usually ±120.
                // The timer set below is pushed back by each further notch by |Delta|*5 ms, 600 ms
                // for a 120 notch, so zooming stops that long after the last notch. OnZoomTimer
                // puts m_zoom back to 0, which re-arms this initial send.
                if (m_zoom == 0)
                {
                    //Send an initial request
                    m_zoom = e.Delta;
                    SendPtz();
                }

                //Try to throttle the events going to the pod
                // The optical zoom is thw roller on the mouse not the numeric pad for +-
                m_zoomTimer.Change(Math.Abs(e.Delta * 5), -1);
            }

            //Call the base class implementation
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// 
        /// Revert appropriately when this control is removed
        /// 
        /// </summary>
        /// <param name="disposing">Have the components been disposed of?</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // This removes the per-instance handler from the static demo event added in
                    // the constructor.
                    sm_demoTimeout -= new EventHandler(OnDemoTimeout);

                    //Reclaim the sub controls
                    if (m_playBar != null)
                        m_playBar.Dispose();

                    if (m_ptzUnit != null)
                    {
                        m_ptzUnit.Disconnected -= new EventHandler(OnPtzDisconnected);

                        if (m_ptzUnit.IsConnected)
                        {
                            // Disposal waits for the PTZ disconnect rather than leaving it running
                            // in the background.
                            m_ptzUnit.SyncDisconnect();
                        }
                    }

                    if (m_rcViewer != null)
                    {
                        m_rcViewer.Connected -= new EventHandler(OnViewerConnected);
                        m_rcViewer.Disconnected -= new EventHandler(OnViewerDisconnected);
                    }

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                // Base disposal runs even if the cleanup above throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// 
        /// Query for recordings
        /// 
        /// </summary>
        public void QueryRecordings()
        {
            if (m_client != null && m_client.IsLoggedIn)
            {
                // Get current user
                RCGroupQuery query = new RCGroupQuery();
                query.UserID = m_client.User.UserID;
                RCGroup group = UserClient.QueryGroups(query)[0];

                // Either permission allows the query. Without both, m_recordings stays null and
                // playback is not offered.
                if (DevClient.User.HasPermissions("PelviVel.Permission.Administration") ||
                    DevClient.User.HasPermissions("PelviVel.Devices.Permission.CanQueryRecordings"))
                {

                    //Fill out the queries
                    RCDeviceQuery filter = new RCDeviceQuery();
                    RCDevRecQuery order = new RCDevRecQuery();

                    // The query is limited to cameras, and to the device currently shown.
                    filter.DeviceTypes = new string[] { "PelviVel.Devices.Type.Camera" };

                    filter.DeviceList = new String[] { this.Viewer.Device.DeviceID };

                    DevClient.BeginQueryRecordings(filter, order, new AsyncCallback(this.OnQueryRecordingsComplete), null);
                }
            }
        }

        /// <summary>
        /// 
        /// Indicates if there are any recordings available for the current device
        /// 
        /// </summary>
        [Browsable(false)]
        public bool HasRecordings
        {
            get
            {
                return !(m_recordings == null || m_recordings.Length < 1);
            }
        }

        /// <summary>
        /// 
        /// Indicates if there is a valid device attached to this control
        /// 
        /// </summary>
        [Browsable(false)]
        public bool HasDevice
        {
            get { return m_device != null; }
        }

        /// <summary>
        /// 
        /// Indicates if there is a valid PTZ unit attached to this control
        /// 
        /// </summary>
        [Browsable(false)]
        public bool HasPtz
        {
            // This is true whenever the connected device names an associated PTZ unit, connected
            // or not.
            get { return m_ptzId != null; }
        }

        /// <summary>
        /// 
        /// Gets the embedded playback bar
        /// 
        /// </summary>
        [Browsable(false)]
        public PlaybackToolbar Toolbar
        {
            get { return m_playBar; }
        }

        /// <summary>
        /// 
        /// Gets the embedded playback timeline
        /// 
        /// </summary>
        [Browsable(false)]
        public PlaybackTimeLine TimeLine
        {
            get { return m_timeLine; }
        }

        /// <summary>
        /// 
        /// Accessor/Mutator to set if the control is used by the CCTV player EXE
        /// 
        /// </summary>
        [DefaultValue(false)]
        [Category("Behavior")]
        [Browsable(true)]
        public bool IsStandalonePlayer
        {
            // This must be set before OnLoad/SetClient, which read it to decide whether server
            // settings and authorisation apply.
            get { return m_isStandalonePlayer; }
            set { m_isStandalonePlayer = value; }
        }

        /// <summary>
        ///  Core Viewer Component
        /// </summary>
        [Browsable(true)]
        [Category("Design")]
        public RCViewer Viewer
        {
            get { return m_rcViewer; }
        }

        /// <summary>
        /// 
        /// Active PTZ Control
        /// 
        /// </summary>
        [Browsable(false)]
        public RCPtzUnit PtzUnit
        {
            get { return m_ptzUnit; }
        }

        /// <summary>
        /// 
        /// Gets or sets if the target Viewer is using the shared playback tool bar
        /// 
        /// </summary>
        [Browsable(false)]
        public bool IsSyncingPlayback
        {
            get { return m_playBar.SynchronisedPlayback; }
            set { m_playBar.SynchronisedPlayback = value; }
        }

        /// <summary>
        /// 
        /// Are playback states available?
        /// 
        /// </summary>
        public bool CanPlayback
        {
            get
            {
                return (m_client != null && m_client.AppState.HasPlayback());
            }
        }

        /// <summary>
        /// 
        /// Are live states available?
        /// 
        /// </summary>
        public bool CanDoLive
        {
            get
            {
                return (m_client != null && m_client.AppState.HasLive());
            }
        }

        /// <summary>
        /// 
        /// Indicates if the control has been previously selected
        /// 
        /// </summary>
        [Browsable(false)]
        public bool IsSelected
        {
            get { return m_highlight; }
        }

        /// <summary>
        /// 
        /// Indicates if the control has been previously dblclck
        /// 
        /// </summary>
        [Browsable(false)]
        public bool DoubleClicked
        {
            get { return m_fDblClicked; }
            set { m_fDblClicked = value; }
        }

        /// <summary>
        ///  Aspect Ratio Control
        /// </summary>
        public bool ControlAspect
        {
            get { return m_controlAspect; }
            set
            {
                // The value is always stored. It is applied now only if connected, and otherwise
                // on the next authorised connect.
                m_controlAspect = value;
                if (m_rcViewer.IsConnected)
                {
                    m_rcViewer.MaintainAspect = value;
                }
            }
        }

        /// <summary>
        ///  Selects the control
        /// </summary>
        public void Highlight(IRCView view)
        {
            // Every view is called with the chosen view, so the match highlights and all others
            // clear their highlight.
            this.OnHighlight(this.Equals(view));
        }

        /// <summary>
        /// 
        /// Checks if the Control is Live or Playback and is not busy
        /// 
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                // A view is free only when it is neither connected nor connecting.
                return !m_rcViewer.IsConnected && !m_rcViewer.IsConnecting;
            }
        }

        /// <summary>
        /// 
        /// Gets the displayed resource
        /// 
        /// </summary>
        public String CurrentResourceID
        {
            get
            {
                if (m_rcViewer.Target == null)
                {
                    return string.Empty;
                }
                return m_rcViewer.Target.ResourceID;
            }
        }

        /// <summary>
        /// 
        /// RCViewer Double Click
        /// 
        /// </summary>
        private void OnViewerDoubleClick(object sender, EventArgs e)
        {
            //Allow double click to expand to full screen on idle cell!
            if (!digitalZoomToolStripMenuItem.Checked )
            {
                // The flag is set before Selected is raised so subscribers can read DoubleClicked.
                // Double-clicks are ignored while digital zoom is on.
                m_fDblClicked = true;
                this.CallEventAsync(SelectedEvent);
            }
        }

        /// <summary>
        /// 
        /// RCViewer Connection Failed
        /// 
        /// </summary>
        private void OnViewerConnectionFailed(object sender, RCTargetEventArgs e)
        {
            //Reset aspect to prevent "bars on screen" scenario
            m_rcViewer.MaintainAspect = false;
        }

        #region JaldeMex.CCTV.UI.IRCView Members
        /// <summary>
        /// 
        /// Interface Event - Broadcast reference for list removal
        /// 
        /// </summary>
        public event EventHandler Selected
        {
            add
            {
                base.AddHandler(SelectedEvent, value);
            }
            remove
            {
                base.RemoveHandler(SelectedEvent, value);
            }
        }

        /// <summary>
        /// 
        /// Interface Event - Inform Play+=>Connect operations that they are not possible
        /// 
        /// </summary>
        public event RCUnhandledOpHandler UnhandledOperation
        {
            add
            {
                base.AddHandler(UnhandledOpEvent, value);
            }
            remove
            {
                base.RemoveHandler(UnhandledOpEvent, value);
            }
        }

        /// <summary>
        /// 
        ///  Interface Event - Set the authorisation action event
        /// 
        /// </summary>
        public AuthActionHandler AuthAction
        {
            set
            {
                m_authActionEvent = value;
            }
        }

        /// <summary>
        /// 
        /// Helper method to request authorisation
        /// 
        /// </summary>
        public bool RequestAuthorisation(String action, Object authObject)
        {
            // With no handler set, every action is allowed.
            return (m_authActionEvent != null) ? m_authActionEvent(action, authObject) : true;
        }
    
        /// <summary>
        /// 
        /// Interface function to tear down Idle views
        /// 
        /// </summary>
        public void Standdown()
        {
            //Null Standdown
        }

        /// <summary>
        /// 
        /// Group GUID
        /// 
        /// </summary>
        public Guid GroupID
        {
            set
            {
                m_groupID = value;
            }
            get
            {
                return m_groupID;
            }
        }

        /// <summary>
        /// 
        /// Gets the current state
        /// 
        /// </summary>
        public ViewState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// 
        /// Gets the ID
        /// 
        /// </summary>
        public Guid ViewID
        {
            get
            {
                return m_id;
            }
        }

        /// <summary>
        /// 
        /// Gets the view type
        /// 
        /// </summary>
        public String ViewType
        {
            get
            {
                return VIEW_TYPE;
            }
        }

        /// <summary>
        /// 
        /// Display name
        /// 
        /// </summary>
        String IRCView.Name
        {
            get
            {
                return m_strName;
            }
        }

        /// <summary>
        /// 
        /// Do the operation
        /// 
        /// </summary>
        void IRCView.Process(RCOperationEventArgs e)
        {
            switch (e.Operation)
            {
                case RCOperation.Control:
                    {
                        RCOperationControlEventArgs opCtrlArgs = e as RCOperationControlEventArgs;
                        RCDragOperation rcOperation = opCtrlArgs.ControlState as RCDragOperation;
                        if (rcOperation != null)
                        {
                            if (rcOperation.IsLive)
                            {
                                // Only live drags are handled, and only the first dragged device
                                // is connected.
                                ConnectLive(DevClient.GetDeviceInfo(rcOperation.GetFirstDevice().DeviceID));
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// 
        /// Can the operation be done? Only what Process handles: a live drag
        /// 
        /// </summary>
        bool IRCView.CanProcess(RCOperationEventArgs e, out bool visualRequired)
        {
            visualRequired = false;
            RCOperationControlEventArgs opCtrlArgs = e as RCOperationControlEventArgs;
            RCDragOperation rcOperation = (opCtrlArgs != null) ? opCtrlArgs.ControlState as RCDragOperation : null;
            return e.Operation == RCOperation.Control && rcOperation != null && rcOperation.IsLive;
        }

        /// <summary>
        /// 
        /// Hide the view
        /// 
        /// </summary>
        void IRCView.Hide()
        {
            this.Hide();
        }

        /// <summary>
        /// 
        /// Show the view
        /// 
        /// </summary>
        void IRCView.Show()
        {
            this.Show();
        }
        #endregion

        #region IRCPlayer Members

        /// <summary>
        /// 
        /// Does this player allow a change in speed?
        /// 
        /// </summary>
        bool IRCPlayer.CanAdjustSpeed
        {
            get
            {
                return m_rcViewer.CanAdjustSpeed;
            }
        }

        /// <summary>
        /// 
        /// Does this player allow a change in position
        /// 
        /// </summary>
        bool IRCPlayer.CanSetPosition
        {
            get
            {
                return m_rcViewer.CanSetPosition;
            }
        }

        /// <summary>
        /// 
        /// End of playback stream
        /// 
        /// </summary>
        DateTime IRCPlayer.EndTimeUtc
        {
            get
            {
                return m_rcViewer.EndTimeUtc;
            }
        }

        /// <summary>
        /// 
        /// Is playback able to be paused
        /// 
        /// </summary>
        bool IRCPlayer.IsPausable
        {
            get
            {
                return m_rcViewer.IsPausable;
            }
        }

        /// <summary>
        /// 
        /// Are we currently paused?
        /// 
        /// </summary>
        bool IRCPlayer.IsPaused
        {
            get
            {
                return m_rcViewer.IsPaused;
            }
        }


        /// <summary>
        /// 
        /// Maximum permitted speed
        /// 
        /// </summary>
        double IRCPlayer.MaxSpeed
        {
            get
            {
                return m_rcViewer.MaxSpeed;
            }
        }

        /// <summary>
        /// 
        /// Minimum permitted speed
        /// 
        /// </summary>
        double IRCPlayer.MinSpeed
        {
            get
            {
                return m_rcViewer.MinSpeed;
            }
        }

        /// <summary>
        /// 
        /// Pause the playback
        /// 
        /// </summary>
        void IRCPlayer.Pause()
        {
            m_rcViewer.Pause();
        }

        /// <summary>
        /// 
        /// Resume playback
        /// 
        /// </summary>
        void IRCPlayer.Play()
        {
            m_rcViewer.Play();
        }

        /// <summary>
        /// 
        /// Playback range event
        /// 
        /// </summary>
        event EventHandler IRCPlayer.RangeChanged
        {
            add
            {
                m_rcViewer.RangeChanged += value;
            }
            remove
            {
                m_rcViewer.RangeChanged -= value;
            }
        }

        /// <summary>
        /// 
        /// Resume from a paused state
        /// 
        /// </summary>
        void IRCPlayer.Resume()
        {
            m_rcViewer.Resume();
        }

        /// <summary>
        /// 
        /// Adjust playback speed
        /// 
        /// </summary>
        double IRCPlayer.Speed
        {
            get
            {
                return m_rcViewer.Speed;
            }
            set
            {
                m_rcViewer.Speed = value;
            }
        }

        /// <summary>
        /// 
        /// Start of playback stream
        /// 
        /// </summary>
        DateTime IRCPlayer.StartTimeUtc
        {
            get
            {
                return m_rcViewer.StartTimeUtc;
            }
        }

        /// <summary>
        /// 
        /// Stop playback
        /// 
        /// </summary>
        void IRCPlayer.Stop()
        {
            //Disconnect PTZ as they are tied together
            DisconnectPtz();
            // The order matches the menu disconnect: DisconnectPtz reads m_ptzId through HasPtz,
            // so the id is cleared only after the PTZ disconnect has been started.
            m_ptzId = null;

            //Fire off the viewer shutdown
            Viewer.BeginDisconnect(new AsyncCallback(OnDisconnectComplete), null);
        }

        /// <summary>
        /// 
        /// playback position
        /// 
        /// </summary>
        DateTime IRCPlayer.UtcPosition
        {
            get
            {
                return m_rcViewer.AbsPositionUTC;
            }
            set
            {
                m_rcViewer.SetPositionAbsolute(value);
            }
        }

        /// <summary>
        /// 
        /// Step playback forward
        /// 
        /// </summary>
        void IRCPlayer.StepOneFrameForward()
        {
            m_rcViewer.StepOneFrameForward();
        }

        /// <summary>
        /// 
        /// Step playback backward
        /// 
        /// </summary>
        void IRCPlayer.StepOneIFrameBackward()
        {
            m_rcViewer.StepOneIFrameBackward();
        }

        /// <summary>
        /// 
        /// Override the local playback handler
        /// 
        /// </summary>
        event SyncPlaybackHandler IRCPlayer.PlaybackNotifications
        {
            add
            {
                // Subscribers only receive what ForwardPlaybackNotification passes on: nothing
                // unless syncing and this view is highlighted.
                m_playbackNotifier += value;
            }
            remove
            {
                m_playbackNotifier -= value;
            }
        }

        #endregion

        #region IRCPlayerControl Members

        /// <summary>
        /// 
        /// Has this player a resource to interact with?
        /// 
        /// </summary>
        bool IRCPlayerControl.IsPlayable
        {
            get
            {
                return m_rcViewer.IsPlayable;
            }
        }

        /// <summary>
        /// 
        /// State change event
        /// 
        /// </summary>
        event EventHandler IRCPlayerControl.PlayableChanged
        {
            add
            {
                m_rcViewer.PlayableChanged += value;
            }
            remove
            {
                m_rcViewer.PlayableChanged -= value;
            }
        }

        /// <summary>
        /// 
        /// StateChanged
        /// 
        /// </summary>
        private EventHandler<ViewEventArgs> m_stateChanged;

        /// <summary>
        /// 
        /// StateChanged
        /// 
        /// </summary>
        public event EventHandler<ViewEventArgs> StateChanged
        {
            add
            {
                m_stateChanged += value;
            }

            remove
            {
                m_stateChanged -= value;
            }
        }

        #endregion
    }
}
