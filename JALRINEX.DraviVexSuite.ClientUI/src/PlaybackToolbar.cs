/*
 * A WinForms toolbar control that keeps its tab and panel layout in step with a viewer's mode and
 * passes the user's choices back out as events. The constructor builds the child controls,
 * subscribes to the viewer and starts in IDLE. Each StateChanged event then goes through
 * OnStateChanged to DisplayState, which sets every tab and panel for the new mode. Tab clicks only
 * check the clicked tab and raise PlaySelected, PtzSelected or LiveSelected; the layout itself
 * changes only when the viewer's next state event arrives. The playback buttons, clock and speed
 * slider are handed out through properties so other code can attach its own handling, and Dispose
 * detaches from the viewer.
 */
using System;
using System.Windows.Forms;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV;

namespace JALRINEX.DraviVexSuite.ClientUI
{
    /// <summary>
    /// Toolbar with Live, Playback and PTZ tabs, each showing its own control panel. It follows the
    /// viewer's StateChanged events rather than changing mode by itself.
    /// </summary>
    public class PlaybackToolbar : RCAsyncControl
    {
        // States
        enum State
        {
            /// <summary>
            /// IDLE is the only state in which every tab and every panel is disabled and hidden.
            /// </summary>
            IDLE, LIVE, PLAY, PTZ
        };

        /// <summary>
        /// Supplies the state events and the capability flags (HasRecordings, CanPlayback, HasPtz,
        /// CanDoLive) that DisplayState reads, plus the device whose name OnStateChanged shows.
        /// </summary>
        DraviVexViewer m_viewer;
        /// <summary>
        /// Holds the last value passed to DisplayState; the switch in that method is its only
        /// reader in this class.
        /// </summary>
        State m_state;

        /// <summary>
        /// The viewer may be null. The toolbar then stays IDLE and never follows any state.
        /// </summary>
        public PlaybackToolbar(DraviVexViewer viewer)
            : base()
        {
            m_viewer = viewer;

            // Creates every tab, panel and button; all later code in the class assumes these
            // fields are non-null.
            InitializeComponent();

            // Subscribe only after InitializeComponent, since OnStateChanged writes to the tabs
            // and panels.
            if (m_viewer != null)
                m_viewer.StateChanged += OnStateChanged;

            // Starting in IDLE overrides the designer's layout, so every tab is disabled and every
            // panel hidden until the first StateChanged arrives.
            DisplayState(State.IDLE);
        }

        /// <summary>
        /// Maps the viewer's state onto the toolbar. Any unlisted state falls back to IDLE and
        /// clears the device label.
        /// </summary>
        void OnStateChanged(object sender, ViewEventArgs e)
        {
            // Only Live rebuilds the device label; Play and Ptz leave its text as it was, but the
            // live panel holding it is hidden in those states.
            switch (e.State)
            {
                case ViewState.Live:
                    DisplayState(State.LIVE);

                    // reset the name of the current running device
                    m_textLiveView.Text = "";

                    // With no device the label stays empty, because it was cleared just above.
                    if (m_viewer.Viewer.Device != null)
                    {
                        // Each path segment goes on its own line, indented two dashes deeper per
                        // level. For example, "site/rack/cam1" becomes "site", "--rack",
                        // "----cam1", each ending in a newline. A leading '/' yields an empty
                        // first line.
                        int iIndent = 0;

                        // lets just get a list of all the names
                        string[] srtSplitDevName = m_viewer.Viewer.Device.FullName.Split(new char[] { '/' });

                        // The label was cleared before this loop because the text is built up by
                        // appending.
                        foreach (string strSplit in srtSplitDevName)
                        {
                            // iIndent counts the segments already written, so the segment at index
                            // n gets n pairs of dashes; for the third segment, iIndent is 2 and
                            // the prefix is "----".
                            for (int x = 0; x < iIndent; x++)
                            {
                                m_textLiveView.Text += "--";
                            }
                            // Every segment, including the last, ends with "\n", so the label
                            // always ends with a trailing newline.
                            m_textLiveView.Text = m_textLiveView.Text + strSplit + "\n";
                            iIndent++;
                        }
                    }
                    break;
                case ViewState.Play:
                    DisplayState(State.PLAY);
                    break;
                case ViewState.Ptz:
                    DisplayState(State.PTZ);
                    break;
                default:

                    // reset the name of the current running device
                    m_textLiveView.Text = "";

                    DisplayState(State.IDLE);
                    break;
            }

        }

