/*
 * Shows alarms in a details ListView with one row per alarm ID, and groups them into
 * Unacknowledged, Acknowledged and Handled sections when visual styles are on. OnAlarmRaised
 * creates or updates the row through m_alarmItems, sets its icon and group, and then lets
 * AdjustGroups keep a grey placeholder row in every empty group. Users move an alarm forward
 * through the context menu or by dragging one row one step on (Unacknowledged to Acknowledged,
 * Acknowledged to Handled), and both paths call AckAlarm or CloseAlarm. Column clicks re-sort
 * through m_sorter, and selecting exactly one alarm raises AlarmSelected asynchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using JaldeMex.CCTV.UI.Properties;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Summary description for RCAlarmListView.
	/// </summary>
	public class RCAlarmListView : JaldeMex.CCTV.UI.RCAlarmControl
	{
		// For event handling
		const string NoAlarmsKey = "NoAlarmsKey";
		/// <summary>
		/// Key under which AlarmSelected handlers are stored and later raised by CallEventAsync;
		/// NoAlarmsKey is the Name given to placeholder rows so Items.Find can locate them.
		/// </summary>
		const string AlarmSelectedEvent = "AlarmSelectedEvent";

		#region Event Handling
		[Category("PelviVel"), Browsable(true)]
		public event RCAlarmEventHandler AlarmSelected
		{
			add {AddHandler(AlarmSelectedEvent, value);}
			remove {RemoveHandler(AlarmSelectedEvent, value);}
		}
		#endregion

		#region ImageList property

		[Category("Icons"),Browsable(true), Editor("System.Windows.Forms.Design.ImageListEditor", typeof(System.Drawing.Design.UITypeEditor)), TypeConverter("System.Windows.Forms.Design.ImageListEditor")]
		public ImageList ImageList
		{
			get { return m_listView.SmallImageList;	}
			set
			{
				// The same list serves as both small and state images, and m_haveImages lets
				// FormatStatus blank the status text once icons show the state.
				m_listView.SmallImageList = value;
				m_listView.StateImageList = value;
				m_haveImages = (value != null);
			}
		}
		
		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView m_listView;
		private System.Windows.Forms.ColumnHeader m_colStatus;
		private System.Windows.Forms.ColumnHeader m_colType;
		private System.Windows.Forms.ColumnHeader m_colTime;
		private System.Windows.Forms.ColumnHeader m_colAcked;
		private System.Windows.Forms.ColumnHeader m_colClosed;
		private System.Windows.Forms.ContextMenuStrip m_contextMenu;
		private System.Windows.Forms.ToolStripMenuItem m_menuAck;
		private System.Windows.Forms.ToolStripMenuItem m_menuClose;
		private System.Windows.Forms.ColumnHeader m_colInstances;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCAlarmListView));
			this.m_listView = new System.Windows.Forms.ListView();
			this.m_colStatus = new System.Windows.Forms.ColumnHeader();
			this.m_colType = new System.Windows.Forms.ColumnHeader();
			this.m_colTime = new System.Windows.Forms.ColumnHeader();
			this.m_colAcked = new System.Windows.Forms.ColumnHeader();
			this.m_colClosed = new System.Windows.Forms.ColumnHeader();
			this.m_colInstances = new System.Windows.Forms.ColumnHeader();
			this.m_contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_menuAck = new System.Windows.Forms.ToolStripMenuItem();
			this.m_menuClose = new System.Windows.Forms.ToolStripMenuItem();
			this.m_contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_listView
			// 
			this.m_listView.AllowColumnReorder = true;
			this.m_listView.AllowDrop = true;
			this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colStatus,
            this.m_colType,
            this.m_colTime,
            this.m_colAcked,
            this.m_colClosed,
            this.m_colInstances});
			this.m_listView.ContextMenuStrip = this.m_contextMenu;
			resources.ApplyResources(this.m_listView, "m_listView");
			this.m_listView.FullRowSelect = true;
			this.m_listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            new System.Windows.Forms.ListViewGroup("Unacknowledged", "Unacknowledged") { Tag = "Unacknowledged" },
            new System.Windows.Forms.ListViewGroup("Acknowledged", "Acknowledged") { Tag = "Acknowledged" },
            new System.Windows.Forms.ListViewGroup("Handled", "Handled") { Tag = "Handled" }});
			this.m_listView.HideSelection = false;
			this.m_listView.Name = "m_listView";
			this.m_listView.UseCompatibleStateImageBehavior = false;
			this.m_listView.View = System.Windows.Forms.View.Details;
			this.m_listView.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
			this.m_listView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			this.m_listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);
			this.m_listView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
			this.m_listView.DragLeave += new System.EventHandler(this.OnDragLeave);
			this.m_listView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
			this.m_listView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
			// 
			// m_colStatus
			// 
			resources.ApplyResources(this.m_colStatus, "m_colStatus");
			// 
			// m_colType
			// 
			resources.ApplyResources(this.m_colType, "m_colType");
			// 
			// m_colTime
			// 
			resources.ApplyResources(this.m_colTime, "m_colTime");
			// 
			// m_colAcked
			// 
			resources.ApplyResources(this.m_colAcked, "m_colAcked");
			// 
			// m_colClosed
			// 
			resources.ApplyResources(this.m_colClosed, "m_colClosed");
			// 
			// m_colInstances
			// 
			resources.ApplyResources(this.m_colInstances, "m_colInstances");
			// 
			// m_contextMenu
			// 
			this.m_contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menuAck,
            this.m_menuClose});
			this.m_contextMenu.Name = "m_contextMenu";
			resources.ApplyResources(this.m_contextMenu, "m_contextMenu");
			this.m_contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnMenuOpening);
			// 
			// m_menuAck
			// 
			this.m_menuAck.Name = "m_menuAck";
			resources.ApplyResources(this.m_menuAck, "m_menuAck");
			this.m_menuAck.Click += new System.EventHandler(this.OnMenuAckClick);
			// 
			// m_menuClose
			// 
			this.m_menuClose.Name = "m_menuClose";
			resources.ApplyResources(this.m_menuClose, "m_menuClose");
			this.m_menuClose.Click += new System.EventHandler(this.OnMenuCloseClick);
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_listView);
			this.Name = "RCAlarmListView";
			this.m_contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Maps AlarmID to its row, so a second raise of the same alarm updates that row instead of
		/// adding a duplicate; drag handlers also use it to reject items that do not belong to this
		/// view.
		/// </summary>
		ListViewItemTable m_alarmItems = new ListViewItemTable();
		RCListViewSorter m_sorter = new RCListViewSorter();
		/// <summary>
		/// Set once in the constructor; while false, AdjustGroups, GetGroupAtMousePos and
		/// GetGroupWithStatus do nothing or return null, and no drag is started.
		/// </summary>
		bool m_isGroupingSupported;
		bool m_haveImages;

		#region Alarm view control

		/// <summary>
		/// Grouping needs both OS theme support and visual-style rendering; the view starts sorted
		/// on the status column by icon index, so rows order by state 0, 1, 2.
		/// </summary>
		public RCAlarmListView()
		{
			// From winform designer
			InitializeComponent();
			// Determine whether the current OS supports groups
			if (OSFeature.Feature.IsPresent(OSFeature.Themes) && Application.RenderWithVisualStyles)
			{
				m_isGroupingSupported = true;
				// Fills the three still-empty groups with placeholder rows.
				AdjustGroups();
			}

			m_listView.ListViewItemSorter = m_sorter;
			m_sorter.SortColumn = m_colStatus.Index;
			m_sorter.SortOn = RCListViewSorter.SortOnItem.ImageIndex;
			m_listView.Sort();
		}

		#region Drag and drop

		private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// A drag starts only with grouping on, exactly one selected row and an RCAlarm tag, so
			// placeholder rows (no tag) cannot be dragged; the data is stored under the
			// ListViewItem type's full name, which the GetDataPresent(typeof(ListViewItem)) checks
			// below match.
			if (m_isGroupingSupported
				&& m_listView.SelectedItems.Count == 1
				&& (((ListViewItem)e.Item).Tag is RCAlarm))
			{
				m_listView.DoDragDrop(new DataObject( typeof(ListViewItem).FullName, e.Item), DragDropEffects.Move);
			}
		}

		private void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Decides whether the pointer position is a legal target: the alarm must be one of
			// this view's rows and the target group must be exactly one step further than the
			// alarm's current status.
			if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move
				&& e.Data.GetDataPresent(typeof(ListViewItem)) )
			{
				ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
				RCAlarm alarm = item.Tag as RCAlarm;
				if (alarm == null || !m_alarmItems.ContainsKey(alarm.AlarmID))
				{
					e.Effect = DragDropEffects.None;
					return;
				}
				// The group is taken from the row under the pointer, so blank space gives null;
				// placeholder rows are what make an empty group a reachable target.
				ListViewGroup groupAtDropPoint = GetGroupAtMousePos(e.X, e.Y);
				if (groupAtDropPoint == null)
				{
					e.Effect = DragDropEffects.None;
					return;
				}
				switch (alarm.Status)
				{
					case "Unacknowledged":
						if ((string)groupAtDropPoint.Tag == "Acknowledged")
							e.Effect = e.AllowedEffect;
						else
							e.Effect = DragDropEffects.None;
						break;
					case "Acknowledged":
						if ((string)groupAtDropPoint.Tag == "Handled")
							e.Effect = e.AllowedEffect;
						else
							e.Effect = DragDropEffects.None;
						break;
					default:
						e.Effect = DragDropEffects.None;
						break;
				}
			}
		}

		private void OnDragLeave(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// The target group is not re-checked here; this handler relies on OnDragOver having set
		/// the effect to None for any disallowed group.
		/// </summary>
		private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move
				&& e.Data.GetDataPresent(typeof(ListViewItem)))
			{
				ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
				RCAlarm alarm = item.Tag as RCAlarm;
				if (alarm == null || !m_alarmItems.ContainsKey(alarm.AlarmID))
				{
					e.Effect = DragDropEffects.None;
					return;
				}
				// get the target group eventually
				ListViewGroup groupAtDropPoint = GetGroupAtMousePos(e.X, e.Y);
				if (groupAtDropPoint == null)
				{
					e.Effect = DragDropEffects.None;
					return;
				}
				// move the item to the target group
				item.Group = groupAtDropPoint;
				// update group displays
				AdjustGroups();
				// update status in alarm manager
				switch (alarm.Status)
				{
					case "Unacknowledged":
						// The switch reads the status from before the move, so a dragged
						// Unacknowledged alarm is acknowledged and an Acknowledged one is closed.
						AckAlarm(alarm, null);
						break;
					case "Acknowledged":
						CloseAlarm(alarm, null);
						break;
					default:
						break;
				}

			}
		}
		#endregion Drag and drop

		/// <summary>
		/// Two passes keep exactly one placeholder per empty group: first drop placeholders whose
		/// group now also holds a real row (count above 1), then add one to any group with no items
		/// at all.
		/// </summary>
		private void AdjustGroups()
		{
			// this needs grouping, but the OS doesn't support it
			if (!m_isGroupingSupported)
				return;

			// remove unused "no alarms" entries
			ListViewItem[] itemsNames = m_listView.Items.Find(NoAlarmsKey, false);
			foreach (ListViewItem item in itemsNames)
			{
				if (item.Group.Items.Count > 1)
					item.Remove();
			}

			// add a "no alarms" item where there isn't any
			foreach (ListViewGroup group in m_listView.Groups)
			{
				if (group.Items.Count == 0)
				{
					// Placeholder has an empty status cell and its message in the second column.
					ListViewItem item = new ListViewItem(new string[2] {"", Resources.AlarmListNoAlarms});
					item.Name = NoAlarmsKey;
					item.ForeColor = SystemColors.GrayText;
					item.Group = group;
					m_listView.Items.Add(item);
				}
			}
		}

		private ListViewGroup GetGroupAtMousePos(int x, int y)
		{
			if (!(m_isGroupingSupported))
				return null;

			// find item under pointer
			ListViewItem render = null;
			try
			{
				// Drag coordinates arrive in screen space and must be converted before
				// hit-testing; any exception in conversion or hit-test is swallowed and treated as
				// no group.
				Point clientPos = m_listView.PointToClient(new Point(x, y));
				render = m_listView.GetItemAt(clientPos.X, clientPos.Y);
			}
			catch {}
			if (render == null)
				return null;

			// return the group in which it resides
			return render.Group;
		}

		// find the group given status text
		private ListViewGroup GetGroupWithStatus(string status)
		{
			// Groups are matched by their Tag string, so an unknown status or no grouping yields
			// null and the row stays ungrouped.
			if (m_isGroupingSupported)
			{
				foreach (ListViewGroup group in m_listView.Groups)
				{
					if ((string)group.Tag == status)
					{
						return group;
					}
				}
			}
			return null;
		}

		// determine image depending on state
		private int GetImageFromState(string status)
		{
			// These indices select the icon and also set the status sort order; -1 means no icon.
			switch (status)
			{
				case "Unacknowledged":
					return 0;
				case "Acknowledged":
					return 1;
				case "Handled":
					return 2;
				default:
					break;
			}
			// Unknown state.
			return -1;
		}
		#endregion Alarm view control


		#region User interface
		private void OnMenuAckClick(object sender, System.EventArgs e)
		{
			// Collects the IDs of every selected alarm, skipping placeholders, and acknowledges
			// them in one call.
			List<string> idAlarm = new List<string>();
			foreach (ListViewItem item in m_listView.SelectedItems)
			{
				RCAlarm alarm = item.Tag as RCAlarm;
				if (alarm != null)
					idAlarm.Add(alarm.AlarmID);
			}
			AckAlarm(idAlarm.ToArray(), null);
		}

		private void OnMenuCloseClick(object sender, System.EventArgs e)
		{
			List<string> idAlarm = new List<string>();
			foreach (ListViewItem item in m_listView.SelectedItems)
			{
				RCAlarm alarm = item.Tag as RCAlarm;
				if (alarm != null)
					idAlarm.Add(alarm.AlarmID);
			}
			CloseAlarm(idAlarm.ToArray(), null);
		}


		private void OnMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Both items start disabled; a placeholder in the selection cancels the menu, while
			// mixed statuses or an empty selection leave it open with both items disabled.
			string status = null;
			m_menuAck.Enabled = false;
			m_menuClose.Enabled = false;
			// Ensure that all items have same status
			foreach (ListViewItem item in m_listView.SelectedItems)
			{
				RCAlarm alarm = item.Tag as RCAlarm;
				if (alarm == null)
				{
					e.Cancel = true;
					return;
				}
				if (null == status) status = alarm.Status;
				if (status != alarm.Status) return;
			}
			// Enable acks on unacknowledged, closes on acknowledged
			switch (status)
			{
				case "Unacknowledged":
					m_menuAck.Enabled = true;
					break;
				case "Acknowledged":
					m_menuClose.Enabled = true;
					break;
				default:
					return;
			}

		}

		/// <summary>
		/// Clicking the current sort column flips its order; clicking another column sorts it
		/// ascending.
		/// </summary>
		private void OnColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine sort order
			if (e.Column == m_sorter.SortColumn)
			{
				m_sorter.ToggleSortOrder();
			}
			else
			{
				m_sorter.SortColumn = e.Column;
				m_sorter.Order = SortOrder.Ascending;
			}
			// Determine sorting property
			if (e.Column == m_colStatus.Index)
			{	// Use images for status.
				m_sorter.SortOn = RCListViewSorter.SortOnItem.ImageIndex;
			}
			else if (e.Column == m_colTime.Index || e.Column == m_colInstances.Index)
			{	// Time and count sort on the DateTime and count kept in the sub-item tag; their text
				// would sort alphabetically.
				m_sorter.SortOn = RCListViewSorter.SortOnItem.SubItemTag;
			}
			else
			{	// Any other column use text
				m_sorter.SortOn = RCListViewSorter.SortOnItem.Text;
			}
			// Sort
			m_listView.Sort();
		}

		/// <summary>
		/// Zero or several selected rows, or a placeholder, raise nothing.
		/// </summary>
		private void OnSelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Currently we only handle the case of a single selected alarm
			if (m_listView.SelectedItems.Count == 1)
			{
				RCAlarm alarm = m_listView.SelectedItems[0].Tag as RCAlarm;
				if (alarm != null)
				{
					RCAlarmEventArgs args = new RCAlarmEventArgs(alarm);
					CallEventAsync(AlarmSelectedEvent, args);
				}
			}
		}

		#endregion


		#region Formatting Helpers
		protected string FormatStatus(string status)
		{
			// Status text is blanked when both the icon and the group already show it.
			if (m_isGroupingSupported && m_haveImages)
				return "";
			return RCConstLookup.GetLocalized(status);
		}

		protected string FormatType(string evType)
		{
			return RCConstLookup.GetLocalized(evType);
		}

		protected string FormatTime(DateTime utcTime)
		{
			return utcTime.ToLocalTime().ToString("F");
		}

		protected string FormatUsers(string[] users)
		{
			// Starting from null means the first user gets no separator; ["a","b"] gives "a",
			// separator, "b", and an empty array returns null.
			string strResult = null;
			foreach (string user in users)
			{
				strResult += (strResult == null ? "" : Resources.AlarmListUsersSep) + user;
			}
			return strResult;
		}
		#endregion

		#region Overrides
		/// <summary>
		/// For an existing row only status, user and count cells change; type and time keep their
		/// first values. The sub-item tags hold the raw DateTime and count used by SubItemTag
		/// sorting.
		/// </summary>
		protected override void OnAlarmRaised(RCAlarmEventArgs args)
		{
			m_listView.SuspendLayout();
			ListViewItem item;
			if (m_alarmItems.ContainsKey(args.Alarm.AlarmID))
			{
				// existing item.
				item = m_alarmItems[args.Alarm.AlarmID];
				// The row is taken out here and added back at the end, after its icon and group
				// are set.
				m_listView.Items.Remove(item);
				// update subitems
				item.SubItems[m_colStatus.Index].Text = FormatStatus(args.Alarm.Status);
				item.SubItems[m_colAcked.Index].Text = FormatUsers(args.Alarm.UsersAcked);
				item.SubItems[m_colClosed.Index].Text = FormatUsers(args.Alarm.UsersHandled);
				item.SubItems[m_colInstances.Index].Text = args.Alarm.AlarmCount.ToString();
				item.SubItems[m_colInstances.Index].Tag = args.Alarm.AlarmCount;
			}
			else
			{
				// new item
				string[] subItemStrings = new string[6]
				{
					FormatStatus(args.Alarm.Status),
					FormatType(args.Alarm.Event.EventType),
					FormatTime(args.Alarm.Event.Timestamp.UniversalTime),
					FormatUsers(args.Alarm.UsersAcked),
					FormatUsers(args.Alarm.UsersHandled),
					args.Alarm.AlarmCount.ToString()
				};
				item = new ListViewItem(subItemStrings);
				item.SubItems[m_colTime.Index].Tag = args.Alarm.Event.Timestamp.UniversalTime;
				item.SubItems[m_colInstances.Index].Tag = args.Alarm.AlarmCount;
				m_alarmItems.Add(args.Alarm.AlarmID, item);
			}
			item.Tag = args.Alarm;

			// Updated on every raise so the icon and status sort follow the alarm's current state.
			item.ImageIndex = GetImageFromState(args.Alarm.Status);
			item.Group = GetGroupWithStatus(args.Alarm.Status);
			// Runs after the row joins its group, so that group's placeholder is removed and any
			// group left empty gets one.
			AdjustGroups();
			m_listView.Items.Add(item);
			m_listView.ResumeLayout();
			base.OnAlarmRaised(args);
		}
		#endregion
	}
}
