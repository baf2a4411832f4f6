namespace JaldeMex.CCTV.Server.Store
{
  partial class RCDbSetupForm
  {

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Used for skip button.
    /// </summary>
    private System.Windows.Forms.Button buttonSkip;

    /// <summary>
    /// Used for cancel button.
    /// </summary>
    private System.Windows.Forms.Button buttonCancel;

    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ComboBox m_cmbSQLServers;
    private System.Windows.Forms.CheckBox chkWindowsAuth;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.TextBox txtUserName;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.TextBox m_txtLocalServer;
    private System.Windows.Forms.Label labelPassword;
    private System.Windows.Forms.Label labelUserName;
    private System.Windows.Forms.Label m_labelInfo1;
    private System.Windows.Forms.Label m_labelInfo2;
    private System.Windows.Forms.GroupBox m_groupMain;
    private System.Windows.Forms.GroupBox m_groupMessages;
    private System.Windows.Forms.Panel m_panelSettings;
    private System.Windows.Forms.TextBox m_statusText;
    private System.Windows.Forms.ToolTip m_toolTip;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Button m_buttonOK;
    private System.Windows.Forms.ComboBox m_cmbDatabases;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCDbSetupForm));
      this.buttonSkip = new System.Windows.Forms.Button();
      this.m_buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.m_groupMain = new System.Windows.Forms.GroupBox();
      this.m_labelInfo2 = new System.Windows.Forms.Label();
      this.m_panelSettings = new System.Windows.Forms.Panel();
      this.m_statusText = new System.Windows.Forms.TextBox();
      this.chkWindowsAuth = new System.Windows.Forms.CheckBox();
      this.labelUserName = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.m_txtLocalServer = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.m_cmbSQLServers = new System.Windows.Forms.ComboBox();
      this.labelPassword = new System.Windows.Forms.Label();
      this.txtPassword = new System.Windows.Forms.TextBox();
      this.txtUserName = new System.Windows.Forms.TextBox();
      this.m_cmbDatabases = new System.Windows.Forms.ComboBox();
      this.m_labelInfo1 = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.m_groupMessages = new System.Windows.Forms.GroupBox();
      this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.m_groupMain.SuspendLayout();
      this.m_panelSettings.SuspendLayout();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // buttonSkip
      // 
      resources.ApplyResources(this.buttonSkip, "buttonSkip");
      this.buttonSkip.DialogResult = System.Windows.Forms.DialogResult.Ignore;
      this.buttonSkip.Name = "buttonSkip";
      // 
      // m_buttonOK
      // 
      resources.ApplyResources(this.m_buttonOK, "m_buttonOK");
      this.m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_buttonOK.Name = "m_buttonOK";
      // 
      // buttonCancel
      // 
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Name = "buttonCancel";
      // 
      // m_groupMain
      // 
      this.m_groupMain.Controls.Add(this.m_labelInfo2);
      this.m_groupMain.Controls.Add(this.m_panelSettings);
      this.m_groupMain.Controls.Add(this.m_labelInfo1);
      resources.ApplyResources(this.m_groupMain, "m_groupMain");
      this.m_groupMain.Name = "m_groupMain";
      this.m_groupMain.TabStop = false;
      // 
      // m_labelInfo2
      // 
      resources.ApplyResources(this.m_labelInfo2, "m_labelInfo2");
      this.m_labelInfo2.Name = "m_labelInfo2";
      // 
      // m_panelSettings
      // 
      this.m_panelSettings.Controls.Add(this.m_statusText);
      this.m_panelSettings.Controls.Add(this.chkWindowsAuth);
      this.m_panelSettings.Controls.Add(this.labelUserName);
      this.m_panelSettings.Controls.Add(this.label2);
      this.m_panelSettings.Controls.Add(this.label6);
      this.m_panelSettings.Controls.Add(this.m_txtLocalServer);
      this.m_panelSettings.Controls.Add(this.label4);
      this.m_panelSettings.Controls.Add(this.label5);
      this.m_panelSettings.Controls.Add(this.m_cmbSQLServers);
      this.m_panelSettings.Controls.Add(this.labelPassword);
      this.m_panelSettings.Controls.Add(this.txtPassword);
      this.m_panelSettings.Controls.Add(this.txtUserName);
      this.m_panelSettings.Controls.Add(this.m_cmbDatabases);
      resources.ApplyResources(this.m_panelSettings, "m_panelSettings");
      this.m_panelSettings.Name = "m_panelSettings";
      // 
      // m_statusText
      // 
      this.m_statusText.BorderStyle = System.Windows.Forms.BorderStyle.None;
      resources.ApplyResources(this.m_statusText, "m_statusText");
      this.m_statusText.Name = "m_statusText";
      this.m_statusText.ReadOnly = true;
      this.m_statusText.TabStop = false;
      // 
      // chkWindowsAuth
      // 
      this.chkWindowsAuth.Checked = true;
      this.chkWindowsAuth.CheckState = System.Windows.Forms.CheckState.Checked;
      resources.ApplyResources(this.chkWindowsAuth, "chkWindowsAuth");
      this.chkWindowsAuth.Name = "chkWindowsAuth";
      this.m_toolTip.SetToolTip(this.chkWindowsAuth, resources.GetString("chkWindowsAuth.ToolTip"));
      this.chkWindowsAuth.Click += new System.EventHandler(this.chkWindowsAuth_Click);
      // 
      // labelUserName
      // 
      resources.ApplyResources(this.labelUserName, "labelUserName");
      this.labelUserName.Name = "labelUserName";
      this.m_toolTip.SetToolTip(this.labelUserName, resources.GetString("labelUserName.ToolTip"));
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      this.m_toolTip.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // m_txtLocalServer
      // 
      resources.ApplyResources(this.m_txtLocalServer, "m_txtLocalServer");
      this.m_txtLocalServer.Name = "m_txtLocalServer";
      this.m_txtLocalServer.ReadOnly = true;
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      this.m_toolTip.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      this.m_toolTip.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
      // 
      // m_cmbSQLServers
      // 
      resources.ApplyResources(this.m_cmbSQLServers, "m_cmbSQLServers");
      this.m_cmbSQLServers.Name = "m_cmbSQLServers";
      this.m_cmbSQLServers.Sorted = true;
      this.m_toolTip.SetToolTip(this.m_cmbSQLServers, resources.GetString("m_cmbSQLServers.ToolTip"));
      // 
      // labelPassword
      // 
      resources.ApplyResources(this.labelPassword, "labelPassword");
      this.labelPassword.Name = "labelPassword";
      this.m_toolTip.SetToolTip(this.labelPassword, resources.GetString("labelPassword.ToolTip"));
      // 
      // txtPassword
      // 
      resources.ApplyResources(this.txtPassword, "txtPassword");
      this.txtPassword.Name = "txtPassword";
      this.txtPassword.ReadOnly = true;
      this.m_toolTip.SetToolTip(this.txtPassword, resources.GetString("txtPassword.ToolTip"));
      // 
      // txtUserName
      // 
      resources.ApplyResources(this.txtUserName, "txtUserName");
      this.txtUserName.Name = "txtUserName";
      this.txtUserName.ReadOnly = true;
      this.m_toolTip.SetToolTip(this.txtUserName, resources.GetString("txtUserName.ToolTip"));
      // 
      // m_cmbDatabases
      // 
      this.m_cmbDatabases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.Simple;
      resources.ApplyResources(this.m_cmbDatabases, "m_cmbDatabases");
      this.m_cmbDatabases.Name = "m_cmbDatabases";
      this.m_toolTip.SetToolTip(this.m_cmbDatabases, resources.GetString("m_cmbDatabases.ToolTip"));
      // 
      // m_labelInfo1
      // 
      resources.ApplyResources(this.m_labelInfo1, "m_labelInfo1");
      this.m_labelInfo1.Name = "m_labelInfo1";
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.buttonSkip);
      this.panel1.Controls.Add(this.m_buttonOK);
      this.panel1.Controls.Add(this.buttonCancel);
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Name = "panel1";
      // 
      // m_groupMessages
      // 
      resources.ApplyResources(this.m_groupMessages, "m_groupMessages");
      this.m_groupMessages.Name = "m_groupMessages";
      this.m_groupMessages.TabStop = false;
      // 
      // pictureBox1
      // 
      this.pictureBox1.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      // 
      // RCDbSetupForm
      // 
      this.AcceptButton = this.m_buttonOK;
      resources.ApplyResources(this, "$this");
      this.CancelButton = this.buttonCancel;
      this.ControlBox = false;
      this.Controls.Add(this.m_groupMain);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.panel1);
      this.MaximizeBox = false;
      this.Name = "RCDbSetupForm";
      this.TopMost = true;
      this.m_groupMain.ResumeLayout(false);
      this.m_panelSettings.ResumeLayout(false);
      this.m_panelSettings.PerformLayout();
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
