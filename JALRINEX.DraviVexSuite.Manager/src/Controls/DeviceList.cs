using System;
using System.ComponentModel;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    /// <summary>
    /// Lists the devices a device query returns (the sub-devices of a complex device in the
    /// device dialog).
    /// </summary>
    public class DeviceList : RCDeviceControl
    {
        private const string DeviceListUpdatedEvent = "DeviceListUpdatedEvent";
        private const string DeviceDoubleClickEvent = "DeviceDoubleClickEvent";

        private ListView m_listView;

        public DeviceList()
        {
            m_listView = new ListView();
            m_listView.Dock = DockStyle.Fill;
            m_listView.MultiSelect = false;
            m_listView.HideSelection = false;
            m_listView.Sorting = SortOrder.Ascending;
            m_listView.DoubleClick += new EventHandler(OnListDoubleClick);
            Controls.Add(m_listView);
        }

        /// <summary>
        /// The query the list shows; setting it queries the server.
        /// </summary>
        [Browsable(false)]
        public new RCDeviceQuery DeviceQuery
        {
            get { return base.DeviceQuery; }
            set { base.DeviceQuery = value; }
        }

        public View View
        {
            get { return m_listView.View; }
            set { m_listView.View = value; }
        }

        /// <summary>
        /// The selected device, or null; setting selects the listed device with the same ID.
        /// </summary>
        [Browsable(false)]
        public RCDevice SelectedDevice
        {
            get { return m_listView.SelectedItems.Count > 0 ? (RCDevice)m_listView.SelectedItems[0].Tag : null; }
            set
            {
                foreach (ListViewItem item in m_listView.Items)
                    item.Selected = value != null && ((RCDevice)item.Tag).DeviceID == value.DeviceID;
            }
        }

        public new void RefreshDevices()
        {
            base.RefreshDevices();
        }

        public event EventHandler DeviceListUpdated
        {
            add { AddHandler(DeviceListUpdatedEvent, value); }
            remove { RemoveHandler(DeviceListUpdatedEvent, value); }
        }

        public event RCTargetEventHandler DeviceDoubleClick
        {
            add { AddHandler(DeviceDoubleClickEvent, value); }
            remove { RemoveHandler(DeviceDoubleClickEvent, value); }
        }

        protected override void OnDeviceListUpdated(RCDevice[] list)
        {
            m_listView.BeginUpdate();
            m_listView.Items.Clear();
            foreach (RCDevice device in list)
            {
                ListViewItem item = new ListViewItem(device.FullName);
                item.Name = device.DeviceID;
                item.Tag = device;
                m_listView.Items.Add(item);
            }
            m_listView.EndUpdate();
            CallEventAsync(DeviceListUpdatedEvent);
        }

        private void OnListDoubleClick(object sender, EventArgs e)
        {
            RCDevice device = SelectedDevice;
            if (device != null)
                CallEvent(DeviceDoubleClickEvent, new RCTargetEventArgs(device));
        }
    }
}
