namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    partial class AuditConfig
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuditConfig));
            this.m_splitContainer = new System.Windows.Forms.SplitContainer();
            this.m_auditListView = new JaldeMex.CCTV.UI.RCAuditTrailListView();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_statusMsg = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_statusProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.m_statusQueryCount = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_statusDispCount = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_auditDetails = new JaldeMex.CCTV.UI.RCAuditTrailDetails();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.m_groupFilter = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_comboEventType = new System.Windows.Forms.ComboBox();
            this.m_dtStartTime = new System.Windows.Forms.DateTimePicker();
            this.m_dtEndTime = new System.Windows.Forms.DateTimePicker();
            this.m_btnExport = new System.Windows.Forms.Button();
            this.m_btnClearAudit = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_buttonRefresh = new System.Windows.Forms.Button();
            this.panelTop = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_lblProfile = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_btnSet = new System.Windows.Forms.Button();
            this.m_btnEdit = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.m_auditProfiles = new JaldeMex.CCTV.UI.RCAuditProfileCombo();
            this.m_splitContainer.Panel1.SuspendLayout();
            this.m_splitContainer.Panel2.SuspendLayout();
            this.m_splitContainer.SuspendLayout();
            this.m_statusStrip.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.m_groupFilter.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_splitContainer
            // 
            resources.ApplyResources(this.m_splitContainer, "m_splitContainer");
            this.m_splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.m_splitContainer.Name = "m_splitContainer";
            // 
            // m_splitContainer.Panel1
            // 
            this.m_splitContainer.Panel1.Controls.Add(this.m_auditListView);
            this.m_splitContainer.Panel1.Controls.Add(this.m_statusStrip);
            resources.ApplyResources(this.m_splitContainer.Panel1, "m_splitContainer.Panel1");
            // 
            // m_splitContainer.Panel2
            // 
            this.m_splitContainer.Panel2.Controls.Add(this.m_auditDetails);
            resources.ApplyResources(this.m_splitContainer.Panel2, "m_splitContainer.Panel2");
            // 
            // m_auditListView
            // 
            this.m_auditListView.DefaultQueryTime = System.TimeSpan.Parse("00:05:00");
            resources.ApplyResources(this.m_auditListView, "m_auditListView");
            this.m_auditListView.Name = "m_auditListView";
            this.m_auditListView.QueryStarting += new System.ComponentModel.CancelEventHandler(this.OnQueryStarting);
            this.m_auditListView.ClearFailure += new JaldeMex.CCTV.UI.RCErrorHandler(this.OnClearFailure);
            this.m_auditListView.ClearComplete += new System.EventHandler(this.OnClearComplete);
            this.m_auditListView.QueryComplete += new System.EventHandler(this.OnQueryComplete);
            this.m_auditListView.QueryFailure += new JaldeMex.CCTV.UI.RCErrorHandler(this.OnQueryFailure);
            this.m_auditListView.ClearStarting += new System.ComponentModel.CancelEventHandler(this.OnClearStarting);
            this.m_auditListView.SelectedEntryChanged += new System.EventHandler(this.OnListSelectedEntryChanged);
            this.m_auditListView.QueryRetrieved += new System.ComponentModel.CancelEventHandler(this.OnQueryRetrieved);
            this.m_auditListView.QueryCounted += new System.ComponentModel.CancelEventHandler(this.OnQueryCounted);
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_statusMsg,
            this.m_statusProgress,
            this.m_statusQueryCount,
            this.m_statusDispCount});
            resources.ApplyResources(this.m_statusStrip, "m_statusStrip");
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.m_statusStrip.SizingGrip = false;
            // 
            // m_statusMsg
            // 
            this.m_statusMsg.Name = "m_statusMsg";
            resources.ApplyResources(this.m_statusMsg, "m_statusMsg");
            this.m_statusMsg.Spring = true;
            // 
            // m_statusProgress
            // 
            this.m_statusProgress.Name = "m_statusProgress";
            resources.ApplyResources(this.m_statusProgress, "m_statusProgress");
            // 
            // m_statusQueryCount
            // 
            this.m_statusQueryCount.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.m_statusQueryCount.Name = "m_statusQueryCount";
            resources.ApplyResources(this.m_statusQueryCount, "m_statusQueryCount");
            // 
            // m_statusDispCount
            // 
            this.m_statusDispCount.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.m_statusDispCount.Name = "m_statusDispCount";
            resources.ApplyResources(this.m_statusDispCount, "m_statusDispCount");
            // 
            // m_auditDetails
            // 
            this.m_auditDetails.AuditEntry = null;
            resources.ApplyResources(this.m_auditDetails, "m_auditDetails");
            this.m_auditDetails.Name = "m_auditDetails";
            // 
            // panelBottom
            // 
            this.panelBottom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelBottom.Controls.Add(this.m_groupFilter);
            this.panelBottom.Controls.Add(this.m_btnExport);
            this.panelBottom.Controls.Add(this.m_btnClearAudit);
            this.panelBottom.Controls.Add(this.m_btnCancel);
            this.panelBottom.Controls.Add(this.m_buttonRefresh);
            resources.ApplyResources(this.panelBottom, "panelBottom");
            this.panelBottom.Name = "panelBottom";
            // 
            // m_groupFilter
            // 
            this.m_groupFilter.Controls.Add(this.label3);
            this.m_groupFilter.Controls.Add(this.label2);
            this.m_groupFilter.Controls.Add(this.label1);
            this.m_groupFilter.Controls.Add(this.m_comboEventType);
            this.m_groupFilter.Controls.Add(this.m_dtStartTime);
            this.m_groupFilter.Controls.Add(this.m_dtEndTime);
            resources.ApplyResources(this.m_groupFilter, "m_groupFilter");
            this.m_groupFilter.Name = "m_groupFilter";
            this.m_groupFilter.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_comboEventType
            // 
            this.m_comboEventType.FormattingEnabled = true;
            this.m_comboEventType.Items.AddRange(new object[] {
            resources.GetString("m_comboEventType.Items")});
            resources.ApplyResources(this.m_comboEventType, "m_comboEventType");
            this.m_comboEventType.Name = "m_comboEventType";
            // 
            // m_dtStartTime
            // 
            this.m_dtStartTime.Checked = false;
            resources.ApplyResources(this.m_dtStartTime, "m_dtStartTime");
            this.m_dtStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtStartTime.Name = "m_dtStartTime";
            this.m_dtStartTime.ShowCheckBox = true;
            // 
            // m_dtEndTime
            // 
            this.m_dtEndTime.Checked = false;
            resources.ApplyResources(this.m_dtEndTime, "m_dtEndTime");
            this.m_dtEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtEndTime.Name = "m_dtEndTime";
            this.m_dtEndTime.ShowCheckBox = true;
            // 
            // m_btnExport
            // 
            resources.ApplyResources(this.m_btnExport, "m_btnExport");
            this.m_btnExport.Name = "m_btnExport";
            this.m_btnExport.UseVisualStyleBackColor = false;
            this.m_btnExport.Click += new System.EventHandler(this.OnExportClick);
            // 
            // m_btnClearAudit
            // 
            resources.ApplyResources(this.m_btnClearAudit, "m_btnClearAudit");
            this.m_btnClearAudit.Name = "m_btnClearAudit";
            this.m_btnClearAudit.UseVisualStyleBackColor = false;
            this.m_btnClearAudit.Click += new System.EventHandler(this.OnClearAuditClick);
            // 
            // m_btnCancel
            // 
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.audit_cancel;
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Click += new System.EventHandler(this.OnCancelClick);
            // 
            // m_buttonRefresh
            // 
            resources.ApplyResources(this.m_buttonRefresh, "m_buttonRefresh");
            this.m_buttonRefresh.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.audit_refresh;
            this.m_buttonRefresh.Name = "m_buttonRefresh";
            this.m_buttonRefresh.Click += new System.EventHandler(this.OnButtonRefreshClick);
            // 
            // panelTop
            // 
            this.panelTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelTop.Controls.Add(this.groupBox2);
            resources.ApplyResources(this.panelTop, "panelTop");
            this.panelTop.Name = "panelTop";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_lblProfile);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.m_btnSet);
            this.groupBox2.Controls.Add(this.m_btnEdit);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.m_auditProfiles);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // m_lblProfile
            // 
            resources.ApplyResources(this.m_lblProfile, "m_lblProfile");
            this.m_lblProfile.Name = "m_lblProfile";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_btnSet
            // 
            resources.ApplyResources(this.m_btnSet, "m_btnSet");
            this.m_btnSet.Name = "m_btnSet";
            this.m_btnSet.UseVisualStyleBackColor = true;
            this.m_btnSet.Click += new System.EventHandler(this.OnSetProfileClick);
            // 
            // m_btnEdit
            // 
            resources.ApplyResources(this.m_btnEdit, "m_btnEdit");
            this.m_btnEdit.Name = "m_btnEdit";
            this.m_btnEdit.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_auditProfiles
            // 
            resources.ApplyResources(this.m_auditProfiles, "m_auditProfiles");
            this.m_auditProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_auditProfiles.Name = "m_auditProfiles";
            this.m_auditProfiles.SelectedProfileChanged += new System.EventHandler(this.OnSelectedProfileChanged);
            // 
            // AuditConfig
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.m_splitContainer);
            this.Controls.Add(this.panelBottom);
            this.Name = "AuditConfig";
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel1.PerformLayout();
            this.m_splitContainer.Panel2.ResumeLayout(false);
            this.m_splitContainer.ResumeLayout(false);
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.panelBottom.ResumeLayout(false);
            this.m_groupFilter.ResumeLayout(false);
            this.m_groupFilter.PerformLayout();
            this.panelTop.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private JaldeMex.CCTV.UI.RCAuditTrailListView m_auditListView;
        private JaldeMex.CCTV.UI.RCAuditTrailDetails m_auditDetails;
        private System.Windows.Forms.SplitContainer m_splitContainer;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Button m_buttonRefresh;
        private System.Windows.Forms.StatusStrip m_statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel m_statusMsg;
        private System.Windows.Forms.ToolStripProgressBar m_statusProgress;
        private System.Windows.Forms.ToolStripStatusLabel m_statusQueryCount;
        private System.Windows.Forms.ToolStripStatusLabel m_statusDispCount;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnClearAudit;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label m_lblProfile;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button m_btnSet;
        private System.Windows.Forms.Button m_btnEdit;
        private System.Windows.Forms.Label label5;
        private JaldeMex.CCTV.UI.RCAuditProfileCombo m_auditProfiles;
        private System.Windows.Forms.Button m_btnExport;
        private System.Windows.Forms.ComboBox m_comboEventType;
        private System.Windows.Forms.DateTimePicker m_dtEndTime;
        private System.Windows.Forms.DateTimePicker m_dtStartTime;
        private System.Windows.Forms.GroupBox m_groupFilter;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
    }
}
