using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV.Utility;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    /// <summary>
    /// Settings page for the server's mapsets: pick one, upload a new mapset (or a new version of
    /// the picked one) from a file, or delete the picked one.
    /// </summary>
    public class MapsetConfig : BasePage
    {
        private Label m_labelMapset;
        private RCMapsetCombo m_mapsetCombo;
        private Button m_btnUpload;
        private Button m_btnUpdate;
        private Button m_btnDelete;
        private ProgressBar m_progressBar;
        private OpenFileDialog m_openDlg;

        public MapsetConfig()
        {
            InitializeComponent();
        }

        #region Designer

        private void InitializeComponent()
        {
            this.m_labelMapset = new Label();
            this.m_mapsetCombo = new RCMapsetCombo();
            this.m_btnUpload = new Button();
            this.m_btnUpdate = new Button();
            this.m_btnDelete = new Button();
            this.m_progressBar = new ProgressBar();
            this.m_openDlg = new OpenFileDialog();
            this.SuspendLayout();
            this.m_labelMapset.AutoSize = true;
            this.m_labelMapset.Location = new Point(12, 15);
            this.m_labelMapset.Text = "Mapset:";
            this.m_mapsetCombo.Location = new Point(80, 12);
            this.m_mapsetCombo.Name = "m_mapsetCombo";
            this.m_mapsetCombo.Size = new Size(300, 21);
            this.m_mapsetCombo.SelectedMapsetChanged += new EventHandler(this.OnSelectedMapsetChanged);
            this.m_btnUpload.Location = new Point(80, 45);
            this.m_btnUpload.Name = "m_btnUpload";
            this.m_btnUpload.Size = new Size(95, 28);
            this.m_btnUpload.Text = "Upload...";
            this.m_btnUpload.Click += new EventHandler(this.OnUploadClick);
            this.m_btnUpdate.Location = new Point(182, 45);
            this.m_btnUpdate.Name = "m_btnUpdate";
            this.m_btnUpdate.Size = new Size(95, 28);
            this.m_btnUpdate.Text = "Update...";
            this.m_btnUpdate.Click += new EventHandler(this.OnUploadClick);
            this.m_btnDelete.Location = new Point(285, 45);
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_btnDelete.Size = new Size(95, 28);
            this.m_btnDelete.Text = "Delete";
            this.m_btnDelete.Click += new EventHandler(this.OnDeleteClick);
            this.m_progressBar.Location = new Point(80, 85);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new Size(300, 16);
            this.m_progressBar.Visible = false;
            this.m_openDlg.Filter = "Mapsets (*.zip)|*.zip|All files (*.*)|*.*";
            this.Controls.AddRange(new Control[] { this.m_labelMapset, this.m_mapsetCombo, this.m_btnUpload,
                this.m_btnUpdate, this.m_btnDelete, this.m_progressBar });
            this.Name = "MapsetConfig";
            this.Size = new Size(600, 400);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            // Only connect to the client at run time, so the designer never touches it.
            if (IsInRuntime && Client != null)
                m_mapsetCombo.SetClient(Client);
            base.OnLoad(e);
        }

        protected override void OnLoggedIn(EventArgs args)
        {
            base.OnLoggedIn(args);
            EnableButtons();
        }

        private void EnableButtons()
        {
            bool picked = m_mapsetCombo.SelectedMapset != null;
            m_btnUpdate.Enabled = picked && !m_progressBar.Visible;
            m_btnDelete.Enabled = picked && !m_progressBar.Visible;
            m_btnUpload.Enabled = !m_progressBar.Visible;
        }

        private void OnSelectedMapsetChanged(object sender, EventArgs e)
        {
            EnableButtons();
        }

        /// <summary>
        /// Upload adds a mapset named after the file; Update replaces the picked one.
        /// </summary>
        private void OnUploadClick(object sender, EventArgs e)
        {
            if (m_openDlg.ShowDialog(this) != DialogResult.OK)
                return;

            RCMapset existing = (sender == m_btnUpdate) ? m_mapsetCombo.SelectedMapset : null;
            string name = (existing != null) ? existing.Name : Path.GetFileNameWithoutExtension(m_openDlg.FileName);
            m_progressBar.Value = 0;
            m_progressBar.Visible = true;
            EnableButtons();
            m_mapsetCombo.UploadMapset(m_openDlg.FileName, name, (existing != null) ? existing.MapsetID : null,
                                       new RCProgressHandler(OnUploadProgress), null);
        }

        private void OnUploadProgress(object sender, RCProgressEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RCProgressHandler(OnUploadProgress), sender, e);
                return;
            }

            m_progressBar.Value = Math.Max(0, Math.Min(100, (int)(e.Progress.Value * 100)));
            if (!e.IsComplete)
                return;

            m_progressBar.Visible = false;
            EnableButtons();
            if (!e.Success)
                MessageBox.Show(this, e.Exception != null ? e.Exception.Message : m_btnUpload.Text,
                                m_btnUpload.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            RCMapset mapset = m_mapsetCombo.SelectedMapset;
            if (mapset == null)
                return;
            if (MessageBox.Show(this, "Delete " + mapset.Name + "?", m_btnDelete.Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                m_mapsetCombo.AsyncDeleteMapset(mapset.MapsetID);
        }
    }
}