        #region Public Properties
        // Pass on the playback control handling for the timeslider control
        public Control ButtonSkipBack
        {
            get
            {
                // The buttons are exposed as Control so the consumer can attach its own Click
                // handlers; this class wires no handler to any playback button. Skip back returns
                // the start button, and skip forward returns the end button.
                return m_btnStart;
            }
        }
        public Control ButtonSkipForward
        {
            get
            {
                return m_btnEnd;
            }
        }
        public Control ButtonStepBack
        {
            get
            {
                return m_btnStepBack;
            }
        }
        public Control ButtonStepForward
        {
            get
            {
                return m_btnStepForward;
            }
        }
        public Control ButtonPlayReverse
        {
            get
            {
                return m_btnPlayReverse;
            }
        }
        public Control ButtonPlayForward
        {
            get
            {
                return m_btnPlayForward;
            }
        }
        public Control ButtonStopPause
        {
            get
            {
                return m_btnStop;
            }
        }
        // Pass on data for the timeslider contol
        public RCVideoClock VideoClock
        {
            get
            {
                return m_clock;
            }
            set
            {
                // Assigning replaces only the field; panel1 still holds the clock that
                // InitializeComponent created and added.
                this.m_clock = value;
            }
        }
        /// <summary>
        /// Range 0 to 8 (Minimum is the TrackBar default of 0), starting at 4, and each page step
        /// moves one position.
        /// </summary>
        public TrackBar SpeedSlider
        {
            get
            {
                return m_tbSpeed;
            }
        }
        #region Additions for ptz control
        /// <summary>
        /// Write-only. The value is handed straight to the PTZ panel.
        /// </summary>
        public JaldeMex.CCTV.UI.RCPtzUnit PTZUnit
        {
            set
            {
                m_ptzPanel.PtzUnit = value;
            }
        }
        #endregion
        #region Additions from old CViewerUI class
        public DateTime SelectedDateTime
        {
            get
            {
                return m_dtPicker.Value;
            }
            set
            {
                // The picker rejects values before its minimum, so earlier dates are raised to
                // DateTimePicker.MinimumDateTime.
                m_dtPicker.Value = (value < DateTimePicker.MinimumDateTime ? DateTimePicker.MinimumDateTime : value);
            }
        }
        public bool SynchronisedPlayback
        {
            get
            {
                // The toolbar only keeps this flag in the check box; nothing in this class reacts
                // when it changes.
                return m_cbSyncPlayback.Checked;
            }
            set
            {
                m_cbSyncPlayback.Checked = value;
            }
        }
        #endregion
        #endregion

        #region Event Subscription
        /// <summary>
        /// Each of these three is raised by its tab's click handler right after that tab is
        /// checked; the rest of the toolbar does not change until the viewer reports a new state.
        /// </summary>
        public event EventHandler PtzSelected;
        public event EventHandler PlaySelected;
        public event EventHandler LiveSelected;
        /// <summary>
        /// Raised by the go-to-date button, not by changes in the picker. Handlers read
        /// SelectedDateTime.
        /// </summary>
        public event EventHandler DateTimeChange;
        #endregion

        #region Cleanup
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }

