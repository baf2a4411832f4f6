using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Displays a DateTimePicker and associated "Go" button for choosing 
    /// a time to jump to during video playback.
    /// The target displayed time must be within the returned times from
    /// the Viewer's playback info, otherwise it is not playable.
    /// Whenever the Viewer state changes (e.g. playback/stop/connect/disconnect),
    /// the DateTimePicker will be updated with the playback info. The user
    /// can click on the "Go" button to start video playback at the chosen time.
    /// 
    /// If set, the VideoSlider will also be updated with the "duration to display",
    /// which is the number of continuous seconds of playable video from the chosen
    /// measured from the start of video playback from that point.
    /// </summary>
    public class RCVideoPicker : RCAsyncControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel m_panelMain;
        private System.Windows.Forms.DateTimePicker m_dateTimePicker;
        private System.Windows.Forms.Button m_buttonGo;
        private System.Windows.Forms.ToolTip m_toolTip;

        private RCVideoSlider m_videoSlider = null;
        private RCViewer m_viewer = null;
        // Duration as a TimeSpan when Go is pressed and a date is picked.
        private TimeSpan m_maxDuration = TimeSpan.Zero;
        // String form of m_maxDuration
        private string m_durationTip = null;
        // if true, then don't show the button and dtpicker when not pickable
        private bool m_hideWhenCantPick = false;
        // Formatting for date+time.
        private string m_fullFormat;
        // Formatting for time when min and max date are the same.
        private string m_timeOnlyFormat;

        // Avoid null exception on the comparisons.
        private readonly DateTime m_initialTime = new DateTime(2000, 1, 1, 0, 0, 0, 0);

        #region Constructor and Designer

        //
        //	Designer
        //
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCVideoPicker));
            m_dateTimePicker = new System.Windows.Forms.DateTimePicker();
            m_buttonGo = new System.Windows.Forms.Button();
            m_panelMain = new System.Windows.Forms.Panel();
            m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            m_panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_dateTimePicker
            // 
            m_dateTimePicker.Checked = false;
            resources.ApplyResources(m_dateTimePicker, "m_dateTimePicker");
            m_dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            m_dateTimePicker.Name = "m_dateTimePicker";
            m_dateTimePicker.ShowCheckBox = true;
            m_dateTimePicker.Value = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            m_dateTimePicker.ValueChanged += new System.EventHandler(OnDateTimeValueChanged);
            // 
            // m_buttonGo
            // 
            resources.ApplyResources(m_buttonGo, "m_buttonGo");
            m_buttonGo.FlatAppearance.BorderSize = 0;
            m_buttonGo.Name = "m_buttonGo";
            m_buttonGo.Click += new System.EventHandler(OnClickGo);
            // 
            // m_panelMain
            // 
            m_panelMain.Controls.Add(m_dateTimePicker);
            m_panelMain.Controls.Add(m_buttonGo);
            resources.ApplyResources(m_panelMain, "m_panelMain");
            m_panelMain.Name = "m_panelMain";
            // 
            // m_toolTip
            // 
            m_toolTip.ShowAlways = true;
            // 
            // RCVideoPicker
            // 
            this.Controls.Add(m_panelMain);
            this.Name = "RCVideoPicker";
            resources.ApplyResources(this, "$this");
            m_panelMain.ResumeLayout(false);
            m_panelMain.PerformLayout();
            this.ResumeLayout(false);
        }

        //
        //	Constructor
        //
        /// <summary>
        /// Creates the RCVideoPicker; sets up properties to listen to Viewer
        /// and sets picker in stopped state.
        /// </summary>
        public RCVideoPicker()
        {
            InitializeComponent();

            // The control starts disabled and unchecked. Setting the duration to zero also fills
            // m_durationTip, which OnDateTimeValueChanged relies on.
            AllowPicking(false);
            DurationWhenTimePicked = TimeSpan.Zero;
            m_dateTimePicker.Checked = false;

            // Use the standard DataTime formats from Windows (fr, UK ddmmyyyy, US mmddyyyy)
            System.Globalization.DateTimeFormatInfo currentInfo = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            m_fullFormat = String.Format("{0}  {1}", currentInfo.ShortDatePattern, currentInfo.ShortTimePattern);
            m_timeOnlyFormat = String.Format(@" {0}", currentInfo.LongTimePattern);
            m_dateTimePicker.Format = DateTimePickerFormat.Custom;
            // Time-only fits the initial single-day 2000-01-01 range used before any viewer is
            // set.
            m_dateTimePicker.CustomFormat = m_timeOnlyFormat;
            m_dateTimePicker.ShowUpDown = true;

            // Add our custom handler for "OnPlayStatusChanged" delegate defined in base class.
            AddHandler("OnPlayStatusChanged", new EventHandler(this.OnPlayStatusChanged));
        }
        #endregion

        #region "public properties"
        /// <summary>
        /// Set true if you want to cause the picker to be hidden from view when the viewer 
        /// is stopped, otherwise it is always visible and just disabled if the times are wrong.
        /// Default: false
        /// </summary>
        [DefaultValue(false)]
        [Category("Behavior")]
        [Browsable(true)]
        public bool HideWhenCannotPick
        {
            get { return m_hideWhenCantPick; }
            set
            {
                bool oldValue = m_hideWhenCantPick;
                m_hideWhenCantPick = value;
                // The visibility and enabled state are re-evaluated only when the flag actually
                // changes.
                if (oldValue != value)
                {
                    AllowPicking(CanPickTime);
                }
            }
        }

        /// <summary>
        /// The RCViewer whose playback start/end times are to be displayed in the RCVideoPicker,
        /// and whose video playback is started at the selected time.
        /// </summary>
        [DefaultValue(null)]
        [Browsable(true)]
        [Category("Behavior")]
        public RCViewer Viewer
        {
            get { return m_viewer; }
            set
            {
                // Unsubscribe events from previous viewer
                if (m_viewer != null)
                {
                    // Detaches from the old viewer so its events no longer reach this control.
                    // This also stops the old viewer from holding a reference to this control.
                    m_viewer.PlayStarted -= this.OnPlayStatusChanged;
                    m_viewer.PlayStopped -= this.OnPlayStatusChanged;
                    m_viewer.Connected -= this.OnPlayStatusChanged;
                    m_viewer.Disconnected -= this.OnPlayStatusChanged;
                }

                // Set up picker with new viewer.
                m_viewer = value;

                // Subscribe events to new viewer
                if (m_viewer != null)
                {
                    m_viewer.PlayStarted += this.OnPlayStatusChanged;
                    m_viewer.PlayStopped += this.OnPlayStatusChanged;
                    m_viewer.Connected += this.OnPlayStatusChanged;
                    m_viewer.Disconnected += this.OnPlayStatusChanged;

                    // An already connected viewer will not raise Connected again, so the picker is
                    // refreshed immediately.
                    if (m_viewer.IsConnected)
                    {
                        // The name must match the handler registered in the constructor.
                        this.CallEventOnGui("OnPlayStatusChanged", EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The RCVideoSlider whose "Duration to display" is set when the picked time
        /// is jumped to during Viewer playback.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(null)]
        [Browsable(true)]
        public RCVideoSlider VideoSlider
        {
            get { return m_videoSlider; }
            set { m_videoSlider = value; }
        }
        #endregion

        #region "button properties - let the client code customise this control"
        /// <summary>
        /// The image to display on the button in the RCVideoPicker.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(null)]
        [Browsable(true)]
        public Image ButtonImage
        {
            get { return m_buttonGo.Image; }
            set { m_buttonGo.Image = value; }
        }

        /// <summary>
        /// The text to display on the button in the RCVideoPicker.
        /// </summary>
        [Browsable(true)]
        [Category("Appearance")]
        [DefaultValue("Go")]
        [Localizable(true)]
        public string ButtonText
        {
            get { return m_buttonGo.Text; }
            set { m_buttonGo.Text = value; }
        }

        /// <summary>
        /// The relationship of the text on the button to the image on the button.
        /// </summary>
        [DefaultValue(TextImageRelation.Overlay)]
        [Category("Appearance")]
        [Browsable(true)]
        public TextImageRelation ButtonTextImageRelation
        {
            get { return m_buttonGo.TextImageRelation; }
            set { m_buttonGo.TextImageRelation = value; }
        }
        #endregion

        #region "button colours override base 'Appearance' section"
        /// <summary>
        /// Duration to display in the RCVideoSlider when "Go" is pressed.
        /// If 0, no limit to duration.
        /// Default is 0.
        /// </summary>
        [Browsable(true)]
        [Category("Behavior")]
        public TimeSpan DurationWhenTimePicked
        {
            get { return m_maxDuration; }
            set
            {
                // A negative value is rejected, and the previous duration and tooltip are kept.
                if (value < TimeSpan.Zero)
                {
                    throw new ArgumentException("Duration must be >= TimeSpan.Zero");
                }
                m_maxDuration = value;

                // Tooltip text describing the duration shown when a time is picked
                if (m_maxDuration == TimeSpan.Zero)
                {
                    m_durationTip = JaldeMex.CCTV.UI.Properties.Resources.PickerNoLimit;
                    return;
                }

                // Only whole hours and minutes appear in the tooltip. For example, 1h30 gives the
                // single-hour pattern with 30, and 2h15 gives the multi-hour pattern with 2 and
                // 15.
                if (m_maxDuration.Hours == 1)
                {
                    if (m_maxDuration.Minutes == 0)
                    {
                        m_durationTip = JaldeMex.CCTV.UI.Properties.Resources.PickerSingleHour;
                        return;
                    }
                    m_durationTip = String.Format(Properties.Resources.PickerSingleHourMinsPattern, m_maxDuration.Minutes);
                    return;
                }

                if (m_maxDuration.Minutes == 0)
                {
                    // TotalHours is passed here. For example, 3h gives 3.
                    m_durationTip = String.Format(Properties.Resources.PickerMultiHourPattern, m_maxDuration.TotalHours);
                    return;
                }

                m_durationTip = String.Format(Properties.Resources.PickerMultiHourMinsPattern, (int)m_maxDuration.TotalHours, m_maxDuration.Minutes);
                return;
            }
        }

        /// <summary>
        /// The color of the text on the button.
        /// </summary>
        [Category("Appearance")]
        [Browsable(true)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public Color ButtonTextColour
        {
            get
            {
                return m_buttonGo.ForeColor;
            }
            set
            {
                m_buttonGo.ForeColor = value;
            }
        }
        #endregion

        #region Public methods

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Wait for "Go" button to be pressed before DateTimePicker is enabled.
            m_dateTimePicker.Checked = true;
            // Needs the control handle to exist, which is why it runs here and not in the
            // constructor.
            SetTimeLimits();
            m_dateTimePicker.Checked = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        } 
        #endregion 

        #region Public/Protected properties and methods
                /// <summary>
        /// Disables/enables button and datetimepicker.  Also, if HideWhenCannotPick
        /// is true, then the entire RCVideoPicker will become invisible when
        /// allow is false.
        /// </summary>
        /// <param name="allow"></param>
        protected void AllowPicking(bool allow)
        {
            // Hiding happens only at runtime, so the panel stays visible in the designer. Enabled
            // is always updated.
            if (!IsInDesign && m_hideWhenCantPick)
            {
                m_panelMain.Visible = allow;
            }
            m_buttonGo.Enabled = allow;
            m_dateTimePicker.Enabled = allow;
        }

        /// <summary>
        /// No pick point when stopped
        /// </summary>
        [Browsable(false)]
        protected bool CanPickTime
        {
            get
            {
                // guard against error when checking whether we can pick
                // when the viewer has just been stopped from another thread.
                try
                {
                    // Every condition must hold. These reads can throw if the viewer is stopped
                    // from another thread, and any exception counts as "cannot pick".
                    return (m_viewer != null) && !m_viewer.IsDisposed
                                && m_viewer.IsPlayable && m_viewer.IsPlaying && m_viewer.CanSetPosition;
                }
                catch (Exception ex)
                {
                    RCLog.WARN("RCVideoPicker", "Cannot determine CanPickTime: {0}", ex);
                    return false;
                }
            }
        } 
        #endregion

        #region Private methods

        /// <summary>
        /// Method for button 'Go' click - move video slider to this date
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickGo(object sender, EventArgs e)
        {
            if (m_viewer == null)
            {
                return;
            }

            // Unchecked means "all time". Pressing Go then only clears the slider window and does
            // not move playback.
            if (m_dateTimePicker.Checked)
            {
                // The local picker value is converted to UTC, and the viewer's start is subtracted
                // to give an offset into the recording. For example, a start of 10:00 UTC and a
                // pick of 10:25 UTC give 25 minutes.
                TimeSpan pickedTime = m_dateTimePicker.Value.ToUniversalTime() - m_viewer.StartTimeUtc;

                // in case start time is before the node start
                if (pickedTime < TimeSpan.Zero)
                {
                    // A pick before the recording start plays from the beginning.
                    pickedTime = TimeSpan.Zero;
                }
                // Completion may arrive on a worker thread. OnPositionSet handles the switch to
                // the GUI thread.
                m_viewer.BeginSetPositionRelative(pickedTime, OnPositionSet, null);
            }
            else
            {
                // Reset the slider duration - first entering the picker it is disabled
                if (VideoSlider != null)
                {
                    VideoSlider.DurationToDisplay = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Called when asynchronous 'set position' call completes, call the 'EndxxX'
        /// method. Then set the duration on the slider - 'display how much time from start'
        /// of video playable.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnPositionSet(IAsyncResult asyncResult)
        {
            TimeSpan availableDuration;     // duration in the datetimepicker max and start values
            // The first call may arrive off the GUI thread. It re-queues itself on the GUI thread
            // and returns, so EndSetPositionRelative and the slider update only run on the GUI
            // thread.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnPositionSet), asyncResult);
                return;
            }

            try
            {
                m_viewer.EndSetPositionRelative(asyncResult);
                // The slider gets the configured window only after the position was actually set.
                // Any failure leaves it at zero instead.
                availableDuration = m_maxDuration;
            }
            catch
            {
                availableDuration = TimeSpan.Zero;
            }

            // Reset the slider duration - we are now playing all the time after the
            // time set in 'OnPositionSet'.
			if (VideoSlider != null) 
			{
				VideoSlider.DurationToDisplay = availableDuration;
			}
        }

        /// <summary>
        /// Datetimepicker only allows date/time to be set between the minimum+maximum
        /// 'safe' times, hence technically start/end times in the viewer could be outside.
        /// This is not actually a problem because we use the end time for end of the slider, 
        /// and the min/max for the datetimepicker max-to-start range - in case the video 
        /// node start/end is outside this range we would get a exception if not constrained
        /// - if we allow setting it to .MinValue.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private DateTime LimitDateTime(DateTime time)
        {
            // don't allow dates outside the range
            if (time < DateTimePicker.MinDateTime)
            {
                // Times below the picker's lower limit, such as DateTime.MinValue, become
                // 2000-01-01 00:00. That date matches the designer's initial Value. Times above
                // the upper limit are clamped to the limit.
                time = m_initialTime;
            }
            else if (time > DateTimePicker.MaxDateTime)
            {
                time = DateTimePicker.MaxDateTime;
            }
            return time;
        }

        /// <summary>
        /// Sets the datetimepicker max/min values by retrieving 
        /// start/end video date/times from the chosen node.
        /// If called when node is stopped, sets to null values.  
        /// </summary>
        private void SetTimeLimits()
        {
            // While no viewer is connected, both stay at MinValue. LimitDateTime then maps them to
            // m_initialTime, giving a single-day range.
            DateTime nodestart = DateTime.MinValue;
            DateTime nodeend = DateTime.MinValue;
            try
            {
                if ((m_viewer != null) && m_viewer.IsConnected)
                {
                    nodestart = m_viewer.StartTimeUtc.ToLocalTime();
                    nodeend = m_viewer.EndTimeUtc.ToLocalTime();
                }

                // don't allow dates outside the range
                nodestart = LimitDateTime(nodestart);
                nodeend = LimitDateTime(nodeend);

                // The .Net DateTimePicker only allows 'Maximum' to be >= 'Minimum'.
                if (nodestart < m_dateTimePicker.MaxDate)
                {
                    m_dateTimePicker.MinDate = nodestart;
                    m_dateTimePicker.MaxDate = nodeend;
                    m_dateTimePicker.Value = nodestart;
                }
                else
                {
                    m_dateTimePicker.MaxDate = nodeend;
                    m_dateTimePicker.MinDate = nodestart;
                    m_dateTimePicker.Value = nodestart;
                }
            }
            catch (Exception ex)
            {
                // An end before the start, or any other rejected value, lands here. The picker
                // then keeps its previous range.
                RCLog.DEBUG("RCVideoPicker", "Invalid date/time for DateTimePicker:\nstart={0}\nend={1}\n{2}", nodestart, nodeend, ex);
            }
        }

        /// <summary>
        /// handle viewer events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPlayStatusChanged(object sender, EventArgs e)
        {
            // User can pick anything from Viewer's (nodes) start/end times ONLY.
            m_dateTimePicker.Checked = true;
            SetTimeLimits();
            m_dateTimePicker.Checked = false;
            // SetTimeLimits can raise ValueChanged while checked, which sets the limited-time
            // tooltip. This resets the tooltip to match the unchecked state.
            m_toolTip.SetToolTip(m_buttonGo, Resources.PickerPickAllTime);

            // If min and max dates are same, only show time, not date.
            DateTime minDate = m_dateTimePicker.MinDate;
            // When the range lies within one calendar day, only the time is shown, with a spinner.
            // Otherwise the date and time are shown, with the drop-down calendar.
            if (minDate.Date == m_dateTimePicker.MaxDate.Date)
            {
                m_dateTimePicker.CustomFormat = m_timeOnlyFormat;
                m_dateTimePicker.ShowUpDown = true;
            }
            else
            {
                m_dateTimePicker.CustomFormat = m_fullFormat;
                m_dateTimePicker.ShowUpDown = false;
            }

            if (CanPickTime)
            {
                AllowPicking(true);
            }
            else
            {
                // When picking is no longer possible, the slider window is cleared so a stale
                // limit does not remain.
                AllowPicking(false);
                // Reset the slider duration - the picker disables itself when stopped.
                if (VideoSlider != null)
                {
                    VideoSlider.DurationToDisplay = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// When the date/time is changed, update the tooltip text on the button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDateTimeValueChanged(object sender, EventArgs e)
        {
            string tooltip;

            // only describe the limited time when a time is picked
            if (m_dateTimePicker.Checked)
            {
                // The duration window is only described for a checked pick. When a slider is
                // attached, the configured window is appended on a new line.
                tooltip = Resources.PickerPickLimitedTime;

                // double output to include the maximum possible duration, not just what is manually set
                // by the user. N.b. case where there is no video is also correctly handled.
                if (VideoSlider != null)
                {
                    tooltip = String.Format("{0}{1}{2}", tooltip, Environment.NewLine,
                                    String.Format(Properties.Resources.PickerSliderTimeWindowPattern, m_durationTip));
                }
            }
            else
            {
                tooltip = Properties.Resources.PickerPickAllTime;
            }

            m_toolTip.SetToolTip(m_buttonGo, tooltip);
        } 
        #endregion
    }
}
