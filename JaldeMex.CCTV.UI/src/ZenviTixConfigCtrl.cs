using System;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Configuration of a ZenviTix NVR, as the device's "local://" config URL names it: lists the
    /// recorder's partitions through its record config service, adds and removes partitions, and
    /// schedules a backup to an archive partition in NVRBackupConfigDlg on its backup service.
    /// </summary>
    public class ZenviTixConfigCtrl : UserControl, IRCConfigCtrl
    {
        // The device services' type names, as RCServerClient.GetService matches them; each
        // Execute command is a method name of that interface.
        private const string ConfigService = "IRCRecordConfigService";
        private const string BackupService = "IRCRecordBackupService";

        private string m_deviceID;
        private RCServerClient m_client;
        private RCRecPartition[] m_partitions = new RCRecPartition[0];

        private ListView m_listParts;
        private TextBox m_txtName;
        private TextBox m_txtGroup;
        private TextBox m_txtLocation;
        private TextBox m_txtSize;
        private ComboBox m_cbMode;
        private Button m_btnAdd;
        private Button m_btnRemove;
        private Button m_btnBackup;

        public ZenviTixConfigCtrl()
        {
            InitializeComponent();
            foreach (RCRecMode mode in Enum.GetValues(typeof(RCRecMode)))
                m_cbMode.Items.Add(mode);
        }

        #region IRCConfigCtrl Members

        public string DeviceID
        {
            get { return m_deviceID; }
            set { m_deviceID = value; RefreshPartitions(); }
        }

        public void SetClient(RCServerClient client)
        {
            m_client = client;
            RefreshPartitions();
        }

        public Color BorderColor
        {
            get { return m_btnAdd.FlatAppearance.BorderColor; }
            set { foreach (Button button in Buttons) button.FlatAppearance.BorderColor = value; }
        }

        public int BorderSize
        {
            get { return m_btnAdd.FlatAppearance.BorderSize; }
            set { foreach (Button button in Buttons) button.FlatAppearance.BorderSize = value; }
        }

        public FlatStyle FlatStyle
        {
            get { return m_btnAdd.FlatStyle; }
            set { foreach (Button button in Buttons) button.FlatStyle = value; }
        }

        public Color MouseDownBackColor
        {
            get { return m_btnAdd.FlatAppearance.MouseDownBackColor; }
            set { foreach (Button button in Buttons) button.FlatAppearance.MouseDownBackColor = value; }
        }

        public Color MouseOverBackColor
        {
            get { return m_btnAdd.FlatAppearance.MouseOverBackColor; }
            set { foreach (Button button in Buttons) button.FlatAppearance.MouseOverBackColor = value; }
        }

        #endregion

        private Button[] Buttons
        {
            get { return new Button[] { m_btnAdd, m_btnRemove, m_btnBackup }; }
        }

        private IRCNetServiceProxy ConfigProxy
        {
            get { return m_client.GetService(m_deviceID, ConfigService); }
        }

        /// <summary>
        /// Lists the recorder's partitions once both the device and the client are known; a
        /// failure is logged and leaves the list empty.
        /// </summary>
        private void RefreshPartitions()
        {
            if (m_client == null || string.IsNullOrEmpty(m_deviceID))
                return;

            try
            {
                // A parameterless operation takes a null argument array, not an empty one.
                m_partitions = ConfigProxy.Execute("GetPartitions", null) as RCRecPartition[] ?? new RCRecPartition[0];
            }
            catch (Exception ex)
            {
                LOG.WARN(true, "Could not list the partitions of NVR {0}: {1}", m_deviceID, ex.Message);
                m_partitions = new RCRecPartition[0];
            }

            m_listParts.BeginUpdate();
            m_listParts.Items.Clear();
            foreach (RCRecPartition part in m_partitions)
            {
                ListViewItem item = new ListViewItem(new string[] { part.Name, part.Group, part.Location,
                    part.Size.ToString(), RCRecPartition.GetRecModeName(part.OperationMode) });
                item.Tag = part;
                m_listParts.Items.Add(item);
            }
            m_listParts.EndUpdate();
        }

        #region Event Handlers

        private void OnAddClick(object sender, EventArgs e)
        {
            decimal size;
            bool sized = decimal.TryParse(m_txtSize.Text, out size) && size > 0;
            string missing = null;
            if (m_txtName.Text.Trim().Length == 0)
                missing = Resources.PartitionNoNameMsg;
            else if (m_txtLocation.Text.Trim().Length == 0)
                missing = Resources.PartitionNoLocationMsg;
            else if (!sized)
                missing = Resources.PartitionNoSizeMsg;
            else if (m_cbMode.SelectedItem == null)
                missing = Resources.PartitionNoModeMsg;

            if (missing != null)
            {
                MessageBox.Show(this, missing, Resources.PartitionIncompleteDetailsCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            RCRecPartition part = new RCRecPartition(m_txtName.Text.Trim(), (RCRecMode)m_cbMode.SelectedItem,
                m_txtLocation.Text.Trim(), size, m_txtGroup.Text.Trim());
            try
            {
                ConfigProxy.Execute("AddPartition", part);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.PartitionAddFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            RefreshPartitions();
        }

        private void OnRemoveClick(object sender, EventArgs e)
        {
            if (m_listParts.SelectedItems.Count == 0)
                return;

            RCRecPartition part = (RCRecPartition)m_listParts.SelectedItems[0].Tag;
            if (MessageBox.Show(this, Resources.PartitionConfirmDeleteMsg, Resources.PartitionConfirmDeleteCaption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                ConfigProxy.Execute("RemovePartition", part.PartitionID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.PartitionDeleteFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            RefreshPartitions();
        }

        /// <summary>
        /// A backup goes to an archive partition; without one the user is told to make one.
        /// </summary>
        private void OnBackupClick(object sender, EventArgs e)
        {
            RCRecPartition[] archive = Array.FindAll(m_partitions, part => part.OperationMode == RCRecMode.Archive);
            if (archive.Length == 0)
            {
                MessageBox.Show(this, Resources.PartitionNoArchivePartsMsg, Resources.PartitionNoArchivePartsCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (NVRBackupConfigDlg dialog = new NVRBackupConfigDlg(archive, m_client.GetService(m_deviceID, BackupService), m_deviceID))
                dialog.ShowDialog(this);
        }

        #endregion

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZenviTixConfigCtrl));
            m_listParts = new ListView();
            SuspendLayout();

            m_listParts.Name = "m_listParts";
            m_listParts.Location = new Point(3, 3);
            m_listParts.Size = new Size(474, 180);
            m_listParts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_listParts.View = View.Details;
            m_listParts.FullRowSelect = true;
            m_listParts.MultiSelect = false;
            m_listParts.HideSelection = false;
            foreach (string column in new string[] { "m_colName", "m_colGroup", "m_colLocation", "m_colSize", "m_colMode" })
            {
                ColumnHeader header = new ColumnHeader();
                resources.ApplyResources(header, column);
                header.Width = 90;
                m_listParts.Columns.Add(header);
            }
            Controls.Add(m_listParts);

            m_txtName = (TextBox)AddField(resources, "m_lblName", new TextBox(), "m_txtName", 3, 190);
            m_txtGroup = (TextBox)AddField(resources, "m_lblGroup", new TextBox(), "m_txtGroup", 240, 190);
            m_txtLocation = (TextBox)AddField(resources, "m_lblLocation", new TextBox(), "m_txtLocation", 3, 216);
            m_txtSize = (TextBox)AddField(resources, "m_lblSize", new TextBox(), "m_txtSize", 240, 216);
            m_cbMode = (ComboBox)AddField(resources, "m_lblMode", new ComboBox(), "m_cbMode", 3, 242);
            m_cbMode.DropDownStyle = ComboBoxStyle.DropDownList;

            m_btnAdd = AddButton(resources, "m_btnAdd", 3, AnchorStyles.Left, new EventHandler(OnAddClick));
            m_btnRemove = AddButton(resources, "m_btnRemove", 84, AnchorStyles.Left, new EventHandler(OnRemoveClick));
            m_btnBackup = AddButton(resources, "m_btnBackup", 402, AnchorStyles.Right, new EventHandler(OnBackupClick));

            Name = "ZenviTixConfigCtrl";
            Size = new Size(480, 296);
            ResumeLayout(false);
        }

        /// <summary>A labelled field on the row below the list; returns the field.</summary>
        private Control AddField(System.ComponentModel.ComponentResourceManager resources, string labelName,
                                 Control field, string fieldName, int x, int y)
        {
            Label label = new Label();
            label.Name = labelName;
            label.Location = new Point(x, y + 3);
            label.Size = new Size(64, 18);
            label.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            resources.ApplyResources(label, labelName);
            field.Name = fieldName;
            field.Location = new Point(x + 67, y);
            field.Size = new Size(160, 21);
            field.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(label);
            Controls.Add(field);
            return field;
        }

        private Button AddButton(System.ComponentModel.ComponentResourceManager resources, string name, int x,
                                 AnchorStyles side, EventHandler onClick)
        {
            Button button = new Button();
            button.Name = name;
            button.Location = new Point(x, 270);
            button.Size = new Size(75, 23);
            button.Anchor = AnchorStyles.Bottom | side;
            resources.ApplyResources(button, name);
            button.Click += onClick;
            Controls.Add(button);
            return button;
        }
    }
}
