/*
 * Shows the recordings for whatever is picked in the device tree and the audit entries for the
 * selected recording, and lets the user delete a recording, stop an ongoing spot recording or
 * export a clip. Picking a device or location builds the queries, RefreshRecordings applies them,
 * and the list view's QueryStarting and QueryFinished events lock and unlock the page. A
 * non-default event-type choice makes QueryFinished run a second, narrowed query. Export is
 * asynchronous: the click starts it and flips the button to cancel mode, and progress and
 * completion callbacks marshal back to the UI thread. On success the player installer folder may
 * be copied beside the export before a success prompt. m_exportingRecID marks a running export and
 * is cleared only by DisplayExportSuccess or ExportInterrupted.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Utility;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;
using JALRINEX.DraviVexSuite.Manager.Properties;
using System.Collections.Generic;
using JALRINEX.DraviVexSuite.Manager.Dialogs;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public class RecordManage : BasePage
    {
        private const string ExportPlayerInstaller = "DraviVexExportPlayerInstaller.msi";
        /// <summary>
        /// Folder name joined both to the application's own directory, as the copy source, and to
        /// the chosen export folder, as the copy target and as the marker that the copy was already
        /// done.
        /// </summary>
        private const string ExportPlayerInstallerFolder = "PlayerInstaller";
        /// <summary>
        /// Non-null while an export runs. ToggleControls then leaves the export progress UI alone,
        /// keeps Export disabled and blocks Delete for this recording.
        /// </summary>
        private string m_exportingRecID = null;
        /// <summary>
        /// Kept across exports so the next ExportDlg opens on the folder chosen last time; it is
        /// also what the path box shows after success.
        /// </summary>
        private string m_destFolder;
        private string m_strFilename;
        /// <summary>
        /// Set during the event-filter pass so the refresh that pass triggers does not filter
        /// again; RefreshRecordings clears it.
        /// </summary>
        private bool m_fSearchingEvents;
        /// <summary>
        /// Holds "ExportTypeNative" or "ExportTypeMP4"; the MP4 value skips the installer copy
        /// after a successful export.
        /// </summary>
        private string m_exportFileType;
        /// <summary>
        /// Stopped whenever an export ends, whether it succeeds, fails or is cancelled.
        /// </summary>
        private System.Windows.Forms.Timer m_exportTimer = new System.Windows.Forms.Timer();

        public RecordManage()
        {
            InitializeComponent();
            m_recList.AllowDrop = false;

            m_progressBar.Visible = false;
            m_btnDelete.Enabled = false;
            m_btnExport.Enabled = false;
            m_btnStop.Enabled = true;
            m_labelProgress.Text = null;
            m_labelProgress.Visible = false;
            // Each picker is set to its widest bound; RefreshRecordings ignores a picker whose
            // checkbox is unchecked, so the value only matters once it is checked.
            m_dtStartTime.Value = m_dtStartTime.MinDate;
            m_dtEndTime.Value = m_dtEndTime.MaxDate;

            // These are added after the two designer items, so OnRecQueryFinished treats index 0
            // as no filter and index 1 as a special case, and the real event types start at index
            // 2.
            foreach (string s in Const.DictEventTypes.Values)
            {
                m_comboEventType.Items.Add(s);
            }

            SetStatus(Resources.RecordQueryInitial);
        }

        /// <summary>
        /// Re-fetched on every access and null when there is no client or it is logged out, so
        /// every caller checks it before use.
        /// </summary>
        private RCDeviceClient DevClient
        {
            get
            {
                return (Client != null && Client.IsLoggedIn ?
                    (RCDeviceClient)Client.GetServiceClient(typeof(IRCDeviceManager)) : null);
            }
        }


        /// <summary>
        /// Fills the audit pane with entries for the recording's device from the recording's start
        /// up to now.
        /// </summary>
        private void OnRecordingSelected(object sender, RCDevRecEventArgs e)
        {
            RCDevRec rec = e.Recording;
            ToggleControls(e.Recording);

            //Display user logs for the selected device during the camera activity
            RCAuditQuery activityQuery = new RCAuditQuery();
            activityQuery.SetPeriod(e.Recording.StartUtc, DateTime.UtcNow);
            activityQuery.ResourceID = e.Recording.Device.DeviceID;
            m_auditListView.StartNewQuery(activityQuery);
        }

        /// <summary>
        /// With a null recording it only resets the buttons. Export progress controls are reset
        /// only when no export is running, so a query during an export keeps the progress visible.
        /// </summary>
        private void ToggleControls(RCDevRec rec)
        {
            if (m_exportingRecID == null)
            {
                m_labelProgress.Text = null;
                m_labelProgress.Visible = false;
                m_progressBar.Visible = false;
                m_txtExportPath.Text = null;
                m_txtExportPath.Visible = false;
                m_btnExplore.Visible = false;
                m_btnExport.Enabled = false;
            }
            m_btnDelete.Enabled = false;
            m_btnStop.Visible = false;

            if (DevClient == null || rec == null) return;

            // An end time still in the future means the recording is ongoing. Such a recording
            // cannot be deleted, but a spot recording in that state can be stopped.
            bool fOngoing = (rec.EndUtc > DateTime.UtcNow);
            // A recording whose device is gone, or whose name and description are both "Deleted",
            // can be deleted regardless of permissions or whether it is ongoing.
            bool fDeleted = (rec.Device == null || (rec.Device.Name == "Deleted" && rec.Device.Description == "Deleted"));
            bool fCanDelete = (DevClient.CanDeleteRecordings && rec.CanBeDeleted);
            m_btnDelete.Enabled = (((m_exportingRecID != rec.RecID) && fCanDelete && !fOngoing) || fDeleted);

            //Check if groups has permission to export recordings
            RCGroupQuery query = new RCGroupQuery();
            query.UserID = Program.UserClient.User.UserID;
            // Only the first group returned for the user is checked for per-device permissions.
            RCGroup group = Program.UserClient.QueryGroups(query)[0]; //Shouldn't be null here, because user must be part of a group to log in
            // Export needs either the client-wide export right or the group's right on this
            // device, plus an exportable recording and no export already running.
            m_btnExport.Enabled = (DevClient.CanExportRecordings || group.HasResourcePermission(rec.Device.DeviceID, "PelviVel.Devices.Permission.CanExportRecordings")) && rec.IsExportable && (m_exportingRecID == null);
            m_btnStop.Visible = (DevClient.CanSpotRecord || group.HasResourcePermission(rec.Device.DeviceID, "PelviVel.Devices.Permission.CanSpotRecord")) && fOngoing && rec.ScheduleType == RCSchedType.SPOT;
        }

        private void OnExportButtonClick(object sender, EventArgs e)
        {
            RCDevRec rec = m_recList.SelectedClip;
            if (rec == null || (rec != null && !rec.IsExportable)) return;

            switch (m_exportButtonState)
            {
                case ExportButtonState.START:
                    ExportDlg dlg = new ExportDlg(rec);
                    dlg.ExportPath = m_destFolder;
                    if (dlg.ShowDialog(this.ParentForm) != DialogResult.OK)
                    {
                        return;
                    }
                    m_destFolder = dlg.ExportPath;
                    // A '/' in the device name would act as a path separator in the file name. The
                    // range is then appended in local time as yyyy-MM-dd_HH-mm-ss, which keeps
                    // colons out of the name.
                    m_strFilename = rec.Device.FullName.Replace('/', '-');
                    m_strFilename = m_strFilename + " ( " + dlg.ExportStartUtc.ToLocalTime().ToString("yyyy'-'MM'-'dd'_'HH'-'mm'-'ss") + " " + Resources.TO + " " + dlg.ExportEndUtc.ToLocalTime().ToString("yyyy'-'MM'-'dd'_'HH'-'mm'-'ss") + " )";

                    m_exportFileType = "ExportTypeNative";
                    if (dlg.UseMP4Format)
                        m_exportFileType = "ExportTypeMP4";

                    m_request = new RCDevRecExportRequest(rec.RecID,
                                                            m_exportFileType,
                                                            null,
                                                            rec.Device,
                                                            rec.Device.FullName,
                                                            rec.Device.Location,
                                                            rec.RecorderID);
                    m_request.SetExportRange(dlg.ExportStartUtc, dlg.ExportEndUtc);

                    m_progressBar.Value = m_progressBar.Minimum;
                    m_progressBar.Visible = true;

                    m_labelProgress.Text = Resources.ExportStatusExporting;
                    m_labelProgress.Visible = true;
                    // Set before the export starts so any ToggleControls call while it runs keeps
                    // the export UI and disables a second export.
                    m_exportingRecID = rec.RecID;
                    // The recording is passed both as progress state and as async state;
                    // completion is reported through OnExportRecordingComplete.
                    DevClient.BeginExportRecording(m_request,
                                                    m_destFolder,
                                                    m_strFilename,
                                                    new RCProgressHandler(OnExportProgress),
                                                    rec,
                                                    "RapidCCTVWatermark",
                                                    new AsyncCallback(OnExportRecordingComplete),
                                                    rec);
                    // The button stays in cancel mode until completion or interruption puts it
                    // back to START.
                    m_btnExport.Text = Resources.ExportCancelButtonText;
                    m_exportButtonState = ExportButtonState.CANCEL;
                    break;

                // The button is disabled after a cancel request; the completion callback, expected
                // with USERTERMINATED, re-enables it. Once m_request has been cleared at
                // completion, a click here does nothing.
                case ExportButtonState.CANCEL:
                    if (m_request != null)
                    {
                        m_btnExport.Enabled = false;
                        DevClient.CancelExportRecording(m_request);
                    }
                    break;
            }
        }

        private delegate void CopyExportToLocalDelegate(string sourceFile, string destFolder);
        private enum ExportButtonState { START, CANCEL };
        private ExportButtonState m_exportButtonState = ExportButtonState.START;
        private RCDevRecExportRequest m_request = null;

        /// <summary>
        /// May be called on a worker thread, so it re-posts itself to the UI thread. Progress is
        /// scaled to 0..1000; for example, halfway maps to 500 of Maximum 1000.
        /// </summary>
        private void OnExportProgress(object sender, RCProgressEventArgs args)
        {
            if (InvokeRequired)
            {
                RCProgressHandler function = new RCProgressHandler(OnExportProgress);
                BeginInvoke(function, new object[] { sender, args });
                return;
            }

            m_progressBar.Minimum = 0;
            m_progressBar.Maximum = 1000;
            m_progressBar.Value = args.Progress.Scaled(1000);

            m_labelProgress.Text = Resources.ExportStatusExporting;

            m_progressBar.Update();
            m_labelProgress.Update();
        }

        /// <summary>
        /// Runs on the UI thread after re-posting. Every status other than OK and USERTERMINATED is
        /// thrown, so all failures, including exceptions from EndExportRecording, go through the
        /// catch and are reported as ERROR with the innermost exception logged.
        /// </summary>
        private void OnExportRecordingComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                AsyncCallback function = new AsyncCallback(OnExportRecordingComplete);
                BeginInvoke(function, new object[] { asyncResult });
                return;
            }

            try
            {
                String exportSourcePath = Path.GetDirectoryName(Application.ExecutablePath);
                Galvoza.Shared.ExportStatus exportStatus = DevClient.EndExportRecording(asyncResult);
                // Cleared so a later cancel click has no finished request to target.
                m_request = null;
                switch (exportStatus)
                {
                    case Galvoza.Shared.ExportStatus.OK:
                        m_labelProgress.Text = Resources.ExportStatusCopyingPlayer;
                        m_txtExportPath.Text = m_destFolder;
                        m_btnExport.Enabled = true;
                        m_btnExport.Text = Resources.ExportButtonText;
                        m_exportButtonState = ExportButtonState.START;
                        // m_exportingRecID stays set during the installer copy, so the export
                        // counts as running until DisplayExportSuccess. The copy runs on a
                        // background delegate call, and its completion is handed to
                        // OnCopyPlayerComplete with the delegate as state.
                        if(m_exportFileType == "ExportTypeMP4" || Directory.Exists(Path.Combine(m_destFolder, ExportPlayerInstallerFolder)))
                            DisplayExportSuccess();
                        else
                        {
                            CopyExportToLocalDelegate fn = new CopyExportToLocalDelegate(CopyInstallerFilesToFolder);
                            fn.BeginInvoke(Path.Combine(exportSourcePath, ExportPlayerInstallerFolder),
                                            Path.Combine(m_destFolder, ExportPlayerInstallerFolder),
                                            new AsyncCallback(OnCopyPlayerComplete),
                                            fn);
                        }
                        break;
                    case Galvoza.Shared.ExportStatus.USERTERMINATED:
                        ExportInterrupted(exportStatus);
                        break;
                    case Galvoza.Shared.ExportStatus.INVALIDARGS:
                    case Galvoza.Shared.ExportStatus.NODATA:
                    case Galvoza.Shared.ExportStatus.NOENCODER:
                    case Galvoza.Shared.ExportStatus.NOSPACE:
                    default:
                        throw new Exception();
                }
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null) ex = ex.InnerException;
                RCLog.ERROR("RecordManage", "Export failed on server:\n{0}", ex);
                ExportInterrupted(Galvoza.Shared.ExportStatus.ERROR);
            }
        }

        /// <summary>
        /// Resets the export state to allow a new export, then shows a warning whose text and
        /// caption depend on whether the user cancelled.
        /// </summary>
        private void ExportInterrupted(Galvoza.Shared.ExportStatus status)
        {
            string msg = Resources.ExportMsgFailure;
            string caption = Resources.ExportStatusFailed;

            m_exportingRecID = null;
            m_exportTimer.Stop();
            m_btnExport.Enabled = true;
            m_btnExport.Text = Resources.ExportButtonText;
            m_exportButtonState = ExportButtonState.START;
            m_progressBar.Value = m_progressBar.Minimum;

            if (status == Galvoza.Shared.ExportStatus.USERTERMINATED)
            {
                m_labelProgress.Text = Resources.ExportStatusCancelled;
                msg = Resources.ExportMsgCancelled;
                caption = Resources.ExportStatusCancelled;
            }
            else
            {
                m_labelProgress.Text = Resources.ExportStatusFailed;
            }

            MessageBox.Show(ParentForm, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Copies the installer tree from the application directory into the export folder; it runs
        /// off the UI thread, so it touches no controls.
        /// </summary>
        private void CopyInstallerFilesToFolder(string sourcePath, string destFolder)
        {
            DirectoryInfo source = new DirectoryInfo(sourcePath);
            DirectoryInfo target = new DirectoryInfo(destFolder);

            CopyAll(source, target);
        }

        /// <summary>
        /// Recursive copy that creates the target if needed and overwrites existing files of the
        /// same name, then repeats for each subfolder.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }


            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// EndInvoke rethrows any copy exception; it is caught and dropped, so success is still
        /// shown even if the installer copy failed.
        /// </summary>
        private void OnCopyPlayerComplete(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                AsyncCallback fun = new AsyncCallback(OnCopyPlayerComplete);
                this.BeginInvoke(fun, new object[] { asyncResult });
                return;
            }

            try
            {
                CopyExportToLocalDelegate res = asyncResult.AsyncState as CopyExportToLocalDelegate;
                res.EndInvoke(asyncResult);
            }
            catch
            {

            }
            DisplayExportSuccess();
        }

        /// <summary>
        /// Ends the running export, fills the path box and asks whether to open the folder; a Yes
        /// answer goes through OnBrowseButtonClick.
        /// </summary>
        private void DisplayExportSuccess()
        {
            m_exportingRecID = null;
            m_exportTimer.Stop();
            m_btnExport.Enabled = true;

            m_labelProgress.Text = Resources.ExportStatusComplete;
            m_progressBar.Value = m_progressBar.Maximum;

            m_btnExplore.Visible = true;
            m_txtExportPath.Visible = true;
            m_txtExportPath.Text = m_destFolder;
            DialogResult dlgResult = MessageBox.Show(ParentForm,
                                                     string.Format(Resources.ExportMsgSuccessPattern, m_txtExportPath.Text + m_strFilename),
                                                     Resources.ExportStatusComplete,
                                                     MessageBoxButtons.YesNo,
                                                     MessageBoxIcon.Question);

            if (dlgResult == DialogResult.Yes)
            {
                // The message text joins the path box text directly to the file name, so what it
                // shows depends on whether the chosen folder ends in a separator.
                OnBrowseButtonClick(this, new EventArgs());
            }
        }

        private void OnBrowseButtonClick(object sender, EventArgs e)
        {
            try
            {
                // Opens Path.GetDirectoryName of the path box text: the folder itself if the text
                // ends in a separator, otherwise its parent. It uses xdg-open on Unix and explorer
                // elsewhere; any failure to start shows a warning instead.
                System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? "xdg-open" : "explorer",
                    "\"" + Path.GetDirectoryName(m_txtExportPath.Text) + "\"");


            }
            catch
            {
                MessageBox.Show(ParentForm,
                    Resources.ExportMsgExploreFailure,
                    Resources.ExportCaptionExplore,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void OnDeleteButtonClick(object sender, EventArgs e)
        {
            RCDevRec rec = m_recList.SelectedClip;
            // Rechecks CanBeDeleted even though the button is enabled by ToggleControls, since the
            // selection may have changed.
            if (rec == null || (rec != null && !rec.CanBeDeleted)) return;

            if (MessageBox.Show(ParentForm,
                                Resources.RecordManageMsgConfirmDelete,
                                Resources.RecordManageCaptionConfirmDelete,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The list view performs the deletion asynchronously.
                m_recList.AsyncDeleteRecording(rec);
            }
        }

        private void OnStopButtonClick(object sender, EventArgs e)
        {
            RCDevRec rec = m_recList.SelectedClip;
            // Only spot recordings can be stopped here; the list view does the stop
            // asynchronously.
            if (rec == null || (rec != null && rec.ScheduleType != RCSchedType.SPOT)) return;
            m_recList.AsyncStopSpotRecording(rec);
        }


        private void RefreshRecordings()
        {
            //Clear the event logs (in case there is a filter in place) in preparation for next query event
            RCAuditQuery emptyQuery = new RCAuditQuery();
            emptyQuery.EventType = "asdkjfhasldfh";
            m_auditListView.FilterList(emptyQuery);

            // set query, start time if neccesary
            m_recList.RecDeviceQuery = m_devQuery;
            m_fSearchingEvents = false;
            // An unchecked picker means unbounded on that side.
            DateTime start = (m_dtStartTime.Checked) ? m_dtStartTime.Value : DateTime.MinValue;
            DateTime end = (m_dtEndTime.Checked) ? m_dtEndTime.Value : DateTime.MaxValue;
            // SetPeriod is used only when the range changed, and an exception from it shows the
            // bad-times message. An unchanged range just refreshes with the current queries.
            if (start != m_recList.PeriodStartUTC || end != m_recList.PeriodEndUTC)
            {
                try
                {
                    m_recList.SetPeriod(start, end);
                }
                catch
                {
                    MessageBox.Show(this,
                                    Resources.RecordQueryMsgBadTimes,
                                    Resources.RecordQueryCaptionBadTimes,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
            }
            else
            {
                m_recList.RefreshRecordings();
            }
        }

        private void OnRefreshClick(object sender, EventArgs e)
        {
            SetStatus(Resources.RecordQueryQueryingPattern);
            RefreshRecordings();
        }

        private void SetStatus(string status)
        {
            m_statusMsg.Text = status;
        }

        /// <summary>
        /// Last device query built by OnDeviceChanged, reapplied on each refresh.
        /// </summary>
        private RCDeviceQuery m_devQuery;

        /// <summary>
        /// The whole page is disabled with a wait cursor until QueryFinished re-enables it.
        /// </summary>
        private void OnRecQueryStarting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ToggleControls(null);
            Enabled = false;
            UseWaitCursor = true;
        }

        /// <summary>
        /// May run twice per refresh. The first pass narrows by event type and starts another
        /// refresh; that refresh's pass sees m_fSearchingEvents set and only reports completion.
        /// </summary>
        private void OnRecQueryFinished(object sender, EventArgs e)
        {
            // filter by event type
            if (m_comboEventType.SelectedIndex > 0 && !m_fSearchingEvents)
            {
                m_fSearchingEvents = true;
                SetStatus(Resources.RecordQueryQueryingEvents);
                // Passed as the start-mark increment to QueryEntries; it is only used for choices
                // after index 1, where it is -1.
                int startMarkIncrement = (m_comboEventType.SelectedIndex == 1) ? 1 : -1;
                RCAuditQuery queryAuditQuery = new RCAuditQuery();

                RCAuditQueryResult results;
                List<string> AllowedDevices = new List<string>();

                //Map the event type to its enum name for the query
                foreach (KeyValuePair<string, string> entry in Const.DictEventTypes)
                {
                    if (entry.Value == (string)m_comboEventType.SelectedItem)
                    {
                        queryAuditQuery.EventType = entry.Key;
                        break;
                    }
                }

                // Each device is checked once. For example, with two recordings on camera A and
                // one on camera B, A's count of 2 adds A and its second recording is skipped,
                // while B with a count of 0 is left out, giving the list {A}.
                foreach (RCDevRec recording in m_recList.RecordingList)
                {
                    if (!AllowedDevices.Contains(recording.Device.DeviceID))
                    {
                        queryAuditQuery.SetPeriod(recording.StartUtc, DateTime.UtcNow);
                        queryAuditQuery.ResourceID = recording.Device.DeviceID;
                        int result = Program.AuditClient.GetQueryCount(queryAuditQuery);
                        if (result > 0)
                        {
                            // Index 1 accepts any matching count. Other choices fetch the entries
                            // and accept the device only if a localized event type equals the
                            // selected text.
                            if (m_comboEventType.SelectedIndex == 1)
                            {
                                AllowedDevices.Add(recording.Device.DeviceID);
                            }
                            else
                            {
                                results = Program.AuditClient.QueryEntries(queryAuditQuery, null, startMarkIncrement);
                                //Need to translate the events in the query results.
                                foreach (RCEvent x in results.Events)
                                {
                                    if (RCConstLookup.GetLocalized(x.EventType) == (string)m_comboEventType.SelectedItem)
                                    {
                                        AllowedDevices.Add(recording.Device.DeviceID);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                RCDeviceQuery deviceQuery = new RCDeviceQuery();

                // With matches, the list is requeried for only those devices. With none, the
                // unfiltered results stay shown with a no-events status.
                if (AllowedDevices.Count > 0)
                {
                    deviceQuery.DeviceList = AllowedDevices.ToArray();
                    m_recList.RecDeviceQuery = deviceQuery;
                    m_recList.RefreshRecordings();
                }
                else
                {
                    SetStatus(Resources.RecordQueryCompleteNoEvents);
                }
            }
            else
                SetStatus(Resources.RecordQueryComplete);

            // Runs after both passes, re-enabling the page that OnRecQueryStarting disabled.
            Enabled = true;
            UseWaitCursor = false;
            ToggleControls(null);
        }

        /// <summary>
        /// Both list views get the client before base handling, so they can query once the page
        /// becomes usable.
        /// </summary>
        protected override void OnLoggedIn(EventArgs args)
        {
            // init controls once logged in
            if (Client != null)
            {
                m_recList.SetClient(Client);
                m_auditListView.SetClient(Client);
            }
            base.OnLoggedIn(args);
        }

        /// <summary>
        /// A complex device filters by recorder ID and a camera by device ID. A location applies
        /// only when no device is selected, and any other device type runs with no filter. Errors
        /// are logged as warnings, and base handling always runs.
        /// </summary>
        protected override void OnDeviceChanged(object sender, DeviceTreeSelectionArgs args)
        {
            // compose record query based on what the selected device was
            try
            {
                RCDeviceQuery deviceQuery = new RCDeviceQuery();
                RCDevRecQuery recQuery = new RCDevRecQuery();
                SetStatus(Resources.RecordQueryQuerying);
                if (args.Device != null)
                {
                    switch (args.Device.DeviceType)
                    {
                        case "PelviVel.Devices.Type.ComplexDevice":
                            recQuery.RecorderIDs = new string[] { args.Device.DeviceID };
                            SetStatus(string.Format(Resources.RecordQueryRecorderSpecificPattern, args.Device.Name));
                            break;

                        case "PelviVel.Devices.Type.Camera":
                            deviceQuery.DeviceList = new string[] { args.Device.DeviceID };
                            SetStatus(string.Format(Resources.RecordQueryCameraSpecificPattern, args.Device.Name));
                            break;
                    }
                }
                if (args.Device == null && !string.IsNullOrEmpty(args.Location))
                {
                    deviceQuery.Locations = new string[] { args.Location };
                    SetStatus(string.Format(Resources.RecordQueryLocationSpecificPattern, args.Location));
                }
                m_devQuery = deviceQuery;
                m_recList.RecQuery = recQuery;
                RefreshRecordings();
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null) ex = ex.InnerException;
                RCLog.WARN("RecordManage", "Device change caused error:\n{0}", ex);
            }
            base.OnDeviceChanged(sender, args);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The page is offered only to a logged-in client with the client-wide export right.
        /// </summary>
        public override bool CanUsePage
        {
            get { return (DevClient != null && DevClient.CanExportRecordings); }
        }

        private System.ComponentModel.IContainer components;
        private RCDevRecListView m_recList;
        private GroupBox m_grpRecordings;
        private GroupBox m_grpButtons;
        private Button m_btnDelete;
        private Button m_btnExport;
        private Button m_btnStop;
        private ToolTip m_toolTip;
        private ProgressBar m_progressBar;
        private Label m_labelProgress;
        private TextBox m_txtExportPath;
        private Button m_btnExplore;
        private Button m_btnRefresh;
        private StatusStrip m_statusStrip;
        private ToolStripStatusLabel m_statusMsg;
        private DateTimePicker m_dtStartTime;
        private DateTimePicker m_dtEndTime;
        private SplitContainer splitContainer1;
        private RCAuditTrailListView m_auditListView;
        private ComboBox m_comboEventType;

        /// <summary>
        /// Designer layout and event wiring. The list view's query and selection events drive this
        /// page, and the event combo gets two resource items before the constructor appends the
        /// event types.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordManage));
            m_recList = new RCDevRecListView();
            m_grpRecordings = new GroupBox();
            splitContainer1 = new SplitContainer();
            m_statusStrip = new StatusStrip();
            m_statusMsg = new ToolStripStatusLabel();
            m_auditListView = new RCAuditTrailListView();
            m_grpButtons = new GroupBox();
            m_comboEventType = new ComboBox();
            m_dtEndTime = new DateTimePicker();
            m_dtStartTime = new DateTimePicker();
            m_btnRefresh = new Button();
            m_btnExplore = new Button();
            m_txtExportPath = new TextBox();
            m_labelProgress = new Label();
            m_progressBar = new ProgressBar();
            m_btnStop = new Button();
            m_btnDelete = new Button();
            m_btnExport = new Button();
            m_toolTip = new ToolTip(components);
            m_grpRecordings.SuspendLayout();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            m_statusStrip.SuspendLayout();
            m_grpButtons.SuspendLayout();
            SuspendLayout();
            // 
            // m_recList
            // 
            resources.ApplyResources(m_recList, "m_recList");
            m_recList.MultiSelect = false;
            m_recList.Name = "m_recList";
            m_recList.View = View.Details;
            m_recList.QueryStarting += new System.ComponentModel.CancelEventHandler(OnRecQueryStarting);
            m_recList.QueryFinished += new EventHandler(OnRecQueryFinished);
            m_recList.ClipSelected += new RCDevRecEventHandler(OnRecordingSelected);
            // 
            // m_grpRecordings
            // 
            m_grpRecordings.Controls.Add(splitContainer1);
            resources.ApplyResources(m_grpRecordings, "m_grpRecordings");
            m_grpRecordings.Name = "m_grpRecordings";
            m_grpRecordings.TabStop = false;
            // 
            // splitContainer1
            // 
            resources.ApplyResources(splitContainer1, "splitContainer1");
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(m_statusStrip);
            splitContainer1.Panel1.Controls.Add(m_recList);
            splitContainer1.Panel2.Controls.Add(m_auditListView);
            // 
            // m_statusStrip
            // 
            m_statusStrip.Items.AddRange(new ToolStripItem[] { m_statusMsg });
            resources.ApplyResources(m_statusStrip, "m_statusStrip");
            m_statusStrip.Name = "m_statusStrip";
            m_statusStrip.RenderMode = ToolStripRenderMode.ManagerRenderMode;
            m_statusStrip.SizingGrip = false;
            // 
            // m_statusMsg
            // 
            m_statusMsg.Name = "m_statusMsg";
            resources.ApplyResources(m_statusMsg, "m_statusMsg");
            m_statusMsg.Spring = true;
            // 
            // m_auditListView
            // 
            m_auditListView.DefaultQueryTime = TimeSpan.Parse("00:05:00");
            resources.ApplyResources(m_auditListView, "m_auditListView");
            m_auditListView.Name = "m_auditListView";
            // 
            // m_grpButtons
            // 
            m_grpButtons.Controls.Add(m_comboEventType);
            m_grpButtons.Controls.Add(m_dtEndTime);
            m_grpButtons.Controls.Add(m_dtStartTime);
            m_grpButtons.Controls.Add(m_btnRefresh);
            m_grpButtons.Controls.Add(m_btnExplore);
            m_grpButtons.Controls.Add(m_txtExportPath);
            m_grpButtons.Controls.Add(m_labelProgress);
            m_grpButtons.Controls.Add(m_progressBar);
            m_grpButtons.Controls.Add(m_btnStop);
            m_grpButtons.Controls.Add(m_btnDelete);
            m_grpButtons.Controls.Add(m_btnExport);
            resources.ApplyResources(m_grpButtons, "m_grpButtons");
            m_grpButtons.Name = "m_grpButtons";
            m_grpButtons.TabStop = false;
            // 
            // m_comboEventType
            // 
            m_comboEventType.FormattingEnabled = true;
            m_comboEventType.Items.AddRange(new object[] {
                resources.GetString("m_comboEventType.Items"),
                resources.GetString("m_comboEventType.Items1")});
            resources.ApplyResources(m_comboEventType, "m_comboEventType");
            m_comboEventType.Name = "m_comboEventType";
            // 
            // m_dtEndTime
            // 
            m_dtEndTime.Checked = false;
            resources.ApplyResources(m_dtEndTime, "m_dtEndTime");
            m_dtEndTime.Format = DateTimePickerFormat.Custom;
            m_dtEndTime.Name = "m_dtEndTime";
            m_dtEndTime.ShowCheckBox = true;
            // 
            // m_dtStartTime
            // 
            m_dtStartTime.Checked = false;
            resources.ApplyResources(m_dtStartTime, "m_dtStartTime");
            m_dtStartTime.Format = DateTimePickerFormat.Custom;
            m_dtStartTime.Name = "m_dtStartTime";
            m_dtStartTime.ShowCheckBox = true;
            // 
            // m_btnRefresh
            // 
            m_btnRefresh.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            m_btnRefresh.FlatAppearance.MouseOverBackColor = Color.DarkGray;
            resources.ApplyResources(m_btnRefresh, "m_btnRefresh");
            m_btnRefresh.Image = Resources.record_refresh;
            m_btnRefresh.Name = "m_btnRefresh";
            m_toolTip.SetToolTip(m_btnRefresh, resources.GetString("m_btnRefresh.ToolTip"));
            m_btnRefresh.UseVisualStyleBackColor = false;
            m_btnRefresh.Click += new EventHandler(OnRefreshClick);
            // 
            // m_btnExplore
            // 
            resources.ApplyResources(m_btnExplore, "m_btnExplore");
            m_btnExplore.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            m_btnExplore.FlatAppearance.MouseOverBackColor = Color.DarkGray;
            m_btnExplore.Name = "m_btnExplore";
            m_btnExplore.UseVisualStyleBackColor = false;
            m_btnExplore.Click += new EventHandler(OnBrowseButtonClick);
            // 
            // m_txtExportPath
            // 
            resources.ApplyResources(m_txtExportPath, "m_txtExportPath");
            m_txtExportPath.BackColor = SystemColors.ControlLight;
            m_txtExportPath.Name = "m_txtExportPath";
            m_txtExportPath.ReadOnly = true;
            // 
            // m_labelProgress
            // 
            resources.ApplyResources(m_labelProgress, "m_labelProgress");
            m_labelProgress.Name = "m_labelProgress";
            // 
            // m_progressBar
            // 
            resources.ApplyResources(m_progressBar, "m_progressBar");
            m_progressBar.Name = "m_progressBar";
            // 
            // m_btnStop
            // 
            m_btnStop.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            m_btnStop.FlatAppearance.MouseOverBackColor = Color.DarkGray;
            resources.ApplyResources(m_btnStop, "m_btnStop");
            m_btnStop.Image = Resources.record_stop;
            m_btnStop.Name = "m_btnStop";
            m_toolTip.SetToolTip(m_btnStop, resources.GetString("m_btnStop.ToolTip"));
            m_btnStop.UseVisualStyleBackColor = false;
            m_btnStop.Click += new EventHandler(OnStopButtonClick);
            // 
            // m_btnDelete
            // 
            m_btnDelete.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            m_btnDelete.FlatAppearance.MouseOverBackColor = Color.DarkGray;
            resources.ApplyResources(m_btnDelete, "m_btnDelete");
            m_btnDelete.Image = Resources.record_delete;
            m_btnDelete.Name = "m_btnDelete";
            m_toolTip.SetToolTip(m_btnDelete, resources.GetString("m_btnDelete.ToolTip"));
            m_btnDelete.UseVisualStyleBackColor = false;
            m_btnDelete.Click += new EventHandler(OnDeleteButtonClick);
            // 
            // m_btnExport
            // 
            m_btnExport.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            m_btnExport.FlatAppearance.MouseOverBackColor = Color.DarkGray;
            resources.ApplyResources(m_btnExport, "m_btnExport");
            m_btnExport.Image = Resources.record_export;
            m_btnExport.Name = "m_btnExport";
            m_toolTip.SetToolTip(m_btnExport, resources.GetString("m_btnExport.ToolTip"));
            m_btnExport.UseVisualStyleBackColor = false;
            m_btnExport.Click += new EventHandler(OnExportButtonClick);
            // 
            // RecordManage
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_grpRecordings);
            Controls.Add(m_grpButtons);
            Name = "RecordManage";
            m_grpRecordings.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            m_statusStrip.ResumeLayout(false);
            m_statusStrip.PerformLayout();
            m_grpButtons.ResumeLayout(false);
            m_grpButtons.PerformLayout();
            ResumeLayout(false);
        }
    }
}
