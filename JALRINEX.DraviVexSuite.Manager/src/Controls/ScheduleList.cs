/*
 * Shows device recording schedules as rows in a details ListView and reports row selection. At
 * runtime OnLoad hands Program.Client to the base control through SetClient. Each time the base
 * control signals that its schedule list changed, OnScheduleListUpdated rebuilds every row and
 * stores the RCDevScheduleInfo in the row's Tag. SelectedSchedule uses that Tag to map rows back
 * to schedules, and selection changes are raised as ScheduleSelected through a named handler key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

using JALRINEX.DraviVexSuite.Manager.Properties;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    public class ScheduleList : RCDevScheduleControl
    {
        #region Designer Component

        private System.Windows.Forms.ListView m_listView;
        private System.Windows.Forms.ColumnHeader Partition;
        private System.Windows.Forms.ColumnHeader Recorder;
        private System.Windows.Forms.ColumnHeader RecMode;
        private System.Windows.Forms.ColumnHeader LoopTime;
        private System.Windows.Forms.ColumnHeader SchedEnabled;
        private System.ComponentModel.IContainer components;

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
            this.m_listView = new System.Windows.Forms.ListView();
            this.Partition = new System.Windows.Forms.ColumnHeader();
            this.Recorder = new System.Windows.Forms.ColumnHeader();
            this.RecMode = new System.Windows.Forms.ColumnHeader();
            this.LoopTime = new System.Windows.Forms.ColumnHeader();
            this.SchedEnabled = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // m_listView
            // 
            this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Partition,
            this.Recorder,
            this.RecMode,
            this.LoopTime,
            this.SchedEnabled});
            this.m_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listView.FullRowSelect = true;
            this.m_listView.HideSelection = false;
            this.m_listView.Location = new System.Drawing.Point(0, 0);
            this.m_listView.MultiSelect = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(410, 150);
            this.m_listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.m_listView.TabIndex = 0;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.View = System.Windows.Forms.View.Details;
            this.m_listView.SelectedIndexChanged += new System.EventHandler(this.OnScheduleSelected);
            // 
            // Partition
            // 
            this.Partition.Text = "Partition";
            // 
            // Recorder
            // 
            this.Recorder.Text = "Recorder";
            // 
            // RecMode
            // 
            this.RecMode.Text = "Recording Mode";
            this.RecMode.Width = 107;
            // 
            // LoopTime
            // 
            this.LoopTime.Text = "Loop Time";
            this.LoopTime.Width = 80;
            // 
            // SchedEnabled
            // 
            this.SchedEnabled.Text = "Enabled";
            this.SchedEnabled.Width = 80;
            // 
            // ScheduleList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_listView);
            this.Name = "ScheduleList";
            this.Size = new System.Drawing.Size(410, 150);
            this.ResumeLayout(false);

        }

        #endregion

        #region Class Implementation

        public ScheduleList()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            // SetClient runs only when IsInRuntime is true, so a designer-hosted instance never
            // reaches Program.Client.
            if (IsInRuntime)
            {
                SetClient(Program.Client);
            }
            base.OnLoad(e);
        }

        protected override void OnScheduleListUpdated(EventArgs e)
        {
            // Clearing and refilling between BeginUpdate and EndUpdate avoids a repaint per row;
            // rows are cleared even when the new list is empty, so stale schedules never remain.
            m_listView.BeginUpdate();
            m_listView.Items.Clear();

            if (ScheduleList.Length > 0)//schedule exists
            {
                ListViewItem listItem;

                foreach (RCDevScheduleInfo scheduleInfo in ScheduleList)
                {
                    // Cell order must match the column headers: Partition, Recorder, Recording
                    // Mode, Loop Time, Enabled. A null EventDeviceID shows as continuous,
                    // otherwise as alarm, and a start time that IsMaxDateTime accepts shows as not
                    // enabled.
                    listItem = new ListViewItem(new string[]
                    {
                        scheduleInfo.Schedule.Group.Name,
                        RecorderName(scheduleInfo.RecorderID),
                        ((scheduleInfo.Schedule.EventDeviceID == null) ? Resources.ScheduleListContinuous : Resources.ScheduleListAlarm),
                        scheduleInfo.Schedule.LoopDuration.ToString(),
                        (RCObject.IsMaxDateTime(scheduleInfo.Schedule.Schedule.StartUtc) ? Resources.No : Resources.Yes)
                    });

                    // SelectedSchedule relies on this Tag in both its getter and setter.
                    listItem.Tag = scheduleInfo;
                    m_listView.Items.Add(listItem);
                }
            }

            m_listView.EndUpdate();

            base.OnScheduleListUpdated(e);
        }

        public RCDevScheduleInfo SelectedSchedule
        {
            get 
            {
                // MultiSelect is false, so the first selected item is the only one; with nothing
                // selected the result is null.
                if (m_listView.SelectedItems.Count > 0)
                    return (m_listView.SelectedItems[0].Tag as RCDevScheduleInfo);
                else
                    return null;
            }
            set
            {
                if (value == null)
                {
                    #region not select

                    foreach (ListViewItem listItem in m_listView.Items)
                    {
                        listItem.Selected = false;
                    }

                    #endregion
                }
                else
                {
                    #region select

                    foreach (ListViewItem listItem in m_listView.Items)
                    {
                        // If no row's Tag matches, the current selection is left unchanged.
                        if (listItem.Tag as RCDevScheduleInfo == value)
                        {
                            listItem.Selected = true;
                            break;
                        }
                    }

                    #endregion
                }
            }
        }

        private void OnScheduleSelected(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when a row is deselected, so handlers may read a
            // null SelectedSchedule.
            CallEventAsync(ScheduleSelectedEvent, e);
        }

        [Category("Schedules")]
        [Browsable(true)]
        public event EventHandler ScheduleSelected
        {
            add { AddHandler(ScheduleSelectedEvent, value); }
            remove { RemoveHandler(ScheduleSelectedEvent, value); }
        }

        /// <summary>
        /// The same key links the add and remove accessors with CallEventAsync, so all three must
        /// use it.
        /// </summary>
        const string ScheduleSelectedEvent = "ScheduleSelected";

        public void ClearSchedList() 
        {
            // Only the visible rows are removed; the base control's schedule data is untouched
            // until the next update rebuilds it.
            m_listView.Items.Clear();
        }

        public string RecorderName(string strID) 
        {
            // A thrown lookup and a null device both fall through to the unknown-recorder text.
            try
            {
                RCDevice device = Program.DeviceClient.GetDeviceInfo(strID);
                if (device != null) 
                { 
                    return device.Name; 
                }
            }
            catch { }
            return Resources.RecordConfigUnknownRecorderName;
            
        }
    }

    #endregion
}
