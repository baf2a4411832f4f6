using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;

using JALRINEX.DraviVexSuite.Manager.Dialogs;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    /// <summary>
    /// Settings page listing the server's devices (not the system's server and client entries, nor
    /// the complex alarms of the alarm page), and adding, editing and deleting them through the
    /// device dialog.
    /// </summary>
    public class DeviceConfig : BasePage
    {
        /// <summary>
        /// The complex type the alarm page adds its alarms as; those are listed there.
        /// </summary>
        private const string ComplexAlarmType = "A6430B61F621480EB0FF9FA312262598";

        private ListView m_deviceList;
        private ColumnHeader m_colName;
        private ColumnHeader m_colLocation;
        private ColumnHeader m_colAddress;
        private FlowLayoutPanel m_panelButtons;
        private Button m_btnNew;
        private Button m_btnEdit;
        private Button m_btnDelete;

        public DeviceConfig()
        {
            InitializeComponent();
        }

        #region Designer

        private void InitializeComponent()
        {
            this.m_deviceList = new ListView();
            this.m_colName = new ColumnHeader();
            this.m_colLocation = new ColumnHeader();
            this.m_colAddress = new ColumnHeader();
            this.m_panelButtons = new FlowLayoutPanel();
            this.m_btnNew = new Button();
            this.m_btnEdit = new Button();
            this.m_btnDelete = new Button();
            this.m_panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_deviceList
            // 
            this.m_deviceList.Columns.AddRange(new ColumnHeader[] { this.m_colName, this.m_colLocation, this.m_colAddress });
            this.m_deviceList.Dock = DockStyle.Fill;
            this.m_deviceList.FullRowSelect = true;
            this.m_deviceList.HideSelection = false;
            this.m_deviceList.Name = "m_deviceList";
            this.m_deviceList.Sorting = SortOrder.Ascending;
            this.m_deviceList.View = View.Details;
            this.m_deviceList.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);
            this.m_deviceList.DoubleClick += new EventHandler(this.OnEditClick);
            this.m_colName.Text = "Name";
            this.m_colName.Width = 200;
            this.m_colLocation.Text = "Location";
            this.m_colLocation.Width = 200;
            this.m_colAddress.Text = "Address";
            this.m_colAddress.Width = 150;
            // 
            // m_panelButtons
            // 
            this.m_panelButtons.AutoSize = true;
            this.m_panelButtons.Controls.AddRange(new Control[] { this.m_btnNew, this.m_btnEdit, this.m_btnDelete });
            this.m_panelButtons.Dock = DockStyle.Bottom;
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_btnNew.Image = Properties.Resources.devices_add;
            this.m_btnNew.ImageAlign = ContentAlignment.MiddleLeft;
            this.m_btnNew.Name = "m_btnNew";
            this.m_btnNew.Size = new Size(100, 28);
            this.m_btnNew.Text = "New";
            this.m_btnNew.Click += new EventHandler(this.OnNewClick);
            this.m_btnEdit.Image = Properties.Resources.devices_camera_edit;
            this.m_btnEdit.ImageAlign = ContentAlignment.MiddleLeft;
            this.m_btnEdit.Name = "m_btnEdit";
            this.m_btnEdit.Size = new Size(100, 28);
            this.m_btnEdit.Text = "Edit";
            this.m_btnEdit.Click += new EventHandler(this.OnEditClick);
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_btnDelete.Size = new Size(100, 28);
            this.m_btnDelete.Text = "Delete";
            this.m_btnDelete.Click += new EventHandler(this.OnDeleteClick);
            // 
            // DeviceConfig
            // 
            this.Controls.Add(this.m_deviceList);
            this.Controls.Add(this.m_panelButtons);
            this.Name = "DeviceConfig";
            this.Size = new Size(600, 400);
            this.m_panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        RCDeviceClient DevClient
        {
            get
            {
                if ((Client != null) && Client.IsLoggedIn)
                    return (RCDeviceClient)Client.GetServiceClient(typeof(IRCDeviceManager));
                return null;
            }
        }

        protected override void OnLoggedIn(EventArgs args)
        {
            RefreshDevices();
            base.OnLoggedIn(args);
            EnableButtons();
        }

        public override bool IsPageVisible
        {
            get { return base.IsPageVisible; }
            set
            {
                base.IsPageVisible = value;
                // The list is read again each time the page is shown.
                if (value && DevClient != null)
                    RefreshDevices();
            }
        }

        /// <summary>
        /// Lists the devices the server returns.
        /// </summary>
        private void RefreshDevices()
        {
            RCDeviceClient devClient = DevClient;
            if (devClient == null)
                return;

            m_deviceList.BeginUpdate();
            m_deviceList.Items.Clear();
            foreach (RCDevice device in devClient.QueryDevices(new RCDeviceQuery()))
            {
                if (device.DeviceType == "PelviVel.Devices.Type.Server"
                    || device.DeviceType == "PelviVel.Devices.Type.Client"
                    || device.ContainerID != null
                    || device.GetStringValue("PelviVel.Devices.Param.ComplexType.String", null) == ComplexAlarmType)
                    continue;
                ListViewItem item = new ListViewItem(new string[] { device.Name, device.Location,
                    device.GetStringValue("PelviVel.Devices.Param.NetworkAddress.String", "") });
                item.Name = device.DeviceID;
                item.Tag = device;
                m_deviceList.Items.Add(item);
            }
            m_deviceList.EndUpdate();
            EnableButtons();
        }

        private RCDevice SelectedDevice
        {
            get { return m_deviceList.SelectedItems.Count > 0 ? (RCDevice)m_deviceList.SelectedItems[0].Tag : null; }
        }

        private void EnableButtons()
        {
            RCDeviceClient devClient = DevClient;
            m_btnNew.Enabled = devClient != null && devClient.CanAddDevice;
            m_btnEdit.Enabled = devClient != null && devClient.CanUpdateDevice && SelectedDevice != null;
            m_btnDelete.Enabled = devClient != null && devClient.CanRemoveDevices && SelectedDevice != null;
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        private void OnNewClick(object sender, EventArgs e)
        {
            ShowDeviceDlg(null);
        }

        private void OnEditClick(object sender, EventArgs e)
        {
            if (SelectedDevice != null)
                ShowDeviceDlg(SelectedDevice);
        }

        /// <summary>
        /// Opens the device dialog on a device (or a new one) and saves what it produced: devices
        /// the server knows are updated, the others added.
        /// </summary>
        private void ShowDeviceDlg(RCDevice device)
        {
            DeviceDlg dlg = new DeviceDlg(Client);
            if (device != null)
                dlg.SetDevice(device, null);
            if (dlg.ShowDialog(this) != DialogResult.OK || !dlg.HasDeviceChanges)
                return;

            foreach (RCDevice changed in dlg.Devices)
            {
                if (changed.DeviceID != null && DevClient.GetDeviceInfo(changed.DeviceID) != null)
                    DevClient.UpdateDevice(changed);
                else
                    DevClient.AddDevice(changed);
            }
            RefreshDevices();
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            RCDevice device = SelectedDevice;
            if (device == null)
                return;
            if (MessageBox.Show(this, "Delete " + device.FullName + "?", m_btnDelete.Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            DevClient.RemoveDevices(new string[] { device.DeviceID });
            RefreshDevices();
        }
    }
}
