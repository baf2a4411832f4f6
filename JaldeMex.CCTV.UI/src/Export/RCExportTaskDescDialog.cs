/*
 * Shows a recording's device, alarm and recording details read-only and lets the user choose an
 * export window and a file format. The constructor rejects a null recording or device, then fills
 * the alarm, device, recording and export sections in that order. The export section reads m_alarm
 * and the recording bounds that the earlier steps store, so that order matters. The export pickers
 * hold local time, and the ExportStartTimeUTC and ExportEndTimeUTC properties convert to and from
 * UTC and clamp to the recording bounds. Picker changes re-tighten the bounds and refresh the
 * length box, and Add sets DialogResult.OK only when the window passes its checks.
 */
using System;
using System.Windows.Forms;
using System.Text;

namespace JaldeMex.CCTV.UI.Export
{
    /// <summary>
    /// Export management dialog form
    /// </summary>
    public partial class RCExportTaskDescDialog : Form
    {
        /// <summary>
        /// Sentinel returned by AlarmTimeStamp when the dialog has no alarm; callers compare
        /// against this field rather than null.
        /// </summary>
        public DateTime TIMESTAMP_NOT_AVAILABLE = DateTime.MaxValue;
        /// <summary>
        /// Lead time before the alarm second; together with the postamble it gives a 20-minute
        /// window centred on the event.
        /// </summary>
        private TimeSpan DEFAULT_CLIP_PREAMBLE = new TimeSpan(0, 10, 0);
        private TimeSpan DEFAULT_CLIP_POSTAMBLE = new TimeSpan(0, 10, 0);

        /// <summary>
        /// Starting value of m_exportType; InitializeExportFormatState copies it and syncs the
        /// MPEG-4 checkbox from it.
        /// </summary>
        private String DEFAULT_CLIP_FORMAT = "ExportTypeNative";

        /// <summary>
        /// Smallest allowed gap between export start and end, enforced both by the picker bounds
        /// and by the check in OnAddClicked.
        /// </summary>
        TimeSpan MIN_EXPORT_CLIP_LENGTH = new TimeSpan(0, 1, 0);
        /// <summary>
        /// CTOR.  Constructor supplemented by event / timestamp
        /// Contains all the editable and non-editable fields for exporting device recordings
        /// </summary>
        /// <param name="recording">Recording to export</param>
        /// <param name="device">Device to export</param>
        /// <param name="alarm">Event to export</param>
        public RCExportTaskDescDialog(
                   RCDevRec recording,
                   RCDevice device,
                   RCEvent alarm
                   )
        {
            // required designer stuff
            InitializeComponent();
               
            // The alarm is optional; a null alarm leads to a whole-recording export.
            // InitializeAlarmDetails must run before InitializeExportDetails, which reads m_alarm.
            // InitializeRecordingDetails must also run first, because it sets the recording bounds
            // used there.
            if (recording != null && device != null)
            {
                //
                // Initialize alarm details
                //
                InitializeAlarmDetails(alarm);

                //
                // Initialize device details
                //
                InitializeDeviceDetails(device);

                //
                // Initialize recording details
                //
                InitializeRecordingDetails(recording);

                //
                // Initialize export details
                //
                InitializeExportDetails(recording, alarm);

            }
            else
            {
                // When both arguments are null, the recording is the one reported.
                if (recording == null)
                {
                    throw new ArgumentNullException("recording", "Null or Invalid Recording");
                }
                else
                {
                    throw new ArgumentNullException("device", "Null or Invalid Device");
                }
            }
                    
        }

        /// <summary>
        /// A recording whose EndUtc is the maximum DateTime is treated as still running.
        /// </summary>
        private static bool IsStillRecording(RCDevRec rec)
        {
            return RCObject.IsMaxDateTime(rec.EndUtc);
        }

        /// <summary>
        /// Text for the recording-end box: a localized still-recording message for the maximum
        /// value, otherwise the time converted to local.
        /// </summary>
        private static String RecEndString(DateTime endUtc)
        {
            if (RCObject.IsMaxDateTime(endUtc))
            {
                return Properties.Resources.ExportStillRecording;
            }

            return endUtc.ToLocalTime().ToString();
        }


