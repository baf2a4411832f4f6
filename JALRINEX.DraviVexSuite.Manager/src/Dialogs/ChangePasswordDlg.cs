using System;
using System.Drawing;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    /// <summary>
    /// Asks an administrator for a user's new password, typed twice. The caller reads NewPassword
    /// once it returns DialogResult.OK.
    /// </summary>
    internal class ChangePasswordDlg : Form
    {
        private Label m_labelNew;
        private Label m_labelConfirm;
        private TextBox m_ctrlNewPassword;
        private TextBox m_ctrlConfirmPassword;
        private Button m_btnOK;
        private Button m_btnCancel;

        public ChangePasswordDlg()
        {
            InitializeComponent();
            this.Icon = Properties.Resources.icon_user;
        }

        public string NewPassword
        {
            get { return m_ctrlNewPassword.Text; }
        }

        private void InitializeComponent()
        {
            this.m_labelNew = new Label();
            this.m_labelConfirm = new Label();
            this.m_ctrlNewPassword = new TextBox();
            this.m_ctrlConfirmPassword = new TextBox();
            this.m_btnOK = new Button();
            this.m_btnCancel = new Button();
            this.SuspendLayout();
            this.m_labelNew.AutoSize = true;
            this.m_labelNew.Location = new Point(12, 15);
            this.m_labelNew.Text = "New password:";
            this.m_labelConfirm.AutoSize = true;
            this.m_labelConfirm.Location = new Point(12, 45);
            this.m_labelConfirm.Text = "Confirm password:";
            this.m_ctrlNewPassword.Location = new Point(130, 12);
            this.m_ctrlNewPassword.Size = new Size(160, 20);
            this.m_ctrlNewPassword.Name = "m_ctrlNewPassword";
            this.m_ctrlNewPassword.UseSystemPasswordChar = true;
            this.m_ctrlConfirmPassword.Location = new Point(130, 42);
            this.m_ctrlConfirmPassword.Size = new Size(160, 20);
            this.m_ctrlConfirmPassword.Name = "m_ctrlConfirmPassword";
            this.m_ctrlConfirmPassword.UseSystemPasswordChar = true;
            this.m_btnOK.Location = new Point(134, 78);
            this.m_btnOK.Size = new Size(75, 23);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Text = "OK";
            this.m_btnOK.Click += new EventHandler(this.OnOKClick);
            this.m_btnCancel.DialogResult = DialogResult.Cancel;
            this.m_btnCancel.Location = new Point(215, 78);
            this.m_btnCancel.Size = new Size(75, 23);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Text = "Cancel";
            this.AcceptButton = this.m_btnOK;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new Size(304, 113);
            this.Controls.AddRange(new Control[] { this.m_labelNew, this.m_labelConfirm,
                this.m_ctrlNewPassword, this.m_ctrlConfirmPassword, this.m_btnOK, this.m_btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangePasswordDlg";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Change Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Closes with OK only when a new password is given and typed the same twice.
        /// </summary>
        private void OnOKClick(object sender, EventArgs e)
        {
            if (m_ctrlNewPassword.TextLength == 0 || m_ctrlNewPassword.Text != m_ctrlConfirmPassword.Text)
            {
                MessageBox.Show(this, Properties.Resources.UserConfigMsgPasswordChangeFail,
                                Properties.Resources.UserConfigCaptionPasswordChangeFail,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
