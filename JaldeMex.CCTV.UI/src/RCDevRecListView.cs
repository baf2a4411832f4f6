/*
 * Shows device recordings in a sortable details list and turns mouse, selection and drag gestures
 * into clip events or spot-recording requests. Whenever the base control reports a new record
 * list, the rows are rebuilt, and each row's Tag holds its RCDevRec; click, selection and drag
 * handlers read the recording back from that Tag. Changing the recorder IDs or the time period
 * rebuilds the base query and triggers a refresh. Start, stop and delete requests run
 * asynchronously on the device client. Their completion callbacks move back to the UI thread, then
 * refresh the list or log the innermost error.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

using JaldeMex.CCTV.UI.Properties;
using System.Collections.Generic;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.UI
{
    public class RCDevRecListView : RCDevRecControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView m_list;
        private System.Windows.Forms.ColumnHeader m_deviceName;
        private System.Windows.Forms.ColumnHeader m_deviceLocation;
        private System.Windows.Forms.ColumnHeader m_startUtc;
        private System.Windows.Forms.ColumnHeader m_endUtc;
        private System.Windows.Forms.ColumnHeader m_recorderName;
        private System.Windows.Forms.ColumnHeader m_recorderLocation;

        /// <summary>
        /// Shared comparer for the list. Column clicks change its column, direction and sort key,
        /// then call m_list.Sort().
        /// </summary>
        private RCListViewSorter m_sorter = new RCListViewSorter();

        public RCDevRecListView()
        {
            InitializeComponent();
            
            // The sorter must be attached before Sort() is called; otherwise the list would use
            // its default comparison. The initial sort is by the device-name text.
            m_list.ListViewItemSorter = m_sorter;

            m_sorter.SortColumn = m_deviceName.Index;
            m_sorter.SortOn = RCListViewSorter.SortOnItem.Text;

            m_list.Sort();
        }

        #region Component Designer generated code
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDevRecListView));
            this.m_list = new System.Windows.Forms.ListView();
            this.m_deviceName = new System.Windows.Forms.ColumnHeader();
            this.m_deviceLocation = new System.Windows.Forms.ColumnHeader();
            this.m_startUtc = new System.Windows.Forms.ColumnHeader();
            this.m_endUtc = new System.Windows.Forms.ColumnHeader();
            this.m_recorderName = new System.Windows.Forms.ColumnHeader();
            this.m_recorderLocation = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // m_list
            // 
            this.m_list.AllowDrop = true;
            this.m_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_deviceName,
            this.m_deviceLocation,
            this.m_startUtc,
            this.m_endUtc,
            this.m_recorderName,
            this.m_recorderLocation});
            resources.ApplyResources(this.m_list, "m_list");
            this.m_list.FullRowSelect = true;
            this.m_list.GridLines = true;
            this.m_list.Name = "m_list";
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = System.Windows.Forms.View.Details;
            this.m_list.SelectedIndexChanged += new System.EventHandler(this.OnSelectedClipChanged);
            this.m_list.DoubleClick += new System.EventHandler(this.OnListDoubleClick);
            this.m_list.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.m_list.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListColumnClick);
            this.m_list.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.m_list.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnListItemDragged);
            this.m_list.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this.m_list.Click += new System.EventHandler(this.OnListClick);
            // 
            // m_deviceName
            // 
            resources.ApplyResources(this.m_deviceName, "m_deviceName");
            // 
            // m_deviceLocation
            // 
            resources.ApplyResources(this.m_deviceLocation, "m_deviceLocation");
            // 
            // m_startUtc
            // 
            resources.ApplyResources(this.m_startUtc, "m_startUtc");
            // 
            // m_endUtc
            // 
            resources.ApplyResources(this.m_endUtc, "m_endUtc");
            // 
            // m_recorderName
            // 
            resources.ApplyResources(this.m_recorderName, "m_recorderName");
            // 
            // m_recorderLocation
            // 
            resources.ApplyResources(this.m_recorderLocation, "m_recorderLocation");
            // 
            // RCDevRecListView
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_list);
            this.Name = "RCDevRecListView";
            this.ResumeLayout(false);
        }
        #endregion

        #region Events
        /// <summary>
        /// Keys passed to both AddHandler/RemoveHandler in the public event accessors and
        /// CallEventAsync in FireDevRecEvent; each pair must use the same string or handlers will
        /// never be reached.
        /// </summary>
        const string ClipDoubleClickedEvent = "ClipDoubleClicked";
        const string ClipClickedEvent = "ClipClicked";
        const string ClipSelectedEvent = "ClipSelected";

        private void FireDevRecEvent(string name, RCDevRec rec)
        {
            CallEventAsync(name, new RCDevRecEventArgs(rec));
        }
        private void OnListDoubleClick(object sender, EventArgs e)
        {
            // Looks up the row under the pointer rather than the selection, so a double click on
            // empty space raises nothing.
            RCDevRec rec = ClipAtMouse;

            if (rec == null)
                return;

            FireDevRecEvent(ClipDoubleClickedEvent, rec);
        }
        private void OnListClick(object sender, EventArgs e)
        {
            RCDevRec rec = ClipAtMouse;

            if (rec == null)
                return;

            FireDevRecEvent(ClipClickedEvent, rec);
        }
        private RCDevRec ClipAtMouse
        {
            get
            {
                // Converts the screen pointer position to this control's coordinates and hit-tests
                // the list. The result is null when no row is there or the row's Tag is not an
                // RCDevRec.
                Point pt = PointToClient(MousePosition);
                ListViewItem item = this.m_list.GetItemAt(pt.X, pt.Y);

                if (item == null)
                    return null;

                return item.Tag as RCDevRec;
            }
        }
        private void OnListItemDragged(object sender, ItemDragEventArgs e)
        {
            // Drags start only with the left button and only from rows tagged with an RCDevRec.
            // The data is keyed by the RCDevRec type, which is the key OnDragOver tests for.
            if (e.Button != MouseButtons.Left)
                return;

            ListViewItem item = e.Item as ListViewItem;

            if (item == null)
                return;

            RCDevRec rec = item.Tag as RCDevRec;

            if (rec == null)
                return;

            DataObject dataObj = new DataObject();

            dataObj.SetData(typeof(RCDevRec), rec);

            m_list.DoDragDrop(dataObj, DragDropEffects.Move);
        }

        #endregion

        #region Selection
        private void OnSelectedClipChanged(object sender, EventArgs e)
        {
            // Raised only when a row is selected. Clearing the selection also fires
            // SelectedIndexChanged, but SelectedClip then returns null and no event is raised.
            RCDevRec rec = SelectedClip;

            if (rec == null)
                return;

            FireDevRecEvent(ClipSelectedEvent, rec);
        }
        #endregion

        #region Drap-Drop
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Entering applies the same acceptance rules as moving over the list.
            OnDragOver(sender, e);
        }
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Recordings are always accepted. A dropped device is accepted only if its DeviceType
            // equals the camera type string and the client exists and can spot record;
            // AsyncStartSpotRecording applies the same test.
            if (e.Data.GetDataPresent(typeof(RCDevRec)))
            {
                e.Effect = e.AllowedEffect;
                return;
            }

            if (e.Data.GetDataPresent(typeof(RCDevice)))
            {
                RCDevice dev = e.Data.GetData(typeof(RCDevice)) as RCDevice;

                bool allow = (dev.DeviceType == "PelviVel.Devices.Type.Camera" && DeviceClient != null && DeviceClient.CanSpotRecord);

                if (allow)
                {
                    e.Effect = e.AllowedEffect;
                    return;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // Dropping a recording leaves dev null, and AsyncStartSpotRecording returns at its
            // null check, so only a device drop starts a recording.
            RCDevice dev = null;

            if (e.Data.GetDataPresent(typeof(RCDevice)))
                dev = e.Data.GetData(typeof(RCDevice)) as RCDevice;

            AsyncStartSpotRecording(dev);
        }
        #endregion

        #region Async callbacks
        private void OnDeleteRecordingComplete(IAsyncResult asyncResult)
        {
            // Async completions may arrive on a worker thread. BeginInvoke re-enters this method
            // on the UI thread before End is called and the list is touched.
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnDeleteRecordingComplete), asyncResult);
                return;
            }

            // The state is the recording passed to BeginDeleteRecording and is used only to name
            // the recording in the log.
            RCDevRec rec = asyncResult.AsyncState as RCDevRec;

            try
            {
                DeviceClient.EndDeleteRecording(asyncResult);
                RefreshRecordings();
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception so the log shows the root message; for
                // example, a wrapper around a timeout logs the timeout text.
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                LOG.INFO(true, "Unable to delete rec {0}\n{1}", rec.RecID, ex.Message);
            }
        }
        private void OnStartRecordingComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnStartRecordingComplete), asyncResult);
                return;
            }

            // The state is the device passed to BeginStartSpotRecording by
            // AsyncStartSpotRecording.
            RCDevice dev = asyncResult.AsyncState as RCDevice;

            try
            {
                DeviceClient.EndStartSpotRecording(asyncResult);
                RefreshRecordings();
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                LOG.INFO(true, "Unable to start rec on device {0}\n{1}", dev.FullName, ex.Message);
            }
        }
        private void OnStopRecordingComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnStopRecordingComplete), asyncResult);
                return;
            }

            // The state is the recording passed to BeginStopSpotRecording by
            // AsyncStopSpotRecording.
            RCDevRec rec = asyncResult.AsyncState as RCDevRec;

            try
            {
                DeviceClient.EndStopSpotRecording(asyncResult);
                RefreshRecordings();
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                LOG.INFO(true, "Unable to stop rec {0}\n{1}", rec.RecID, ex.Message);
            }
        }
        #endregion

        #region List-Sorting
        private void OnListColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the current sort column flips its direction; clicking another column sorts
            // that column ascending.
            if (e.Column == m_sorter.SortColumn)
                m_sorter.ToggleSortOrder();
            else
            {
                m_sorter.SortColumn = e.Column;
                m_sorter.Order = SortOrder.Ascending;
            }

            // Start and end cells show display text such as "not started", so they are sorted by
            // the DateTime stored in the subitem Tag; all other columns sort by text.
            if (e.Column == m_startUtc.Index || e.Column == m_endUtc.Index)
                m_sorter.SortOn = RCListViewSorter.SortOnItem.SubItemTag;
            else
                m_sorter.SortOn = RCListViewSorter.SortOnItem.Text;

            m_list.Sort();
        }

        #endregion

        #region Overloads
        //
        // overloadables for customizing appearance
        //
        protected string FormatDeviceName(string devName)
        {
            // Returns the localized form of the name through RCConstLookup.
            return RCConstLookup.GetLocalized(devName);
        }
        protected string FormatDeviceLocation(string devLocation)
        {
            // A missing location becomes an empty cell instead of being passed to the lookup.
            if (devLocation == null)
                return "";

            return RCConstLookup.GetLocalized(devLocation);
        }
        protected string FormatDateTime(DateTime dateUtc)
        {
            // DateTime.MinValue marks a recording that has not started and MaxValue one still
            // running, and each gets its resource text; any other time is shown in local time.
            if (RCObject.IsMinDateTime(dateUtc))
                return Resources.RecListTimeNotStarted;

            if (RCObject.IsMaxDateTime(dateUtc))
                return Resources.RecListTimeNotFinished;

            return dateUtc.ToLocalTime().ToString();
        }

        //
        // client control events overloads
        //
        protected override void OnDeviceAdded(RCTargetEventArgs e)
        {
            // Each device change refreshes the device data, because recorder names and locations
            // in the rows come from GetDevice.
            RefreshDevices();
            base.OnDeviceAdded(e);
        }
        protected override void OnDeviceDeleted(RCTargetEventArgs e)
        {
            RefreshDevices();
            base.OnDeviceDeleted(e);
        }
        protected override void OnDeviceUpdated(RCTargetEventArgs e)
        {
            RefreshDevices();
            base.OnDeviceUpdated(e);
        }
        protected override void OnQueryStarting(CancelEventArgs e)
        {
            base.OnQueryStarting(e);
        }
        protected override void OnQueryFinished(EventArgs e)
        {
            base.OnQueryFinished(e);
        }
        protected override void OnRecordListUpdated(EventArgs e)
        {
            // BeginUpdate and EndUpdate, the latter in finally, bracket the rebuild so the list
            // repaints once even if building a row throws.
            m_list.BeginUpdate();
            try
            {
                m_list.Items.Clear();

                foreach (RCDevRec rec in RecordingList)
                {
                    // GetDevice may return null for an unknown recorder ID; the row then shows the
                    // "unknown" resource texts instead.
                    RCDevice recorderDev = GetDevice(rec.RecorderID);

                    string strDevice = FormatDeviceName(rec.Device.Name);
                    string strDevLocation = FormatDeviceLocation(rec.Device.Location);

                    string strStart = FormatDateTime(rec.StartUtc);
                    string strEnd = FormatDateTime(rec.EndUtc);

                    string strRecorder = Resources.RecListRecNameUnknown;
                    string strRecLocation = Resources.RecListRecLocationUnknown;

                    if (recorderDev != null)
                    {
                        strRecorder = FormatDeviceName(recorderDev.Name);
                        strRecLocation = FormatDeviceLocation(recorderDev.Location);
                    }

                    // Subitems must be added in column order: name, location, start, end, recorder
                    // name, recorder location. The sorter reads cells by column index.
                    ListViewItem item = new ListViewItem(strDevice);
                    ListViewItem.ListViewSubItem subItem;

                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = "location";
                    subItem.Text = strDevLocation;
                    item.SubItems.Add(subItem);

                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = "start";
                    subItem.Text = strStart;
                    // The raw DateTime in the Tag lets the sorter order by time instead of by the
                    // formatted text.
                    subItem.Tag = rec.StartUtc; // helps us sort
                    item.SubItems.Add(subItem);

                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = "end";
                    subItem.Text = strEnd;
                    subItem.Tag = rec.EndUtc; // helps us sort
                    item.SubItems.Add(subItem);

                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = "recorderName";
                    subItem.Text = strRecorder;
                    item.SubItems.Add(subItem);

                    subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = "recorderLocation";
                    subItem.Text = strRecLocation;
                    item.SubItems.Add(subItem);

                    // Rows carry their recording in the Tag; ClipAtMouse, SelectedClip and drag
                    // start read it from there.
                    item.Tag = rec;

                    this.m_list.Items.Add(item);
                    // Processes pending window messages after each row so the UI keeps responding
                    // while a long list fills.
                    Application.DoEvents();
                }

                // Sizes columns to fit their header text.
                m_list.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            }
            finally
            {
                m_list.EndUpdate();
            }

            base.OnRecordListUpdated(e);
        }

        protected override void OnLoggedIn(EventArgs e)
        {
            // After login, both devices and recordings are loaded.
            RefreshDevices();
            RefreshRecordings();
            base.OnLoggedIn(e);
        }
        #endregion

        #region Public props
        [System.ComponentModel.Category("Behavior"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.DefaultValue(typeof(bool), "false")]
        public override bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                // Keeps the inner list in step, since drag events are raised on m_list, not on
                // this control.
                base.AllowDrop = value;
                m_list.AllowDrop = value;
            }
        }

        [System.ComponentModel.Category("Behavior"),
        DefaultValue(true),
        System.ComponentModel.Browsable(true)]
        public bool MultiSelect
        {
            get
            {
                return m_list.MultiSelect;
            }
            set
            {
                m_list.MultiSelect = value;
            }
        }

        [System.ComponentModel.Category("Behavior"),
        DefaultValue(true),
        System.ComponentModel.Browsable(true)]
        public View View
        {
            get
            {
                return m_list.View;
            }
            set
            {
                m_list.View = value;
            }
        }
        #endregion

        #region Control Events
        [System.ComponentModel.Category("Clips"),
        System.ComponentModel.Browsable(true)]
        public event RCDevRecEventHandler ClipClicked
        {
            add { AddHandler(ClipClickedEvent, value); }
            remove { RemoveHandler(ClipClickedEvent, value); }
        }
        [System.ComponentModel.Category("Clips"),
        System.ComponentModel.Browsable(true)]
        public event RCDevRecEventHandler ClipDoubleClicked
        {
            add { AddHandler(ClipDoubleClickedEvent, value); }
            remove { RemoveHandler(ClipDoubleClickedEvent, value); }
        }
        [System.ComponentModel.Category("Clips"),
        System.ComponentModel.Browsable(true)]
        public event RCDevRecEventHandler ClipSelected
        {
            add { AddHandler(ClipSelectedEvent, value); }
            remove { RemoveHandler(ClipSelectedEvent, value); }
        }
        #endregion
        
        #region Public API
        [System.ComponentModel.Browsable(false)]
        public RCDevRec SelectedClip
        {
            get
            {
                // With multiselect, only the first selected row is returned; with no selection the
                // result is null.
                if (m_list.SelectedItems == null || m_list.SelectedItems.Count < 1)
                    return null;

                return m_list.SelectedItems[0].Tag as RCDevRec;
            }
        }
        [System.ComponentModel.Browsable(false),
        System.ComponentModel.DefaultValue(null)]
        public string[] RecorderIDs
        {
            get
            {
                // With no query set, the getter returns null.
                if (RecQuery == null)
                    return null;

                return RecQuery.RecorderIDs;
            }
            set
            {
                // Clearing IDs that are already empty is a no-op. For example, setting null or an
                // empty array while the query has no IDs returns at once, with no refresh.
                if ((value == null || value.Length == 0) && (RecQuery == null || RecQuery.RecorderIDs == null || RecQuery.RecorderIDs.Length == 0))
                    return;

                // Builds the new query from a clone of the current query, or from a new query if
                // none exists, before the IDs are set.
                RCDevRecQuery query = (RecQuery == null) ? new RCDevRecQuery() : RecQuery.Clone() as RCDevRecQuery;

                string[] previds = (RecQuery == null) ? null : RecQuery.RecorderIDs;

                // if prev and new are not empty and of equal size, check
                if (value != null && previds != null && previds.Length == value.Length)
                {
                    bool breplace = true;

                    // Sorts the previous IDs so BinarySearch can be used. With prev {"b","a"} and
                    // value {"a","b"}, both values are found, breplace stays true, and the setter
                    // returns without refreshing.
                    Array.Sort(previds);

                    for (int i = 0; i < value.Length; i++)
                    {
                        bool bfound = false;

                        // Each new ID must appear among the previous ones. The first miss clears
                        // breplace and stops the loop.
                        if (Array.BinarySearch(previds, value[i]) >= 0)
                            bfound = true;

                        breplace &= bfound;

                        if (!breplace)
                            break;
                    }

                    if (breplace)
                        return;
                }
                
                // Reached when the sets differ in count or content: the new query is assigned and
                // the list is repopulated.
                query.RecorderIDs = value;
                RecQuery = query;

                // repopulate
                RefreshRecordings();
            }
        }
        [System.ComponentModel.Browsable(false)]
        public DateTime PeriodStartUTC
        {
            get
            {
                RCDevRecQuery query = RecQuery;

                // Without a query, DateTime.MinValue is returned; PeriodEndUTC does the same.
                if (query == null)
                    return DateTime.MinValue;

                return query.StartUtc;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public DateTime PeriodEndUTC
        {
            get
            {
                RCDevRecQuery query = RecQuery;

                if (query == null)
                    return DateTime.MinValue;

                return query.EndUtc;
            }
        }
        public void SetPeriod(DateTime startUtc, DateTime endUtc)
        {
            // Refreshes only when at least one bound differs from the current period, so setting
            // the same range again costs nothing.
            if (startUtc != PeriodStartUTC || endUtc != PeriodEndUTC)
            {
                RCDevRecQuery query = RecQuery;

                // The existing query is changed in place and then assigned back to RecQuery; a new
                // query is made only when none exists.
                if (query == null)
                    query = new RCDevRecQuery();

                query.SetRange(startUtc, endUtc);

                RecQuery = query;

                // repopulate
                RefreshRecordings();
            }
        }
        public void AsyncDeleteRecording(RCDevRec rec)
        {
            // The recording is passed as async state so OnDeleteRecordingComplete can name it in
            // the log.
            DeviceClient.BeginDeleteRecording(rec.RecID, OnDeleteRecordingComplete, rec);
        }
        public void AsyncStartSpotRecording(RCDevice dev)
        {
            // Silently ignores null devices, non-camera devices and clients that cannot spot
            // record. These are the same rules OnDragOver uses to accept a device.
            if (dev == null || dev.DeviceType != "PelviVel.Devices.Type.Camera" || DeviceClient == null || !DeviceClient.CanSpotRecord)
                return;

            DeviceClient.BeginStartSpotRecording(dev.DeviceID, OnStartRecordingComplete, dev);
        }
        public void AsyncStopSpotRecording(RCDevRec rec)
        {
            // A recording whose end time is already in the past is treated as stopped, so nothing
            // is sent; recordings still running have the maximum end time and pass this check.
            if (rec.EndUtc <= DateTime.UtcNow)
                return;

            if (DeviceClient == null || !DeviceClient.CanSpotRecord)
                return;

            DeviceClient.BeginStopSpotRecording(rec.RecID, OnStopRecordingComplete, rec);
        }

        #endregion
    }
}
