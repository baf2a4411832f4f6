namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    partial class LoginDlg
    {
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginDlg));
            this.m_labelMessage = new System.Windows.Forms.Label();
            this.m_label2 = new System.Windows.Forms.Label();
            this.m_label3 = new System.Windows.Forms.Label();
            this.m_ctrlUserName = new System.Windows.Forms.TextBox();
            this.m_ctrlPassword = new System.Windows.Forms.TextBox();
            this.m_btnLogin = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_panel = new System.Windows.Forms.Panel();
            this.m_serverDropDown = new System.Windows.Forms.ComboBox();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_topPanel = new System.Windows.Forms.Panel();
            this.m_labelHeader = new System.Windows.Forms.Label();
            this.m_labelServer = new System.Windows.Forms.Label();
            this.m_panel.SuspendLayout();
            this.m_topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_labelMessage
            // 
            resources.ApplyResources(this.m_labelMessage, "m_labelMessage");
            this.m_labelMessage.BackColor = System.Drawing.Color.Transparent;
            this.m_labelMessage.Name = "m_labelMessage";
            // 
            // m_label2
            // 
            resources.ApplyResources(this.m_label2, "m_label2");
            this.m_label2.BackColor = System.Drawing.Color.Transparent;
            this.m_label2.Name = "m_label2";
            // 
            // m_label3
            // 
            resources.ApplyResources(this.m_label3, "m_label3");
            this.m_label3.BackColor = System.Drawing.Color.Transparent;
            this.m_label3.Name = "m_label3";
            // 
            // m_ctrlUserName
            // 
            resources.ApplyResources(this.m_ctrlUserName, "m_ctrlUserName");
            this.m_ctrlUserName.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_ctrlUserName.Name = "m_ctrlUserName";
            // 
            // m_ctrlPassword
            // 
            resources.ApplyResources(this.m_ctrlPassword, "m_ctrlPassword");
            this.m_ctrlPassword.BackColor = System.Drawing.Color.WhiteSmoke;
            this.m_ctrlPassword.Name = "m_ctrlPassword";
            this.m_ctrlPassword.UseSystemPasswordChar = true;
            // 
            // m_btnLogin
            // 
            this.m_btnLogin.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.m_btnLogin, "m_btnLogin");
            this.m_btnLogin.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.m_btnLogin.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnLogin.Name = "m_btnLogin";
            this.m_btnLogin.UseVisualStyleBackColor = false;
            this.m_btnLogin.Click += new System.EventHandler(this.OnLoginClick);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.m_btnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.UseVisualStyleBackColor = false;
            this.m_btnCancel.Click += new System.EventHandler(this.OnCancelClick);
            // 
            // m_panel
            // 
            this.m_panel.BackColor = System.Drawing.Color.Transparent;
            this.m_panel.Controls.Add(this.m_serverDropDown);
            this.m_panel.Controls.Add(this.m_progressBar);
            this.m_panel.Controls.Add(this.m_topPanel);
            this.m_panel.Controls.Add(this.m_labelServer);
            this.m_panel.Controls.Add(this.m_ctrlPassword);
            this.m_panel.Controls.Add(this.m_ctrlUserName);
            this.m_panel.Controls.Add(this.m_label3);
            this.m_panel.Controls.Add(this.m_label2);
            this.m_panel.Controls.Add(this.m_labelMessage);
            this.m_panel.Controls.Add(this.m_btnCancel);
            this.m_panel.Controls.Add(this.m_btnLogin);
            resources.ApplyResources(this.m_panel, "m_panel");
            this.m_panel.Name = "m_panel";
            // 
            // m_serverDropDown
            // 
            resources.ApplyResources(this.m_serverDropDown, "m_serverDropDown");
            this.m_serverDropDown.FormattingEnabled = true;
            this.m_serverDropDown.Name = "m_serverDropDown";
            // 
            // m_progressBar
            // 
            this.m_progressBar.BackColor = System.Drawing.Color.Silver;
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            // 
            // m_topPanel
            // 
            this.m_topPanel.Controls.Add(this.m_labelHeader);
            resources.ApplyResources(this.m_topPanel, "m_topPanel");
            this.m_topPanel.Name = "m_topPanel";
            this.m_topPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseMove);
            this.m_topPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseDown);
            this.m_topPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseUp);
            // 
            // m_labelHeader
            // 
            resources.ApplyResources(this.m_labelHeader, "m_labelHeader");
            this.m_labelHeader.ForeColor = System.Drawing.Color.White;
            this.m_labelHeader.Name = "m_labelHeader";
            this.m_labelHeader.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseMove);
            this.m_labelHeader.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseDown);
            this.m_labelHeader.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTopPanelMouseUp);
            // 
            // m_labelServer
            // 
            resources.ApplyResources(this.m_labelServer, "m_labelServer");
            this.m_labelServer.BackColor = System.Drawing.Color.Transparent;
            this.m_labelServer.Name = "m_labelServer";
            // 
            // LoginDlg
            // 
            this.AcceptButton = this.m_btnLogin;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.Yellow;
            this.BackgroundImage = Properties.Resources.logo_login;
            this.CancelButton = this.m_btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.m_panel);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "LoginDlg";
            this.Opacity = 0.75;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.m_topPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label m_label2;
        private System.Windows.Forms.Label m_label3;
        private System.Windows.Forms.TextBox m_ctrlUserName;
        private System.Windows.Forms.TextBox m_ctrlPassword;
        private System.Windows.Forms.Button m_btnLogin;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Panel m_panel;
        private System.Windows.Forms.Panel m_topPanel;
        private System.Windows.Forms.ProgressBar m_progressBar;
        private System.Windows.Forms.Label m_labelMessage;
        private System.Windows.Forms.Label m_labelServer;
        private System.Windows.Forms.ComboBox m_serverDropDown;
        private System.Windows.Forms.Label m_labelHeader;
    }
}
