using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    public partial class ExportDlg : Form
    {
        #region Time Range Enumeration
        /// <summary>
        /// Specifies a time range to export.
        /// </summary>
        protected enum TimeRange
        {
            Last,
            First,
            Specific,
            Full,
        };
        #endregion

        private DateTime m_startUtc;
        private DateTime m_endUtc;
        private DateTime m_rangeStartUtc;
        private DateTime m_rangeEndUtc;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDlg"/> class.
        /// </summary>
        /// <param name="rec"></param>
        public ExportDlg(JaldeMex.CCTV.RCDevRec rec)
        {
            InitializeComponent();

            // One shared "now" gives a zero span when the recording has neither started nor
            // finished.
            DateTime now = DateTime.UtcNow;
            m_startUtc = (rec.HasStarted ? rec.StartUtc : now);
            m_endUtc = (rec.HasFinished ? rec.EndUtc : now);

            // Fix for 9158
            // If recording is still in progress and duration more than one hour
            // avoid large set export. Move the start on by five minutes.
            if ((m_endUtc - m_startUtc) > TimeSpan.FromHours(1) && rec.HasStarted && !rec.HasFinished)
            {
                // Everything below (labels, durations, pickers, First and Full ranges) uses this
                // shifted start, not rec.StartUtc.
                m_startUtc += TimeSpan.FromMinutes(5);
            }

            // Show the start and end times
            m_labelStart.Text = Properties.Resources.ExportRecNotStarted;
            if (rec.HasStarted)
            {
                // "F" is the current culture's full date and time pattern.
                m_labelStart.Text = m_startUtc.ToLocalTime().ToString("F");
            }
            m_labelEnd.Text = Properties.Resources.ExportRecNotFinished;
            if (rec.HasFinished)
            {
                m_labelEnd.Text = m_endUtc.ToLocalTime().ToString("F");
            }

            // Format the full duration
            m_fullDuration.Text = FormatDuration(m_endUtc - m_startUtc);

            // Populate the duration lists
            PopulateDurations();

            // Populate the specific pickers
            PopulateSpecificTimes();

            // Default to exporting the last N seconds
            m_radioLastTimes.Checked = true;
        }


        #region Event Handlers
        private void OnButtonExportClick(object sender, EventArgs e)
        {
            // Rejects an empty path or a range under one second.
            if (string.IsNullOrEmpty(m_txtExportPath.Text) ||
                (m_rangeEndUtc - m_rangeStartUtc) < TimeSpan.FromSeconds(1.0))
            {
                MessageBox.Show(this, Properties.Resources.ExportMsgInvalidSettings,
                                      Properties.Resources.ExportCaptionInvalidSettings,
                                      MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // The OK button's DialogResult would close the form after this handler; None keeps
                // the dialog open.
                this.DialogResult = DialogResult.None;
            }
        }

        private void OnButtonBrowseClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.ShowNewFolderButton = true;
                dlg.Description = Properties.Resources.ExportCaptionSelectExportPath;

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    string path = dlg.SelectedPath;
                    // Ends the path with a separator so file names can be appended directly.
                    if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        path += Path.DirectorySeparatorChar;
                    m_txtExportPath.Text = path;
                }
            }
        }

        /// <summary>
        /// CheckedChanged fires on both the radio being cleared and the one being set, so this runs
        /// twice per switch; the second call reads the final state.
        /// </summary>
        private void OnRadioButtonChanged(object sender, EventArgs e)
        {
            if (m_radioLastTimes.Checked)
                SetTimeRange(TimeRange.Last);
            else if (m_radioFirstTimes.Checked)
                SetTimeRange(TimeRange.First);
            else if (m_radioSpecificTimes.Checked)
                SetTimeRange(TimeRange.Specific);
            else if (m_radioFullRecording.Checked)
                SetTimeRange(TimeRange.Full);

            m_comboLastTimes.Enabled = m_radioLastTimes.Checked;
            m_comboFirstTimes.Enabled = m_radioFirstTimes.Checked;
            m_labelPickStart.Enabled = m_radioSpecificTimes.Checked;
            m_pickStart.Enabled = m_radioSpecificTimes.Checked;
            m_labelPickEnd.Enabled = m_radioSpecificTimes.Checked;
            m_pickEnd.Enabled = m_radioSpecificTimes.Checked;
        }

        private void OnSelectedLastTimeChanged(object sender, EventArgs e)
        {
            SetTimeRange(TimeRange.Last);
        }

        private void OnSelectedFirstTimeChanged(object sender, EventArgs e)
        {
            SetTimeRange(TimeRange.First);
        }

        private void OnSelectedStartTimeChanged(object sender, EventArgs e)
        {
            SetTimeRange(TimeRange.Specific);

            // Ensure end is not less than start
            DateTime min = (m_pickStart.Value + TimeSpan.FromSeconds(1.0));
            // Only narrow MinDate while it stays below MaxDate, which would otherwise throw.
            if (min < m_pickEnd.MaxDate)
            {
                m_pickEnd.MinDate = min;
            }
        }

        private void OnSelectedEndTimeChanged(object sender, EventArgs e)
        {
            SetTimeRange(TimeRange.Specific);

            // Ensure start is not more than end
            DateTime max = (m_pickEnd.Value - TimeSpan.FromSeconds(1.0));
            // Only narrow MaxDate while it stays above MinDate, which would otherwise throw.
            if (max > m_pickStart.MinDate)
            {
                m_pickStart.MaxDate = max;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets export path.
        /// </summary>
        public string ExportPath
        {
            get { return m_txtExportPath.Text; }
            set { m_txtExportPath.Text = value; }
        }

        /// <summary>
        /// Gets the exported start time as UTC datetime.
        /// </summary>
        public DateTime ExportStartUtc
        {
            get { return m_rangeStartUtc; }
        }

        /// <summary>
        /// Gets the exported end time as UTC datetime.
        /// </summary>
        public DateTime ExportEndUtc
        {
            get { return m_rangeEndUtc; }
        }

        /// <summary>
        /// Gets whether to export in MP4 format
        /// </summary>
        public bool UseMP4Format { get { return m_cbUseMP4Format.Checked; } }
        #endregion

        #region Utilities

        /// <summary>
        /// Recomputes the export range from the controls for the given mode and shows its length.
        /// First and Last take the length from their combos.
        /// </summary>
        protected void SetTimeRange(TimeRange range)
        {
            // Clear the duration indicator
            m_selectedDuration.Text = null;

            // Update time range
            TimeSpan duration;
            switch (range)
            {
                case TimeRange.Last:
                    duration = (TimeSpan)m_comboLastTimes.SelectedValue;
                    m_rangeStartUtc = m_endUtc - duration;
                    m_rangeEndUtc = m_endUtc;
                    break;

                case TimeRange.First:
                    duration = (TimeSpan)m_comboFirstTimes.SelectedValue;
                    m_rangeStartUtc = m_startUtc;
                    m_rangeEndUtc = m_startUtc + duration;
                    break;

                case TimeRange.Specific:
                    // Picker values are local with Kind Unspecified, which ToUniversalTime treats
                    // as local.
                    m_rangeStartUtc = m_pickStart.Value.ToUniversalTime();
                    m_rangeEndUtc = m_pickEnd.Value.ToUniversalTime();
                    break;

                case TimeRange.Full:
                    m_rangeStartUtc = m_startUtc;
                    m_rangeEndUtc = m_endUtc;
                    break;

                default:
                    throw new ArgumentException("range");
            }

            // Update duration indicator
            m_selectedDuration.Text = FormatDuration(m_rangeEndUtc - m_rangeStartUtc);
        }

        protected string FormatDuration(TimeSpan duration)
        {
            string pattern = string.Empty;
            // Patterns are prepended from seconds up, so the text reads days, hours, minutes,
            // seconds. Each pattern must use its own index (days 0, hours 1, minutes 2, seconds
            // 3). A zero span and milliseconds give no text; e.g. 1 h 0 min 30 s uses only the
            // hours and seconds patterns.
            if (duration.Seconds != 0)
                pattern = Properties.Resources.ExportDurationSecsPattern + pattern;
            if (duration.Minutes != 0)
                pattern = Properties.Resources.ExportDurationMinsPattern + pattern;
            if (duration.Hours != 0)
                pattern = Properties.Resources.ExportDurationHoursPattern + pattern;
            if (duration.Days != 0)
                pattern = Properties.Resources.ExportDurationDaysPattern + pattern;

            return string.Format(pattern, duration.Days, duration.Hours,
                                          duration.Minutes, duration.Seconds);
        }

        /// <summary>
        /// Fills both duration combos with the fixed times that fit the recording and selects the
        /// first.
        /// </summary>
        protected void PopulateDurations()
        {
            // The fixed file times are (in minutes): 1,2,5,10,30,60
            TimeSpan[] fixedTimes = new TimeSpan[] { TimeSpan.FromMinutes(1.0),
                                                     TimeSpan.FromMinutes(2.0),
                                                     TimeSpan.FromMinutes(5.0),
                                                     TimeSpan.FromMinutes(10.0),
                                                     TimeSpan.FromMinutes(30.0),
                                                     TimeSpan.FromHours(1.0) };

            // Clear the lists
            m_comboFirstTimes.Items.Clear();
            m_comboLastTimes.Items.Clear();

            // Populate fixed times
            List<FixedTime> times = new List<FixedTime>();
            foreach (TimeSpan duration in fixedTimes)
            {
                // Only add fixed times less than the recording duration
                // (always add the first item)
                if (times.Count > 0 && (m_endUtc - m_startUtc) < duration)
                    break;

                FixedTime time = new FixedTime(duration, FormatDuration(duration));
                times.Add(time);
            }

            // Set the members before DataSource, because binding raises SelectedIndexChanged and
            // SetTimeRange casts SelectedValue to TimeSpan.
            m_comboFirstTimes.DisplayMember = "Text";
            m_comboFirstTimes.ValueMember = "Duration";
            // Each combo gets its own array: two combos bound to one list share a currency
            // position, and picking a time in one would change the other.
            m_comboFirstTimes.DataSource = times.ToArray();

            m_comboLastTimes.DisplayMember = "Text";
            m_comboLastTimes.ValueMember = "Duration";
            m_comboLastTimes.DataSource = times.ToArray();

            m_comboFirstTimes.SelectedIndex = 0;
            m_comboLastTimes.SelectedIndex = 0;
        }

        /// <summary>
        /// Sets the pickers' format, limits and defaults from the recording times in local time.
        /// </summary>
        protected void PopulateSpecificTimes()
        {
            DateTime start = m_startUtc.ToLocalTime();
            // The pickers stop five seconds before the recording end; with the one second gap
            // below, the latest start is end minus six seconds.
            DateTime end = m_endUtc.ToLocalTime().Subtract(TimeSpan.FromSeconds(5.0));

            // If this recording occurred on the same date, then just show the time
            DateTimePickerFormat format;
            bool showUpDown;
            string customFormat;
            // Compared on local dates, since that is what the pickers show.
            if (start.Date == end.Date)
            {
                format = DateTimePickerFormat.Time;
                showUpDown = true;
                customFormat = null;
            }
            else // Otherwise, show the full date/time
            {
                format = DateTimePickerFormat.Custom;
                customFormat = System.Globalization.DateTimeFormatInfo.CurrentInfo.FullDateTimePattern;
                showUpDown = false;
            }

            // Setup format for pickers
            m_pickStart.Format = format;
            m_pickStart.CustomFormat = customFormat;
            m_pickStart.ShowUpDown = showUpDown;
            m_pickEnd.Format = format;
            m_pickEnd.CustomFormat = customFormat;
            m_pickEnd.ShowUpDown = showUpDown;

            // Setup start picker valid range
            // ** IMPORTANT **
            // Setting MinDate will reset MaxDate to 9998.
            m_pickStart.MinDate = start;

            // Setting MaxDate my force MinDate to change (so that Max is not < Min).
            DateTime maxStart = (end - TimeSpan.FromSeconds(1.0));
            // MaxDate below MinDate throws. A recording under six seconds pins the start picker to
            // one instant.
            if (maxStart > m_pickStart.MinDate)
            {
                m_pickStart.MaxDate = maxStart;
            }
            else // Force value to be minimum
            {
                m_pickStart.MaxDate = m_pickStart.MinDate;
            }

            // Setup end picker valid range
            // Now less than 1 second since Min is 1 second after start
            m_pickEnd.MaxDate = end;

            // Setting MaxDate my force MinDate to change (so that Max is not < Min).
            DateTime minEnd = (start + TimeSpan.FromSeconds(1.0));
            // Same guard for the end picker; with a very short recording its range collapses to
            // the single value end.
            if (minEnd < m_pickEnd.MaxDate)
            {
                m_pickEnd.MinDate = minEnd;
            }
            else // Force value to be maximum
            {
                m_pickEnd.MinDate = m_pickEnd.MaxDate;
            }

            // Default to the last second
            m_pickEnd.Value = end;

            // Default to the last minute
            DateTime defStart = end - TimeSpan.FromMinutes(1.0);
            // The default start is one minute before end, clamped to the picker minimum for
            // recordings shorter than that.
            if (defStart > m_pickStart.MinDate)
            {
                m_pickStart.Value = defStart;                
            }
            else // Force value to be minimum
            {
                m_pickStart.Value = m_pickStart.MinDate;
            }
        }
        #endregion

        #region FixedTime Class
        // Small class for a fixed time  | 1 min | 2 mins | etc.
        private class FixedTime
        {
            private TimeSpan m_duration;
            private String m_text;

            public FixedTime(TimeSpan duration, string text)
            {
                m_duration = duration;
                m_text = text;
            }

            /// <summary>
            /// These names are bound by string as ValueMember and DisplayMember, so renaming them
            /// breaks both combos.
            /// </summary>
            public TimeSpan Duration { get { return m_duration; } }
            public String Text { get { return m_text; } }
        };
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
