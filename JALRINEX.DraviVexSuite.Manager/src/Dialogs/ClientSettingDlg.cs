using System;
using System.Drawing;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    /// <summary>
    /// Picks one of the settings the caller lists in Settings; the caller reads
    /// Settings.SelectedItem once it returns DialogResult.OK.
    /// </summary>
    internal class ClientSettingDlg : Form
    {
        private ListBox m_listSettings;
        private Button m_btnOK;
        private Button m_btnCancel;

        public ClientSettingDlg()
        {
            InitializeComponent();
            this.Icon = Properties.Resources.icon_main;
        }

        /// <summary>
        /// The list of settings to choose from.
        /// </summary>
        public ListBox Settings
        {
            get { return m_listSettings; }
        }

        private void InitializeComponent()
        {
            this.m_listSettings = new ListBox();
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.SuspendLayout();
            this.m_listSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_listSettings.Location = new Point(12, 12);
            this.m_listSettings.Size = new Size(280, 186);
            this.m_listSettings.Name = "m_listSettings";
            this.m_listSettings.Sorted = true;
            this.m_listSettings.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);
            this.m_listSettings.DoubleClick += new EventHandler(this.OnListDoubleClick);
            this.m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnOK.DialogResult = DialogResult.OK;
            this.m_btnOK.Enabled = false;
            this.m_btnOK.Location = new Point(136, 210);
            this.m_btnOK.Size = new Size(75, 23);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Text = "Add";
            this.m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new Point(217, 210);
            this.m_btnCancel.Size = new Size(75, 23);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Text = "Cancel";
            this.AcceptButton = this.m_btnOK;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new Size(304, 245);
            this.Controls.AddRange(new Control[] { this.m_listSettings, this.m_btnOK, this.m_btnCancel });
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientSettingDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Setting";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// OK needs a selected setting.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            m_btnOK.Enabled = m_listSettings.SelectedItem != null;
        }

        private void OnListDoubleClick(object sender, EventArgs e)
        {
            if (m_listSettings.SelectedItem != null)
                DialogResult = DialogResult.OK;
        }
    }
}
