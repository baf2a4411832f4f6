using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI.Alarms
{
	/// <summary>
	/// Lists the complex alarms (complex devices of the alarm type) on the server and reports the
	/// selected ones.
	/// </summary>
	public class RCComplexAlarmList : RCDeviceControl
	{
		/// <summary>
		/// The complex device type the alarm configuration adds its alarms as.
		/// </summary>
		private const string ComplexAlarmType = "A6430B61F621480EB0FF9FA312262598";
		private const string SelectedAlarmsChangedEvent = "SelectedAlarmsChangedEvent";

		private ListView m_listView;

		public RCComplexAlarmList()
		{
			m_listView = new ListView();
			m_listView.Dock = DockStyle.Fill;
			m_listView.View = View.List;
			m_listView.Sorting = SortOrder.Ascending;
			m_listView.SelectedIndexChanged += new EventHandler(OnListSelectedIndexChanged);
			Controls.Add(m_listView);
		}

		public bool HideSelection
		{
			get { return m_listView.HideSelection; }
			set { m_listView.HideSelection = value; }
		}

		public bool MultiSelect
		{
			get { return m_listView.MultiSelect; }
			set { m_listView.MultiSelect = value; }
		}

		public ImageList SmallImageList
		{
			get { return m_listView.SmallImageList; }
			set { m_listView.SmallImageList = value; }
		}

		/// <summary>
		/// The selected alarms' devices.
		/// </summary>
		public RCDevice[] SelectedDevices
		{
			get
			{
				List<RCDevice> devices = new List<RCDevice>();
				foreach (ListViewItem item in m_listView.SelectedItems)
					devices.Add((RCDevice)item.Tag);
				return devices.ToArray();
			}
		}

		/// <summary>
		/// The selected alarms' device IDs; setting selects the listed alarms with these IDs.
		/// </summary>
		public string[] SelectedDeviceIDs
		{
			get
			{
				List<string> ids = new List<string>();
				foreach (RCDevice device in SelectedDevices)
					ids.Add(device.DeviceID);
				return ids.ToArray();
			}
			set
			{
				List<string> ids = new List<string>(value ?? new string[0]);
				foreach (ListViewItem item in m_listView.Items)
					item.Selected = ids.Contains(((RCDevice)item.Tag).DeviceID);
			}
		}

		public event EventHandler SelectedAlarmsChanged
		{
			add { AddHandler(SelectedAlarmsChangedEvent, value); }
			remove { RemoveHandler(SelectedAlarmsChangedEvent, value); }
		}

		protected override void OnLoggedIn(EventArgs e)
		{
			base.OnLoggedIn(e);
			DeviceQuery = new RCDeviceQuery();
		}

		protected override void OnDeviceListUpdated(RCDevice[] list)
		{
			string[] selected = SelectedDeviceIDs;
			m_listView.BeginUpdate();
			m_listView.Items.Clear();
			foreach (RCDevice device in list)
			{
				if (device.DeviceType != "PelviVel.Devices.Type.ComplexDevice"
					|| device.GetStringValue("PelviVel.Devices.Param.ComplexType.String", null) != ComplexAlarmType)
					continue;
				ListViewItem item = new ListViewItem(device.FullName);
				item.Name = device.DeviceID;
				item.Tag = device;
				m_listView.Items.Add(item);
			}
			m_listView.EndUpdate();
			SelectedDeviceIDs = selected;
		}

		protected override void OnDeviceAdded(RCTargetEventArgs e)
		{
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

		private void OnListSelectedIndexChanged(object sender, EventArgs e)
		{
			CallEventAsync(SelectedAlarmsChangedEvent);
		}
	}
}
