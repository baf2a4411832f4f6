namespace JaldeMex.CCTV.Activation
{
    partial class RCOfflineLicenseForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCOfflineLicenseForm));
            this.m_buttonSaveData = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_textPreamble = new System.Windows.Forms.TextBox();
            this.m_textDataLocation = new System.Windows.Forms.TextBox();
            this.m_buttonChangeDataLocation = new System.Windows.Forms.Button();
            this.m_groupSaveData = new System.Windows.Forms.GroupBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.m_groupSaveLicense = new System.Windows.Forms.GroupBox();
            this.textBox4 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_licenseCopyFrom = new System.Windows.Forms.TextBox();
            this.m_changeCopyFrom = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_buttonCopyLicense = new System.Windows.Forms.Button();
            this.m_licenseCopyTo = new System.Windows.Forms.TextBox();
            this.m_changeCopyTo = new System.Windows.Forms.Button();
            this.m_groupActivateLicense = new System.Windows.Forms.GroupBox();
            this.m_linkLicenseActivation = new System.Windows.Forms.LinkLabel();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.menuPopup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyLinkToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.browseToLinkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_tableMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_groupSaveData.SuspendLayout();
            this.m_groupSaveLicense.SuspendLayout();
            this.m_groupActivateLicense.SuspendLayout();
            this.menuPopup.SuspendLayout();
            this.m_tableMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonSaveData
            // 
            resources.ApplyResources(this.m_buttonSaveData, "m_buttonSaveData");
            this.m_buttonSaveData.Name = "m_buttonSaveData";
            this.m_buttonSaveData.UseVisualStyleBackColor = true;
            this.m_buttonSaveData.Click += new System.EventHandler(this.OnSaveLicenseDataClick);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_textPreamble
            // 
            this.m_textPreamble.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_textPreamble, "m_textPreamble");
            this.m_textPreamble.Name = "m_textPreamble";
            this.m_textPreamble.ReadOnly = true;
            this.m_textPreamble.TabStop = false;
            // 
            // m_textDataLocation
            // 
            resources.ApplyResources(this.m_textDataLocation, "m_textDataLocation");
            this.m_textDataLocation.Name = "m_textDataLocation";
            // 
            // m_buttonChangeDataLocation
            // 
            resources.ApplyResources(this.m_buttonChangeDataLocation, "m_buttonChangeDataLocation");
            this.m_buttonChangeDataLocation.Name = "m_buttonChangeDataLocation";
            this.m_buttonChangeDataLocation.UseVisualStyleBackColor = true;
            this.m_buttonChangeDataLocation.Click += new System.EventHandler(this.OnChangeDataLocationClick);
            // 
            // m_groupSaveData
            // 
            this.m_groupSaveData.Controls.Add(this.textBox1);
            this.m_groupSaveData.Controls.Add(this.m_textPreamble);
            this.m_groupSaveData.Controls.Add(this.m_buttonSaveData);
            this.m_groupSaveData.Controls.Add(this.m_textDataLocation);
            this.m_groupSaveData.Controls.Add(this.m_buttonChangeDataLocation);
            resources.ApplyResources(this.m_groupSaveData, "m_groupSaveData");
            this.m_groupSaveData.Name = "m_groupSaveData";
            this.m_groupSaveData.TabStop = false;
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TabStop = false;
            // 
            // m_groupSaveLicense
            // 
            this.m_groupSaveLicense.Controls.Add(this.textBox4);
            this.m_groupSaveLicense.Controls.Add(this.label2);
            this.m_groupSaveLicense.Controls.Add(this.m_licenseCopyFrom);
            this.m_groupSaveLicense.Controls.Add(this.m_changeCopyFrom);
            this.m_groupSaveLicense.Controls.Add(this.label1);
            this.m_groupSaveLicense.Controls.Add(this.m_buttonCopyLicense);
            this.m_groupSaveLicense.Controls.Add(this.m_licenseCopyTo);
            this.m_groupSaveLicense.Controls.Add(this.m_changeCopyTo);
            resources.ApplyResources(this.m_groupSaveLicense, "m_groupSaveLicense");
            this.m_groupSaveLicense.Name = "m_groupSaveLicense";
            this.m_groupSaveLicense.TabStop = false;
            // 
            // textBox4
            // 
            this.textBox4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox4, "textBox4");
            this.textBox4.Name = "textBox4";
            this.textBox4.ReadOnly = true;
            this.textBox4.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_licenseCopyFrom
            // 
            resources.ApplyResources(this.m_licenseCopyFrom, "m_licenseCopyFrom");
            this.m_licenseCopyFrom.Name = "m_licenseCopyFrom";
            // 
            // m_changeCopyFrom
            // 
            resources.ApplyResources(this.m_changeCopyFrom, "m_changeCopyFrom");
            this.m_changeCopyFrom.Name = "m_changeCopyFrom";
            this.m_changeCopyFrom.UseVisualStyleBackColor = true;
            this.m_changeCopyFrom.Click += new System.EventHandler(this.OnChangeCopyFromLocationClick);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_buttonCopyLicense
            // 
            resources.ApplyResources(this.m_buttonCopyLicense, "m_buttonCopyLicense");
            this.m_buttonCopyLicense.Name = "m_buttonCopyLicense";
            this.m_buttonCopyLicense.UseVisualStyleBackColor = true;
            this.m_buttonCopyLicense.Click += new System.EventHandler(this.OnSaveLicenseClick);
            // 
            // m_licenseCopyTo
            // 
            resources.ApplyResources(this.m_licenseCopyTo, "m_licenseCopyTo");
            this.m_licenseCopyTo.Name = "m_licenseCopyTo";
            this.m_licenseCopyTo.ReadOnly = true;
            // 
            // m_changeCopyTo
            // 
            resources.ApplyResources(this.m_changeCopyTo, "m_changeCopyTo");
            this.m_changeCopyTo.Name = "m_changeCopyTo";
            this.m_changeCopyTo.UseVisualStyleBackColor = true;
            this.m_changeCopyTo.Click += new System.EventHandler(this.OnChangeCopyToLocationClick);
            // 
            // m_groupActivateLicense
            // 
            this.m_groupActivateLicense.Controls.Add(this.m_linkLicenseActivation);
            this.m_groupActivateLicense.Controls.Add(this.textBox3);
            resources.ApplyResources(this.m_groupActivateLicense, "m_groupActivateLicense");
            this.m_groupActivateLicense.Name = "m_groupActivateLicense";
            this.m_groupActivateLicense.TabStop = false;
            // 
            // m_linkLicenseActivation
            // 
            resources.ApplyResources(this.m_linkLicenseActivation, "m_linkLicenseActivation");
            this.m_linkLicenseActivation.Name = "m_linkLicenseActivation";
            this.m_linkLicenseActivation.TabStop = true;
            this.m_linkLicenseActivation.Text = global::JaldeMex.CCTV.Activation.Properties.Settings.Default.OfflineActivationLink;
            this.m_linkLicenseActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnActivateLicenseLinkClicked);
            // 
            // textBox3
            // 
            this.textBox3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.textBox3, "textBox3");
            this.textBox3.Name = "textBox3";
            this.textBox3.ReadOnly = true;
            this.textBox3.TabStop = false;
            // 
            // menuPopup
            // 
            this.menuPopup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyLinkToClipboardToolStripMenuItem,
            this.browseToLinkToolStripMenuItem});
            this.menuPopup.Name = "menuCopyToClip";
            resources.ApplyResources(this.menuPopup, "menuPopup");
            // 
            // copyLinkToClipboardToolStripMenuItem
            // 
            this.copyLinkToClipboardToolStripMenuItem.Name = "copyLinkToClipboardToolStripMenuItem";
            resources.ApplyResources(this.copyLinkToClipboardToolStripMenuItem, "copyLinkToClipboardToolStripMenuItem");
            this.copyLinkToClipboardToolStripMenuItem.Click += new System.EventHandler(this.OnCopyLinkToClipboard);
            // 
            // browseToLinkToolStripMenuItem
            // 
            this.browseToLinkToolStripMenuItem.Name = "browseToLinkToolStripMenuItem";
            resources.ApplyResources(this.browseToLinkToolStripMenuItem, "browseToLinkToolStripMenuItem");
            this.browseToLinkToolStripMenuItem.Click += new System.EventHandler(this.OnBrowseLink);
            // 
            // m_tableMain
            // 
            resources.ApplyResources(this.m_tableMain, "m_tableMain");
            this.m_tableMain.Controls.Add(this.m_groupActivateLicense, 0, 1);
            this.m_tableMain.Controls.Add(this.m_groupSaveData, 0, 0);
            this.m_tableMain.Controls.Add(this.m_groupSaveLicense, 0, 2);
            this.m_tableMain.Name = "m_tableMain";
            // 
            // RCOfflineLicenseForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_tableMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RCOfflineLicenseForm";
            this.ShowIcon = false;
            this.m_groupSaveData.ResumeLayout(false);
            this.m_groupSaveData.PerformLayout();
            this.m_groupSaveLicense.ResumeLayout(false);
            this.m_groupSaveLicense.PerformLayout();
            this.m_groupActivateLicense.ResumeLayout(false);
            this.m_groupActivateLicense.PerformLayout();
            this.menuPopup.ResumeLayout(false);
            this.m_tableMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
