namespace JaldeMex.CCTV.Activation
{
    partial class RCLicenseUpgradeControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCLicenseUpgradeControl));
            this.m_linkOfflineActivation = new System.Windows.Forms.LinkLabel();
            this.m_groupActivateLicense = new System.Windows.Forms.GroupBox();
            this.m_textPreamble = new System.Windows.Forms.TextBox();
            this.m_buttonActivate = new System.Windows.Forms.Button();
            this.m_textActivation = new System.Windows.Forms.TextBox();
            this.m_labelActivation = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_currentLicenses = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.m_groupRelicense = new System.Windows.Forms.GroupBox();
            this.m_linkOfflineActivationRelicense = new System.Windows.Forms.LinkLabel();
            this.m_textPreambleRelicense = new System.Windows.Forms.TextBox();
            this.m_buttonActivateRelicense = new System.Windows.Forms.Button();
            this.m_textActivationRelicense = new System.Windows.Forms.TextBox();
            this.m_labelActivationRelicense = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_restartApp = new System.Windows.Forms.CheckBox();
            this.m_groupActivateLicense.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.m_groupRelicense.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_linkOfflineActivation
            // 
            resources.ApplyResources(this.m_linkOfflineActivation, "m_linkOfflineActivation");
            this.m_linkOfflineActivation.Name = "m_linkOfflineActivation";
            this.m_linkOfflineActivation.TabStop = true;
            this.m_linkOfflineActivation.UseCompatibleTextRendering = true;
            this.m_linkOfflineActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOfflineActivationLinkClick);
            // 
            // m_groupActivateLicense
            // 
            resources.ApplyResources(this.m_groupActivateLicense, "m_groupActivateLicense");
            this.m_groupActivateLicense.Controls.Add(this.m_linkOfflineActivation);
            this.m_groupActivateLicense.Controls.Add(this.m_textPreamble);
            this.m_groupActivateLicense.Controls.Add(this.m_buttonActivate);
            this.m_groupActivateLicense.Controls.Add(this.m_textActivation);
            this.m_groupActivateLicense.Controls.Add(this.m_labelActivation);
            this.m_groupActivateLicense.Controls.Add(this.label3);
            this.m_groupActivateLicense.Name = "m_groupActivateLicense";
            this.m_groupActivateLicense.TabStop = false;
            // 
            // m_textPreamble
            // 
            this.m_textPreamble.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_textPreamble, "m_textPreamble");
            this.m_textPreamble.Name = "m_textPreamble";
            this.m_textPreamble.ReadOnly = true;
            this.m_textPreamble.TabStop = false;
            // 
            // m_buttonActivate
            // 
            resources.ApplyResources(this.m_buttonActivate, "m_buttonActivate");
            this.m_buttonActivate.Name = "m_buttonActivate";
            this.m_buttonActivate.UseVisualStyleBackColor = true;
            this.m_buttonActivate.Click += new System.EventHandler(this.OnButtonActivateClick);
            // 
            // m_textActivation
            // 
            resources.ApplyResources(this.m_textActivation, "m_textActivation");
            this.m_textActivation.Name = "m_textActivation";
            // 
            // m_labelActivation
            // 
            resources.ApplyResources(this.m_labelActivation, "m_labelActivation");
            this.m_labelActivation.Name = "m_labelActivation";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.m_currentLicenses);
            this.groupBox1.Controls.Add(this.textBox1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_currentLicenses
            // 
            resources.ApplyResources(this.m_currentLicenses, "m_currentLicenses");
            this.m_currentLicenses.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.m_currentLicenses.Name = "m_currentLicenses";
            this.m_currentLicenses.UseCompatibleStateImageBehavior = false;
            this.m_currentLicenses.View = System.Windows.Forms.View.Details;
            this.m_currentLicenses.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnCurrentLicensesMouseClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TabStop = false;
            // 
            // m_groupRelicense
            // 
            resources.ApplyResources(this.m_groupRelicense, "m_groupRelicense");
            this.m_groupRelicense.Controls.Add(this.m_linkOfflineActivationRelicense);
            this.m_groupRelicense.Controls.Add(this.m_textPreambleRelicense);
            this.m_groupRelicense.Controls.Add(this.m_buttonActivateRelicense);
            this.m_groupRelicense.Controls.Add(this.m_textActivationRelicense);
            this.m_groupRelicense.Controls.Add(this.m_labelActivationRelicense);
            this.m_groupRelicense.Controls.Add(this.label2);
            this.m_groupRelicense.Name = "m_groupRelicense";
            this.m_groupRelicense.TabStop = false;
            // 
            // m_linkOfflineActivationRelicense
            // 
            resources.ApplyResources(this.m_linkOfflineActivationRelicense, "m_linkOfflineActivationRelicense");
            this.m_linkOfflineActivationRelicense.Name = "m_linkOfflineActivationRelicense";
            this.m_linkOfflineActivationRelicense.TabStop = true;
            this.m_linkOfflineActivationRelicense.UseCompatibleTextRendering = true;
            this.m_linkOfflineActivationRelicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOfflineActivationRelicenseLinkClick);
            // 
            // m_textPreambleRelicense
            // 
            this.m_textPreambleRelicense.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_textPreambleRelicense, "m_textPreambleRelicense");
            this.m_textPreambleRelicense.Name = "m_textPreambleRelicense";
            this.m_textPreambleRelicense.ReadOnly = true;
            this.m_textPreambleRelicense.TabStop = false;
            // 
            // m_buttonActivateRelicense
            // 
            resources.ApplyResources(this.m_buttonActivateRelicense, "m_buttonActivateRelicense");
            this.m_buttonActivateRelicense.Name = "m_buttonActivateRelicense";
            this.m_buttonActivateRelicense.UseVisualStyleBackColor = true;
            this.m_buttonActivateRelicense.Click += new System.EventHandler(this.OnButtonRelicenseClick);
            // 
            // m_textActivationRelicense
            // 
            resources.ApplyResources(this.m_textActivationRelicense, "m_textActivationRelicense");
            this.m_textActivationRelicense.Name = "m_textActivationRelicense";
            // 
            // m_labelActivationRelicense
            // 
            resources.ApplyResources(this.m_labelActivationRelicense, "m_labelActivationRelicense");
            this.m_labelActivationRelicense.Name = "m_labelActivationRelicense";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_restartApp
            // 
            resources.ApplyResources(this.m_restartApp, "m_restartApp");
            this.m_restartApp.Checked = true;
            this.m_restartApp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_restartApp.Name = "m_restartApp";
            this.m_restartApp.UseVisualStyleBackColor = true;
            // 
            // RCLicenseUpgradeControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_restartApp);
            this.Controls.Add(this.m_groupRelicense);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_groupActivateLicense);
            this.Name = "RCLicenseUpgradeControl";
            this.m_groupActivateLicense.ResumeLayout(false);
            this.m_groupActivateLicense.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.m_groupRelicense.ResumeLayout(false);
            this.m_groupRelicense.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.LinkLabel m_linkOfflineActivation;
        private System.Windows.Forms.GroupBox m_groupActivateLicense;
        private System.Windows.Forms.TextBox m_textPreamble;
        private System.Windows.Forms.Button m_buttonActivate;
        private System.Windows.Forms.TextBox m_textActivation;
        private System.Windows.Forms.Label m_labelActivation;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.ListView m_currentLicenses;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.GroupBox m_groupRelicense;
        private System.Windows.Forms.TextBox m_textPreambleRelicense;
        private System.Windows.Forms.Button m_buttonActivateRelicense;
        private System.Windows.Forms.TextBox m_textActivationRelicense;
        private System.Windows.Forms.Label m_labelActivationRelicense;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel m_linkOfflineActivationRelicense;
        private System.Windows.Forms.CheckBox m_restartApp;
    }
}
