/*
 * Shows every alarmable event type as a checkbox in a list and lets the user choose which ones
 * raise alarms. The m_typesEnabled table holds the state last read from or sent to the server, and
 * its empty-string key stands for the "raise all" option. ClearChanges starts the work: it asks
 * AlarmClient for the event types, then for the ones currently raised, and only after both replies
 * does UpdateList rebuild the list. ApplyChanges sends the checked names, and the table is reset
 * to them when the server confirms. HasChanges compares each checkbox with the table.
 */
namespace JaldeMex.CCTV.UI
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using JaldeMex.CCTV;
	using JaldeMex.CCTV.UI.Properties;

	public class RCAlarmSetup : RCAlarmControl
	{
		#region private fields
		private System.ComponentModel.IContainer components = null;
		
		private System.Windows.Forms.ListView m_listView;
		private System.Windows.Forms.ColumnHeader m_colName;

		/// <summary>
		/// Maps each event type name to its last confirmed enabled state; the list items are built
		/// from its keys.
		/// </summary>
		private JaldeMex.CCTV.BoolTable m_typesEnabled = new JaldeMex.CCTV.BoolTable();
		private bool m_isGroupingSupported;
		#endregion private fields
		#region lifecycle
		public RCAlarmSetup()
		{
			// 
			// This call is required by the Windows.Forms Designer.
			//
			InitializeComponent();

			//Get Groupviewing info
			if (OSFeature.Feature.IsPresent(OSFeature.Themes) 
				&& Application.RenderWithVisualStyles)
			{
				// Groups are only used when themes are present and visual styles are on; otherwise
				// items are added flat.
				m_isGroupingSupported = true;
			}
			
			//Clear the Designer-added items if we're Runtime.
			if(IsInRuntime)
			{
				// Removes the sample groups and items the designer adds, so only server data is
				// shown.
				m_listView.Groups.Clear();
				m_listView.Items.Clear();
			}

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion lifecycle

		#region private methods

		/// <summary>
		/// Only sets names already in the table, so a type the server returns as raised but not as
		/// alarmable gets no row.
		/// </summary>
		private void EnableAlarms(string[] eventTypes)
		{
			foreach(string eventType in eventTypes)
			{
				if(m_typesEnabled.ContainsKey(eventType))
				{
					m_typesEnabled[eventType] = true;
				}
			}
		}

		private void DisableAllAlarms()
		{
			// Copies the keys first so the table is not changed while its own key collection is
			// being enumerated.
			JaldeMex.CCTV.StringList keys = new JaldeMex.CCTV.StringList(m_typesEnabled.Keys);
			
			foreach(string key in keys)
			{
				m_typesEnabled[key] = false;
			}
		}

		private void UpdateList()
		{
			m_listView.Items.Clear();
			
			foreach(string eventType in m_typesEnabled.Keys)
			{
				ListViewItem item = new ListViewItem();
				item.Name = eventType;
				item.Text = MakeItemText(eventType, null);
				item.Checked = m_typesEnabled[eventType];
				
				//Add before grouping for proper sort.
				m_listView.Items.Add(item);

				//If grouping is supported, add groupview
				if(m_isGroupingSupported)
				{
					//Lookup group
					string group = item.Name;
					// The group key is the name up to and including ".Event", e.g.
					// "Camera.Event.Motion" becomes "Camera.Event"; a name without ".Event" is its
					// own group, and the empty "raise all" entry gets group "" with the
					// AlarmSetupGroupAll header.
					int pos = group.IndexOf(".Event");
					if(pos >= 0)
					{
						group = group.Substring(0,pos + ".Event".Length);
					}

					ListViewGroup grp = m_listView.Groups[group];
					
					if(grp == null)
					{
						//Groups are in order based on items, so, new group items should be at the position of the last found item that has a greater name value
						int grpPos = 0;
						// Finds the first group whose name sorts after the new one, e.g. existing
						// "A.Event" and "C.Event" put "B.Event" at index 1, so groups stay in name
						// order.
						for(;grpPos < m_listView.Groups.Count; grpPos++)
						{
							ListViewGroup grpnode = m_listView.Groups[grpPos];
							if(grpnode.Name.CompareTo(group) > 0)
							{
								break;
							}
						}
						//Add Group to ListView
						grp = new ListViewGroup(group,MakeGroupHeader(group));
						m_listView.Groups.Insert(grpPos,grp);
					}

					//Add Item to Group
					item.Group = grp;
					item.Text = MakeItemText(item.Name, group);

				}
			}

		}

		private string MakeGroupHeader(string key)
		{
			if(key == string.Empty)
			{
				return Resources.AlarmSetupGroupAll;
			}
			else
			{
				return RCConstLookup.GetLocalized(key);
			}

		}

		private string MakeItemText(string full,string groupKey)
		{
			if(full == string.Empty)
			{

				return Resources.AlarmSetupRaiseAll;
			}
			else
			{
				return RCConstLookup.GetLocalized(full);
			}
		}

		#endregion private methods

		#region event handlers

		private void OnGotAlarmableEvents(IAsyncResult asyncResult)
		{
			if(InvokeRequired)
			{
				// Async replies can come in on a worker thread, so the call is re-posted to the UI
				// thread before any control is touched.
				BeginInvoke(new AsyncCallback(OnGotAlarmableEvents), new object[] { asyncResult });
				return;
			}
			try
			{
				string[] eventTypes = AlarmClient.EndGetAlarmableEvents(asyncResult);

				// Ready to populate
				m_typesEnabled.Clear();
				// Add Main Alarm option
				m_typesEnabled[string.Empty] = false;
				// Add individual alarm options
				foreach (string eventType in eventTypes)
				{
					m_typesEnabled[eventType] = false;
				}
				
				// Continue on to get alarms to raise
				if (AlarmClient.CanGetAlarmsToRaise)
				{
					AlarmClient.BeginGetAlarmsToRaise(new AsyncCallback(OnGotAlarmsToRaise), null);
				}
				else
				{
					// Without permission to read raised alarms the list is built at once, with
					// everything unchecked.
					UpdateList();
				}
			}
			catch(Exception ex)
			{
				HandleException(ex);
			}
		}

		private void OnGotAlarmsToRaise(IAsyncResult asyncResult)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new AsyncCallback(OnGotAlarmsToRaise), new object[] { asyncResult });
				return;
			}
			try
			{
				string[] eventTypes = AlarmClient.EndGetAlarmsToRaise(asyncResult);
				EnableAlarms(eventTypes);
			}
			catch(Exception ex)
			{
				HandleException(ex);
			}
			// Runs even after an exception, so the list still shows the alarmable types with
			// whatever state was applied.
			UpdateList();
		}

		private void OnSetAlarmsToRaise(IAsyncResult asyncResult)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new AsyncCallback(OnSetAlarmsToRaise), new object[] { asyncResult });
				return;
			}
			try
			{
				AlarmClient.EndSetAlarmsToRaise(asyncResult);

				// Reset the receivedAlarms table
				DisableAllAlarms();
			
				// Fill in ReceivedAlarms
				string[] eventTypes = asyncResult.AsyncState as string[];
				EnableAlarms(eventTypes);
			}
			catch(Exception ex)
			{
				HandleException(ex);
			}
		}

		protected override void OnLoggedIn(EventArgs e)
		{
			base.OnLoggedIn(e);
			ClearChanges();
		}
		#endregion event handlers

		#region public methods
		public void ApplyChanges()
		{
			if (!AlarmClient.CanSetAlarmsToRaise)
			{
				throw new InvalidOperationException("User does not have permission to update alarms raised");
			}
				
			StringList eventTypes = new StringList();

			// A checked "raise all" item replaces any other selections, so only the empty name is
			// sent.
			foreach(ListViewItem item in m_listView.CheckedItems)
			{
				if(item.Name == string.Empty)
				{
					//If the parent is checked,
					//no reason for possibility of other checkboxes to be checked
					eventTypes.Clear();
					eventTypes.Add(string.Empty);
					break;
				}
				else
				{
					eventTypes.Add(item.Name);
				}
			}

			// The same names go in twice: as the request and as the state OnSetAlarmsToRaise reads
			// back.
			AlarmClient.BeginSetAlarmsToRaise(eventTypes.ToArray(), new AsyncCallback(OnSetAlarmsToRaise), eventTypes.ToArray());
		}

		public void ClearChanges()
		{
			if (AlarmClient == null)
			{
				return;
			}
									
			// Users who can't set alarms see the list but can't change it.
			m_listView.Enabled = AlarmClient.CanSetAlarmsToRaise;
			DisableAllAlarms();

			if (AlarmClient.CanGetAlarmableEvents)
			{
				AlarmClient.BeginGetAlarmableEvents(new AsyncCallback(OnGotAlarmableEvents), null);
			}
		}
		#endregion public methods

		#region public properties
		[Browsable(false)]
		public bool HasChanges
		{
			get 
			{
				foreach (ListViewItem item in m_listView.Items)
				{
					// Each item name is a key of the table because UpdateList builds the items
					// from those keys.
					bool enabled = m_typesEnabled[item.Name];
					if (item.Checked != enabled)
					{
						return true;
					}
				}

				return false;
			}
		}
		#endregion public properties

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCAlarmSetup));
			this.m_listView = new System.Windows.Forms.ListView();
			this.m_colName = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// m_listView
			// 
			this.m_listView.CheckBoxes = true;
			this.m_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_colName});
			resources.ApplyResources(this.m_listView, "m_listView");
			this.m_listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            new System.Windows.Forms.ListViewGroup("Group 1"),
            new System.Windows.Forms.ListViewGroup("Group 2")});
			this.m_listView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            new System.Windows.Forms.ListViewItem("Item 1"),
            new System.Windows.Forms.ListViewItem("Item 2"),
            new System.Windows.Forms.ListViewItem("Item 3")});
			this.m_listView.Name = "m_listView";
			this.m_listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.m_listView.UseCompatibleStateImageBehavior = false;
			this.m_listView.View = System.Windows.Forms.View.Details;
			// 
			// m_colName
			// 
			resources.ApplyResources(this.m_colName, "m_colName");
			// 
			// RCAlarmSetup
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_listView);
			this.Name = "RCAlarmSetup";
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code
	}
}
