/*
 * Lets a logged-in user query, browse, clear and export audit trail entries and choose the active
 * audit profile. The filter pickers and event-type combo are turned into an RCAuditQuery that the
 * list view runs; the list view then raises starting, counted, retrieved, complete and failure
 * events, and the handlers here update the status strip and button states. Cancelling is
 * cooperative: the Cancel button only sets a flag, and the next retrieved or clear-starting event
 * acts on it through e.Cancel. Reading and setting the profile use begin/end calls whose callbacks
 * move back to the UI thread. Logging in hands the client to the list view and profile combo and
 * fetches the current profile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public partial class AuditConfig : BasePage
    {
        #region Private declarations...

        /// <summary>
        /// Result count above which the user must confirm retrieval: 1500 matches prompts, exactly
        /// 1000 does not.
        /// </summary>
        private const int LargeCount = 1000;

        /// <summary>
        /// Set by the Cancel button and read by the retrieved and clear-starting handlers. Reset
        /// when a query starts, completes or fails, and when a clear completes or fails.
        /// </summary>
        private bool m_cancelRequested = false;

        private static readonly TimeSpan DefaultQueryPeriod = TimeSpan.FromMinutes(1.0);

        #endregion

        #region Construction...

        public AuditConfig()
        {
            InitializeComponent();

            // Before login, EnableQueryControls forces the flag to false, so refresh, clear and
            // export start disabled.
            SetStatus(Properties.Resources.AuditConfigStatusInit);
            EnableQueryControls(true);

            // The start filter is checked and set to one hour ago. The end picker keeps its
            // unchecked state from the designer, so the first query has no upper bound.
            m_dtStartTime.Checked = true;
            m_dtStartTime.Value = DateTime.Now.AddHours(-1);
            m_dtEndTime.Value = m_dtEndTime.MaxDate;

            // Display names are appended after the item the designer loads from resources.
            // RefreshAuditList maps a selected name back to its key.
            foreach (string name in Const.DictEventTypes.Values)
            {
                m_comboEventType.Items.Add(name);
            }
        }

        #endregion

        #region Private properties...

        /// <summary>
        /// Returns null unless logged in, and asks the client for the service again on every
        /// access.
        /// </summary>
        private RCAuditClient AuditClient
        {
            get
            {
                if (Client != null && Client.IsLoggedIn)
                {
                    return Client.GetServiceClient(typeof(IRCAuditTrail)) as RCAuditClient;
                }

                return null;
            }
        }

        #endregion

        #region Private methods...

        private void SetStatus(string status)
        {
            m_statusMsg.Text = status;

            // The progress bar appears only while a query runs and its total is known. Using the
            // larger of the total and the retrieved count keeps Value within Maximum: a total of
            // 200 with 250 retrieved gives Maximum 250.
            if (m_auditListView.IsQuerying && m_auditListView.CountQueryResult > 0)
            {
                m_statusProgress.Visible = true;
                m_statusProgress.Minimum = 0;
                m_statusProgress.Maximum = Math.Max(m_auditListView.CountQueryResult, m_auditListView.CountRetrieved);
                m_statusProgress.Value = m_auditListView.CountRetrieved;
            }
            else
            {
                m_statusProgress.Visible = false;
            }

            // With no query or a zero total, the query-count label is hidden; the displayed count
            // is always refreshed.
            if (m_auditListView.AuditQuery == null || m_auditListView.CountQueryResult <= 0)
            {
                m_statusQueryCount.Visible = false;
            }
            else
            {
                m_statusQueryCount.Visible = true;
                m_statusQueryCount.Text = string.Format(Properties.Resources.AuditConfigStatusQueryCountPattern, m_auditListView.CountQueryResult);
            }

            m_statusDispCount.Text = string.Format(Properties.Resources.AuditConfigStatusDisplayCountPattern, m_auditListView.CountDisplayed);
        }

        protected void EnableQueryControls(bool enable)
        {
            // Without a logged-in client every query control is disabled, whatever the caller
            // asked.
            if (Client == null || !Program.Client.IsLoggedIn)
            {
                enable = false;
            }

            m_buttonRefresh.Enabled = enable;
            // Clearing also needs this control to be enabled and the user to be an admin or hold
            // the clear permission.
            m_btnClearAudit.Enabled = (enable && this.Enabled && (Program.IsAdminUser || Program.UserClient.User.HasPermissions("PelviVel.Audit.Permission.CanClearAuditTable")));
            m_btnExport.Enabled = enable;
            // Cancel is the inverse of the other buttons, so it is only usable while an operation
            // is running.
            m_btnCancel.Enabled = !enable;
        }

        private void OnListSelectedEntryChanged(object sender, EventArgs e)
        {
            m_auditDetails.AuditEntry = m_auditListView.SelectedEntry;
        }

        private void OnQueryStarting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusQuerying);
            EnableQueryControls(false);
            // Clears any earlier cancel request so that it cannot stop the new query.
            m_cancelRequested = false;
        }

        private void OnQueryCounted(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusRetrieving);
            // A zero count only shows a message; the query itself is not cancelled here.
            if (m_auditListView.CountQueryResult == 0)
            {
                MessageBox.Show(this, Properties.Resources.AuditConfigMsgNoMatch, Properties.Resources.AuditConfigCaptionNoMatch, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (m_auditListView.CountQueryResult > LargeCount)
            {
                DialogResult result = MessageBox.Show(this, string.Format(Properties.Resources.AuditConfigMsgRetrieveLargeCount, m_auditListView.CountQueryResult), Properties.Resources.AuditConfigCaptionConfirmRetrieve, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel)
                {
                    SetStatus(Properties.Resources.AuditConfigStatusRetrieveCancelled);
                    EnableQueryControls(true);
                    // Cancelling at the count stage restores the controls here as well as stopping
                    // retrieval.
                    e.Cancel = true;
                }
            }
        }

        void OnQueryRetrieved(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusRetrieving);

            // Checked each time the list view reports retrieved entries. This is where a Cancel
            // click actually stops the query.
            if (m_cancelRequested)
            {
                m_cancelRequested = false;
                SetStatus(Properties.Resources.AuditConfigStatusRetrieveCancelled);
                EnableQueryControls(true);
                e.Cancel = true;
            }
        }

        void OnQueryComplete(object sender, EventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusQueryComplete);
            EnableQueryControls(true);
            m_cancelRequested = false;
        }

        void OnQueryFailure(object sender, RCErrorEventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusQueryFailure);
            EnableQueryControls(true);
            m_cancelRequested = false;
            // The exception is logged before the message box, so the log entry is written even if
            // the user leaves the dialog open.
            RCLog.ERROR("AuditConfig", "Failed to query audit:\n{0}", e.Exception);
            MessageBox.Show(this, Properties.Resources.AuditConfigMsgQueryFailure, Properties.Resources.AuditConfigCaptionQueryFailure, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        void OnClearComplete(object sender, EventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusClearComplete);
            EnableQueryControls(true);
            m_cancelRequested = false;
        }

        void OnClearFailure(object sender, RCErrorEventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusClearFailure);
            EnableQueryControls(true);
            m_cancelRequested = false;
            RCLog.ERROR("AuditConfig", "Failed to clear audit trail:\n{0}", e.Exception);
            MessageBox.Show(this, Properties.Resources.AuditConfigMsgClearFailure, Properties.Resources.AuditConfigCaptionClearFailure, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        void OnClearStarting(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusClearing);
            // A pending cancel request also vetoes a clear. In that case the controls are not
            // changed here, and the status text still reads as clearing.
            if (m_cancelRequested)
            {
                e.Cancel = m_cancelRequested;
            }
            else
            {
                EnableQueryControls(false);
                m_cancelRequested = false;
            }
        }

        #endregion

        #region Event handlers...

        void OnButtonRefreshClick(object sender, EventArgs e)
        {
            RefreshAuditList();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            SetStatus(Properties.Resources.AuditConfigStatusRetrieveCancelling);
            m_cancelRequested = true;
            // Disabled immediately so repeated clicks do nothing while the cancel waits for the
            // next retrieved event.
            m_btnCancel.Enabled = false;
        }

        private void OnClearAuditClick(object sender, EventArgs e)
        {
            // The second button, No, is the default, so pressing Enter does not wipe the audit
            // table.
            if (MessageBox.Show(this, Properties.Resources.AuditConfigMsgClearConfirm, Properties.Resources.AuditConfigCaptionClearConfirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                m_auditListView.StartClearAuditTrail();
            }
        }

        private void GetProfile()
        {
            // The fetch is started only when the client reports that it can return the profile.
            // The result arrives in OnGetCurrentProfileComplete with no state object.
            if (AuditClient.CanGetCurrentProfile)
            {
                AuditClient.BeginGetCurrentProfile(OnGetCurrentProfileComplete, null);
            }
        }

        private void OnGetCurrentProfileComplete(IAsyncResult asyncResult)
        {
            // The callback may run on a worker thread. It re-posts itself to the UI thread with
            // the same async result and returns, so the End call and control updates run on the UI
            // thread.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnGetCurrentProfileComplete), asyncResult);
                return;
            }

            try
            {
                RCParamGroup paramGroup = AuditClient.EndGetCurrentProfile(asyncResult);

                m_auditProfiles.SelectedProfile = paramGroup;
                m_lblProfile.Text = paramGroup.ParamGroupName;
            }
            catch
            {
                MessageBox.Show(Properties.Resources.AuditConfigMsgFailGetProfile);
            }
        }

        private void OnSetProfileClick(object sender, EventArgs e)
        {
            RCParamGroup paramGroup = m_auditProfiles.SelectedProfile;

            // With no profile selected the click does nothing.
            if (paramGroup == null)
            {
                return;
            }

            if (AuditClient.CanSetCurrentProfile)
            {
                // The combo stays disabled until the completion callback runs, so a second set
                // cannot be started meanwhile.
                m_auditProfiles.Enabled = false;
                AuditClient.BeginSetCurrentProfile(paramGroup.ParamGroupID, OnSetCurrrentProfileComplete, null);
            }
        }

        private void OnSetCurrrentProfileComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnSetCurrrentProfileComplete), asyncResult);
                return;
            }

            try
            {
                // The combo is re-enabled before EndSetCurrentProfile, so it comes back even when
                // the set fails.
                m_auditProfiles.Enabled = true;
                AuditClient.EndSetCurrentProfile(asyncResult);
                // After a successful set, the profile is read back from the server to refresh the
                // label.
                GetProfile();
            }
            catch
            {
                MessageBox.Show(Properties.Resources.AuditConfigMsgFailSetProfile);
            }
        }

        private void OnSelectedProfileChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Event handlers...

        protected override void OnLoggedIn(EventArgs args)
        {
            if (Client != null && Client.IsLoggedIn)
            {
                // The list view and profile combo receive the client before the first profile
                // fetch.
                m_auditListView.SetClient(Client);
                m_auditProfiles.SetClient(Client);
                GetProfile();
            }

            base.OnLoggedIn(args);
        }

        #endregion

        #region IPageHost 成员

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Settings are saved only on an explicit dispose, not from a finalizer. The
                // finally block makes sure the base dispose runs even if saving throws.
                if (disposing)
                {
                    Properties.Settings.Default.Save();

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

        public override bool CanUsePage
        {
            get
            {
                // Without a logged-in audit client the page is never usable. Otherwise the user
                // must be an admin or hold the audit-trail permission.
                if (AuditClient != null)
                {
                    if (Program.IsAdminUser)
                    {
                        return true;
                    }
                    else if (AuditClient.User.HasPermissions("JALRINEX.DraviVexSuite2.Perm.AuditTrail"))
                    {
                        return true;
                    }
                }
                return false;
            }
        } 

        #endregion

        #region Public methods...

        public void RefreshAuditList()
        {
            // A refresh during a running query is ignored rather than queued.
            if (m_auditListView.IsQuerying)
            {
                return;
            }
            try
            {
                RCAuditQuery query = new RCAuditQuery();
                // Unchecked pickers become open bounds, MinValue and MaxValue. Checked values are
                // local times and are converted to UTC.
                DateTime start = m_dtStartTime.Checked ? m_dtStartTime.Value.ToUniversalTime() : DateTime.MinValue;
                DateTime end = m_dtEndTime.Checked ? m_dtEndTime.Value.ToUniversalTime() : DateTime.MaxValue;
                // SetPeriod is called only when the bounds differ from the new query's own
                // defaults.
                if (query.StartUTC != start || query.EndUTC != end)
                {
                    query.SetPeriod(start, end);
                }
                foreach (KeyValuePair<string, string> pair in Const.DictEventTypes)
                {
                    // Reverse lookup from display name to key. If nothing is selected, or the
                    // designer's item is selected, nothing matches and EventType keeps its
                    // default.
                    if (pair.Value == m_comboEventType.SelectedItem as string)
                    {
                        query.EventType = pair.Key;
                        break;
                    }
                }

                m_auditListView.StartNewQuery(query);
            }
            catch (Exception ex)
            {
                // Only the innermost exception is logged.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                RCLog.WARN("AuditConfig", "Unable to refresh audit trail:\n{0}", ex);
                MessageBox.Show(this, Properties.Resources.AuditConfigMsgCannotRefresh, Properties.Resources.AuditConfigCaptionCannotRefresh, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
        }

        private void OnExportClick(object sender, EventArgs e)
        {
            SaveFileDialog m_saveDlg = new SaveFileDialog();
            m_saveDlg.Filter = Properties.Resources.AuditConfigFilterPDF;
            m_saveDlg.OverwritePrompt = true;
            m_saveDlg.RestoreDirectory = true;
            // If the dialog is dismissed, nothing is exported. The save dialog prompts before
            // overwriting an existing file.
            if (m_saveDlg.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    m_auditListView.ExportAuditList(m_saveDlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, Properties.Resources.AuditConfigMsgExportFailed, Properties.Resources.AuditConfigCaptionExportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Only the exception message is logged, not its stack.
                    RCLog.ERROR("AuditConfig", "Failed to export audit:\n{0}", ex.Message);
                }
            }
        }
        #endregion
    }
}