        /// <summary>
        /// Builds text such as "1d:2h:3m:4s". For 10:00:00 to 11:30:15 the span is 1h30m15s; Days
        /// is 0 and is skipped, giving "1h:30m:15s". Any positive span passes the TotalHours test,
        /// so 45 seconds gives "0h:0m:45s". If either bound is a min or max sentinel, a
        /// not-applicable text is returned instead.
        /// </summary>
        private static String RecLenString(DateTime startUtc, DateTime endUtc)
        {
            if (!RCObject.IsMinDateTime(startUtc) && !RCObject.IsMaxDateTime(endUtc))
            {
                TimeSpan difference = endUtc - startUtc;

                StringBuilder sb = new StringBuilder();

                if (difference.Days > 0)
                {
                    sb.Append(difference.Days);
                    sb.Append("d:");
                }

                if (difference.TotalHours > 0)
                {
                    sb.Append(difference.Hours);
                    sb.Append("h:");
                }

                sb.Append(difference.Minutes);
                sb.Append("m:");

                sb.Append(difference.Seconds);
                sb.Append("s");

                return sb.ToString();
            }

            return Properties.Resources.ExportNotApplicable;
        }

        /// <summary>
        /// Rebuilds the time from its fields down to whole seconds, dropping the sub-second part.
        /// For 12:00:00.250 the result is 12:00:01 when rounding up and 12:00:00 when rounding
        /// down. The constructor used gives DateTimeKind.Unspecified, which ToLocalTime treats as
        /// UTC.
        /// </summary>
        private static DateTime RoundDateTimeToNearestSecond(bool roundUp, DateTime timeToRound)
        {
            DateTime d = new DateTime(
                timeToRound.Year,
                timeToRound.Month,
                timeToRound.Day,
                timeToRound.Hour,
                timeToRound.Minute,
                timeToRound.Second);

            // Only a nonzero millisecond triggers rounding up; ticks below one millisecond are
            // simply truncated.
            if (timeToRound.Millisecond > 0)
            {
                if (roundUp && d != DateTime.MaxValue)
                {
                    d = d.AddSeconds(1);
                }
            }

            return d;
        }

        /// <summary>
        /// Prefers the localized name from RCConstLookup. Failing that, it uses the last
        /// dot-separated segment, so "Alarm.Motion" becomes "Motion". A null or empty type yields
        /// the unknown-event-type text.
        /// </summary>
        private static String FormatEventType(String eventType)
        {
            if (!String.IsNullOrEmpty(eventType))
            {
                String localizedEventType = RCConstLookup.GetLocalized(eventType);

                if (String.IsNullOrEmpty(localizedEventType))
                {
                    String[] slices = eventType.Split('.');

                    if (slices.Length > 0)
                    {
                        return slices[slices.Length - 1];
                    }
                    else
                    {
                        return Properties.Resources.ExportStillRecording;
                    }
                }
                else
                {
                    return localizedEventType;
                }
            }
            else
            {
                return Properties.Resources.ExportUnknownEventType;
            }
        }


        private void OnAddClicked(Object sender, EventArgs e)
        {
            // Example: with a recording from 10:00 to 11:00, an export from 10:59:30 to 11:00
            // fails the one-minute rule and shows the message. The bounds compared here are the
            // rounded m_exportMin and m_exportMax.
            if (!String.IsNullOrEmpty(RecordingID) &&
                 ExportStartTimeUTC >= RecStartTimeUTC &&
                 ExportEndTimeUTC >= (ExportStartTimeUTC + MIN_EXPORT_CLIP_LENGTH) &&
                 ExportEndTimeUTC <= RecEndTimeUTC)
            {
                // On a modal form this closes the dialog, and the caller then reads the export
                // properties.
                DialogResult = DialogResult.OK;
            }
            else
            {
                // A failed time check shows a message and other failed checks throw from the click
                // handler, so the dialog result is left unset.
                if (RecordingID == null)
                {
                    throw new ArgumentNullException("RecordingID", "Recording ID cannot be null");
                }
                else if (String.IsNullOrEmpty(RecordingID))
                {
                    throw new ArgumentException(
                        String.Format(
                        "Recording ID Invalid: {0}",
                        RecordingID)
                        );
                }
                else
                {
                    MessageBox.Show(this, "Invalid Start/End time");
                }
            }
        }

        private void InitializeExportFormatState()
        {
            // m_exportType is assigned before Checked because a change to Checked fires
            // OnExportMPEG4FormatCheckChanged, which sets m_exportType again. Both paths give the
            // same value.
            m_exportType = DEFAULT_CLIP_FORMAT;

            if (m_exportType == "ExportTypeMP4")
            {
                m_cbExportMPG4.Checked = true;
            }
            else
            {
                m_cbExportMPG4.Checked = false;
            }
        }

