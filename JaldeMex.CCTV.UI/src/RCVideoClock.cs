using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// A clock bound to a playback viewer that reports the current playback time.
    /// </summary>
    public class RCVideoClock : RCAsyncControl
    {
        private System.ComponentModel.IContainer components;
        private Timer m_timer;
        private Label m_label;
        private string m_format = "yyyy-MM-dd HH:mm:ss.fff";
        private IFormatProvider m_provider = System.Globalization.DateTimeFormatInfo.InvariantInfo;

        private RCViewer m_viewer = null;
        private bool m_localTime = true;
        private bool m_absolute = true;
        private bool m_timerRunning = false;
        private string m_inactiveText = "Inactive";
        private bool m_showSpeed = true;



        /// <summary>
        /// Constructs a new video clock.
        /// </summary>
        public RCVideoClock()
        {
            // Owner-drawn, double-buffered painting keeps the clock from flickering while the
            // label text changes on every timer tick.
            base.SetStyle(
                  ControlStyles.AllPaintingInWmPaint
                | ControlStyles.DoubleBuffer
                | ControlStyles.UserPaint,
                true);

            InitializeComponent();

            // The clock starts out inactive until a viewer reports playback and the timer is
            // started.
            m_label.Text = m_inactiveText;
        }



        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCVideoClock));
            this.m_timer = new System.Windows.Forms.Timer(this.components);
            this.m_label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_timer
            // 
            this.m_timer.Tick += new System.EventHandler(this.OnTimerTick);
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            // 
            // RCVideoClock
            // 
            this.Controls.Add(this.m_label);
            this.Name = "RCVideoClock";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }



        private void StartUpdateTimer()
        {
            // Playback notifications may arrive on a worker thread, and the timer must be started
            // on the control's own thread, so the call is marshalled there and re-entered.
            if (this.InvokeRequired == true)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(StartUpdateTimer));
                return;
            }

            // Without a window handle the timer is not started now, but the running flag is still
            // set so that OnLoad can start it later.
            if (this.IsHandleCreated == true)
            {
                try
                {
                    // The timer is never started at design time, so the designer keeps showing
                    // static text.
                    if (this.IsInRuntime == true && m_timer.Enabled == false)
                    {
                        //
                        // Start timer.
                        //
                        m_timer.Start();
                    }
                }
                catch (Exception)
                {
                }
            }

            // This records that the timer is wanted even when it could not be started yet; OnLoad
            // reads the flag.
            m_timerRunning = true;
        }



        private void StopUpdateTimer()
        {
            // The call is marshalled to the control's thread for the same reason as
            // StartUpdateTimer.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new System.Threading.ThreadStart(StopUpdateTimer));
                return;
            }

            if (this.IsHandleCreated == true)
            {
                try
                {
                    if (m_timer.Enabled == true)
                    {
                        //
                        // Stop timer.
                        //
                        m_timer.Stop();
                    }
                }
                catch (Exception)
                {
                }
            }

            // Clearing the flag keeps OnLoad from restarting a timer that playback has already
            // stopped.
            m_timerRunning = false;
        }



        private void PlaybackNotificationHandler(object viewer, PlaybackInfoEventArgs playbackArgs)
        {
            if (this.InvokeRequired == true)
            {
                BeginInvoke(
                    new SyncPlaybackHandler(PlaybackNotificationHandler),
                    new object[] { viewer, playbackArgs }
                    );
                return;
            }

            try
            {
                // Only notifications from the viewer currently bound are acted on; events from a
                // replaced viewer that are still queued are ignored.
                if (viewer != null && viewer == this.Viewer)
                {
                    switch (playbackArgs.Action)
                    {
                        case PlayAction.Stop:
                        case PlayAction.Disconnect:

                            StopUpdateTimer();
                            break;

                        // Every one of these actions can move the playback position or change the
                        // speed, so the clock keeps ticking to follow it.
                        case PlayAction.Connect:
                        case PlayAction.Play:
                        case PlayAction.Resume:
                        case PlayAction.Pause:
                        case PlayAction.PositionAbsolute:
                        case PlayAction.PositionRelative:
                        case PlayAction.StepForward:
                        case PlayAction.StepBackward:
                        case PlayAction.Speed:
                            StartUpdateTimer();
                            break;

                        // Any action not listed here stops the timer, so the label keeps its
                        // last text until a listed action restarts it.
                        default:
                            StopUpdateTimer();
                            break;

                    }
                }
            }
            catch (Exception)
            {
                
            }
        }



        protected override void OnLoad(EventArgs e)
        {
            // This starts a timer that was requested before the handle existed.
            if (m_timerRunning == true)
            {
                StartUpdateTimer();
            }

            base.OnLoad(e);
        }



        private void OnTimerTick(object sender, EventArgs e)
        {
            // A missing or disconnected viewer shows InactiveText; the label is written only when
            // its text differs, to avoid repainting on every tick.
            if (m_viewer == null || !m_viewer.IsConnected)
            {
                if (m_label.Text != m_inactiveText)
                {
                    m_label.Text = m_inactiveText;
                }
            }
            else
            {
                string output = "";

                if (m_absolute == true)
                {
                    // Absolute mode shows the recording time, taken as UTC and converted in
                    // FormatDateTime; relative mode shows the elapsed position.
                    output = FormatDateTime(m_viewer.AbsPositionUTC);
                }
                else
                {
                    output = FormatTimeSpan(m_viewer.Position);
                }

                if (m_showSpeed)
                {
                    string format = Properties.Resources.VideoClockSpeedPostfixPattern;
                    // The speed uses the fixed-point "F" format, so a speed of 2 shows as "2.00"
                    // in the current culture before it is put into the resource pattern.
                    string speedText = String.Format(format, m_viewer.Speed.ToString("F"));

                    // PadLeft(10) separates the speed from the time; a suffix longer than 10
                    // characters is not padded.
                    output += speedText.PadLeft(10);
                }

                m_label.Text = output;
            }
        }



        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing == true)
                {
                    // The timer is stopped before the container disposes of it, so no further Tick
                    // can reach a disposed label.
                    this.StopUpdateTimer();

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }



        /// <summary>
        /// Overridable time span format method, in case derived classes want to localize their own formatting.
        /// </summary>
        /// <param name="span">Elapsed time span.</param>
        /// <returns>Clock text.</returns>
        protected virtual string FormatTimeSpan(TimeSpan span)
        {
            return span.ToString();
        }



        /// <summary>
        /// Overridable date time format method, in case derived classes want to localize their own formatting.
        /// </summary>
        /// <param name="timeUtc">Time display (in UTC).</param>
        /// <returns>Clock text.</returns>
        protected virtual string FormatDateTime(DateTime timeUtc)
        {
            // Only the local conversion depends on LocalTime; Format and FormatProvider then
            // format whichever value results.
            if (LocalTime == true)
            {
                timeUtc = timeUtc.ToLocalTime();
            }

            return timeUtc.ToString(Format, FormatProvider);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the font of the text displayed by the control.
        /// </summary>
        /// <returns>The <see cref="T:System.Drawing.Font"/> to apply to the text displayed by the control. The default is the value of the <see cref="P:System.Windows.Forms.Control.DefaultFont"/> property.</returns>
        [Category("Appearance"), Browsable(true)]
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // The inner label does not pick up the font on its own here, so the font is copied
                // to it explicitly.
                m_label.Font = value;
            }
        }



        /// <summary>
        /// Gets or sets the input format for time display.
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        [Localizable(true), DefaultValue("yyyy-MM-dd HH:mm:ss.fff")]
        public string Format
        {
            get
            {
                return m_format;
            }
            set
            {
                m_format = value;

                // At design time a sample is shown so the effect of the format can be previewed;
                // at run time the next tick applies it.
                if (DesignMode == true)
                {
                    if (AbsoluteTime == true)
                    {
                        m_label.Text = FormatDateTime(DateTime.UtcNow);
                    }
                    else
                    {
                        m_label.Text = FormatTimeSpan(TimeSpan.Zero);
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the clock time's alignment.
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        [DefaultValue(ContentAlignment.MiddleCenter)]
        public ContentAlignment TextAlign
        {
            get
            {
                return m_label.TextAlign;
            }
            set
            {
                m_label.TextAlign = value;
            }
        }



        /// <summary>
        /// Gets or sets a value indicating if the video clock's size is bound
        /// to the size of its content (the time string).
        /// </summary>
        [Category("Layout"), Browsable(true), DefaultValue(false)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
                // The label must size itself as well, otherwise only the host would resize and the
                // text could be clipped.
                m_label.AutoSize = value;
            }
        }



        /// <summary>
        /// Gets or sets the format provider to use for time formatting.
        /// </summary>
        [Browsable(false)]
        public IFormatProvider FormatProvider
        {
            get
            {
                return m_provider;
            }
            set
            {
                m_provider = value;

                if (DesignMode == true)
                {
                    if (AbsoluteTime == true)
                    {
                        m_label.Text = FormatDateTime(DateTime.UtcNow);
                    }
                    else
                    {
                        m_label.Text = FormatTimeSpan(TimeSpan.Zero);
                    }
                }
            }
        }



        /// <summary>
        /// Gets or sets the playback viewer to monitor.
        /// </summary>
        [Category("PelviVel"), Browsable(true)]
        public RCViewer Viewer
        {
            get
            {
                return m_viewer;
            }
            set
            {
                // Returning early avoids unsubscribing and subscribing the same handler again.
                if (m_viewer == value)
                {
                    return;
                }

                if (m_viewer != null)
                {
                    // The handler is removed from the old viewer so it no longer keeps this clock
                    // alive or sends it notifications.
                    m_viewer.PlaybackNotifications -= PlaybackNotificationHandler;
                }

                m_viewer = value;

                if (m_viewer != null)
                {
                    m_viewer.PlaybackNotifications += PlaybackNotificationHandler;
                }
            }
        }



        /// <summary>
        /// Gets or sets whether to show the time in local time.
        /// </summary>
        [Browsable(true)]
        [Category("Appearance"), DefaultValue(true)]
        public bool LocalTime 
        { 
            get
            {
                return m_localTime;
            }
            set
            {
                m_localTime = value;
            }
        }



        /// <summary>
        /// Gets or sets whether the clock should display absolute time or
        /// the elapsed playback time.
        /// </summary>
        [Category("Appearance"), DefaultValue(true), Browsable(true)]
        public bool AbsoluteTime
        {
            get
            {
                return m_absolute;
            }
            set
            {
                m_absolute = value;
            }
        }


        /// <summary>
        /// Gets or sets the text to display when the viewer is inactive.
        /// </summary>
        [Category("Appearance"), Localizable(true), Browsable(true)]
        [DefaultValue("Inactive")]
        public string InactiveText
        {
            get
            {
                return m_inactiveText;
            }
            set
            {
                m_inactiveText = value;
            }
        }


        /// <summary>
        /// Gets or sets whether to show the playback speed.
        /// </summary>
        [Category("Appearance"), DefaultValue(true)]
        [Browsable(true)]
        public bool ShowSpeed
        {
            get
            {
                return m_showSpeed;
            }
            set
            {
                m_showSpeed = value;
            }
        }

        #endregion /* properties */
    }
}
