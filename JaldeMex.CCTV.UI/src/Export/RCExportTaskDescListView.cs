using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI.Export
{
    public partial class RCExportTaskDescListView : UserControl
    {
        #region Private class 

        /// <summary>
        /// Export task description to show in export task description list
        /// </summary>
        private class ExportTaskDesc : IComparable<ExportTaskDesc>, IEquatable<ExportTaskDesc>
        {
            #region Public static members

            /// <summary>
            /// Compares two export tasks in the order of Recording ID, Start Time and End Time.
            /// </summary>
            /// <param name="taskA"></param>
            /// <param name="taskB"></param>
            /// <returns></returns>
            public static int CompareTasks(ExportTaskDesc taskA, ExportTaskDesc taskB)
            {
                // All three keys equal gives 0, which keeps CompareTo consistent with Equals and
                // GetHashCode.
                if (taskA.RecordingID == taskB.RecordingID && taskA.StartTime == taskB.StartTime && taskA.EndTime == taskB.EndTime)
                {
                    return 0;
                }
                if (taskA.RecordingID == taskB.RecordingID)
                {
                    // Within one recording, order is by start and then by end. For example, (A,
                    // 10:00, 11:00) sorts before (A, 10:00, 12:00).
                    if (taskA.StartTime != taskB.StartTime)
                    {
                        return (taskA.StartTime.CompareTo(taskB.StartTime));
                    }
                    else
                    {
                        return (taskA.EndTime.CompareTo(taskB.EndTime));
                    }
                }
                else
                {
                    // Tasks of different recordings are ordered chronologically first. The ID only
                    // breaks ties when start and end are both equal, using culture-sensitive
                    // string comparison. Example: (B, 09:00) sorts before (A, 10:00).
                    if (taskA.StartTime != taskB.StartTime)
                    {
                        return (taskA.StartTime.CompareTo(taskB.StartTime));
                    }

                    if (taskA.EndTime != taskB.EndTime)
                    {
                        return (taskA.EndTime.CompareTo(taskB.EndTime));
                    }

                    return (taskA.RecordingID.CompareTo(taskB.RecordingID));
                }
            }

            /// <summary>
            /// Generates unique hash code from export task by generating MD5 hash of string: Recording ID;Start Time;End Time
            /// </summary>
            /// <param name="task">Export task to calculate hash from</param>
            /// <returns>Hash code of the given export task</returns>
            public static int GetHashCode(ExportTaskDesc task)
            {
                if (task != null)
                {
                    System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                    // Equal tasks give equal strings, so the hash agrees with Equals. An example
                    // string is "Cam1;<start>;<end>". DateTime.ToString follows the current
                    // culture, so the value is only stable within one process and culture. It must
                    // not be persisted or compared across machines.
                    string taskStr = task.RecordingID + ";" + task.StartTime.ToUniversalTime().ToString() + ";" + task.EndTime.ToUniversalTime().ToString();

                    byte[] encTaskStr = System.Text.Encoding.ASCII.GetBytes(taskStr);
                    byte[] hashStr = md5.ComputeHash(encTaskStr);

                    // Takes the first four digest bytes in the machine's byte order. Distinct
                    // tasks can still collide, which is acceptable for a hash code.
                    return BitConverter.ToInt32(hashStr, 0);
                }
                else
                {
                    throw new ArgumentNullException("item", "Null export Item");
                }
            }

            #endregion

            #region Public constructors

            /// <summary>
            /// Creates a new Export Task from an export request.
            /// </summary>
            /// <param name="exportRequest">Export request to create the task from</param>
            public ExportTaskDesc(RCDevRecExportRequest exportRequest)
            {
                // The request's times are copied as they are, and the properties report them as
                // UTC.
                m_startTime = exportRequest.StartUtc;
                m_endTime = exportRequest.EndUtc;
                m_recordingID = exportRequest.RecID;
                m_device = exportRequest.Device;
                m_exportReq = exportRequest;
            }

            /// <summary>
            /// Creates a new Export Task for a Recording.
            /// </summary>
            /// <param name="startTime">Start time of the task</param>
            /// <param name="endTime">End time of the task</param>
            /// <param name="recordingID">Recording ID</param>
            /// <param name="device">Device to which recording belongs to</param>
            public ExportTaskDesc(DateTime startTime, DateTime endTime, string recordingID, RCDevice device)
            {
                m_startTime = startTime;
                m_endTime = endTime;
                m_recordingID = recordingID;
                m_device = device;
                // No originating request exists, so ExportRequest stays null and GetExportRequests
                // returns null for this entry.
                m_exportReq = null;
            }

            #endregion

            #region Public properties

            /// <summary>
            /// Start time of the export task in UTC
            /// </summary>
            public DateTime StartTime
            {
                get
                {
                    return (m_startTime);
                }
            }

            /// <summary>
            /// End time of the export task in UTC
            /// </summary>
            public DateTime EndTime
            {
                get
                {
                    return (m_endTime);
                }
            }

            /// <summary>
            /// Recording ID for the task
            /// </summary>
            public string RecordingID
            {
                get
                {
                    return (m_recordingID);
                }
            }

            /// <summary>
            /// Device name whose recordings should be exported. 
            /// It will be null if underlying device of the task is null.
            /// </summary>
            public string DeviceName
            {
                get
                {
                    // The name, full name and location getters return null when there is no
                    // device. A null name or location gives an empty cell.
                    if (m_device != null)
                    {
                        return (m_device.Name);
                    }
                    return (null);
                }
            }

            /// <summary>
            /// Full name of the device whose recordings should be exported. 
            /// It will be null if underlying device of the task is null.
            /// </summary>
            public string DeviceFullName
            {
                get
                {
                    if (m_device != null)
                    {
                        return (m_device.FullName);
                    }
                    return (null);
                }
            }
            
            /// <summary>
            /// Location of the device whose recordings should be exported.
            /// It will be null of the underlying device of the task is null.
            /// </summary>
            public string DeviceLocation
            {
                get
                {
                    if (m_device != null)
                    {
                        return (m_device.Location);
                    }
                    return (null);
                }
            }

            /// <summary>
            /// Original export request that created this export task.
            /// </summary>
            public RCDevRecExportRequest ExportRequest
            {
                get
                {
                    return (m_exportReq);
                }
            }
            #endregion

            #region Public methods

            /// <summary>
            /// Compares this task to other.
            /// </summary>
            /// <param name="other">task to compare</param>
            /// <returns>0 - is tasks are same, -1 - this task is less than other, 1 - this task is 
            /// more than other</returns>
            public int CompareTo(ExportTaskDesc other)
            {
                return (CompareTasks(this, other));
            }

            /// <summary>
            /// Checks whether this task is same as other.
            /// </summary>
            /// <param name="other">Other export task to compare against this task.</param>
            /// <returns>True if this task is same as other.</returns>
            public bool Equals(ExportTaskDesc other)
            {
                // List<T>.Contains and Remove call this through IEquatable, so a new
                // ExportTaskDesc built from an equivalent request finds the stored entry. Equality
                // is by RecordingID, StartTime and EndTime only. Device and request are ignored,
                // so two requests that differ only in device count as duplicates.
                if (CompareTasks(this, other) == 0)
                {
                    return (true);
                }
                return (false);
            }

            /// <summary>
            /// Gets hash code for this export task
            /// </summary>
            /// <returns>hash code for this export task</returns>
            public override int GetHashCode()
            {
                return (GetHashCode(this));
            }

            #endregion

            #region Private members

            /// <summary>
            /// Start time of the export task in UTC
            /// </summary>
            private DateTime m_startTime;

            /// <summary>
            /// End time of the export task in UTC
            /// </summary>
            private DateTime m_endTime;

            /// <summary>
            /// Recording ID for the task
            /// </summary>
            private string m_recordingID;

            /// <summary>
            /// Device to which the recording belongs
            /// </summary>
            private RCDevice m_device;

            /// <summary>
            /// Original export request that created this export task
            /// </summary>
            private RCDevRecExportRequest m_exportReq;

            #endregion
        }

        #endregion Private class

        #region Private Methods

        /// <summary>
        /// Creates new list view item from export task description to display.
        /// </summary>
        /// <param name="taskDesc">Export task description</param>
        /// <returns>ListViewItem for taskDesc that can be added to the export task list view.</returns>
        private static ListViewItem CreateListViewItem(ExportTaskDesc taskDesc)
        {
            // Create LV item with camera name
            ListViewItem lvi = new ListViewItem(taskDesc.DeviceName);
            
            // Include camera location
            ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = "location";
            lvsi.Text = taskDesc.DeviceLocation;
            lvi.SubItems.Add(lvsi);

            // Include start time
            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = "start";
            // The raw DateTime is kept in the tag because the time columns sort on SubItemTag.
            // Sorting the displayed text would order local-culture strings and the special
            // start/end text lexically rather than chronologically.
            lvsi.Tag = taskDesc.StartTime;
            // FormatDateTime expects UTC and converts to local time itself. ToUniversalTime leaves
            // a value with Utc kind unchanged.
            lvsi.Text = FormatDateTime(taskDesc.StartTime.ToUniversalTime());
            lvi.SubItems.Add(lvsi);

            // Include end time
            lvsi = new ListViewItem.ListViewSubItem();
            lvsi.Name = "end";
            lvsi.Tag = taskDesc.EndTime;
            lvsi.Text = FormatDateTime(taskDesc.EndTime.ToUniversalTime());
            lvi.SubItems.Add(lvsi);
            
            // keep track of export task desc with this list view item
            lvi.Tag = taskDesc;
            
            return (lvi);
        }

        /// <summary>
        /// Formats universal DateTime to NVR's local time string. Incase of DateTime.MinValue
        /// and DateTime.MaxValue a special text is returned. DateTime.MinValue may indicate that
        /// recording is to be exported from start of recording and hence it would not be possible
        /// to calculate start time of the recording. Similarly, DateTime.MaxValue may indicate that
        /// recording may be in-progress and export should continue until user cancels the export
        /// hence it would not be possible to calculate start time of the recording.
        /// </summary>
        /// <param name="dateUtc">Date time to be formatted to local time.</param>
        /// <returns></returns>
        private static string FormatDateTime(DateTime dateUtc)
        {
            // RCObject decides what counts as an open start or open end. Such values show resource
            // text instead of a time.
            if (RCObject.IsMinDateTime(dateUtc))
            {
                return (UI.Properties.Resources.RecListTimeNotStarted);
            }
            else if (RCObject.IsMaxDateTime(dateUtc))
            {
                return (UI.Properties.Resources.RecListTimeNotFinished);
            }
            else
            {
                // Converts using the local time zone of the machine running this control, and
                // formats with the current culture.
                return (dateUtc.ToLocalTime().ToString());
            }            
        }

        /// <summary>
        /// Sets listener to sort the export task list on column click and 
        /// sorts the column by column index 0.
        /// </summary>
        private void InitializeListSorting()
        {
            // Needs the controls created by InitializeComponent, so it must run after it. Once the
            // sorter is assigned, the list starts sorted by camera name as text.
            m_lvExportList.ListViewItemSorter = m_sorter;
            m_sorter.SortColumn = m_chCameraName.Index;
            m_sorter.SortOn = RCListViewSorter.SortOnItem.Text;

            m_lvExportList.Sort();
        }

        /// <summary>
        /// Adds an export task to the export task list items.
        /// </summary>
        /// <param name="exportTask">Export task to be added</param>
        private void AddExportTask(ExportTaskDesc exportTask)
        {
            if (exportTask != null)
            {
                // Duplicates are found by RecordingID, start and end, and throw rather than being
                // ignored.
                if (m_exportTaskItems.Contains(exportTask))
                {
                    throw (new System.Exception("Duplicate Export Task"));
                }
                else
                {
                    m_exportTaskItems.Add(exportTask);
                    // refresh list view
                    UpdateExportListView();
                }
            }
            else
            {
                throw (new ArgumentNullException("exportTask", "Null export task"));
            }
        }

        /// <summary>
        /// Remove an export task from the export task list items.
        /// </summary>
        /// <param name="exportTask">Export task to be removed</param>
        private void RemoveExportTask(ExportTaskDesc exportTask)
        {
            if (exportTask != null)
            {
                // First check whether this task is in the export task list
                if (m_exportTaskItems.Contains(exportTask))
                {
                    m_exportTaskItems.Remove(exportTask);
                    // refresh list view
                    UpdateExportListView();
                }
                else
                {
                    throw (new System.Exception("Export Task not in Export Task list"));
                }
            }
            else
            {
                throw (new ArgumentNullException("exportTask", "Null export task"));
            }
        }

        /// <summary>
        /// Removes export tasks from export task list and refreshes it 
        /// once all of them are removed. For tasks that are not in export
        /// task list a warning would be logged and the task ignored.
        /// </summary>
        /// <param name="exportTasks">List of export tasks to remove</param>
        private void RemoveExportTasks(ExportTaskDesc[] exportTasks)
        {
            // Null or empty input throws rather than silently doing nothing.
            if (exportTasks != null && exportTasks.Length > 0)
            {
                // Missing tasks only log a warning, and the rest are still removed. This includes
                // null entries, because the list never holds null.
                foreach (ExportTaskDesc task in exportTasks)
                {
                    // First check whether this task is in the export task list
                    if (m_exportTaskItems.Contains(task))
                    {
                        m_exportTaskItems.Remove(task);
                    }
                    else
                    {
                        LOG.WARN(true, "Attempt to remove an export task that is not in export task list.");
                    }
                }
                // refresh list view
                UpdateExportListView();
            }
            else
            {
                throw (new System.Exception("Null or empt list of export tasks"));
            }
        }
        #endregion Private Methods

        #region Private Members

        /// <summary>
        /// Items to display in export task list view. Used by UpdateExportListView to
        /// create list view from this items.
        /// </summary>
        private List<ExportTaskDesc> m_exportTaskItems = new List<ExportTaskDesc>();

        /// <summary>
        /// Sorter for export task list
        /// </summary>
        RCListViewSorter m_sorter = new RCListViewSorter();

        #endregion Private Members

        #region Public Constructors

        public RCExportTaskDescListView()
        {
            InitializeComponent();
            // The order matters because InitializeListSorting uses m_lvExportList and
            // m_chCameraName.
            InitializeListSorting();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Adds new export tasks to export task list and refreshes the list view
        /// after each one is added.
        /// </summary>
        /// <param name="exportRequests">List of export requests</param>
        public void AddExportRequests(RCDevRecExportRequest[] exportRequests)
        {
            if (exportRequests != null && exportRequests.Length > 0)
            {
                foreach (RCDevRecExportRequest exportRequest in exportRequests)
                {
                    m_exportTaskItems.Add(new ExportTaskDesc(exportRequest));
                
                    // refresh list view
                    UpdateExportListView();
                }
            }
            else
            {
                throw (new System.Exception("Null or empty list of export requests"));
            }
        }

        /// <summary>
        /// Adds new export task to export task list and refreshes the export task list view.
        /// An exception is thrown if the export task is already in the list.
        /// </summary>
        /// <param name="exportRequest">Export task to add</param>
        public void AddExportRequest(RCDevRecExportRequest exportRequest)
        {
            // A null request throws ArgumentException here, while a duplicate throws from
            // AddExportTask.
            if (exportRequest != null)
            {
                AddExportTask(new ExportTaskDesc(exportRequest));
            }
            else
            {
                throw (new ArgumentException("Null Export Request", "exportRequest"));
            }
        }

        /// <summary>
        /// Removes export tasks from export task list and refreshes it 
        /// once all of them are removed. For tasks that are not in export
        /// task list a warning would be logged and the task ignored.
        /// </summary>
        /// <param name="exportRequests">List of export tasks to remove</param>
        public void RemoveExportRequests(RCDevRecExportRequest[] exportRequests)
        {
            if (exportRequests != null && exportRequests.Length > 0)
            {
                foreach (RCDevRecExportRequest exportRequest in exportRequests)
                {
                    // This fresh instance matches the stored one through Equals, so the original
                    // object is not needed.
                    ExportTaskDesc task = new ExportTaskDesc(exportRequest);
                    // First check whether this task is in the export task list
                    if (m_exportTaskItems.Contains(task))
                    {
                        m_exportTaskItems.Remove(new ExportTaskDesc(exportRequest));
                    }
                    else
                    {
                        LOG.WARN(true, "Attempt to remove an export task that is not in export task list.");
                    }
                }
                // refresh list view
                UpdateExportListView();
            }
            else
            {
                throw (new System.Exception("Null or empty list of export requests"));
            }
        }

        /// <summary>
        /// Removes specified export request from export request list
        /// </summary>
        /// <param name="exportRequest">Export request to remove</param>
        public void RemoveExportRequest(RCDevRecExportRequest exportRequest)
        {
            // A missing request throws from RemoveExportTask instead of only being logged.
            if (exportRequest != null)
            {
                RemoveExportTask(new ExportTaskDesc(exportRequest));
            }
            else
            {
                throw (new ArgumentNullException("exportRequest"));
            }
        }

        /// <summary>
        /// Returns export requests for all export tasks in export task list
        /// </summary>
        /// <returns>List of export requests for all export tasks in export task list</returns>
        public RCDevRecExportRequest[] GetExportRequests()
        {
            // The order follows insertion into m_exportTaskItems, not the row order currently
            // shown.
            RCDevRecExportRequest[] exportReqs = new RCDevRecExportRequest[m_exportTaskItems.Count];
            for (int i = 0; i < m_exportTaskItems.Count; i++)
            {
                // A task made with the time/ID constructor carries no request, so its slot is
                // null.
                exportReqs[i] = m_exportTaskItems[i].ExportRequest;
            }
            return (exportReqs);
        }

        /// <summary>
        /// Removes all export tasks and refreshes the export requests list view
        /// </summary>
        public void ClearExportRequests()
        {
            // The view is rebuilt so that no row keeps a tag pointing to a cleared task.
            m_exportTaskItems.Clear();
            UpdateExportListView();
        }

        /// <summary>
        /// Updates export list view with current export task items.
        /// </summary>
        public void UpdateExportListView()
        { 
            // BeginUpdate/EndUpdate suspend redrawing while every row is recreated from
            // m_exportTaskItems. Because the rows are new, any previous selection is lost.
            m_lvExportList.BeginUpdate(); 
            m_lvExportList.Items.Clear();
            
            foreach (ExportTaskDesc taskDesc in m_exportTaskItems)
            { 
                m_lvExportList.Items.Add(CreateListViewItem(taskDesc)); 
            } 
            m_lvExportList.EndUpdate(); 
        }

        #endregion Public Methods

        #region Event Handlers

        /// <summary>
        /// Event handler called before showing context menu of export task list view 
        /// to manage the visibility of its items.
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Event data</param>
        private void OnExportTaskContextOpening(object sender, CancelEventArgs e)
        {
            // The whole menu is disabled when nothing is selected, so Remove never runs with an
            // empty selection. RemoveExportTasks throws on an empty array.
            if (m_lvExportList.SelectedItems.Count > 0)
            {
                m_cmExportList.Enabled = true;
            }
            else
            {
                m_cmExportList.Enabled = false;
            }
        }

        /// <summary>
        /// Event handler when removes an export task from task list.
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Event data</param>
        private void OnRemoveExportTask(object sender, EventArgs e)
        {
            // A click handler has no caller to report to, so any failure is logged and the list
            // stays as it was before the failed call.
            try
            {
                List<ExportTaskDesc> tasksToRemove = new List<ExportTaskDesc>();
                foreach (ListViewItem item in m_lvExportList.SelectedItems)
                {
                    // Every row's tag is set to its ExportTaskDesc in CreateListViewItem.
                    tasksToRemove.Add(item.Tag as ExportTaskDesc);
                }
                RemoveExportTasks(tasksToRemove.ToArray());
            }
            catch (Exception expn)
            {
                LOG.WARN(true, "Expection while removing Export tasks:{0}", expn.Message);
            }
        }

        /// <summary>
        /// Event handler to sort the export task list
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Event data</param>
        private void OnListColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the current column reverses the order. Clicking a new column always starts
            // ascending.
            if (e.Column == m_sorter.SortColumn)
            {
                m_sorter.ToggleSortOrder();
            }
            else
            {
                m_sorter.SortColumn = e.Column;
                m_sorter.Order = SortOrder.Ascending;
            }

            // Time columns sort on the DateTime tags and the other columns on text. These indices
            // depend on the designer's column order: name, location, start, end.
            if (e.Column == m_chStartTime.Index || e.Column == m_chEndTime.Index)
            {
                m_sorter.SortOn = RCListViewSorter.SortOnItem.SubItemTag;
            }
            else
            {
                m_sorter.SortOn = RCListViewSorter.SortOnItem.Text;
            }
            m_lvExportList.Sort();
        }

        #endregion Event Handlers
    }
}
