namespace JaldeMex.CCTV.UI.AuditTrail
{
    partial class RCAuditTrailListSelector
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCAuditTrailListSelector));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.m_rcAuditTrailListView = new JaldeMex.CCTV.UI.RCAuditTrailListView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_btnGetQueryCount = new System.Windows.Forms.Button();
            this.m_btnRefresh = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.m_dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.m_dtpEndTime = new System.Windows.Forms.DateTimePicker();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.MinimumSize = new System.Drawing.Size(290, 125);
            this.panel1.Name = "panel1";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.m_rcAuditTrailListView);
            this.panel3.Name = "panel3";
            // 
            // m_rcAuditTrailListView
            // 
            this.m_rcAuditTrailListView.DefaultQueryTime = System.TimeSpan.Parse("00:05:00");
            resources.ApplyResources(this.m_rcAuditTrailListView, "m_rcAuditTrailListView");
            this.m_rcAuditTrailListView.Name = "m_rcAuditTrailListView";
            this.m_rcAuditTrailListView.QueryStarting += new System.ComponentModel.CancelEventHandler(this.OnAuditQueryStarting);
            this.m_rcAuditTrailListView.QueryComplete += new System.EventHandler(this.OnAuditQueryComplete);
            this.m_rcAuditTrailListView.QueryFailure += new RCErrorHandler(this.OnAuditQueryFailure);
            this.m_rcAuditTrailListView.Error += new RCErrorHandler(this.OnAuditListError);
            this.m_rcAuditTrailListView.QueryRetrieved += new System.ComponentModel.CancelEventHandler(this.OnAuditQueryRetrieved);
            this.m_rcAuditTrailListView.QueryCounted += new System.ComponentModel.CancelEventHandler(this.OnAuditQueryCounted);
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.m_btnGetQueryCount);
            this.panel2.Controls.Add(this.m_btnRefresh);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.m_dtpStartTime);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.m_dtpEndTime);
            this.panel2.MinimumSize = new System.Drawing.Size(285, 58);
            this.panel2.Name = "panel2";
            // 
            // m_btnGetQueryCount
            // 
            resources.ApplyResources(this.m_btnGetQueryCount, "m_btnGetQueryCount");
            this.m_btnGetQueryCount.Name = "m_btnGetQueryCount";
            this.m_btnGetQueryCount.UseVisualStyleBackColor = true;
            this.m_btnGetQueryCount.Click += new System.EventHandler(this.OnGetQueryCountClick);
            // 
            // m_btnRefresh
            // 
            resources.ApplyResources(this.m_btnRefresh, "m_btnRefresh");
            this.m_btnRefresh.Name = "m_btnRefresh";
            this.m_btnRefresh.UseVisualStyleBackColor = true;
            this.m_btnRefresh.Click += new System.EventHandler(this.OnQueryClick);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_dtpStartTime
            // 
            resources.ApplyResources(this.m_dtpStartTime, "m_dtpStartTime");
            this.m_dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtpStartTime.Name = "m_dtpStartTime";
            this.m_dtpStartTime.ValueChanged += new System.EventHandler(this.OnDateTimePickerChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_dtpEndTime
            // 
            resources.ApplyResources(this.m_dtpEndTime, "m_dtpEndTime");
            this.m_dtpEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_dtpEndTime.Name = "m_dtpEndTime";
            this.m_dtpEndTime.ValueChanged += new System.EventHandler(this.OnDateTimePickerChanged);
            // 
            // RCAuditTrailListSelector
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(290, 125);
            this.Name = "RCAuditTrailListSelector";
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private RCAuditTrailListView m_rcAuditTrailListView;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button m_btnGetQueryCount;
        private System.Windows.Forms.Button m_btnRefresh;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker m_dtpStartTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker m_dtpEndTime;
    }
}
