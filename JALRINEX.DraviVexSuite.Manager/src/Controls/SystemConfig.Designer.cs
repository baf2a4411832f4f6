namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    partial class SystemConfig
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemConfig));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.m_btnReset = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_btnDelete = new System.Windows.Forms.Button();
            this.m_btnEdit = new System.Windows.Forms.Button();
            this.m_btnAddClient = new System.Windows.Forms.Button();
            this.m_devTree = new JaldeMex.CCTV.UI.RCDeviceTree();
            this.il16x16 = new System.Windows.Forms.ImageList(this.components);
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnApply = new System.Windows.Forms.Button();
            this.m_btnAddSetting = new System.Windows.Forms.Button();
            this.m_btnImportExport = new System.Windows.Forms.Button();
            this.m_btnAbout = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_flDevParams = new JaldeMex.CCTV.UI.RCFlowList();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.splitContainer1);
            this.groupBox1.Controls.Add(this.m_devTree);
            this.groupBox1.Controls.Add(this.label5);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.m_btnReset);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanel2);
            // 
            // m_btnReset
            // 
            resources.ApplyResources(this.m_btnReset, "m_btnReset");
            this.m_btnReset.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnReset.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnReset.Name = "m_btnReset";
            this.m_btnReset.UseVisualStyleBackColor = false;
            this.m_btnReset.Click += new System.EventHandler(this.OnResetClick);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.m_btnDelete);
            this.flowLayoutPanel2.Controls.Add(this.m_btnEdit);
            this.flowLayoutPanel2.Controls.Add(this.m_btnAddClient);
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // m_btnDelete
            // 
            resources.ApplyResources(this.m_btnDelete, "m_btnDelete");
            this.m_btnDelete.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnDelete.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_toolTip.SetToolTip(this.m_btnDelete, resources.GetString("m_btnDelete.ToolTip"));
            this.m_btnDelete.UseVisualStyleBackColor = false;
            this.m_btnDelete.Click += new System.EventHandler(this.OnDeleteClick);
            // 
            // m_btnEdit
            // 
            resources.ApplyResources(this.m_btnEdit, "m_btnEdit");
            this.m_btnEdit.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnEdit.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnEdit.Name = "m_btnEdit";
            this.m_toolTip.SetToolTip(this.m_btnEdit, resources.GetString("m_btnEdit.ToolTip"));
            this.m_btnEdit.UseVisualStyleBackColor = false;
            this.m_btnEdit.Click += new System.EventHandler(this.OnEditClick);
            // 
            // m_btnAddClient
            // 
            resources.ApplyResources(this.m_btnAddClient, "m_btnAddClient");
            this.m_btnAddClient.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnAddClient.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnAddClient.Name = "m_btnAddClient";
            this.m_toolTip.SetToolTip(this.m_btnAddClient, resources.GetString("m_btnAddClient.ToolTip"));
            this.m_btnAddClient.UseVisualStyleBackColor = false;
            this.m_btnAddClient.Click += new System.EventHandler(this.OnAddClientClick);
            // 
            // m_devTree
            // 
            this.m_devTree.AllowDrop = true;
            this.m_devTree.BackColor = System.Drawing.Color.White;
            this.m_devTree.CameraIcon = 1;
            this.m_devTree.ComplexDeviceIcon = 3;
            resources.ApplyResources(this.m_devTree, "m_devTree");
            this.m_devTree.EventSourceIcon = 2;
            this.m_devTree.GroupIcon = 0;
            this.m_devTree.ImageList = this.il16x16;
            this.m_devTree.MonitorIcon = 5;
            this.m_devTree.Name = "m_devTree";
            this.m_devTree.OutputIcon = 6;
            this.m_devTree.PtzIcon = 4;
            this.m_devTree.RootIcon = 0;
            this.m_devTree.SelectedCameraIcon = 1;
            this.m_devTree.SelectedComplexDeviceIcon = 3;
            this.m_devTree.SelectedDevice = null;
            this.m_devTree.SelectedEventSourceIcon = 2;
            this.m_devTree.SelectedGroupIcon = 0;
            this.m_devTree.SelectedMonitorIcon = 5;
            this.m_devTree.SelectedOutputIcon = 6;
            this.m_devTree.SelectedPtzIcon = 4;
            this.m_devTree.SelectedRootIcon = 0;
            this.m_devTree.SelectedTriggerIcon = 2;
            this.m_devTree.SelectedUnknownIcon = 6;
            this.m_devTree.TriggerIcon = 2;
            this.m_devTree.UnknownIcon = 6;
            this.m_devTree.Load += new System.EventHandler(this.OnTreeLoad);
            this.m_devTree.RootSelected += new System.EventHandler(this.OnTreeRootSelected);
            this.m_devTree.DeviceSelected += new System.EventHandler(this.OnTreeDeviceSelected);
            // 
            // il16x16
            // 
            this.il16x16.Images.AddStrip((System.Drawing.Image)resources.GetObject("il16x16.ImageStream"));
            this.il16x16.TransparentColor = System.Drawing.Color.Transparent;
            this.il16x16.Images.SetKeyName(0, "group");
            this.il16x16.Images.SetKeyName(1, "camera");
            this.il16x16.Images.SetKeyName(2, "trigger");
            this.il16x16.Images.SetKeyName(3, "complex");
            this.il16x16.Images.SetKeyName(4, "ptz");
            this.il16x16.Images.SetKeyName(5, "monitor");
            this.il16x16.Images.SetKeyName(6, "unknown");
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.m_toolTip.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.flowLayoutPanel1);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.m_btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.m_btnApply);
            this.flowLayoutPanel1.Controls.Add(this.m_btnAddSetting);
            this.flowLayoutPanel1.Controls.Add(this.m_btnImportExport);
            this.flowLayoutPanel1.Controls.Add(this.m_btnAbout);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // m_btnCancel
            // 
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = false;
            this.m_btnCancel.Click += new System.EventHandler(this.OnCancelClick);
            // 
            // m_btnApply
            // 
            resources.ApplyResources(this.m_btnApply, "m_btnApply");
            this.m_btnApply.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnApply.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnApply.Name = "m_btnApply";
            this.m_btnApply.UseVisualStyleBackColor = false;
            this.m_btnApply.Click += new System.EventHandler(this.OnApply);
            // 
            // m_btnAddSetting
            // 
            resources.ApplyResources(this.m_btnAddSetting, "m_btnAddSetting");
            this.m_btnAddSetting.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnAddSetting.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnAddSetting.Name = "m_btnAddSetting";
            this.m_btnAddSetting.UseVisualStyleBackColor = false;
            this.m_btnAddSetting.Click += new System.EventHandler(this.OnAddSettingClick);
            // 
            // m_btnImportExport
            // 
            resources.ApplyResources(this.m_btnImportExport, "m_btnImportExport");
            this.m_btnImportExport.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnImportExport.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnImportExport.Name = "m_btnImportExport";
            this.m_btnImportExport.UseVisualStyleBackColor = false;
            this.m_btnImportExport.Click += new System.EventHandler(this.OnImportExportClick);
            // 
            // m_btnAbout
            // 
            resources.ApplyResources(this.m_btnAbout, "m_btnAbout");
            this.m_btnAbout.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.m_btnAbout.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnAbout.Name = "m_btnAbout";
            this.m_btnAbout.UseVisualStyleBackColor = false;
            this.m_btnAbout.Click += new System.EventHandler(this.OnAboutClick);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.m_flDevParams);
            this.panel1.Name = "panel1";
            // 
            // m_flDevParams
            // 
            resources.ApplyResources(this.m_flDevParams, "m_flDevParams");
            this.m_flDevParams.ExpandItems = true;
            this.m_flDevParams.HighlightList = false;
            this.m_flDevParams.HightLightColor = System.Drawing.Color.Empty;
            this.m_flDevParams.MinimumSize = new System.Drawing.Size(450, 100);
            this.m_flDevParams.Name = "m_flDevParams";
            // 
            // SystemConfig
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(648, 400);
            this.Name = "SystemConfig";
            this.groupBox1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button m_btnApply;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnAddClient;
        private System.Windows.Forms.Button m_btnDelete;
        private System.Windows.Forms.Button m_btnEdit;
        private JaldeMex.CCTV.UI.RCDeviceTree m_devTree;
        private System.Windows.Forms.ImageList il16x16;
        private System.Windows.Forms.ToolTip m_toolTip;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel1;
        private JaldeMex.CCTV.UI.RCFlowList m_flDevParams;
        private System.Windows.Forms.Button m_btnAddSetting;
        private System.Windows.Forms.Button m_btnReset;
        private System.Windows.Forms.Button m_btnAbout;
        private System.Windows.Forms.Button m_btnImportExport;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
    }
}