                // Detach from the viewer so it stops calling into a disposed toolbar.
                if (disposing && m_viewer != null)
                    m_viewer.StateChanged -= OnStateChanged;
            }
            finally
            {
                // The finally block makes base.Dispose run even if releasing components or
                // detaching from the viewer throws.
                base.Dispose(disposing);
            }
        }
        #endregion

        #region State Related
        /// <summary>
        /// Every state sets all three tabs and panels so nothing carries over from the previous
        /// state. At most one panel is visible and enabled.
        /// </summary>
        void DisplayState(State state)
        {
            // Set internal state
            m_state = state;

            switch (m_state)
            {
                case State.IDLE:
                    m_tabPlay.Checked = false;
                    m_tabPtz.Checked = false;
                    m_tabLive.Checked = false;
                    m_tabPlay.Enabled = false;
                    m_tabPtz.Enabled = false;
                    m_tabLive.Enabled = false;
                    m_playControls.Enabled = false;
                    m_ptzControls.Enabled = false;
                    m_liveControls.Enabled = false;
                    m_playControls.Visible = false;
                    m_ptzControls.Visible = false;
                    m_liveControls.Visible = false;
                    break;
                // In this state, the Live tab is always enabled and the PTZ tab needs a viewer
                // that reports HasPtz.
                case State.LIVE:
                    // Playback is offered only when a viewer exists that has recordings and can
                    // play back.
                    m_tabPlay.Enabled = (m_viewer != null && m_viewer.HasRecordings && m_viewer.CanPlayback);
                    m_tabPtz.Enabled = (m_viewer != null && m_viewer.HasPtz);
                    m_tabLive.Enabled = true;
                    m_tabPlay.Checked = false;
                    m_tabPtz.Checked = false;
                    m_tabLive.Checked = true;
                    m_playControls.Enabled = false;
                    m_ptzControls.Enabled = false;
                    m_liveControls.Enabled = true;
                    m_playControls.Visible = false;
                    m_ptzControls.Visible = false;
                    m_liveControls.Visible = true;
                    break;
                // During playback the PTZ tab is disabled outright, and the Live tab is enabled
                // only if the viewer reports CanDoLive.
                case State.PLAY:
                    m_tabPlay.Enabled = true;
                    m_tabPtz.Enabled = false;
                    m_tabLive.Enabled = m_viewer.CanDoLive;
                    m_tabPlay.Checked = true;
                    m_tabPtz.Checked = false;
                    m_tabLive.Checked = false;
                    m_playControls.Enabled = true;
                    m_ptzControls.Enabled = false;
                    m_liveControls.Enabled = false;
                    m_playControls.Visible = true;
                    m_ptzControls.Visible = false;
                    m_liveControls.Visible = false;
                    break;
                // Playback uses the same test as in LIVE, so the Play tab can be clicked from PTZ,
                // whereas the PTZ tab cannot be clicked from PLAY.
                case State.PTZ:
                    m_tabPlay.Enabled = (m_viewer != null && m_viewer.HasRecordings && m_viewer.CanPlayback);
                    m_tabPtz.Enabled = true;
                    m_tabLive.Enabled = m_viewer.CanDoLive;
                    m_tabPlay.Checked = false;
                    m_tabPtz.Checked = true;
                    m_tabLive.Checked = false;
                    m_playControls.Enabled = false;
                    m_ptzControls.Enabled = true;
                    m_liveControls.Enabled = false;
                    m_playControls.Visible = false;
                    m_ptzControls.Visible = true;
                    m_liveControls.Visible = false;
                    break;
                // Each State value has its own case, so the default branch runs only for a value
                // cast from an integer outside the enum, and it then changes nothing but m_state.
                default:
                    break;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Only the clicked tab is checked here. The rest of the toolbar changes when the viewer
        /// reports its new state.
        /// </summary>
        void OnTabPlayClicked(object sender, EventArgs e)
        {
            m_tabPlay.Checked = true;
            
            // The sender is the play tab, whereas the PTZ and Live events pass the toolbar.
            if (PlaySelected != null)
                PlaySelected(m_tabPlay, new EventArgs());
        }
        void OnTabPtzClicked(object sender, EventArgs e)
        {
            m_tabPtz.Checked = true;

            // Each event is tested for null before it is raised, because invoking an event with no
            // handlers throws.
            if (PtzSelected != null)
                PtzSelected(this, new EventArgs());
        }
        void OnTabLiveClicked(object sender, EventArgs e)
        {
            m_tabLive.Checked = true;

            if (LiveSelected != null)
                LiveSelected(this, new EventArgs());
        }
        void OnNewDateSelected(object sender, EventArgs e)
        {
            // The event carries empty EventArgs, so the date has to be read from the picker
            // through SelectedDateTime.
            if (DateTimeChange != null)
                DateTimeChange(this, new EventArgs());
        }
       
        #endregion // Event Handlers

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private RCHoverButton m_btnStart;
        private RCHoverButton m_btnPlayReverse;
        private RCHoverButton m_btnEnd;
        private RCHoverButton m_btnStepForward;
        private RCHoverButton m_btnPlayForward;
        private RCHoverButton m_btnStepBack;
        private RCHoverButton m_btnStop;
        /// <summary>
        /// Sits inside the play panel and holds only the clock, against its own background colour.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private JaldeMex.CCTV.UI.RCVideoClock m_clock;
        private RCHoverButton m_tabPlay;
        private RCHoverButton m_tabPtz;
        private System.Windows.Forms.Panel m_playControls;
        private System.Windows.Forms.Panel m_ptzControls;
        private System.Windows.Forms.DateTimePicker m_dtPicker;
        private RCHoverButton m_tabLive;
        private System.Windows.Forms.Panel m_liveControls;
        /// <summary>
        /// Filled by OnStateChanged with the dash-indented device path; it is the only control in
        /// the live panel.
        /// </summary>
        private System.Windows.Forms.Label m_textLiveView;
        private System.Windows.Forms.TrackBar m_tbSpeed;
        private PtzPanel m_ptzPanel;
        private System.Windows.Forms.CheckBox m_cbSyncPlayback;
        /// <summary>
        /// Its Click is wired to OnNewDateSelected, the only place in this class that raises
        /// DateTimeChange.
        /// </summary>
        private System.Windows.Forms.Button m_btnGotoDT;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlaybackToolbar));
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_clock = new JaldeMex.CCTV.UI.RCVideoClock();
            this.m_playControls = new System.Windows.Forms.Panel();
            this.m_btnGotoDT = new System.Windows.Forms.Button();
            this.m_cbSyncPlayback = new System.Windows.Forms.CheckBox();
            this.m_btnPlayForward = new RCHoverButton();
            this.m_btnStart = new RCHoverButton();
            this.m_btnPlayReverse = new RCHoverButton();
            this.m_btnEnd = new RCHoverButton();
            this.m_btnStepForward = new RCHoverButton();
            this.m_btnStepBack = new RCHoverButton();
            this.m_btnStop = new RCHoverButton();
            this.m_tbSpeed = new System.Windows.Forms.TrackBar();
            this.m_dtPicker = new System.Windows.Forms.DateTimePicker();
            this.m_ptzControls = new System.Windows.Forms.Panel();
            this.m_ptzPanel = new PtzPanel();
            this.m_liveControls = new System.Windows.Forms.Panel();
            this.m_textLiveView = new System.Windows.Forms.Label();
            this.m_tabLive = new RCHoverButton();
            this.m_tabPtz = new RCHoverButton();
            this.m_tabPlay = new RCHoverButton();
            this.panel1.SuspendLayout();
            this.m_playControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_tbSpeed)).BeginInit();
            this.m_ptzControls.SuspendLayout();
            this.m_liveControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(173, 183, 194);
            this.panel1.Controls.Add(this.m_clock);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // m_clock
            // 
            resources.ApplyResources(this.m_clock, "m_clock");
            this.m_clock.ForeColor = System.Drawing.Color.Green;
            this.m_clock.FormatProvider = ((System.IFormatProvider)(resources.GetObject("m_clock.FormatProvider")));
            this.m_clock.Name = "m_clock";
            this.m_clock.Viewer = null;
            // 
            // m_playControls
            // 
            this.m_playControls.Controls.Add(this.m_btnGotoDT);
            this.m_playControls.Controls.Add(this.m_cbSyncPlayback);
            this.m_playControls.Controls.Add(this.m_btnPlayForward);
            this.m_playControls.Controls.Add(this.m_btnStart);
            this.m_playControls.Controls.Add(this.m_btnPlayReverse);
            this.m_playControls.Controls.Add(this.m_btnEnd);
            this.m_playControls.Controls.Add(this.m_btnStepForward);
            this.m_playControls.Controls.Add(this.m_btnStepBack);
            this.m_playControls.Controls.Add(this.m_btnStop);
            this.m_playControls.Controls.Add(this.m_tbSpeed);
            this.m_playControls.Controls.Add(this.m_dtPicker);
            this.m_playControls.Controls.Add(this.panel1);
            resources.ApplyResources(this.m_playControls, "m_playControls");
            this.m_playControls.Name = "m_playControls";
            // 
            // m_btnGotoDT
            // 
            resources.ApplyResources(this.m_btnGotoDT, "m_btnGotoDT");
            this.m_btnGotoDT.Name = "m_btnGotoDT";
            this.m_btnGotoDT.UseVisualStyleBackColor = true;
            this.m_btnGotoDT.Click += new System.EventHandler(this.OnNewDateSelected);
            // 
            // m_cbSyncPlayback
            // 
            resources.ApplyResources(this.m_cbSyncPlayback, "m_cbSyncPlayback");
            this.m_cbSyncPlayback.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.m_cbSyncPlayback.Name = "m_cbSyncPlayback";
            this.m_cbSyncPlayback.UseVisualStyleBackColor = true;
            // 
            // m_btnPlayForward
            // 
            resources.ApplyResources(this.m_btnPlayForward, "m_btnPlayForward");
            this.m_btnPlayForward.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageDisable")));
            this.m_btnPlayForward.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageHover")));
            this.m_btnPlayForward.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnPlayForward.ImageMultiple = Properties.Resources.plb_play;
            this.m_btnPlayForward.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageNormal")));
            this.m_btnPlayForward.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnPlayForward.ImageSelected")));
            this.m_btnPlayForward.MultiClipSpacer = 1;
            this.m_btnPlayForward.Name = "m_btnPlayForward";
            this.m_btnPlayForward.StayChecked = false;
            // 
            // m_btnStart
            // 
            resources.ApplyResources(this.m_btnStart, "m_btnStart");
            this.m_btnStart.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageDisable")));
            this.m_btnStart.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageHover")));
            this.m_btnStart.ImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_btnStart.ImageMultiple = Properties.Resources.plb_first;
            this.m_btnStart.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageNormal")));
            this.m_btnStart.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStart.ImageSelected")));
            this.m_btnStart.MultiClipSpacer = 1;
            this.m_btnStart.Name = "m_btnStart";
            this.m_btnStart.StayChecked = false;
            // 
            // m_btnPlayReverse
            // 
            resources.ApplyResources(this.m_btnPlayReverse, "m_btnPlayReverse");
            this.m_btnPlayReverse.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageDisable")));
            this.m_btnPlayReverse.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageHover")));
            this.m_btnPlayReverse.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnPlayReverse.ImageMultiple = Properties.Resources.plb_back;
            this.m_btnPlayReverse.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageNormal")));
            this.m_btnPlayReverse.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnPlayReverse.ImageSelected")));
            this.m_btnPlayReverse.MultiClipSpacer = 1;
            this.m_btnPlayReverse.Name = "m_btnPlayReverse";
            this.m_btnPlayReverse.StayChecked = false;
            // 
            // m_btnEnd
            // 
            resources.ApplyResources(this.m_btnEnd, "m_btnEnd");
            this.m_btnEnd.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageDisable")));
            this.m_btnEnd.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageHover")));
            this.m_btnEnd.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnEnd.ImageMultiple = Properties.Resources.plb_last;
            this.m_btnEnd.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageNormal")));
            this.m_btnEnd.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnEnd.ImageSelected")));
            this.m_btnEnd.MultiClipSpacer = 1;
            this.m_btnEnd.Name = "m_btnEnd";
            this.m_btnEnd.StayChecked = false;
            // 
            // m_btnStepForward
            // 
            resources.ApplyResources(this.m_btnStepForward, "m_btnStepForward");
            this.m_btnStepForward.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageDisable")));
            this.m_btnStepForward.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageHover")));
            this.m_btnStepForward.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnStepForward.ImageMultiple = Properties.Resources.plb_next;
            this.m_btnStepForward.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageNormal")));
            this.m_btnStepForward.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStepForward.ImageSelected")));
            this.m_btnStepForward.MultiClipSpacer = 1;
            this.m_btnStepForward.Name = "m_btnStepForward";
            this.m_btnStepForward.StayChecked = false;
            // 
            // m_btnStepBack
            // 
            resources.ApplyResources(this.m_btnStepBack, "m_btnStepBack");
            this.m_btnStepBack.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageDisable")));
            this.m_btnStepBack.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageHover")));
            this.m_btnStepBack.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnStepBack.ImageMultiple = Properties.Resources.plb_prev;
            this.m_btnStepBack.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageNormal")));
            this.m_btnStepBack.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStepBack.ImageSelected")));
            this.m_btnStepBack.MultiClipSpacer = 1;
            this.m_btnStepBack.Name = "m_btnStepBack";
            this.m_btnStepBack.StayChecked = false;
            // 
            // m_btnStop
            // 
            resources.ApplyResources(this.m_btnStop, "m_btnStop");
            this.m_btnStop.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageDisable")));
            this.m_btnStop.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageHover")));
            this.m_btnStop.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_btnStop.ImageMultiple = Properties.Resources.plb_stop;
            this.m_btnStop.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageNormal")));
            this.m_btnStop.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_btnStop.ImageSelected")));
            this.m_btnStop.MultiClipSpacer = 1;
            this.m_btnStop.Name = "m_btnStop";
            // 
            // m_tbSpeed
            // 
            this.m_tbSpeed.LargeChange = 1;
            resources.ApplyResources(this.m_tbSpeed, "m_tbSpeed");
            this.m_tbSpeed.Maximum = 8;
            this.m_tbSpeed.Name = "m_tbSpeed";
            this.m_tbSpeed.Value = 4;
            // 
            // m_dtPicker
            // 
            resources.ApplyResources(this.m_dtPicker, "m_dtPicker");
            this.m_dtPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtPicker.Name = "m_dtPicker";
            this.m_dtPicker.Value = new System.DateTime(2008, 6, 30, 0, 0, 0, 0);
            // 
            // m_ptzControls
            // 
            resources.ApplyResources(this.m_ptzControls, "m_ptzControls");
            this.m_ptzControls.Controls.Add(this.m_ptzPanel);
            this.m_ptzControls.Name = "m_ptzControls";
            // 
            // m_ptzPanel
            // 
            this.m_ptzPanel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.m_ptzPanel, "m_ptzPanel");
            this.m_ptzPanel.Name = "m_ptzPanel";
            // 
            // m_liveControls
            // 
            this.m_liveControls.Controls.Add(this.m_textLiveView);
            resources.ApplyResources(this.m_liveControls, "m_liveControls");
            this.m_liveControls.Name = "m_liveControls";
            // 
            // m_textLiveView
            // 
            resources.ApplyResources(this.m_textLiveView, "m_textLiveView");
            this.m_textLiveView.BackColor = System.Drawing.Color.Transparent;
            this.m_textLiveView.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.m_textLiveView.Name = "m_textLiveView";
            // 
            // m_tabLive
            // 
            resources.ApplyResources(this.m_tabLive, "m_tabLive");
            this.m_tabLive.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_tabLive.ImageDisable")));
            this.m_tabLive.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_tabLive.ImageHover")));
            this.m_tabLive.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_tabLive.ImageMultiple = Properties.Resources.tab_live;
            this.m_tabLive.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_tabLive.ImageNormal")));
            this.m_tabLive.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_tabLive.ImageSelected")));
            this.m_tabLive.MultiClipSpacer = 1;
            this.m_tabLive.Name = "m_tabLive";
            this.m_tabLive.Click += new System.EventHandler(this.OnTabLiveClicked);
            // 
            // m_tabPtz
            // 
            resources.ApplyResources(this.m_tabPtz, "m_tabPtz");
            this.m_tabPtz.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_tabPtz.ImageDisable")));
            this.m_tabPtz.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_tabPtz.ImageHover")));
            this.m_tabPtz.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_tabPtz.ImageMultiple = Properties.Resources.tab_ptz;
            this.m_tabPtz.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_tabPtz.ImageNormal")));
            this.m_tabPtz.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_tabPtz.ImageSelected")));
            this.m_tabPtz.MultiClipSpacer = 1;
            this.m_tabPtz.Name = "m_tabPtz";
            this.m_tabPtz.Click += new System.EventHandler(this.OnTabPtzClicked);
            // 
            // m_tabPlay
            // 
            resources.ApplyResources(this.m_tabPlay, "m_tabPlay");
            this.m_tabPlay.ImageDisable = ((System.Drawing.Image)(resources.GetObject("m_tabPlay.ImageDisable")));
            this.m_tabPlay.ImageHover = ((System.Drawing.Image)(resources.GetObject("m_tabPlay.ImageHover")));
            this.m_tabPlay.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.m_tabPlay.ImageMultiple = Properties.Resources.tab_play;
            this.m_tabPlay.ImageNormal = ((System.Drawing.Image)(resources.GetObject("m_tabPlay.ImageNormal")));
            this.m_tabPlay.ImageSelected = ((System.Drawing.Image)(resources.GetObject("m_tabPlay.ImageSelected")));
            this.m_tabPlay.MultiClipSpacer = 1;
            this.m_tabPlay.Name = "m_tabPlay";
            this.m_tabPlay.Click += new System.EventHandler(this.OnTabPlayClicked);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(71, 81, 91);
            this.Controls.Add(this.m_playControls);
            this.Controls.Add(this.m_ptzControls);
            this.Controls.Add(this.m_liveControls);
            this.Controls.Add(this.m_tabLive);
            this.Controls.Add(this.m_tabPtz);
            this.Controls.Add(this.m_tabPlay);
            this.MinimumSize = new System.Drawing.Size(255, 107);
            this.Name = "PlaybackToolbar";
            this.panel1.ResumeLayout(false);
            this.m_playControls.ResumeLayout(false);
            this.m_playControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_tbSpeed)).EndInit();
            this.m_ptzControls.ResumeLayout(false);
            this.m_liveControls.ResumeLayout(false);
            this.m_liveControls.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
