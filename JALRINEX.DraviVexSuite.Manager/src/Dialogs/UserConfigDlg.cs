/*
 * A Windows Forms dialog for adding a user or editing one, collecting user name, full name,
 * password, group and password expiry and warning periods in days. The constructor fills the
 * period boxes from system settings. OnLoad starts an asynchronous group query whose callback
 * fills the group combo on the UI thread. ShowUserDetails switches the dialog to edit mode and
 * must run before that callback so the user's group gets selected. On OK, each control is
 * validated and the dialog stays open on failure; callers then read the public properties.
 */
namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    using System;
    using System.Windows.Forms;
    using JaldeMex.CCTV;
    using JaldeMex.CCTV.Client;
    using JALRINEX.DraviVexSuite.Manager;
    using JALRINEX.DraviVexSuite.Manager.Properties;
    /// <summary>
    /// Summary description for UserConfigDlg.
    /// </summary>
    public class UserConfigDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Source of the user-manager service client used by UserClient.
        /// </summary>
        private RCServerClient m_client;
        private System.Windows.Forms.TextBox m_ctrlPassword;
        private System.Windows.Forms.TextBox m_ctrlFullName;
        private System.Windows.Forms.TextBox m_ctrlUserName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox m_ctrlConfigGroupCombo;
        private System.Windows.Forms.Button m_btnCancelUser;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnChangePassword;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox m_ctrlPasswordExpiry;
        private System.Windows.Forms.TextBox m_ctrlPasswordWarning;
        private System.Windows.Forms.Label label6;
        private RCUser m_SelectedUser;
        /// <summary>
        /// Null when adding a user; set by ShowUserDetails and read when the group list arrives.
        /// </summary>
        private string m_groupID;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserConfigDlg));
            this.m_ctrlPassword = new System.Windows.Forms.TextBox();
            this.m_ctrlFullName = new System.Windows.Forms.TextBox();
            this.m_ctrlUserName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_ctrlConfigGroupCombo = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_btnCancelUser = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.m_btnChangePassword = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.m_ctrlPasswordWarning = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.m_ctrlPasswordExpiry = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_ctrlPassword
            // 
            resources.ApplyResources(this.m_ctrlPassword, "m_ctrlPassword");
            this.m_ctrlPassword.Name = "m_ctrlPassword";
            this.m_ctrlPassword.Validating += new System.ComponentModel.CancelEventHandler(this.PasswordValidating);
            // 
            // m_ctrlFullName
            // 
            resources.ApplyResources(this.m_ctrlFullName, "m_ctrlFullName");
            this.m_ctrlFullName.Name = "m_ctrlFullName";
            this.m_ctrlFullName.Validating += new System.ComponentModel.CancelEventHandler(this.FullNameValidating);
            // 
            // m_ctrlUserName
            // 
            resources.ApplyResources(this.m_ctrlUserName, "m_ctrlUserName");
            this.m_ctrlUserName.Name = "m_ctrlUserName";
            this.m_ctrlUserName.Validating += new System.ComponentModel.CancelEventHandler(this.UserNameValidating);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.CausesValidation = false;
            this.label5.Name = "label5";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.CausesValidation = false;
            this.label3.Name = "label3";
            // 
            // m_ctrlConfigGroupCombo
            // 
            resources.ApplyResources(this.m_ctrlConfigGroupCombo, "m_ctrlConfigGroupCombo");
            this.m_ctrlConfigGroupCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ctrlConfigGroupCombo.Name = "m_ctrlConfigGroupCombo";
            this.m_ctrlConfigGroupCombo.Sorted = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.CausesValidation = false;
            this.label1.Name = "label1";
            // 
            // m_btnCancelUser
            // 
            resources.ApplyResources(this.m_btnCancelUser, "m_btnCancelUser");
            this.m_btnCancelUser.CausesValidation = false;
            this.m_btnCancelUser.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancelUser.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((byte)(64)), ((byte)(64)), ((byte)(64)));
            this.m_btnCancelUser.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnCancelUser.Name = "m_btnCancelUser";
            // 
            // m_btnOK
            // 
            resources.ApplyResources(this.m_btnOK, "m_btnOK");
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((byte)(64)), ((byte)(64)), ((byte)(64)));
            this.m_btnOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnOK.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.user_add;
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Click += new System.EventHandler(this.m_btnOK_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.CausesValidation = false;
            this.label2.Name = "label2";
            // 
            // m_btnChangePassword
            // 
            resources.ApplyResources(this.m_btnChangePassword, "m_btnChangePassword");
            this.m_btnChangePassword.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((byte)(64)), ((byte)(64)), ((byte)(64)));
            this.m_btnChangePassword.FlatAppearance.MouseOverBackColor = System.Drawing.Color.DarkGray;
            this.m_btnChangePassword.Name = "m_btnChangePassword";
            this.m_btnChangePassword.Click += new System.EventHandler(this.m_btnChangePassword_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.CausesValidation = false;
            this.label4.Name = "label4";
            // 
            // m_ctrlPasswordWarning
            // 
            resources.ApplyResources(this.m_ctrlPasswordWarning, "m_ctrlPasswordWarning");
            this.m_ctrlPasswordWarning.Name = "m_ctrlPasswordWarning";
            this.m_ctrlPasswordWarning.Validating += new System.ComponentModel.CancelEventHandler(this.PasswordWarningValidating);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.CausesValidation = false;
            this.label6.Name = "label6";
            // 
            // m_ctrlPasswordExpiry
            // 
            resources.ApplyResources(this.m_ctrlPasswordExpiry, "m_ctrlPasswordExpiry");
            this.m_ctrlPasswordExpiry.Name = "m_ctrlPasswordExpiry";
            this.m_ctrlPasswordExpiry.Validating += new System.ComponentModel.CancelEventHandler(this.PasswordExpiryValidating);
            // 
            // UserConfigDlg
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((byte)(173)), ((byte)(183)), ((byte)(194)));
            this.Controls.Add(this.m_ctrlPasswordWarning);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.m_ctrlPasswordExpiry);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_btnChangePassword);
            this.Controls.Add(this.m_ctrlPassword);
            this.Controls.Add(this.m_ctrlFullName);
            this.Controls.Add(this.m_ctrlUserName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_ctrlConfigGroupCombo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_btnCancelUser);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserConfigDlg";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Properties

        public string Password
        {
            get { return m_ctrlPassword.Text; }
            set { m_ctrlPassword.Text = value; }
        }

        public string FullName
        {
            get { return m_ctrlFullName.Text; }
            set { m_ctrlFullName.Text = value; }
        }

        public string UserName
        {
            get { return m_ctrlUserName.Text; }
            set { m_ctrlUserName.Text = value; }
        }

        /// <summary>
        /// Requires a selected group: with none selected, the index is -1 and the Items indexer
        /// throws.
        /// </summary>
        public string GroupID
        {
            get
            {
                int selectedIndex = m_ctrlConfigGroupCombo.SelectedIndex;
                RCGroup config = (RCGroup) m_ctrlConfigGroupCombo.Items[selectedIndex];
                return config.GroupID;
            }
        }

        /// <summary>
        /// Parses with the current culture; empty text, which ShowUserDetails sets when the user
        /// has no expiry parameter, gives zero (no expiry). Example: "90" gives 90 days.
        /// </summary>
        public TimeSpan PasswordExpiryPeriod
        {
            get { return m_ctrlPasswordExpiry.Text.Length == 0 ? TimeSpan.Zero : TimeSpan.FromDays( Double.Parse(m_ctrlPasswordExpiry.Text)); }
        }

        /// <summary>
        /// Same rule as PasswordExpiryPeriod: empty text gives zero, and "7" gives seven days.
        /// </summary>
        public TimeSpan PasswordWarningPeriod
        {
            get { return m_ctrlPasswordWarning.Text.Length == 0 ? TimeSpan.Zero : TimeSpan.FromDays( Double.Parse(m_ctrlPasswordWarning.Text)); }
        }
        #endregion //Properties

        #region Constructor / Destructor
        public UserConfigDlg(RCServerClient client)
        {
            InitializeComponent();
            this.Icon = Resources.icon_user;
            m_client = client;
            m_ctrlConfigGroupCombo.DisplayMember = "GroupName";
            // Add-mode defaults come from system-wide integer settings shown as days;
            // ShowUserDetails overwrites both boxes for an existing user.
            m_ctrlPasswordExpiry.Text = SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.PasswordExpiry.Integer").AsInt32.ToString();
            m_ctrlPasswordWarning.Text = SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.PasswordReminder.Integer").AsInt32.ToString();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion //Constructor / Destructor

        #region Protected
        protected override void OnLoad(EventArgs e)
        {
            // The callback may run on a worker thread, so OnListGroupsComplete marshals itself
            // back to the UI thread.
            UserClient.BeginQueryGroups(new RCGroupQuery(), new AsyncCallback(OnListGroupsComplete), null);
            base.OnLoad(e);
        }
        #endregion //Protected

        #region Private
        RCUserClient UserClient
        {
            // Resolved on every access; the as cast yields null if the service client is not an
            // RCUserClient.
            get { return m_client.GetServiceClient(typeof(IRCUserManager)) as RCUserClient; }
        }

        void m_btnOK_Click(object sender, EventArgs e)
        {
            // The OK button's DialogResult would close the dialog; resetting it to None keeps the
            // dialog open after a failed validation.
            if (!ValidateControls())
            {
                this.DialogResult = DialogResult.None;
            }
        }

        private bool ValidateControls()
        {
            // Controls are visited in Controls collection order, so the warning box is checked
            // before the expiry box. Focusing each control and then calling Validate raises the
            // Validating handlers, and the first cancelled handler stops the loop.
            foreach (Control control in this.Controls)
            {
                control.Focus();
                if (!this.Validate()) return false;
            }
            return true;
        }

        private void OnListGroupsComplete(IAsyncResult asyncResult)
        {
            // BeginInvoke re-enters this method on the UI thread with the same async result before
            // any control is touched.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnListGroupsComplete), new object[] { asyncResult });
                return;
            }
            try
            {
                RCGroup selectedGroup = null;
                RCGroup[] groups = UserClient.EndQueryGroups(asyncResult);
                // The current selection is remembered before Clear, so a refreshed list keeps the
                // same group selected.
                int selectedIndex = m_ctrlConfigGroupCombo.SelectedIndex;
                if (selectedIndex != -1)
                {
                    selectedGroup = (RCGroup)m_ctrlConfigGroupCombo.Items[selectedIndex];
                }

                m_ctrlConfigGroupCombo.Items.Clear();
                m_ctrlConfigGroupCombo.Sorted = true; 
                foreach (RCGroup group in groups)
                {
                    m_ctrlConfigGroupCombo.Items.Add(group);
                    if (selectedGroup != null)
                    {
                        if (group.GroupID == selectedGroup.GroupID)
                            m_ctrlConfigGroupCombo.SelectedIndex = m_ctrlConfigGroupCombo.Items.Count - 1;
                    }
                }
                // A group passed to ShowUserDetails takes precedence. Otherwise, with nothing
                // selected before, the first item is chosen. If the server returns no groups,
                // setting index 0 throws, and that exception is caught and logged below.
                if (m_groupID != null)
                {
                    SelectGroup(m_groupID);
                }
                else if (selectedGroup == null)
                {
                    m_ctrlConfigGroupCombo.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                // Walks down to the innermost exception so the log shows the underlying cause.
                for (; e.InnerException != null; e = e.InnerException) ;
                RCLog.ERROR("UserConfig", "Failed to List Groups:\n{0}", e);
            }
        }

        /// <summary>
        /// Linear search by GroupID. If no item matches, the index stays -1, which clears the
        /// selection and makes the GroupID getter throw.
        /// </summary>
        private void SelectGroup(string groupID)
        {
            if (groupID != null)
            {
                int index = -1;
                if (groupID != null)
                {
                    for (int i = 0; i < m_ctrlConfigGroupCombo.Items.Count; i++)
                    {
                        RCGroup group = (RCGroup)m_ctrlConfigGroupCombo.Items[i];
                        if (group.GroupID == groupID)
                        {
                            index = i;
                            break;
                        }
                    }
                    m_ctrlConfigGroupCombo.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// The new password is copied into the hidden password box only when the child dialog
        /// returns OK, so Password returns it afterwards.
        /// </summary>
        private void m_btnChangePassword_Click(object sender, EventArgs e)
        {
            ChangePasswordDlg passDlg = new ChangePasswordDlg();
            passDlg.ShowDialog();
            if (passDlg.DialogResult == DialogResult.OK)
            {
                m_ctrlPassword.Text = passDlg.NewPassword;
            }
        }


        #endregion //Private
        /// <summary>
        /// Edit mode: the user name is fixed and the password box is replaced by the
        /// change-password button. A period missing from the user shows empty and disabled, which
        /// PasswordExpiryPeriod and PasswordWarningPeriod read as zero.
        /// </summary>
        public void ShowUserDetails(RCUser user, string groupID)
        {
            m_SelectedUser = user;
            m_ctrlUserName.Text = user.Username;
            m_ctrlUserName.Enabled = false;
            m_ctrlFullName.Text = user.FullName;
            m_ctrlPassword.Enabled = false;
            m_ctrlPassword.Visible = false;
            m_btnChangePassword.Enabled = true;
            m_btnChangePassword.Visible = true;
            RCParam param;
            param = user["PelviVel.Users.Param.PasswordExpiry.TimeSpan"];
            if(param != null)
            {
                // Whole days show as integers, so 90 days gives "90". A fractional period such as
                // 36 hours gives "1.5", which the integer check in PasswordExpiryValidating
                // rejects.
                m_ctrlPasswordExpiry.Text = param.AsTimeSpan.TotalDays.ToString();
            }
            else
            {
                m_ctrlPasswordExpiry.Text = "";
                m_ctrlPasswordExpiry.Enabled = false;
            }
            param = user["PelviVel.Users.Param.PasswordWarning.TimeSpan"];
            if(param!= null)
            {
                m_ctrlPasswordWarning.Text = param.AsTimeSpan.TotalDays.ToString();
            }
            else
            {
                m_ctrlPasswordWarning.Text = "";
                m_ctrlPasswordWarning.Enabled = false;
            }
            
            
            
            this.m_btnOK.Image = Resources.user_edit;
            // Stored for OnListGroupsComplete, which selects this group once the list arrives.
            m_groupID = groupID;
        }

        /// <summary>
        /// Each validator clears the error icon by setting an empty message. With a four-character
        /// minimum, "abc" is rejected and "abcd" is accepted.
        /// </summary>
        private void UserNameValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string error = "";
            if (m_ctrlUserName.Text.Length < 4)
            {
              //Minimum Username should be 4 characters
                error = Resources.UserConfigMsgUsernameMinLength;
                e.Cancel = true;
            }
            errorProvider.SetError(m_ctrlUserName, error);

        }

        /// <summary>
        /// Only whole numbers pass: "90" is accepted, while "", "1.5" and "abc" are rejected.
        /// </summary>
        private void PasswordExpiryValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string error = "";
            int num;
            if (!int.TryParse(m_ctrlPasswordExpiry.Text, out num))
            {
              //  Password Expiry should be a number
                error = Resources.UserConfigMsgExpiryNumberRequired;
                e.Cancel = true;
            }
            errorProvider.SetError(m_ctrlPasswordExpiry, error);

        }
        /// <summary>
        /// A non-numeric warning is rejected here. A numeric warning must be strictly below the expiry:
        /// with expiry 90, 89 is accepted and 90 rejected.
        /// </summary>
        private void PasswordWarningValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string error = "";
            int num;
            if(int.TryParse(m_ctrlPasswordWarning.Text, out num))
            {
                int ppe = -1;
                // If the expiry text is not an integer, TryParse leaves ppe at 0. A warning of 5
                // then fails the check below, because 5 >= 0.
                int.TryParse(m_ctrlPasswordExpiry.Text, out ppe);
                if(num >= ppe)
                {
                  //  Password warning period should be less than password expiry period
                    error = Resources.UserConfigMsgWarningNumberMaxLength;
                    e.Cancel = true;
                }
            }
            else
            {
              //  Password warning should be a number
                error = "Password warning period should be a number";
                e.Cancel = true;
            }
            errorProvider.SetError(m_ctrlPasswordWarning, error);

        }

        /// <summary>
        /// Same four-character minimum as the user name, with its own error message.
        /// </summary>
        private void FullNameValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string error = "";
            if (m_ctrlFullName.Text.Length < 4)
            {
                error = Resources.UserConfigMsgFullnameMinLength;
                e.Cancel = true;
            }
            errorProvider.SetError(m_ctrlFullName, error);

        }

        /// <summary>
        /// In edit mode this box is hidden and disabled, and its text comes from the
        /// change-password dialog.
        /// </summary>
        private void PasswordValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string error = "";
            if (m_ctrlPassword.Text.Length < 4)
            {
                error = Resources.UserConfigMsgPasswordMinLength;
                e.Cancel = true;
            }
            errorProvider.SetError(m_ctrlPassword, error);

        }


    }
}
