using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    /// <summary>
    /// Borderless, top-most login form whose Username and Password properties stay null until both
    /// text boxes are non-empty and the unlock button sets DialogResult to OK.
    /// </summary>
    internal class ScreenSaverLoginDlg : Form
    {
        private IContainer components;
        private Label m_label2;
        private Label m_label3;
        private TextBox m_ctrlPassword;
        private Button m_btnLogin;
        private Panel m_panel;
        private Panel m_topPanel;
        private Label m_labelMessage;
        private Label m_labelHeader;
        private TextBox m_ctrlUserName;
        private Button m_btnHide;

        /// <summary>
        /// Copied from the text boxes only by a successful unlock click.
        /// </summary>
        private string m_strUsername;
        private string m_strPassword;

        #region construct/destruct...

        public ScreenSaverLoginDlg(string strUser)
        {
            InitializeComponent();

            this.Icon = JALRINEX.DraviVexSuite.Manager.Properties.Resources.icon_main;

            //If we can get the username, display it for convenience
            try
            {
                m_ctrlUserName.Text = strUser;
            }
            catch
            {
            }

            m_ctrlPassword.Enabled = true;
            m_ctrlUserName.Enabled = true;
            m_btnLogin.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region designer...

        /// <summary>
        /// BackColor and TransparencyKey are both Yellow, so the form's plain background is
        /// see-through and only the background image and panel show; AcceptButton makes Enter run
        /// OnUnlockClick.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScreenSaverLoginDlg));
            this.m_labelMessage = new Label();
            this.m_label2 = new Label();
            this.m_label3 = new Label();
            this.m_ctrlPassword = new TextBox();
            this.m_btnLogin = new Button();
            this.m_panel = new Panel();
            this.m_btnHide = new Button();
            this.m_ctrlUserName = new TextBox();
            this.m_topPanel = new Panel();
            this.m_labelHeader = new Label();
            this.m_panel.SuspendLayout();
            this.m_topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_labelMessage
            // 
            resources.ApplyResources(this.m_labelMessage, "m_labelMessage");
            this.m_labelMessage.BackColor = Color.Transparent;
            this.m_labelMessage.Name = "m_labelMessage";
            // 
            // m_label2
            // 
            resources.ApplyResources(this.m_label2, "m_label2");
            this.m_label2.BackColor = Color.Transparent;
            this.m_label2.Name = "m_label2";
            // 
            // m_label3
            // 
            resources.ApplyResources(this.m_label3, "m_label3");
            this.m_label3.BackColor = Color.Transparent;
            this.m_label3.Name = "m_label3";
            // 
            // m_ctrlPassword
            // 
            resources.ApplyResources(this.m_ctrlPassword, "m_ctrlPassword");
            this.m_ctrlPassword.BackColor = Color.WhiteSmoke;
            this.m_ctrlPassword.Name = "m_ctrlPassword";
            this.m_ctrlPassword.UseSystemPasswordChar = true;
            // 
            // m_btnLogin
            // 
            this.m_btnLogin.BackColor = Color.Transparent;
            resources.ApplyResources(this.m_btnLogin, "m_btnLogin");
            this.m_btnLogin.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            this.m_btnLogin.FlatAppearance.MouseOverBackColor = Color.DarkGray;
            this.m_btnLogin.Name = "m_btnLogin";
            this.m_btnLogin.UseVisualStyleBackColor = false;
            this.m_btnLogin.Click += new EventHandler(this.OnUnlockClick);
            // 
            // m_panel
            // 
            this.m_panel.BackColor = Color.Transparent;
            this.m_panel.Controls.Add(this.m_btnHide);
            this.m_panel.Controls.Add(this.m_ctrlUserName);
            this.m_panel.Controls.Add(this.m_topPanel);
            this.m_panel.Controls.Add(this.m_ctrlPassword);
            this.m_panel.Controls.Add(this.m_label3);
            this.m_panel.Controls.Add(this.m_label2);
            this.m_panel.Controls.Add(this.m_labelMessage);
            this.m_panel.Controls.Add(this.m_btnLogin);
            resources.ApplyResources(this.m_panel, "m_panel");
            this.m_panel.Name = "m_panel";
            // 
            // m_btnHide
            // 
            this.m_btnHide.BackColor = Color.Transparent;
            this.m_btnHide.FlatAppearance.MouseDownBackColor = Color.FromArgb(64, 64, 64);
            this.m_btnHide.FlatAppearance.MouseOverBackColor = Color.DarkGray;
            resources.ApplyResources(this.m_btnHide, "m_btnHide");
            this.m_btnHide.Name = "m_btnHide";
            this.m_btnHide.UseVisualStyleBackColor = false;
            this.m_btnHide.Click += new EventHandler(this.OnHideClick);
            // 
            // m_ctrlUserName
            // 
            resources.ApplyResources(this.m_ctrlUserName, "m_ctrlUserName");
            this.m_ctrlUserName.Name = "m_ctrlUserName";
            // 
            // m_topPanel
            // 
            this.m_topPanel.Controls.Add(this.m_labelHeader);
            resources.ApplyResources(this.m_topPanel, "m_topPanel");
            this.m_topPanel.Name = "m_topPanel";
            // 
            // m_labelHeader
            // 
            this.m_labelHeader.BackColor = Color.Transparent;
            resources.ApplyResources(this.m_labelHeader, "m_labelHeader");
            this.m_labelHeader.ForeColor = Color.White;
            this.m_labelHeader.Name = "m_labelHeader";
            // 
            // ScreenSaverLoginDlg
            // 
            this.AcceptButton = this.m_btnLogin;
            resources.ApplyResources(this, "$this");
            this.BackColor = Color.Yellow;
            this.BackgroundImage = JALRINEX.DraviVexSuite.Manager.Properties.Resources.logo_login;
            this.ControlBox = false;
            this.Controls.Add(this.m_panel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScreenSaverLoginDlg";
            this.TopMost = true;
            this.TransparencyKey = Color.Yellow;
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.m_topPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region properties...

        [Browsable(false)]
        public string Username
        {
            get { return m_strUsername; }
        }

        [Browsable(false)]
        public string Password
        {
            get { return m_strPassword; }
        }

        #endregion

        #region event handlers...

        private void OnUnlockClick(object sender, EventArgs e)
        {
            // Whitespace-only text counts as given; on empty input the box is shown and the dialog
            // stays open with the stored values unchanged.
            if (m_ctrlUserName.Text.Length == 0 || m_ctrlPassword.TextLength == 0)
            {
                MessageBox.Show(this,
                    JALRINEX.DraviVexSuite.Manager.Properties.Resources.LoginMsgDetailsNotGiven,
                    JALRINEX.DraviVexSuite.Manager.Properties.Resources.LoginCaptionInvalidDetails,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            m_strUsername = m_ctrlUserName.Text;
            m_strPassword = m_ctrlPassword.Text;
            // On a form opened with ShowDialog this ends the modal loop, after which the caller
            // reads Username and Password.
            this.DialogResult = DialogResult.OK;
        }

        private void OnHideClick(object sender, EventArgs e)
        {
            // Minimizing leaves DialogResult untouched, so a modal caller keeps waiting.
            this.WindowState = FormWindowState.Minimized;
        }

        #endregion

        #region method overrides...

        protected override void OnSizeChanged(EventArgs e)
        {
            //Redraw a clear screen whenever this window is resized
            this.Invalidate(true);

            base.OnSizeChanged(e);
        }

        protected override void OnShown(EventArgs e)
        {
            // The constructor prefills the username, so input starts at the password; selecting
            // all means typing replaces any existing text.
            m_ctrlPassword.Focus();
            m_ctrlPassword.SelectAll();

            base.OnShown(e);
        }

        #endregion
    }
}
