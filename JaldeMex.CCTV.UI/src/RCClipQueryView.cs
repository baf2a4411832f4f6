/*
 * Shows, in a checkbox list, the recorded clips that the recorder service returns for the current
 * query. Filters live in m_query. Each property or SetPeriod change that alters it calls
 * PerformQuery, which starts an asynchronous query. OnClipsQueried then moves back to the UI
 * thread and rebuilds the rows, storing each clip in its item's Tag. Clicks, selection and drags
 * read the clip back from that Tag and raise events or start a drag. Dropping a device starts a
 * recording job, and checked rows can be deleted on the server. After login the control binds to
 * the recorder's recording events, which re-run the query.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
    /// A control showing all thee recorded Clips matching a Query.
	/// </summary>
	public class RCClipQueryView : RCBaseControl
	{
		#region Construction
		
		/// <summary>
		/// InitializeComponent builds the list and wires its click, selection and drag handlers;
		/// PerformQuery sends no request while Recorder is null.
		/// </summary>
		public RCClipQueryView()
		{
			InitializeComponent();
		}

		#endregion

		#region Internal methods
		
		/// <summary>
		/// Completion callback for BeginDeleteClips. It may arrive on a worker thread, so it
		/// reposts itself with BeginInvoke. The second pass, on the UI thread, calls
		/// EndDeleteClips, and any exception from it is logged and then passed to the base
		/// HandleException.
		/// </summary>
		private void OnClipsDeleted(IAsyncResult asyncResult)
		{
			// ensure this is called in the thread that created this control
			if (InvokeRequired)
			{
				BeginInvoke(new AsyncCallback(OnClipsDeleted), asyncResult);
				return;
			}

			try
			{
				Recorder.EndDeleteClips(asyncResult);
			}
			catch (Exception x)
			{
				LOG.ERROR(true, "Failed to delete clips: {0}", x.Message);
				base.HandleException(x);
			}
			// the list will be automatically refreshed
		}
		#endregion

		#region Events

        #region ClipClicked
        
        /// <summary>
        /// Handlers are stored under this string by AddHandler, and FireClipEvent passes the same
        /// string to CallEventAsync, so adding and raising an event must use the identical key; the
        /// other two events follow the same pattern.
        /// </summary>
        private const string ClipClickedEvent = "ClipClicked";

        [Browsable(true)]
        [Category("Clips")]
        public event RCRecClipEventHandler ClipClicked
        {
            add    { AddHandler(ClipClickedEvent, value); }
            remove { RemoveHandler(ClipClickedEvent, value); }
        }
        
        #endregion

        #region ClipDoubleClicked

        private const string ClipDoubleClickedEvent = "ClipDoubleClicked";

        [Browsable(true)]
        [Category("Clips")]
        public event RCRecClipEventHandler ClipDoubleClicked
        {
            add    { AddHandler(ClipDoubleClickedEvent, value); }
            remove { RemoveHandler(ClipDoubleClickedEvent, value); }
        }

        #endregion

        #region ClipSelected

        private const string ClipSelectedEvent = "ClipSelected";

        [Browsable(true)]
        [Category("Clips")]
        public event RCRecClipEventHandler ClipSelected
        {
            add    { AddHandler(ClipSelectedEvent, value); }
            remove { RemoveHandler(ClipSelectedEvent, value); }
        }

        #endregion
        #endregion

        #region Properties
        
        [Browsable(false)]
        public RCRecClip SelectedClip
        {
            get
            {
                // MultiSelect is off, so at most one item is selected; a selected item whose Tag
                // is not an RCRecClip also yields null.
                if (m_list.SelectedItems == null || m_list.SelectedItems.Count < 1)
                    return null;
                
                return m_list.SelectedItems[0].Tag as RCRecClip;
            }
        }
       


        #endregion

        #region Methods

        #region Query Properties
        
        [Browsable(false)]
        [DefaultValue(null)]
        public string[] DeviceIDs
        {
            get
            {
                return m_query.DeviceIDs;
            }
            set
            {
                // Clearing the device filter when none is set changes nothing and sends no query.
                if (value == null && m_query.DeviceIDs == null)
                    return;

                RCRecClipQuery newQuery;
                // A null value starts from a fresh query with no device filter; the flags and
                // period are copied into it below.
                if (value == null)
                    newQuery = new RCRecClipQuery();
                else 
                {
                    // check if there is any change at all, in which case skip this
                    if (m_query.DeviceIDs != null && m_query.DeviceIDs.Length == value.Length)
                    {
                        // Arrays of equal length are compared as sets, ignoring order: old
                        // {"A","B"} against new {"B","A"} finds each old ID in the new array,
                        // sameIDs stays true and the setter returns without querying. Arrays of
                        // different length always build a new query.
                        bool sameIDs = true;
                        for (int i = 0; i < m_query.DeviceIDs.Length; i++)
                        {
                            bool sameID = false;
                            for (int j = 0; j < value.Length; j++)
                                if (m_query.DeviceIDs[i] == value[j])
                                {
                                    sameID = true;
                                    break;
                                }

                            sameIDs &= sameID;
                            if (!sameIDs)
                                break;
                        }

                        if (sameIDs)
                            return;
                    }

                    newQuery = new RCRecClipQuery(value);
                }

                // persist other fields
                newQuery.IncludeActiveClips = m_query.IncludeActiveClips;
                newQuery.IncludeFinishedClips = m_query.IncludeFinishedClips;
                newQuery.IncludePlayingClips = m_query.IncludePlayingClips;
                newQuery.IncludeNonPlayingClips = m_query.IncludeNonPlayingClips;
                newQuery.SetPeriod(m_query.StartUTC, m_query.EndUTC);
                
                // m_query is replaced only after every other filter has been copied, and then one
                // query is sent for the combined filters.
                m_query = newQuery;
                PerformQuery();
            }
        }

        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool IncludeActive
        {
            get 
            {
                return m_query.IncludeActiveClips;
            }
            set
            {
                // Each Include flag setter changes m_query in place and re-queries only when the
                // value actually differs.
                if (m_query.IncludeActiveClips != value)
                {
                    m_query.IncludeActiveClips = value;
                    PerformQuery();
                }
            }
        }

        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool IncludeFinished
        {
            get 
            {
                return m_query.IncludeFinishedClips;
            }
            set
            {
                if (m_query.IncludeFinishedClips != value)
                {
                    m_query.IncludeFinishedClips = value;
                    PerformQuery();
                }
            }
        }

        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool IncludePlaying
        {
            get 
            {
                return m_query.IncludePlayingClips;
            }
            set
            {
                if (m_query.IncludePlayingClips != value)
                {
                    m_query.IncludePlayingClips = value;
                    PerformQuery();
                }
            }
        }

        [Browsable(true)]
        [DefaultValue(true)]
        [Category("Behavior")]
        public bool IncludeNonPlaying
        {
            get 
            {
                return m_query.IncludeNonPlayingClips;
            }
            set
            {
                if (m_query.IncludeNonPlayingClips != value)
                {
                    m_query.IncludeNonPlayingClips = value;
                    PerformQuery();
                }
            }
        }

        /// <summary>
        /// The begin of the time interval, in UTC,
        /// the Clips should have been recorded in.
        /// May be MinDateTime.
        /// </summary>
        [Browsable(false)]
        public DateTime PeriodStartUTC
        {
            get 
            {
                return m_query.StartUTC; 
            }
        }

        /// <summary>
        /// The end of the time interval, in UTC,
        /// the Clips should have been recorded in.
        /// May be MaxDateTime
        /// </summary>
        [Browsable(false)]
        public DateTime PeriodEndUTC
        {
            get 
            {
                return m_query.EndUTC; 
            }
        }
        #endregion
        
        /// <summary>
        /// Sets the time interval, in UTC, Clips should have been
        /// recorded in.
        /// </summary>
        /// <param name="startUTC">The begin, in UTC, of the periods.
        /// Can be MinDateTime.</param>
        /// <param name="endUTC">The end, in UTC, of the periods.
        /// Can be MaxDateTime.</param>
        public void SetPeriod(DateTime startUTC, DateTime endUTC)
        {
            // The same start and end leave the query as it is and send no request.
            if (startUTC == m_query.StartUTC && endUTC == m_query.EndUTC)
                return;

            m_query.SetPeriod(startUTC, endUTC);
            PerformQuery();
        }
        


        /// <summary>
        /// Removes from the Server all clips checked.
        /// </summary>
        public void DeleteCheckedClips()
        {
            // Without a recorder, or when it reports CanDeleteClips false, the call does nothing.
            if (Recorder == null || !Recorder.CanDeleteClips)
                return;

            // build an array of ClipIDs to delete
            System.Collections.ArrayList ids = new System.Collections.ArrayList();
            // Checked items are deleted, not the selected one. Items without an RCRecClip Tag are
            // skipped, and with nothing checked an empty array is still passed to
            // BeginDeleteClips.
            foreach (ListViewItem item in m_list.CheckedItems)
            {
                if (item.Tag is RCRecClip)
                    ids.Add((item.Tag as RCRecClip).ClipID);
            }

            // OnClipsDeleted completes the call; this method does not touch the list itself.
            Recorder.BeginDeleteClips((string[])ids.ToArray(typeof(string)), new AsyncCallback(OnClipsDeleted), null);
        }

        #endregion

        #region Clip event handling
        
        /// <summary>
        /// All three clip events go through here, with the clip wrapped in RCRecClipEventArgs.
        /// </summary>
        private void FireClipEvent(string name, RCRecClip clip)
        {
            // this does not block the GUI
            CallEventAsync(name, new RCRecClipEventArgs(clip));
        }

        /// <summary>
        /// Click and double-click find the clip under the cursor rather than using the selection,
        /// and fire nothing over empty space or a row without a clip.
        /// </summary>
        private void OnListDoubleClick(object sender, EventArgs e)
        {
            RCRecClip clip = ClipAtMouse;
            if (clip == null)
                return;

            FireClipEvent(ClipDoubleClickedEvent, clip);
        }

        private void OnListClick(object sender, EventArgs e)
        {
            RCRecClip clip = ClipAtMouse;
            if (clip == null)
                return;

            FireClipEvent(ClipClickedEvent, clip);
        }

        private RCRecClip ClipAtMouse
        {
            get 
            {
                // The cursor is converted with this control's PointToClient and then hit-tested
                // against m_list.
                Point p = PointToClient(Control.MousePosition);
                ListViewItem item = m_list.GetItemAt(p.X, p.Y);
                if (item == null)
                    return null;
                
                if (!(item.Tag is RCRecClip))
                    return null;

                return item.Tag as RCRecClip;
            }
        }

        private void OnListItemDragged(object sender, ItemDragEventArgs e)
        {
            // A drag starts only for the left button and an item tagged with a clip.
            if (e.Button != MouseButtons.Left)
                return;

            ListViewItem item = e.Item as ListViewItem;
            if (item == null)
                return;

            RCRecClip clip = item.Tag as RCRecClip;
            if (clip == null)
                return;

            // The clip is stored under its own type, so a drop target reads it back with
            // GetData(typeof(RCRecClip)).
            DataObject data = new DataObject();
            data.SetData(typeof(RCRecClip), clip);
            m_list.DoDragDrop(data, DragDropEffects.Move);
        }

        /// <summary>
        /// Raised from SelectedIndexChanged. When nothing is selected, SelectedClip is null and no
        /// event fires.
        /// </summary>
        private void OnSelectedClipChanged(object sender, EventArgs e)
        {
            RCRecClip clip = SelectedClip;
            if (clip == null)
                return;

            FireClipEvent(ClipSelectedEvent, clip);
        }


        /// <summary>
        /// Bound in OnLoggedIn to RecordingDeleted, RecordingStarted and RecordingStopped; any of
        /// them re-runs the whole query.
        /// </summary>
        private void OnRefreshRequired(object sender, RCRecEventArgs e)
        {
            PerformQuery();
        }

        #endregion

        #region Recording
        
        private void PerformQuery()
        {
            // The request receives a Clone of m_query rather than the field itself, which the
            // Include setters and SetPeriod change in place.
            RCRecClipQuery theQuery = m_query.Clone() as RCRecClipQuery;
            
            if (Recorder == null) 
                return;

            Recorder.BeginQueryClips(theQuery, new AsyncCallback(OnClipsQueried), null);
        }

        /// <summary>
        /// Completion callback for BeginQueryClips. Like the other callbacks it first reposts
        /// itself to the UI thread, where the ListView is updated.
        /// </summary>
        private void OnClipsQueried(IAsyncResult asyncResult)
        {
            // ensure this is called in the thread that created this control
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnClipsQueried), asyncResult);
                return;
            }

            try
            {
                RCRecClip[] result = Recorder.EndQueryClips(asyncResult);
                
                // update GUI
                m_list.SuspendLayout();

                try 
                {
                    // The old rows are cleared before the result is checked, so a null result
                    // leaves an empty list; the return still passes through the finally that
                    // resumes layout.
                    m_list.Items.Clear();

                    if (result == null)
                        return;

                    foreach (RCRecClip clip in result)
                    {
                        // These seven values must stay in the column order set in
                        // InitializeComponent: name, start date, start time, end date, end time,
                        // user data, location.
                        string[] cols = 
                        {
                            FormatDeviceName(clip.Device.Name),
                            FormatDate(clip.StartTimeUtc),
                            FormatTime(clip.StartTimeUtc),
                            FormatDate(clip.EndTimeUtc),
                            FormatTime(clip.EndTimeUtc),
                            FormatUserData(clip.UserData),
                            FormatDeviceLocation(clip.Device.Location)
                        };
                        ListViewItem item = new ListViewItem(cols);
                        // SelectedClip, ClipAtMouse, the drag handler and DeleteCheckedClips all
                        // read the clip back from this Tag.
                        item.Tag = clip;
                        
                        m_list.Items.Add(item);
                    }
                }
                finally 
                {
                    m_list.ResumeLayout();
                }

            }
            catch (Exception x)
            {
                // A failed query is only logged; HandleException is not called. If EndQueryClips
                // itself threw, the previous rows are still shown because Clear was not reached.
                LOG.ERROR(true, "Failed to query clips: {0}", x.Message);
            }
        }

        #endregion

        #region Formatters
        
        /// <summary>
        /// Device names and locations go through RCConstLookup.GetLocalized before display.
        /// </summary>
        protected string FormatDeviceName (string devName)
        {
            return RCConstLookup.GetLocalized(devName);
        }

        protected string FormatDeviceLocation (string devLocation)
        {
            return RCConstLookup.GetLocalized(devLocation);
        }

        protected string FormatUserData(string userData)
        {
            return userData;
        }

        /// <summary>
        /// MinDateTime marks a clip that has not started and MaxDateTime one that has not finished,
        /// and each gets a resource text instead of a date. Other values are formatted with
        /// ToShortDateString as given, without time-zone conversion.
        /// </summary>
        protected string FormatDate (DateTime dateUtc)
        {
            if (RCObject.IsMinDateTime(dateUtc))
                return Resources.RecListTimeNotStarted;
            
            if (RCObject.IsMaxDateTime(dateUtc))
                return Resources.RecListTimeNotFinished;
            
            return dateUtc.ToShortDateString ();
        }

        /// <summary>
        /// This uses the same sentinel handling as FormatDate, so a running clip shows the
        /// not-finished text in both its end date and end time columns.
        /// </summary>
        protected string FormatTime (DateTime timeUtc)
        {
            if (RCObject.IsMinDateTime(timeUtc))
                return Resources.RecListTimeNotStarted;
            
            if (RCObject.IsMaxDateTime(timeUtc))
                return Resources.RecListTimeNotFinished;

            return timeUtc.ToShortTimeString ();
        }

        #endregion

        #region Drag & drop
        
        /// <summary>
        /// Enter applies the same test as Over, so the cursor effect is set as soon as a drag
        /// enters.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
        }

        /// <summary>
        /// A device drag is refused when there is no recorder or CanCreateJob is false; an accepted
        /// drag gets whatever effects the source allows.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // we accept drag and drop if it contains a RCDevice object
            if (Recorder != null && Recorder.CanCreateJob && e.Data.GetDataPresent(typeof(RCDevice)))
                e.Effect = e.AllowedEffect;
            else
                e.Effect = DragDropEffects.None;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // The conditions from OnDragOver are checked again before any job is created.
            if (Recorder == null || !Recorder.CanCreateJob || !e.Data.GetDataPresent(typeof(RCDevice)))
                return;

            RCDevice device = e.Data.GetData(typeof(RCDevice)) as RCDevice;
            if (device == null)
                return;

            // A dropped device starts a new recording job for its DeviceID, and OnJobCreated
            // completes the call.
            RCRecJob job = new RCRecJob(device.DeviceID, null);
            Recorder.BeginCreateJob(job, new AsyncCallback(OnJobCreated), null);
        }

        /// <summary>
        /// Completion callback for BeginCreateJob, reposted to the UI thread like the others. A
        /// failure is logged and passed to HandleException.
        /// </summary>
        private void OnJobCreated(IAsyncResult asyncResult)
        {
            // ensure this is called in the thread that created this control
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnJobCreated), asyncResult);
                return;
            }

            try
            {
                Recorder.EndCreateJob(asyncResult);
            }
            catch (Exception x)
            {
                LOG.ERROR(true, "Failed to start recording: {0}", x.Message);
                base.HandleException(x);
            }

            // the result of this operation will trigger OnNewRecordings event which
            // will result in a refresh (in theory)
        }
        #endregion

        #region Overrides
        
        /// <summary>
        /// This declares IRCRecorder as a needed service, which the Recorder property later fetches
        /// with GetServiceClient.
        /// </summary>
        protected override void ListRequiredServices (RCBaseControl.TypeList list)
        {
            list.Add(typeof(IRCRecorder));
            base.ListRequiredServices (list);
        }

        protected override void OnLoggedIn(System.EventArgs e)
        {
            // With no recorder, nothing is bound and base.OnLoggedIn is not called either.
            if (Recorder == null)
                return;

            // bind to the Server's events
            Recorder.RecordingDeleted        += new RCRecEventHandler(OnRefreshRequired);
            Recorder.RecordingStarted        += new RCRecEventHandler(OnRefreshRequired);
            Recorder.RecordingStopped        += new RCRecEventHandler(OnRefreshRequired);

            // Initial load of the list once the recorder events are bound.
            PerformQuery();
            base.OnLoggedIn (e);
        }
        #endregion

        #region Properties
        
        [Browsable(false)]
        public RCRecorderClient Recorder
        {
            get 
            { 
                // The service is looked up on every access and is null when it is missing or is
                // not an RCRecorderClient.
                return GetServiceClient(typeof(IRCRecorder)) as RCRecorderClient; 
            }
        }
        #endregion

        #region Designer
        
        private System.ComponentModel.IContainer components;

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
                components.Dispose();

            base.Dispose( disposing );
        }

        private System.Windows.Forms.ColumnHeader m_nameCol;
        private System.Windows.Forms.ColumnHeader m_userCol;
        private System.Windows.Forms.ColumnHeader m_locationCol;
        private System.Windows.Forms.ListView m_list;
        private System.Windows.Forms.ColumnHeader m_startDateCol;
        private System.Windows.Forms.ColumnHeader m_endDateCol;
        private System.Windows.Forms.ColumnHeader m_startTimeCol;
        private System.Windows.Forms.ColumnHeader m_endTimeCol;
        
        
		/// <summary>
		/// The designer builds a checkbox list in Details view with full-row, single selection.
		/// Both the list and this control accept drops and route them to the same drag handlers.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCClipQueryView));
            this.m_list = new System.Windows.Forms.ListView();
            this.m_nameCol = new System.Windows.Forms.ColumnHeader();
            this.m_startDateCol = new System.Windows.Forms.ColumnHeader();
            this.m_startTimeCol = new System.Windows.Forms.ColumnHeader();
            this.m_endDateCol = new System.Windows.Forms.ColumnHeader();
            this.m_endTimeCol = new System.Windows.Forms.ColumnHeader();
            this.m_userCol = new System.Windows.Forms.ColumnHeader();
            this.m_locationCol = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // m_list
            // 
            this.m_list.AllowDrop = true;
            this.m_list.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_list.CheckBoxes = true;
            this.m_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_nameCol,
            this.m_startDateCol,
            this.m_startTimeCol,
            this.m_endDateCol,
            this.m_endTimeCol,
            this.m_userCol,
            this.m_locationCol});
            resources.ApplyResources(this.m_list, "m_list");
            this.m_list.FullRowSelect = true;
            this.m_list.GridLines = true;
            this.m_list.MultiSelect = false;
            this.m_list.Name = "m_list";
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = System.Windows.Forms.View.Details;
            this.m_list.SelectedIndexChanged += new System.EventHandler(this.OnSelectedClipChanged);
            this.m_list.DoubleClick += new System.EventHandler(this.OnListDoubleClick);
            this.m_list.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.m_list.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.m_list.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnListItemDragged);
            this.m_list.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this.m_list.Click += new System.EventHandler(this.OnListClick);
            // 
            // m_nameCol
            // 
            resources.ApplyResources(this.m_nameCol, "m_nameCol");
            // 
            // m_startDateCol
            // 
            resources.ApplyResources(this.m_startDateCol, "m_startDateCol");
            // 
            // m_startTimeCol
            // 
            resources.ApplyResources(this.m_startTimeCol, "m_startTimeCol");
            // 
            // m_endDateCol
            // 
            resources.ApplyResources(this.m_endDateCol, "m_endDateCol");
            // 
            // m_endTimeCol
            // 
            resources.ApplyResources(this.m_endTimeCol, "m_endTimeCol");
            // 
            // m_userCol
            // 
            resources.ApplyResources(this.m_userCol, "m_userCol");
            // 
            // m_locationCol
            // 
            resources.ApplyResources(this.m_locationCol, "m_locationCol");
            // 
            // RCClipQueryView
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.m_list);
            this.Name = "RCClipQueryView";
            resources.ApplyResources(this, "$this");
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.ResumeLayout(false);

		}
		#endregion

        #region Overridables
		
        /// <summary>
        /// Controls if the component accepts drag and drop, 
        /// and the allowed effects.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(true)]
        [Browsable(true)]
        public override bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                // The list gets its own drag events, so its AllowDrop is kept in step with this
                // control's.
                base.AllowDrop = value;
                m_list.AllowDrop = value;
            }
        }

        #endregion

        #region Data Model
        
        /// <summary>
        /// Holds the current filters. The Include flags and period are changed in place, the
        /// DeviceIDs setter replaces the whole object, and PerformQuery sends a Clone of it.
        /// </summary>
        RCRecClipQuery m_query = new RCRecClipQuery();

        #endregion
    }
}
