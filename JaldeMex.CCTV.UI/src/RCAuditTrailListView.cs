using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// A list view of audit trail entries. This control handles the querying of the database, but defers all
    /// GUI operations to back to the immediate parent. This allows the parent to do whatever it wants with the
    /// listing of audit trail entries.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Query mechanism.
    /// <ol>
    /// <li>Client starts query - calling StartNewQuery(). If query is already in
    /// progress, returns false.</li>
    /// <li>Client receives a QueryCounted event. Cancelling will stop the query.</li>
    /// <li>If the count was 0, the query ends. Otherwise, each "page" of result entries arrives,
    /// for a maximum of 100 entries per page. The QueryRetrieved event comes between each page.
    /// Cancelling will stop the query.</li>
    /// <li>Client receives a QueryComplete event, telling it the query is complete.</li>
    /// </ol>
    /// For servers that cannot count query results, a query counting step
    /// is not done.
    /// </para>
    /// <para>
    /// Clear mechanism. Only for servers that allow clearing.
    /// <ol>
    /// <li>Client starts clearing using StartClearAuditTrail.</li>
    /// <li>Client gets ClearStarting event. Cancelling will prevent clearing.</li>
    /// <li>When the clear action is complete, the ClearComplete
    /// event fires.</li>
    /// </ol>
    /// </para>
    /// <para>
    /// Dispatching these events on another thread is EXTREMELY DANGEROUS - in fact, this
    /// control doesn't support it.
    /// </para>
    /// </remarks>
    public class RCAuditTrailListView : RCAuditControl
    {
        private System.ComponentModel.IContainer components;
        private ListView m_listView;
        private ColumnHeader m_colType;
        private ColumnHeader m_colTime;
        private ColumnHeader m_colUser;
        /// <summary>
        /// Each mutex lets only one query, and one clear, run at a time; every end path, whether
        /// success, failure or cancel, must release it.
        /// </summary>
        private SimpleMutex m_querying = new SimpleMutex();
        private SimpleMutex m_clearing = new SimpleMutex();
        private TimeSpan m_defQueryTime = RCAuditQuery.DefaultPeriod;

        private const string QueryStartingEvent = "QueryStartingEvent";
        private const string QueryCountedEvent = "QueryCountedEvent";
        private const string QueryRetrievedEvent = "QueryRetrievedEvent";
        private const string QueryCompleteEvent = "QueryCompleteEvent";
        private const string QueryFailureEvent = "QueryFailureEvent";

        private const string ClearStartingEvent = "ClearStartingEvent";
        private const string ClearCompleteEvent = "ClearCompleteEvent";
        private const string ClearFailureEvent = "ClearFailureEvent";

        private const string SelectedChangedEvent = "SelectedChanged";
        /// <summary>
        /// This is the page size: at most 100 entries are requested per round trip when the server
        /// can count results.
        /// </summary>
        private const int ListUpdateCount = 100;

        private RCAuditQuery m_lastQuery = null;
        private int m_queryCount = 0;
        private ColumnHeader m_colCategory;
        private RCListViewSorter m_sorter = new RCListViewSorter();

        public RCAuditTrailListView()
        {
            InitializeComponent();

            // The sorter is attached once; column clicks only change its column and order.
            m_listView.ListViewItemSorter = m_sorter;
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCAuditTrailListView));
            this.m_listView = new System.Windows.Forms.ListView();
            this.m_colCategory = new System.Windows.Forms.ColumnHeader();
            this.m_colType = new System.Windows.Forms.ColumnHeader();
            this.m_colTime = new System.Windows.Forms.ColumnHeader();
            this.m_colUser = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.AllowDrop = true;
            this.m_listView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colCategory,
            this.m_colType,
            this.m_colTime,
            this.m_colUser});
            resources.ApplyResources(this.m_listView, "m_listView");
            this.m_listView.FullRowSelect = true;
            this.m_listView.GridLines = true;
            this.m_listView.HideSelection = false;
            this.m_listView.MultiSelect = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.View = System.Windows.Forms.View.Details;
            this.m_listView.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            this.m_listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListViewColumnClick);
            // 
            // m_colCategory
            // 
            this.m_colCategory.Tag = "";
            resources.ApplyResources(this.m_colCategory, "m_colCategory");
            // 
            // m_colType
            // 
            resources.ApplyResources(this.m_colType, "m_colType");
            // 
            // m_colTime
            // 
            resources.ApplyResources(this.m_colTime, "m_colTime");
            // 
            // m_colUser
            // 
            resources.ApplyResources(this.m_colUser, "m_colUser");
            // 
            // RCAuditTrailListView
            // 
            this.Controls.Add(this.m_listView);
            this.Name = "RCAuditTrailListView";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }



        /// <summary>
        /// Makes a default query structure covering the default query period up to now.
        /// </summary>
        /// <returns>
        /// The default query.
        /// </returns>
        private RCAuditQuery MakeDefaultQuery()
        {
            RCAuditQuery query = new RCAuditQuery();
            DateTime now = DateTime.UtcNow;

            // Example: with a one-day DefaultQueryTime the period runs from 24 hours before the
            // call up to the moment of the call, in UTC.
            query.SetPeriod(now - DefaultQueryTime, now);

            return query;
        }



        private void OnCountComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired == true)
            {
                // Asynchronous callbacks come back on a worker thread; the list view and events
                // must be touched only on the UI thread.
                BeginInvoke(new AsyncCallback(OnCountComplete), new object[] { asyncResult });
                return;
            }

            try
            {
                m_queryCount = AuditClient.EndGetQueryCount(asyncResult);
            }
            catch (Exception err)
            {
                // A failed count ends the query: the mutex is released and the count is reset, so
                // the next StartNewQuery can run.
                m_querying.Release();
                m_queryCount = 0;
                this.UseWaitCursor = false;

                CallEventAsync(QueryFailureEvent, new RCErrorEventArgs(err, false));
                return;
            }

            CancelEventArgs args = new CancelEventArgs();

            CallEvent(QueryCountedEvent, args);
            if (args.Cancel == true)
            {
                m_querying.Release();
                this.UseWaitCursor = false;

                return;
            }

            // The old results are cleared only after the count and the QueryCounted handlers, so a
            // cancel here keeps the previous listing.
            m_listView.Items.Clear();
            // A null cookie requests the first page.
            AuditClient.BeginQueryEntries(m_lastQuery, null, ListUpdateCount, OnQueryComplete, null);
        }



        private void OnQueryComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired == true)
            {
                BeginInvoke(new AsyncCallback(OnQueryComplete), new object[] { asyncResult });
                return;
            }

            RCAuditQueryResult listings;

            try
            {
                listings = AuditClient.EndQueryEntries(asyncResult);
            }
            catch (Exception err)
            {
                m_querying.Release();
                this.UseWaitCursor = false;

                CallEventAsync(QueryFailureEvent, new RCErrorEventArgs(err, false));
                return;
            }

            // BeginUpdate stops repainting while a page of items is built; the finally block ends
            // the update on every path.
            m_listView.BeginUpdate();

            try
            {
                List<ListViewItem> listItems = new List<ListViewItem>(ListUpdateCount);

                foreach (RCEvent evt in listings.Events)
                {
                    string eventType = FormatEventCategory(evt.EventType);

                    ListViewItem item = new ListViewItem(eventType);

                    ListViewItem.ListViewSubItem subItem =
                        new ListViewItem.ListViewSubItem();
                    subItem.Name = "type";
                    subItem.Text = FormatEventType(evt.EventType);
                    item.SubItems.Add(subItem);

                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = "time";
                    subItem.Text = FormatTimeString(evt.Timestamp.UniversalTime);
                    subItem.Tag = evt.Timestamp.UniversalTime;
                    item.SubItems.Add(subItem);

                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = "user";
                    subItem.Text = FormatUsername(evt.Username);
                    item.SubItems.Add(subItem);

                    item.Tag = evt;
                    listItems.Add(item);

                    // DoEvents keeps the UI responsive while a large page is built, but it can
                    // also run other handlers, including new clicks, in the middle of the loop.
                    Application.DoEvents(); // Process UI events (we like having a responsive client).
                }

                // An empty page ends the query even when fewer entries than counted have arrived,
                // so an empty result cannot make the paging loop forever.
                if (listItems.Count > 0)
                {

                    m_listView.Items.AddRange(listItems.ToArray());
                    listItems.Clear();
                    m_listView.EndUpdate();

                    // Paging goes on while the rows shown are fewer than the server count; without
                    // a count, m_queryCount stays 0, so only the single unlimited request is made.
                    if (CountRetrieved < m_queryCount)
                    {
                        //
                        // Request up to our query max.
                        //
                        CancelEventArgs cancelArgs = new CancelEventArgs();

                        CallEvent(QueryRetrievedEvent, cancelArgs);
                        if (cancelArgs.Cancel == false)
                        {
                            // The cookie from this page tells the server where the next page
                            // starts; the mutex stays held until the last page.
                            AuditClient.BeginQueryEntries(m_lastQuery, listings.Cookie, ListUpdateCount, OnQueryComplete, null);
                            return;
                        }
                    }
                }

                // The columns are sized to their header text only once the query is finished.
                m_listView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

                m_querying.Release();
                this.UseWaitCursor = false;

                CallEventAsync(QueryCompleteEvent, new EventArgs());
            }
            catch
            {
                m_querying.Release();
                this.UseWaitCursor = false;

                CallEventAsync(QueryCompleteEvent, new EventArgs());
            }
            finally
            {
                m_listView.EndUpdate();
            }
        }



        private void OnClearComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired == true)
            {
                BeginInvoke(new AsyncCallback(OnClearComplete), new object[] { asyncResult });
                return;
            }

            try
            {
                AuditClient.EndClearAuditTrail(asyncResult);
            }
            catch (Exception err)
            {
                // The clear mutex is released on failure as well as on success, so a new clear can
                // start either way.
                m_clearing.Release();
                this.UseWaitCursor = false;

                CallEventAsync(ClearFailureEvent, new RCErrorEventArgs(err, false));
                return;
            }

            m_clearing.Release();
            this.UseWaitCursor = false;

            CallEventAsync(ClearCompleteEvent, new EventArgs());
        }



        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            CallEventOnGui(SelectedChangedEvent, new EventArgs());
        }



        private void OnListViewColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The time column sorts on the DateTime kept in the sub-item tag, because the
            // localized text would not sort in time order.
            if (e.Column == m_colTime.Index)
            {
                m_sorter.SortOn = RCListViewSorter.SortOnItem.SubItemTag;
            }
            else
            {
                m_sorter.SortOn = RCListViewSorter.SortOnItem.Text;
            }

            // If the current column is clicked again, just toggle the order
            // ascending or descending.
            if (e.Column == m_sorter.SortColumn)
            {
                m_sorter.ToggleSortOrder();
            }

            // Set the column to sort on.
            m_sorter.SortColumn = e.Column;

            // Now sort the items.
            m_listView.Sort();
        }




        /// <summary>
        /// Formats the event category. May be implemented to generate localized names.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        /// <returns>Localized category string.</returns>
        protected virtual string FormatEventCategory(string eventType)
        {
            int start = 0;
            // The category is the event type up to and including ".Event"; for example
            // "A.Event.Start" gives "A.Event". A type without it is used whole.
            int end = eventType.IndexOf(".Event", start);

            if (end < start)
                end = eventType.Length;
            else
                end += ".Event".Length;

            return RCConstLookup.GetLocalized(eventType.Substring(start, end - start));
        }



        /// <summary>
        /// Formats the event type string. May be implemented to generate localized display strings.
        /// </summary>
        /// 
        /// <param name="eventType">
        /// Event type.
        /// </param>
        /// <returns>
        /// Localized string.
        /// </returns>
        protected virtual string FormatEventType(string eventType)
        {
            return RCConstLookup.GetLocalized(eventType);
        }



        /// <summary>
        /// Formats the time string. May be implemented to generate localized time and date strings.
        /// </summary>
        /// <param name="utcTime">
        /// Time in UTC.
        /// </param>
        /// <returns>
        /// Local time string.
        /// </returns>
        protected virtual string FormatTimeString(DateTime utcTime)
        {
            // The "F" format shows the full date and long time in the current culture.
            return utcTime.ToLocalTime().ToString("F");
        }



        /// <summary>
        /// Formats the username for display.
        /// </summary>
        /// <param name="username">
        /// Username reported in the entry.
        /// </param>
        /// <returns>
        /// Formatted username.
        /// </returns>
        protected virtual string FormatUsername(string username)
        {
            return username;
        }



        /// <summary>
        /// List required services.
        /// </summary>
        /// <param name="list">List of required service types.</param>
        protected override void ListRequiredServices(TypeList list)
        {
            list.Add(typeof(IRCAuditTrail));
            base.ListRequiredServices(list);
        }



        /// <summary>
        /// Sets up for queries, if we can.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnLoggedIn(EventArgs e)
        {
            base.OnLoggedIn(e);

            if (CanQuery == true)
            {
                Enabled = true;
            }
            else
            {
                Enabled = false;
            }
        }



        #region Properties
        /// <summary>
        /// Gets whether the connected server supports querying audit trail data.
        /// </summary>
        public bool CanQuery
        {
            get
            {
                return (AuditClient == null ? false : AuditClient.CanQueryEntries);
            }
        }



        /// <summary>
        /// Gets whether the connected server allows clearing audit trail data.
        /// </summary>
        public bool CanClearAuditTrail
        {
            get
            {
                return (AuditClient == null ? false : AuditClient.CanClearAuditTrail);
            }
        }



        /// <summary>
        /// Gets whether the list view has an active query underway.
        /// </summary>
        public bool IsQuerying
        {
            get
            {
                return m_querying.IsHeld;
            }
        }



        /// <summary>
        /// Gets whether the list view has an active clear underway.
        /// </summary>
        public bool IsClearing
        {
            get
            {
                return m_clearing.IsHeld;
            }
        }



        /// <summary>
        /// Starts a new user-specified query.
        /// </summary>
        /// 
        /// <param name="query">
        /// Query structure.
        /// </param>
        /// <returns>
        /// True if the query was sent; false if a query is already underway.
        /// </returns>
        public bool StartNewQuery(RCAuditQuery query)
        {
            // If the mutex is already held, the running query is left untouched and no events are
            // raised.
            if (m_querying.Acquire() == false)
            {
                LOG.WARN(false, "Query already in progress");
                return false;
            }

            try
            {
                if (!CanQuery)
                {
                    // Throwing from inside the try makes this path release the mutex and raise
                    // QueryFailure.
                    throw new InvalidOperationException();
                }

                if (query == null)
                {
                    // A null query means the default period ending now; it is stored as
                    // AuditQuery.
                    query = MakeDefaultQuery();
                }

                m_lastQuery = query;
                m_queryCount = 0;

                CancelEventArgs cancelArgs = new CancelEventArgs();

                CallEvent(QueryStartingEvent, cancelArgs);
                if (cancelArgs.Cancel == true)
                {
                    // A cancel is signalled by an exception so it shares the release path, but it
                    // raises no failure event.
                    throw new OperationCanceledException();
                }

                if (AuditClient.CanGetQueryCount)
                {
                    AuditClient.BeginGetQueryCount(m_lastQuery, OnCountComplete, null);
                }
                else
                {
                    m_listView.Items.Clear();
                    // A server that cannot count gets one request with no limit (-1), so there is
                    // only a single page.
                    AuditClient.BeginQueryEntries(m_lastQuery, null, -1, OnQueryComplete, null);
                }

                // The wait cursor is turned on only after the request was sent; each completion
                // path turns it off again.
                this.UseWaitCursor = true;
                return true;
            }
            catch (OperationCanceledException)
            {
                m_querying.Release();
            }
            catch (Exception err)
            {
                m_querying.Release();

                CallEventAsync(QueryFailureEvent, new RCErrorEventArgs(err, false));
            }

            return false;
        }



        /// <summary>
        /// Starts clearing the audit trail.
        /// </summary>
        /// <returns>
        /// True if the clear was sent; false if a clear is already underway.
        /// </returns>
        public bool StartClearAuditTrail()
        {
            if (m_clearing.Acquire() == false)
            {
                LOG.WARN(false, "Clear already in progress");
                return false;
            }

            try
            {
                if (!CanClearAuditTrail)
                {
                    throw new InvalidOperationException();
                }

                CancelEventArgs cancelArgs = new CancelEventArgs();

                CallEvent(ClearStartingEvent, cancelArgs);
                if (cancelArgs.Cancel == true)
                {
                    throw new OperationCanceledException();
                }

                // The shown entries and the count are reset before the clear request is sent, so
                // the list is already empty even if the clear then fails.
                m_listView.Items.Clear();
                m_queryCount = 0;

                AuditClient.BeginClearAuditTrail(OnClearComplete, null);

                this.UseWaitCursor = true;
                return true;
            }
            catch (OperationCanceledException)
            {
                m_clearing.Release();
            }
            catch (Exception err)
            {
                m_clearing.Release();

                // An error here raises QueryFailure, not ClearFailure.
                CallEventAsync(QueryFailureEvent, new RCErrorEventArgs(err, false));
            }

            return false;
        }


        /// <summary>
        /// Filter the Current retrieved list by Query parameters we have.
        /// All it's doing is some pruning logic: we remove the entries we already have
        /// using the new query which then it's like refiltering the list.
        /// </summary>
        /// <param name="query"></param>
        public void FilterList(RCAuditQuery query)
        {
            // Each item is tested against the new query: a non-empty type, resource or user must
            // match it exactly, and the timestamp must lie within StartUTC to EndUTC. Items that
            // pass stay in the list.
            foreach (ListViewItem item in m_listView.Items)
            {
                RCEvent auditEvent = item.Tag as RCEvent;

                if ((!String.IsNullOrEmpty(query.EventType) && (auditEvent.EventType != query.EventType))
                    || (!String.IsNullOrEmpty(query.ResourceID) && (auditEvent.ResourceID != query.ResourceID))
                    || (!String.IsNullOrEmpty(query.Username) && (auditEvent.Username != query.Username))
                    ||  (auditEvent.Timestamp.UniversalTime < query.StartUTC || auditEvent.Timestamp.UniversalTime > query.EndUTC))
                {
                    m_listView.Items.Remove(item);
                }
            }
        }



        /// <summary>
        /// Gets or sets the length of the default query period, in TimeSpan.
        /// </summary>
        public TimeSpan DefaultQueryTime
        {
            get
            {
                return m_defQueryTime;
            }
            set
            {
                // Negative periods are rejected, so MakeDefaultQuery never produces a start later
                // than its end.
                ParamCheck.NotNegative(value);
                m_defQueryTime = value;
            }
        }



        /// <summary>
        /// Gets the query used in the last StartNewQuery.
        /// </summary>
        /// <remarks>
        /// If StartNewQuery is called with null, this is a query covering the
        /// default query period up to the time of the call.
        /// </remarks>
        public RCAuditQuery AuditQuery
        {
            get
            {
                return m_lastQuery;
            }
        }



        /// <summary>
        /// Gets the count of entries found in the last query.
        /// </summary>
        /// <remarks>
        /// If the last query requested a count, this will be a count of entries matching
        /// the query on the server's database.
        /// </remarks>
        public int CountQueryResult
        {
            get
            {
                return m_queryCount;
            }
        }



        /// <summary>
        /// Gets the count of entries retrieved from the server.
        /// </summary>
        /// <remarks>
        /// This is currently identical to CountDisplayed.
        /// </remarks>
        public int CountRetrieved
        {
            get
            {
                return this.CountDisplayed;
            }
        }



        /// <summary>
        /// Gets the count of entries currently in view (on-screen).
        /// </summary>
        public int CountDisplayed
        {
            get
            {
                return m_listView.Items.Count;
            }
        }
        #endregion /* Properties */



        #region Events

        /// <summary>
        /// This event is fired when a new query operation is starting.
        /// The window or application may cancel the start at this point.
        /// </summary>
        public event CancelEventHandler QueryStarting
        {
            add
            {
                AddHandler(QueryStartingEvent, value);
            }
            remove
            {
                RemoveHandler(QueryStartingEvent, value);
            }
        }



        /// <summary>
        /// This event is fired after the query has been counted. This step is skipped
        /// for devices that do not support query
        /// counting. The window or application may cancel the continuation of the
        /// query here.
        /// </summary>
        public event CancelEventHandler QueryCounted
        {
            add
            {
                AddHandler(QueryCountedEvent, value);
            }
            remove
            {
                RemoveHandler(QueryCountedEvent, value);
            }
        }



        /// <summary>
        /// This event is fired after some query results of the current query have been received.
        /// The window or application may cancel the further enumeration of query results
        /// here.
        /// </summary>
        public event CancelEventHandler QueryRetrieved
        {
            add
            {
                AddHandler(QueryRetrievedEvent, value);
            }
            remove
            {
                RemoveHandler(QueryRetrievedEvent, value);
            }
        }



        /// <summary>
        /// This event is fired When QueryEntries (including all subsequent iterations from
        /// QueryRetrieved callbacks) has completed.
        /// </summary>
        public event EventHandler QueryComplete
        {
            add
            {
                AddHandler(QueryCompleteEvent, value);
            }
            remove
            {
                RemoveHandler(QueryCompleteEvent, value);
            }
        }



        /// <summary>
        /// This event is fired when an error occurs, either with the query count
        /// or with the query itself.
        /// </summary>
        public event RCErrorHandler QueryFailure
        {
            add
            {
                AddHandler(QueryFailureEvent, value);
            }
            remove
            {
                RemoveHandler(QueryFailureEvent, value);
            }
        }



        /// <summary>
        /// This event is fired when a clear operation is starting.
        /// The window or application may cancel the start at this point.
        /// </summary>
        public event CancelEventHandler ClearStarting
        {
            add
            {
                AddHandler(ClearStartingEvent, value);
            }
            remove
            {
                RemoveHandler(ClearStartingEvent, value);
            }
        }



        /// <summary>
        /// Occurs when the call to ClearAuditTrail has completed successfully.
        /// </summary>
        public event EventHandler ClearComplete
        {
            add
            {
                AddHandler(ClearCompleteEvent, value);
            }
            remove
            {
                RemoveHandler(ClearCompleteEvent, value);
            }
        }



        /// <summary>
        /// This event is fired when an error occurs, calling ClearAuditTrail.
        /// </summary>
        public event RCErrorHandler ClearFailure
        {
            add
            {
                AddHandler(ClearFailureEvent, value);
            }
            remove
            {
                RemoveHandler(ClearFailureEvent, value);
            }
        }



        /// <summary>
        /// Occurs when the user has selected another entry in the control.
        /// </summary>
        public event EventHandler SelectedEntryChanged
        {
            add
            {
                AddHandler(SelectedChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedChangedEvent, value);
            }
        }



        /// <summary>
        /// Gets the selected event, or null if no entry is selected.
        /// </summary>
        public RCEvent SelectedEntry
        {
            get
            {
                // Only a single selection gives an entry; the list is built with MultiSelect off.
                if (m_listView.SelectedItems.Count != 1)
                    return null;

                return m_listView.SelectedItems[0].Tag as RCEvent;
            }
        }


        /// <summary>
        /// exports the audit list into a PDF file. PDF was chosen because Excel is not
        /// really easy to format.
        /// </summary>
        /// <param name="strFilename">filename to be exported to</param>
        public void ExportAuditList(string strFilename)
        {
            iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            try
            {
                // The writer must be attached before Open; FileMode.Create overwrites any existing
                // file.
                iTextSharp.text.pdf.PdfWriter.GetInstance(document, new System.IO.FileStream(strFilename, System.IO.FileMode.Create));

                string strTitle = string.Format("DRAVIVEX Audit Trail Exported at {0}", DateTime.UtcNow.ToString());
                document.AddTitle(strTitle);
                // The true flag numbers the pages, so the footer shows "Page" followed by the page
                // number.
                document.Header = new iTextSharp.text.HeaderFooter(new iTextSharp.text.Phrase(strTitle), true);
                document.Footer = new iTextSharp.text.HeaderFooter(new iTextSharp.text.Phrase("Page "), true);
                document.Open();

                // add the table for the audit list.
                iTextSharp.text.Table table = new iTextSharp.text.Table(m_listView.Columns.Count);
                table.Padding = 5;
                table.CellsFitPage = true;

                iTextSharp.text.Cell cell = null;
                foreach (ColumnHeader header in m_listView.Columns)
                {
                    cell = new iTextSharp.text.Cell(header.Text);
                    cell.Header = true;
                    table.AddCell(cell);
                }
                // The header row ends here, so it is repeated on every page.
                table.EndHeaders();

                foreach (ListViewItem item in m_listView.Items)
                {
                    RCEvent auditEvent = item.Tag as RCEvent;
                    // Each row is rebuilt from the event in the item tag in column order —
                    // category, type, time, user — so it matches the four header cells and the
                    // current sort order.
                    cell = new iTextSharp.text.Cell(FormatEventCategory(auditEvent.EventType));
                    table.AddCell(cell);
                    cell = new iTextSharp.text.Cell(FormatEventType(auditEvent.EventType));
                    table.AddCell(cell);
                    cell = new iTextSharp.text.Cell(FormatTimeString(auditEvent.Timestamp.UniversalTime));
                    table.AddCell(cell);
                    cell = new iTextSharp.text.Cell(FormatUsername(auditEvent.Username));
                    table.AddCell(cell);
                }

                document.Add(table);
                document.AddCreationDate();
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create Audit Trail Export file.", ex);
            }

            // Close is reached only when no exception was thrown; on failure the wrapped exception
            // is thrown before it.
            document.Close();

        }

        #endregion /* Event Handlers */
    }
}
