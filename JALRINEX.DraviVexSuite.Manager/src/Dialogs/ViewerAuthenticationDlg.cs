using System;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    /// <summary>
    /// Supervised viewing: a supervisor (a user with the supervise-viewing permission) signs in
    /// on the operator's session. It ends with DialogResult.Yes once a supervisor is authenticated,
    /// Cancel otherwise.
    /// </summary>
    internal class ViewerAuthenticationDlg : Form
    {
        private const string SupervisePermission = "PelviVel.Users.Permission.CanSuperviseViewing";

        private Label m_labelMessage;
        private Label m_labelUserName;
        private Label m_labelPassword;
        private TextBox m_ctrlUserName;
        private TextBox m_ctrlPassword;
        private Button m_btnOK;
        private Button m_btnCancel;
        private RCServerClient m_client;

        public ViewerAuthenticationDlg(RCServerClient client)
        {
            InitializeComponent();
            this.Icon = Properties.Resources.icon_main;
            m_client = client;
        }

        private void InitializeComponent()
        {
            this.m_labelMessage = new Label();
            this.m_labelUserName = new Label();
            this.m_labelPassword = new Label();
            this.m_ctrlUserName = new TextBox();
            this.m_ctrlPassword = new TextBox();
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.SuspendLayout();
            this.m_labelMessage.Location = new Point(12, 9);
            this.m_labelMessage.Size = new Size(280, 30);
            this.m_labelMessage.Text = "Playback needs a supervisor. Supervisor, please sign in:";
            this.m_labelUserName.AutoSize = true;
            this.m_labelUserName.Location = new Point(12, 48);
            this.m_labelUserName.Text = "User name:";
            this.m_labelPassword.AutoSize = true;
            this.m_labelPassword.Location = new Point(12, 78);
            this.m_labelPassword.Text = "Password:";
            this.m_ctrlUserName.Location = new Point(110, 45);
            this.m_ctrlUserName.Size = new Size(180, 20);
            this.m_ctrlUserName.Name = "m_ctrlUserName";
            this.m_ctrlPassword.Location = new Point(110, 75);
            this.m_ctrlPassword.Size = new Size(180, 20);
            this.m_ctrlPassword.Name = "m_ctrlPassword";
            this.m_ctrlPassword.UseSystemPasswordChar = true;
            this.m_btnOK.Location = new Point(134, 110);
            this.m_btnOK.Size = new Size(75, 23);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Text = "OK";
            this.m_btnOK.Click += new EventHandler(this.OnOKClick);
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new Point(215, 110);
            this.m_btnCancel.Size = new Size(75, 23);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Text = "Cancel";
            this.AcceptButton = this.m_btnOK;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new Size(304, 145);
            this.Controls.AddRange(new Control[] { this.m_labelMessage, this.m_labelUserName, this.m_labelPassword,
                this.m_ctrlUserName, this.m_ctrlPassword, this.m_btnOK, this.m_btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewerAuthenticationDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Supervised Viewing";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Authenticates the supervisor through the session's user manager; a refusal or a user
        /// without the permission keeps the dialog open.
        /// </summary>
        private void OnOKClick(object sender, EventArgs e)
        {
            try
            {
                RCUserClient userClient = m_client.GetServiceClient(typeof(IRCUserManager)) as RCUserClient;
                RCUserInfo user = userClient.AuthenticateUser(m_ctrlUserName.Text, m_ctrlPassword.Text);
                if (user == null || !user.HasPermissions(new string[] { SupervisePermission }))
                    throw new System.Security.SecurityException(Properties.Resources.LoginMsgInvalidDetails);

                DialogResult = DialogResult.Yes;
            }
            catch (Exception ex)
            {
                m_ctrlPassword.Clear();
                MessageBox.Show(this, ex.Message, Properties.Resources.ScreensaverCaptionAuthFail,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
