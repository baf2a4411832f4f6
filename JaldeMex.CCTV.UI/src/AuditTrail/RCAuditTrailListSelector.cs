using System;
using System.ComponentModel;
using System.Windows.Forms;
using JaldeMex.CCTV.UI.Properties;
using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI.AuditTrail
{
    /// <summary>
    /// Provides UI allows user to select audit trail entries to display. 
    /// </summary>
    public partial class RCAuditTrailListSelector : UserControl
    {
        /// <summary>
        /// Specifies that we are interested in alarm events.
        /// </summary>
        public const string FILTER_ALARMS = "AlarmRaised";

        /// <summary>Filter of events to be retrieved.</summary>
        private const string DEFAULT_EVENT_FILTER = "";

        private enum QueryStatus
        {
            Init = 0,
            Ready,
            Query,
            Complete
        }
        private QueryStatus m_queryStatus = UI.AuditTrail.RCAuditTrailListSelector.QueryStatus.Init;
        /// <summary>
        /// Query periods longer than this need the operator's confirmation before they start.
        /// </summary>
        private TimeSpan DEFAULT_AUDIT_QUERY_LIMIT = TimeSpan.FromHours(1);
        private string m_eventFilter = DEFAULT_EVENT_FILTER;
        private Cursor m_cursorsState = Cursors.Default;

        /// <summary>
        /// Constructor.
        /// </summary>
        public RCAuditTrailListSelector()
        {
            InitializeComponent();
        }

        #region Public Properties

        /// <summary>
        /// Gets/Sets the root type of audit entry types that are displayed.
        /// An empty string shows all.
        /// </summary>
        [Category("Behavior")]
        [Browsable(true)]
        [Description("Root type of audit entry types that will be displayed, empty string shows all.")]
        [DefaultValue(DEFAULT_EVENT_FILTER)]
        public string EventFilter
        {
            get { return m_eventFilter; }
            set
            {
                // Null is stored as the empty default, so the getter never returns null.
                if (value == null)
                    m_eventFilter = DEFAULT_EVENT_FILTER;
                else
                    m_eventFilter = value;
            }
        }

        /// <summary>
        /// Selected event changed.
        /// </summary>
        [Category("Misc")]
        [Description("Called when selected audit event is changed.")]
        [Browsable(true)]
        public event EventHandler SelectedEventChanged
        {
            // Handlers are attached to the list view itself, so they fire when its selected entry
            // changes.
            add { m_rcAuditTrailListView.SelectedEntryChanged += value; }
            remove { m_rcAuditTrailListView.SelectedEntryChanged -= value; }
        }

        /// <summary>
        /// Sets client connection that allows list to retrieve audit entries.
        /// </summary>
        /// <param name="client"></param>
        public void SetClient(RCServerClient client)
        {
            m_client = client;
            // The selector keeps the client to resolve the audit service on each use, and the list
            // view gets the same client for its own queries.
            m_rcAuditTrailListView.SetClient(client);
        }

        /// <summary>
        /// Selected event.  This will be most recently selected event, or null if 
        /// user has cleared selected event or no events are selected.
        /// </summary>
        public RCEvent SelectedEvent
        {
            get { return m_rcAuditTrailListView.SelectedEntry; }
        }

        public DateTime StartQueryTime { get { return m_dtpStartTime.Value; } }
        public DateTime EndQueryTime { get { return m_dtpEndTime.Value; } }

        #endregion

        #region Public methods

        public void ClearSelectedEvent()
        {
            throw new Exception("Not supported");
        }

        #endregion

        #region Private properties

        /// <summary>Audit query interface on server.</summary>
        private RCAuditClient AuditClient
        {
            get
            {
                // Without SetClient there is no audit service, and count requests fall back to the
                // failure message.
                if (m_client == null) return null;
                return m_client.GetServiceClient(typeof(RCAuditClient)) as RCAuditClient;
            }
        }
        
        /// <summary>Client connection to server.</summary>
        private RCServerClient m_client;

        #endregion

        #region Helper Methods

        /// <summary>
        /// Constructs an audit query.
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private static RCAuditQuery MakeQuery(DateTime startTime, DateTime endTime, string filter)
        {
            RCAuditQuery query = new RCAuditQuery();
            query.SetPeriod(startTime, endTime);
            query.EventType = filter;
            return query;
        }

        /// <summary>
        /// Checks when specified range is greater than specified time limit.
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private static bool IsTimeRangeGreaterThan(TimeSpan limit, DateTime startTime, DateTime endTime)
        {
            // This is strictly greater, so a range of exactly the limit passes. For example, 10:00
            // to 11:00 against a one-hour limit is not over it.
            if ((endTime - startTime) > limit)
                return true;
            return false;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Counts the query results in the selected ranges and filters
        /// </summary>
        private void OnGetQueryCountClick(object sender, EventArgs e)
        {
            string msg = Resources.AuditListGetQueryCountFailMsg;
            RCAuditClient auditClient = AuditClient;
            // When there is no audit service, or it cannot count, the failure message is shown in
            // place of a count.
            if (auditClient != null && auditClient.CanGetQueryCount)
            {
                RCAuditQuery query = MakeQuery(this.StartQueryTime, this.EndQueryTime, EventFilter);
                int count = auditClient.GetQueryCount(query);
                msg = string.Format(Resources.AuditListGetQueryCountMsg, count);
            }
            MessageBox.Show(msg);
        }

        /// <summary>
        /// Queries the audit trail for records
        /// </summary>
        private void OnQueryClick(object sender, EventArgs e)
        {
            RCAuditQuery query = MakeQuery(StartQueryTime, EndQueryTime, EventFilter);
            m_rcAuditTrailListView.StartNewQuery(query);
        }

        #endregion

        #region Query handling

        /// <summary>
        /// Query is starting.  Check for task that may take a long time.            
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAuditQueryStarting(object sender, CancelEventArgs e)
        {
            // The size check reads the period back from the list view's current query, not from
            // the pickers. When there is no query, no confirmation is asked.
            if (m_rcAuditTrailListView.AuditQuery != null && IsTimeRangeGreaterThan(
                DEFAULT_AUDIT_QUERY_LIMIT, m_rcAuditTrailListView.AuditQuery.StartUTC, m_rcAuditTrailListView.AuditQuery.EndUTC))
            {
                // Declining cancels the query and returns the controls to Ready without starting
                // the wait cursor.
                if (MessageBox.Show(this, Resources.AuditListConfirmLargeQueryMsg, 
                    Resources.AuditListConfirmLargeQueryCaption, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    this.UpdateAuditQueryStatus(QueryStatus.Ready, 0);
                    return;
                }
            }

            this.UpdateAuditQueryStatus(QueryStatus.Query, 0);
        }

        /// <summary>
        /// The query has counted the number of entries that have been obtained from server.
        /// </summary>
        private void OnAuditQueryCounted(object sender, CancelEventArgs e)
        {
            int count = m_rcAuditTrailListView.CountQueryResult;

            // This marks the query Complete before asking, so the buttons are enabled and the
            // cursor is restored while the dialog is open.
            this.UpdateAuditQueryStatus(QueryStatus.Complete, count);

            // We have just counted how many events will be in query.
            // Get to decide on how to proceed with retrieving batches.
            if (count > 0)
            {
                // Only a positive count asks whether to retrieve. Declining cancels the retrieval
                // and leaves the count unused.
                if (MessageBox.Show(this, string.Format(Resources.AuditListStartCountedQueryMsg, count),
                    Resources.AuditListStartCountedQueryCaption, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    this.UpdateAuditQueryStatus(QueryStatus.Ready, 0);
                    e.Cancel = true;
                    return;
                }

                this.UpdateAuditQueryStatus(QueryStatus.Query, count);
            }
            else
            {
                // With nothing to retrieve, the count is reported and Cancel is left unset.
                MessageBox.Show(Resources.AuditListNoAuditQueryMsg);

                this.UpdateAuditQueryStatus(QueryStatus.Complete, count);
            }
        }

        /// <summary>
        /// The query has retrieved a number of entries that were obtained from server.
        /// </summary>
        private void OnAuditQueryRetrieved(object sender, CancelEventArgs e)
        {
            int countRetrieved = m_rcAuditTrailListView.CountRetrieved;
            int count = m_rcAuditTrailListView.CountQueryResult;

            // The second figure is what is still to come. For example, with 500 counted and 200
            // retrieved, it shows 300.
            if (MessageBox.Show(this, string.Format(Resources.AuditListContinueRetrieveMsg, countRetrieved, count - countRetrieved),
                Resources.AuditListContinueRetrieveCaption, MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) != DialogResult.Yes)
            {
                // Stopping keeps the count already retrieved, so the entries loaded so far are
                // still reported.
                this.UpdateAuditQueryStatus(QueryStatus.Ready, countRetrieved);
                e.Cancel = true;
                return;
            }

            this.UpdateAuditQueryStatus(QueryStatus.Query, countRetrieved);
        }

        /// <summary>
        /// The query has completed.
        /// </summary>
        private void OnAuditQueryComplete(object sender, EventArgs e)
        {
            int count = m_rcAuditTrailListView.CountRetrieved;

            this.UpdateAuditQueryStatus(QueryStatus.Complete, count);
        }

        /// <summary>
        /// The query has failed.
        /// </summary>
        private void OnAuditQueryFailure(object sender, RCErrorEventArgs e)
        {
            int count = m_rcAuditTrailListView.CountRetrieved;

            this.UpdateAuditQueryStatus(QueryStatus.Ready, count);
            // The exception is appended to the message text, so a null exception leaves only the
            // message.
            MessageBox.Show(this, Resources.AuditListQueryFailMsg + e.Exception, 
                Resources.AuditListQueryFailCaption, MessageBoxButtons.OK,
                MessageBoxIcon.Stop);
        }

        /// <summary>
        /// The list view has reported an error.
        /// </summary>
        private void OnAuditListError(object sender, RCErrorEventArgs e)
        {
            int count = m_rcAuditTrailListView.CountRetrieved;

            this.UpdateAuditQueryStatus(QueryStatus.Ready, count);
            // List errors, like query failures, re-enable the query controls before they are
            // reported.
            MessageBox.Show(this, Resources.AuditListErrorMsg + e.Exception, Resources.AuditTrailCaption);
        }

        private void OnDateTimePickerChanged(object sender, EventArgs e)
        {
            // Each picker change re-bounds both pickers so that the start stays at least one
            // minute before the end. For example, an end of 10:00 caps the start at 09:59, and a
            // start of 09:00 floors the end at 09:01.
            m_dtpStartTime.MaxDate = m_dtpEndTime.Value - TimeSpan.FromMinutes(1);
            m_dtpEndTime.MinDate = m_dtpStartTime.Value + TimeSpan.FromMinutes(1);
        }

        private void InitStatus()
        {
            this.UpdateAuditQueryStatus(QueryStatus.Init, 0);
        }

        /// <summary>
        /// Controls enabled-ness of query controls.
        /// </summary>
        private void UpdateAuditQueryStatus(QueryStatus status, int count)
        {
            m_queryStatus = status;

            switch (m_queryStatus)
            {
                case RCAuditTrailListSelector.QueryStatus.Init:
                    m_btnGetQueryCount.Enabled = true;
                    m_btnRefresh.Enabled = true;

                    // The cursor is saved here so that later Ready or Complete states have one to
                    // restore.
                    m_cursorsState = Cursor.Current;
                    // Init is never kept as a state; it always ends as Ready.
                    m_queryStatus = RCAuditTrailListSelector.QueryStatus.Ready;
                    break;

                case RCAuditTrailListSelector.QueryStatus.Ready:
                case RCAuditTrailListSelector.QueryStatus.Complete:
                    m_btnGetQueryCount.Enabled = true;
                    m_btnRefresh.Enabled = true;

                    Cursor.Current = m_cursorsState;
                    break;

                case RCAuditTrailListSelector.QueryStatus.Query:
                    m_btnGetQueryCount.Enabled = false;
                    m_btnRefresh.Enabled = false;

                    // Query saves the current cursor before showing the wait cursor. Ready and
                    // Complete put the saved cursor back.
                    m_cursorsState = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    break;
            }
        }

        #endregion

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            // The default range covers the last hour, the same as the large-query limit. It is set
            // before base.OnLoad so that Load handlers see it.
            m_dtpStartTime.Value = DateTime.Now - TimeSpan.FromHours(1);
            m_dtpEndTime.Value = DateTime.Now;

            base.OnLoad(e);
        }

        #endregion
    }
}