        /// <summary>
        /// Maps the checkbox state to one of the two format strings that ExportFormatType returns.
        /// </summary>
        private void OnExportMPEG4FormatCheckChanged(object sender, EventArgs e)
        {
            if (m_cbExportMPG4.Checked)
            {
                m_exportType = "ExportTypeMP4";
            }
            else
            {
                m_exportType = "ExportTypeNative";
            }
        }


        private void OnCancelClicked(Object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Shared by both pickers. Bounds are updated before the length is recomputed. A bound
        /// change that moves a picker's Value raises ValueChanged again and re-enters this handler.
        /// </summary>
        private void OnExportTimeValueChanged(object sender, EventArgs e)
        {
            UpdateExporterDateTimePickerBounds();
            UpdateExportLength();
        }



        /// <summary>
        /// Configures the export area
        /// </summary>
        /// <param name="rec">Recording</param>
        /// <param name="alarm">Event alarm</param>
        private void InitializeExportDetails(RCDevRec rec, RCEvent alarm)
        {
            // MaxValue here means no event time; it selects the whole-recording branch below.
            DateTime timeToExport = DateTime.MaxValue;

            // Opens both pickers to the full recording so the initial values can be assigned. This
            // needs m_exportMin and m_exportMax, which are already set by
            // InitializeRecordingDetails.
            InitializeExportDateTimePickersBounds(RecStartTimeUTC, RecEndTimeUTC);

            //
            // If is an event export
            //
            if (alarm != null)
            {
                // nearest second is used to avoid unnecessarily overlapping recs
                timeToExport = RoundDateTimeToNearestSecond(
                    true,
                    m_alarm.Timestamp.UniversalTime);
            }

            if (!RCObject.IsMaxDateTime(timeToExport))
            {
                // Example: an alarm at 14:30:00.400 UTC rounds to 14:30:01, giving 14:20:01 to
                // 14:40:01. The setters clamp to the recording, so a recording starting at
                // 14:25:00 moves the start to 14:25:00.
                ExportStartTimeUTC = timeToExport - DEFAULT_CLIP_PREAMBLE;
                ExportEndTimeUTC = timeToExport + DEFAULT_CLIP_POSTAMBLE;
            }
            else
            {
                //
                // Else is a full rec export
                //
                ExportStartTimeUTC = RecStartTimeUTC;
                // For a running recording this is the current time captured when the dialog was
                // built.
                ExportEndTimeUTC = RecEndTimeUTC;
            }

            // Fills the length box before the format and bounds setup, then locks the box against
            // editing.
            InitExportLength();

            InitializeExportFormatState();

            // Narrows the pickers from the full recording to one minute inside the current start
            // and end.
            UpdateExporterDateTimePickerBounds();
        }


        private void UpdateExportLength()
        {
            // Reads both properties, so the text reflects the values after any clamping.
            m_tbExportLen.Text = RecLenString(ExportStartTimeUTC, ExportEndTimeUTC);
        }

        private void InitExportLength()
        {
            UpdateExportLength();

            m_tbExportLen.Enabled = false;
        }

        /// <summary>
        /// Example: with start 10:00 and end 10:30, start may go no later than 10:29 and end no
        /// earlier than 10:01. Nothing changes when end minus one minute falls before the recording
        /// start in local time.
        /// </summary>
        private void UpdateExporterDateTimePickerBounds()
        {
            //
            // Restrict time boundaries 
            //
            if ((m_dtpExportEnd.Value - MIN_EXPORT_CLIP_LENGTH) >= this.RecStartTimeUTC.ToLocalTime())
            {
                m_dtpExportStart.MaxDate = (m_dtpExportEnd.Value - MIN_EXPORT_CLIP_LENGTH);
                m_dtpExportEnd.MinDate = (m_dtpExportStart.Value + MIN_EXPORT_CLIP_LENGTH);
            }
        }

        private void InitializeRecStartEndTime(RCDevRec rec)
        {
            // The start rounds up and the end rounds down, so the export window stays inside the
            // recording's whole seconds. A start of 08:00:00.700 becomes 08:00:01, and an end of
            // 09:00:00.700 becomes 09:00:00.
            m_exportMin = RoundDateTimeToNearestSecond(true, rec.StartUtc);

            if (IsStillRecording(rec))
            {
                // nearest second is used to avoid unnecessarily overlapping recs
                m_exportMax = RoundDateTimeToNearestSecond(false, DateTime.Now.ToUniversalTime());
            }
            else
            {
                // nearest second is used to avoid unnecessarily overlapping recs
                m_exportMax = RoundDateTimeToNearestSecond(false, rec.EndUtc);
            }
        }

        /// <summary>
        /// Sets up the minimum and maximum selectable values for the date controls.
        /// </summary>
        /// <param name="startUTC"></param>
        /// <param name="endUTC"></param>
        private void InitializeExportDateTimePickersBounds(DateTime startUTC, DateTime endUTC)
        {
            // The outer limits are set first, then the inner ones. Any exception is swallowed and
            // leaves the assignments already made in place; one case is a value outside the
            // picker's supported range.
            try
            {
                m_dtpExportStart.MinDate = startUTC.ToLocalTime();
                m_dtpExportEnd.MaxDate = endUTC.ToLocalTime();

                m_dtpExportStart.MaxDate = endUTC.ToLocalTime();
                m_dtpExportEnd.MinDate = startUTC.ToLocalTime();
            }
            catch (Exception)
            { }
        }


        /// <summary>
        /// Property access for the start time for export
        /// </summary>
        public DateTime ExportStartTimeUTC
        {
            get
            {
                DateTime d;

                try
                    {
                        // The picker holds local time; this converts it back to UTC for callers.
                        d = m_dtpExportStart.Value.ToUniversalTime();
                    }
                    catch (Exception)
                    {
                        // If the conversion throws, the raw picker value is returned unconverted.
                        d = m_dtpExportStart.Value;
                    }

                return d;
            }
            set
            {
                try
                {
                    // Values before the recording start are clamped to it, so the start never
                    // precedes RecStartTimeUTC.
                    if (value < this.RecStartTimeUTC)
                    {
                        m_dtpExportStart.Value = this.RecStartTimeUTC.ToLocalTime();
                    }
                    else
                    {
                        m_dtpExportStart.Value = value.ToLocalTime();
                    }
                }
                catch (Exception)
                {
                    // Runs when the assignment throws, for example when the value is outside the
                    // picker's MinDate and MaxDate. It retries with the unconverted value, and an
                    // exception from this retry propagates.
                    if (value < this.RecStartTimeUTC)
                    {
                        m_dtpExportStart.Value = this.RecStartTimeUTC;
                    }
                    else
                    {
                        m_dtpExportStart.Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Property access for the end time for export
        /// </summary>
        public DateTime ExportEndTimeUTC
        {
            get
            {
                DateTime d;

                try
                {
                    d = m_dtpExportEnd.Value.ToUniversalTime();
                }
                catch (Exception)
                {
                    d = m_dtpExportEnd.Value;
                }

                return d;
            }
            set
            {
                try
                {
                    // Values after the recording end are clamped to it, so the end never exceeds
                    // RecEndTimeUTC.
                    if (value > this.RecEndTimeUTC)
                    {
                        m_dtpExportEnd.Value = this.RecEndTimeUTC.ToLocalTime();
                    }
                    else
                    {
                        m_dtpExportEnd.Value = value.ToLocalTime();
                    }
                }
                catch (Exception)
                {
                    // Same retry as the start setter: the unconverted value is assigned, and a
                    // second failure propagates.
                    if (value > this.RecEndTimeUTC)
                    {
                        m_dtpExportEnd.Value = this.RecEndTimeUTC;
                    }
                    else
                    {
                        m_dtpExportEnd.Value = value;
                    }
                }
            }
        }


        /// <summary>
        /// The start time of the overall recording not the selected export region
        /// read-only
        /// </summary>
        public DateTime RecStartTimeUTC
        {
            get
            {
                // This is the rounded-up start set by InitializeRecStartEndTime. Before that call
                // it holds the default DateTime.
                return m_exportMin;
            }
        }

        /// <summary>
        /// The end time of the overall recording not the selected export region
        /// read-only
        /// </summary>
        public DateTime RecEndTimeUTC
        {
            get
            {
                // This is the rounded-down end, or for a running recording the time captured when
                // the dialog was built.
                return m_exportMax;
            }
        }


        /// <summary>
        /// Read-only access to the internal dialog members
        /// </summary>
        public String RecordingID
        {
            get
            {
                // The constructor always stores the recording, so null is seen only if the
                // properties are read before that happens.
                if (m_rec != null)
                {
                    return m_rec.RecID;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// read-only access
        /// </summary>
        public String DeviceLocation
        {
            get
            {
                if (m_dev != null)
                {
                    return m_dev.Location;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Read-only access
        /// </summary>
        public String DeviceName
        {
            get
            {
                if (m_dev != null)
                {
                    return m_dev.Name;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Read-only access
        /// </summary>
        public String AlarmID
        {
            get
            {
                if (m_alarm != null)
                {
                    return m_alarm.EventID;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Read-only access
        /// </summary>
        public DateTime AlarmTimeStamp
        {
            get
            {
                if (m_alarm != null)
                {
                    // Returns the exact UTC timestamp, unlike the alarm box, which shows it
                    // rounded up to the next second.
                    return m_alarm.Timestamp.UniversalTime;
                }
                else
                {
                    return TIMESTAMP_NOT_AVAILABLE;
                }
            }
        }

        /// <summary>
        /// Read-only access
        /// </summary>
        public String AlarmType
        {
            get
            {
                if (m_alarm != null)
                {
                    // Formatted the same way as the event-type box, so it may be a localized name
                    // or the last dotted segment.
                    return FormatEventType(m_alarm.EventType);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Read-only access
        /// </summary>
        public RCDevice Device
        {
            get
            {
                return m_dev;
            }
        }

        /// <summary>
        /// Read-only access
        /// </summary>
        public RCEvent Alarm
        {
            get
            {
                return m_alarm;
            }
        }


        /// <summary>
        /// Read-only access
        /// </summary>
        public String ExportFormatType
        {
            get
            {
                // Either the default format or whichever value the checkbox handler last set.
                return m_exportType;
            }
        }

         /// <summary>
        /// Initializes the recording details area with the given recording's details of 
        /// interest.
        /// </summary>
        /// <param name="rec">Recording</param>
        private void InitializeRecordingDetails(RCDevRec rec)
        {
            // The field is assigned before the null check. The constructor already rejects a null
            // recording, so the throw below is reached only by other callers.
            m_rec = rec;

            if (m_rec !=null)
            {
                // Must run before the text boxes, which read RecStartTimeUTC and RecEndTimeUTC.
                InitializeRecStartEndTime(m_rec);

                m_tbRecStart.Text = RecStartTimeUTC.ToLocalTime().ToString();
                m_tbRecStart.Enabled = false;

                // Receives the rounded m_exportMax. For a running recording that is the captured
                // current time, so the box shows that time rather than the still-recording text.
                m_tbRecEnd.Text = RecEndString(RecEndTimeUTC);
                m_tbRecEnd.Enabled = false;

                m_tbRecLen.Text = RecLenString(RecStartTimeUTC, RecEndTimeUTC);
                m_tbRecLen.Enabled = false;
            }
            else
            {
                throw new ArgumentNullException("rec", "Recording reference is null");
            }
        }

        /// <summary>
        /// Initializes the fields using the Device Model
        /// </summary>
        /// <param name="dev"></param>
        private void InitializeDeviceDetails(RCDevice dev)
        {
            m_dev = dev;

            if (m_dev != null)
            {
                m_tbDevLocation.Text = m_dev.Location;
                m_tbDevLocation.Enabled = false;

                m_tbDevName.Text = m_dev.Name;
                m_tbDevName.Enabled = false;
            }
            else
            {
                throw new ArgumentNullException("dev", "Device reference is null");
            }
        }


        /// <summary>
        /// Initializes the Alarm Details using the event model
        /// </summary>
        /// <param name="alarm"></param>
        private void InitializeAlarmDetails(RCEvent alarm)
        {
            // Stored for InitializeExportDetails and the alarm properties. With no alarm, all
            // three boxes show the not-applicable text.
            m_alarm = alarm;

            String alarmID = Properties.Resources.ExportNotApplicable;
            String alarmTimeStamp = Properties.Resources.ExportNotApplicable;
            String alarmType = Properties.Resources.ExportNotApplicable;

            // check if there is an alarm associated
            if(m_alarm!=null)
            {
                // The displayed timestamp is rounded up the same way as the event time at the
                // centre of the export window, so the two agree.
                alarmID = m_alarm.EventID;

                // nearest second is used to avoid unnecessarily overlapping recs
                alarmTimeStamp = RoundDateTimeToNearestSecond(
                    true,
                    m_alarm.Timestamp.UniversalTime).ToLocalTime().ToString();

                alarmType = FormatEventType(
                    m_alarm.EventType);
            }

            // task details cannot be edited
            m_tbAlarmID.Text = alarmID;
            m_tbAlarmID.Enabled = false;

            m_tbAlarmTimeStamp.Text = alarmTimeStamp;
            m_tbAlarmTimeStamp.Enabled = false;

            m_tbEventType.Text = alarmType;
            m_tbEventType.Enabled = false;

        }


        /// <summary>
        /// The chosen export format string. InitializeExportFormatState and the checkbox handler
        /// set it, and ExportFormatType exposes it.
        /// </summary>
        String m_exportType;
    }
}
