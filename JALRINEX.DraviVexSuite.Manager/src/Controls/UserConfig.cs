/*
 * Account management page built around a UserList control and a modal UserConfigDlg. Selecting a
 * user fills the name boxes, switches the Edit and Delete buttons, and starts an async group
 * lookup that later fills the group combo. New and Edit open the dialog, build an RCUser with
 * optional password-expiry params, and pass it to a Begin call on the list. The matching
 * completion callback ends that call, then clears or reselects the fields; on failure it shows a
 * message box, and the delete, update and group-lookup callbacks also log the innermost exception.
 * The list receives its client in OnLoad only, and button permissions are applied in OnLoggedIn.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV;

namespace JALRINEX.DraviVexSuite.Manager.Controls
{
	/// <summary>
	/// Settings page for listing, adding, editing and deleting user accounts. Server calls go
	/// through the user list asynchronously.
	/// </summary>
	public class UserConfig : BasePage
	{
        /// <summary>
        /// The account with this name can never be edited or deleted from this page.
        /// </summary>
        private const string AdminUserName = "admin";

        /// <summary>
        /// InitializeComponent never assigns this container, so it stays null and Dispose skips it.
        /// </summary>
        private Container components = null;
		private Label label5;
		private Label label2;
		private Label label1;
        private GroupBox groupBox1;
        private TextBox m_ctrlUserName;
        private Button m_btnDelete;
        private Button m_btnEdit;
        private Panel m_UserDetailsPanel;
        private Button m_btnNew;
        private TextBox m_ctrlFullName;
        private ComboBox m_ctrlConfigGroupCombo;
        private UserList m_userList;
        private FlowLayoutPanel m_panelButtons;
        private Panel panel1;

        /// <summary>
        /// Set to the first selected user by a selection change or by Edit, and reset to null when
        /// the selection becomes empty.
        /// </summary>
        RCUser m_SelectedUser = null;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserConfig));
            this.m_UserDetailsPanel = new System.Windows.Forms.Panel();
            this.m_ctrlFullName = new System.Windows.Forms.TextBox();
            this.m_ctrlUserName = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_ctrlConfigGroupCombo = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_btnNew = new System.Windows.Forms.Button();
            this.m_btnDelete = new System.Windows.Forms.Button();
            this.m_btnEdit = new System.Windows.Forms.Button();
            this.m_userList = new JALRINEX.DraviVexSuite.Manager.Controls.UserList();
            this.m_panelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_UserDetailsPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.m_panelButtons.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_UserDetailsPanel
            // 
            this.m_UserDetailsPanel.Controls.Add(this.m_ctrlFullName);
            this.m_UserDetailsPanel.Controls.Add(this.m_ctrlUserName);
            this.m_UserDetailsPanel.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.m_UserDetailsPanel, "m_UserDetailsPanel");
            this.m_UserDetailsPanel.Name = "m_UserDetailsPanel";
            // 
            // m_ctrlFullName
            // 
            resources.ApplyResources(this.m_ctrlFullName, "m_ctrlFullName");
            this.m_ctrlFullName.Name = "m_ctrlFullName";
            // 
            // m_ctrlUserName
            // 
            resources.ApplyResources(this.m_ctrlUserName, "m_ctrlUserName");
            this.m_ctrlUserName.Name = "m_ctrlUserName";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_ctrlConfigGroupCombo);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_ctrlConfigGroupCombo
            // 
            resources.ApplyResources(this.m_ctrlConfigGroupCombo, "m_ctrlConfigGroupCombo");
            this.m_ctrlConfigGroupCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ctrlConfigGroupCombo.Name = "m_ctrlConfigGroupCombo";
            this.m_ctrlConfigGroupCombo.Sorted = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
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
            // m_btnNew
            // 
            resources.ApplyResources(this.m_btnNew, "m_btnNew");
            this.m_btnNew.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.user_add;
            this.m_btnNew.Name = "m_btnNew";
            this.m_btnNew.Click += new System.EventHandler(this.OnButtonNewClick);
            // 
            // m_btnDelete
            // 
            resources.ApplyResources(this.m_btnDelete, "m_btnDelete");
            this.m_btnDelete.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.user_delete;
            this.m_btnDelete.Name = "m_btnDelete";
            this.m_btnDelete.Click += new System.EventHandler(this.OnButtonDeleteClick);
            // 
            // m_btnEdit
            // 
            resources.ApplyResources(this.m_btnEdit, "m_btnEdit");
            this.m_btnEdit.Image = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.user_edit;
            this.m_btnEdit.Name = "m_btnEdit";
            this.m_btnEdit.Click += new System.EventHandler(this.OnButtonEditClick);
            // 
            // m_userList
            // 
            resources.ApplyResources(this.m_userList, "m_userList");
            this.m_userList.Name = "m_userList";
            this.m_userList.SelectedUsers = new JaldeMex.CCTV.RCUser[0];
            this.m_userList.SelectedUsersChanged += new System.EventHandler(this.OnSelectedUsersChanged);
            // 
            // m_panelButtons
            // 
            this.m_panelButtons.Controls.Add(this.m_btnDelete);
            this.m_panelButtons.Controls.Add(this.m_btnEdit);
            this.m_panelButtons.Controls.Add(this.m_btnNew);
            resources.ApplyResources(this.m_panelButtons, "m_panelButtons");
            this.m_panelButtons.Name = "m_panelButtons";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_UserDetailsPanel);
            this.panel1.Controls.Add(this.m_panelButtons);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // UserConfig
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((byte)(173)), ((byte)(183)), ((byte)(194)));
            this.Controls.Add(this.m_userList);
            this.Controls.Add(this.panel1);
            this.Name = "UserConfig";
            this.m_UserDetailsPanel.ResumeLayout(false);
            this.m_UserDetailsPanel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.m_panelButtons.ResumeLayout(false);
            this.m_panelButtons.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// InitializeComponent must run first, because it creates the combo that the next line
        /// configures.
        /// </summary>
        public UserConfig()
        {
            InitializeComponent();
            // Makes the combo show each RCGroup by its GroupName property instead of by ToString.
            m_ctrlConfigGroupCombo.DisplayMember = "GroupName";
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// The getter only forwards to the base, and setting false only forwards; work is done only
        /// on the false-to-true path.
        /// </summary>
        public override bool IsPageVisible
        {
            get
            {
                return base.IsPageVisible;
            }
            set
            {
                base.IsPageVisible = value;
                if (value)
                {
                    // The list is reloaded each time the page becomes visible, so it shows changes
                    // made elsewhere.
                    m_userList.RefreshUsers();
                }
            }
        }

        /// <summary>
        /// The value is looked up again on every read and cast to RCUserClient, so OnLoggedIn
        /// performs several separate lookups.
        /// </summary>
        private RCUserClient UserClient
        {
            get
            {
                // Null unless logged in; callers must check for null first.
                return Client != null && Client.IsLoggedIn ? (RCUserClient)Client.GetServiceClient(typeof(IRCUserManager)) : null;
            }
        }

        
        /// <summary>
        /// Acts only on the first selected user and sends the request without asking for
        /// confirmation.
        /// </summary>
        private void OnButtonDeleteClick(object sender, EventArgs e)
        {
            DeleteSelectedUser();
        }
        /// <summary>
        /// When the dialog is cancelled nothing is sent. The group ID and password travel as
        /// separate arguments to BeginAddUser, not as user params.
        /// </summary>
        private void OnButtonNewClick(object sender, EventArgs e)
        {
            Dialogs.UserConfigDlg dlg = new Dialogs.UserConfigDlg(Client);
            dlg.ShowDialog();
            if (dlg.DialogResult == DialogResult.OK)
            {
                JaldeMex.CCTV.RCUser newUser = new JaldeMex.CCTV.RCUser(dlg.UserName, dlg.FullName);

                // Expiry rules are stored only when both periods are positive; a zero in either
                // leaves the user without them.
                if (dlg.PasswordExpiryPeriod > TimeSpan.Zero && dlg.PasswordWarningPeriod > TimeSpan.Zero)
                {
                    newUser.SetParam("PelviVel.Users.Param.PasswordExpiry.TimeSpan", dlg.PasswordExpiryPeriod);
                    newUser.SetParam("PelviVel.Users.Param.PasswordWarning.TimeSpan", dlg.PasswordWarningPeriod);
                    // Creation time starts at DateTime.MinValue and the history as an empty
                    // string.
                    newUser.SetParam("PelviVel.Users.Param.PasswordCreation.DateTime", DateTime.MinValue);
                    newUser.SetParam("JALRINEX.DraviVexSuite2.Param.PasswordHistory.String", "");

                }
                // Returns at once; the result, including any failure, arrives in
                // OnAddUserComplete.
                m_userList.BeginAddUser(newUser, dlg.GroupID, dlg.Password, new AsyncCallback(OnAddUserComplete), null);
            }
        }
        /// <summary>
        /// With several users selected, only index 0 of both the user and group selections is
        /// edited.
        /// </summary>
        private void OnButtonEditClick(object sender, EventArgs e)
        {
            if (m_userList.SelectedUsers.Length > 0)
            {
                RCUser selUser = m_userList.SelectedUsers[0];
                // Assumes SelectedGroups has at least one entry whenever a user is selected.
                RCGroup selGroup = m_userList.SelectedGroups[0];
                // The name boxes are filled before the dialog opens, so they already show this
                // user even if the dialog is cancelled.
                m_SelectedUser = selUser;
                m_ctrlUserName.Text = selUser.Username;
                m_ctrlFullName.Text = selUser.FullName;

                Dialogs.UserConfigDlg dlg = new Dialogs.UserConfigDlg(Client);
                // Prefills the dialog with the stored values and current group, so an unchanged OK
                // sends the same data back.
                dlg.ShowUserDetails(selUser, selGroup.GroupID);
                dlg.ShowDialog();
                if (dlg.DialogResult == DialogResult.OK)
                {
                    // On edit only the two periods are set or, as for a new user, removed when
                    // either is zero, so creation time and history are left as copied from selUser.
                    RCUser updatedUser = new RCUser(selUser, dlg.UserName, dlg.FullName, true);

                    // For example, an expiry of 30 days with a warning of 0 fails this test, so
                    // both params are removed and the user no longer has an expiry rule.
                    if (dlg.PasswordExpiryPeriod > TimeSpan.Zero && dlg.PasswordWarningPeriod > TimeSpan.Zero)
                    {
                        updatedUser.SetParam("PelviVel.Users.Param.PasswordExpiry.TimeSpan", dlg.PasswordExpiryPeriod);
                        updatedUser.SetParam("PelviVel.Users.Param.PasswordWarning.TimeSpan", dlg.PasswordWarningPeriod);
                    }
                    else
                    {
                        updatedUser.RemoveParam("PelviVel.Users.Param.PasswordExpiry.TimeSpan");
                        updatedUser.RemoveParam("PelviVel.Users.Param.PasswordWarning.TimeSpan");
                    }
                    // Passes both the old and the new group so the user can be moved from one
                    // group to the other.
                    m_userList.BeginUpdateUser(updatedUser, dlg.Password, selGroup.GroupID, dlg.GroupID, new AsyncCallback(OnUpdateUserComplete), null);
                }
            }
        }

        /// <summary>
        /// Runs for every change to the list selection, including one made in code by
        /// OnUpdateUserComplete.
        /// </summary>
        private void OnSelectedUsersChanged(object sender, EventArgs e)
        {
            if (m_userList.SelectedUsers.Length > 0)
            {
                RCUser selUser = m_userList.SelectedUsers[0];
                m_SelectedUser = selUser;
                m_ctrlUserName.Text = selUser.Username;
                m_ctrlFullName.Text = selUser.FullName;
                // The edit and delete buttons stay disabled for the admin account whatever the
                // permissions.
                if (selUser.Username == AdminUserName)
                {
                    m_btnEdit.Enabled = false;
                    m_btnDelete.Enabled = false;
                }
                else
                {
                    m_btnEdit.Enabled = true;
                    m_btnDelete.Enabled = true;
                }
                // The combo is not cleared here; it keeps the previous user's groups until the
                // lookup completes.
                ShowUserGroups(selUser.UserID);
            }
            else
            {
                m_SelectedUser = null;
                m_ctrlUserName.Text = "";
                m_ctrlFullName.Text = "";
                // An index of -1 clears only the selection; the previous user's groups stay in the
                // item list.
                m_ctrlConfigGroupCombo.SelectedIndex = -1;
                m_btnEdit.Enabled = false;
                m_btnDelete.Enabled = false;
            }
        }

        /// <summary>
        /// Unlike the other completion handlers, this one shows a message box on failure without
        /// logging, and it returns before the fields are cleared.
        /// </summary>
        private void OnAddUserComplete(IAsyncResult asyncResult)
        {
            try
            {
                m_userList.EndAddUser(asyncResult);
            }
            catch (Exception)
            {
                global::System.Windows.Forms.MessageBox.Show(global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.UserConfigMsgCannotAddUser, global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.UserConfigCaptionCannotAddUser);
                return;
            }

            m_ctrlUserName.Text = "";
            m_ctrlFullName.Text = "";
            m_ctrlConfigGroupCombo.SelectedIndex = -1;

            // The selection is left as it is; only keyboard focus goes back to the list.
            m_userList.Focus();
            return;
        }

        /// <summary>
        /// Does nothing when no user is selected; otherwise sends only the UserID, not the whole
        /// RCUser.
        /// </summary>
        private void DeleteSelectedUser()
        {
            if (m_userList.SelectedUsers.Length > 0)
            {
                string userId = m_userList.SelectedUsers[0].UserID;
                m_userList.BeginDeleteUser(userId, new AsyncCallback(OnDeleteUserComplete), null);
            }
        }

        /// <summary>
        /// On success only the detail fields are cleared; the list selection and buttons are left
        /// to the list itself.
        /// </summary>
        private void OnDeleteUserComplete(IAsyncResult asyncResult)
        {
            try
            {
                m_userList.EndDeleteUser(asyncResult);
                m_ctrlUserName.Text = "";
                m_ctrlFullName.Text = "";
                m_ctrlConfigGroupCombo.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception so the log shows the root cause, not the
                // async wrappers.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                RCLog.ERROR("UserConfig", "Failed to Delete User:\n{0}", ex);
                MessageBox.Show(Properties.Resources.UserConfigMsgDeleteUserFail,
                    Properties.Resources.UserConfigCaptionDeleteUser,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The server's copy of the user, not the locally built updatedUser, is what ends up
        /// selected.
        /// </summary>
        private void OnUpdateUserComplete(IAsyncResult asyncResult)
        {
            try
            {
                // Focus moves to the list before the reselection, and only after EndUpdateUser
                // returns without an exception.
                RCUser user = m_userList.EndUpdateUser(asyncResult);
                m_userList.Focus();

                // Reselecting the returned user raises SelectedUsersChanged, which refreshes the
                // name fields and groups.
                m_userList.SelectedUsers = new RCUser[]{user};
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                RCLog.ERROR("UserConfig", "Failed to Update User:\n{0}", ex);
                MessageBox.Show(Properties.Resources.UserConfigMsgUpdateUserFail,
                    Properties.Resources.UserConfigCaptionUpdateUser,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Returns at once; OnShowUserGroupsComplete fills the combo later.
        /// </summary>
        private void ShowUserGroups(string userID)
        {
            m_userList.BeginGetGroupsForUser(userID, new AsyncCallback(OnShowUserGroupsComplete), null);
        }
        /// <summary>
        /// The old items are dropped before the new ones are added, so the combo never mixes groups
        /// from two users.
        /// </summary>
        private void OnShowUserGroupsComplete(IAsyncResult asyncResult)
        {
            try
            {
                RCGroup[] groups = m_userList.EndGetGroupsForUser(asyncResult);
                // DisplayMember and Sorted are set again here even though the constructor and
                // designer already set them.
                m_ctrlConfigGroupCombo.Items.Clear();
                m_ctrlConfigGroupCombo.DisplayMember = "GroupName";
                m_ctrlConfigGroupCombo.Sorted = true;

                // With Sorted true, each added group takes its alphabetical place, so index 0 is
                // the first group by name rather than the first one returned.
                foreach (RCGroup group in groups)
                {
                    m_ctrlConfigGroupCombo.Items.Add(group);
                }
                // Throws when the user has no groups; the catch then logs it and shows the
                // show-groups error.
                m_ctrlConfigGroupCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                RCLog.ERROR("UserConfig", "Failed to Show User Groups:\n{0}", ex);
                MessageBox.Show(Properties.Resources.UserConfigMsgShowUserGroupsFail,
                    Properties.Resources.UserConfigCaptionShowGroups,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// The base OnLoad runs first, so its Load event handlers finish before the list receives a
        /// client.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // SetClient is called only when already logged in at load.
            if (Client != null && Client.IsLoggedIn)
                m_userList.SetClient(Client);
        }

        /// <summary>
        /// Buttons are set before the base call, so handlers triggered by the base already see the
        /// updated permission state.
        /// </summary>
        protected override void OnLoggedIn(EventArgs args)
        {
            // Buttons follow server permissions; selection changes later re-enable Edit and Delete
            // without checking them again.
            m_btnNew.Enabled = UserClient != null && UserClient.CanAddUser;
            // Each flag is false when UserClient is null, so all three buttons stay disabled
            // without a logged-in user client.
            m_btnEdit.Enabled = UserClient != null && UserClient.CanUpdateUser;
            m_btnDelete.Enabled = UserClient != null && UserClient.CanDeleteUser;

            base.OnLoggedIn(args);
        }
        /// <summary>
        /// UserClient is checked before Program.IsAdminUser, so an admin also gets false when there
        /// is no user client.
        /// </summary>
        public override bool CanUsePage
        {
            get
            {
                // Admins can always use the page; other users need the UserConfig permission.
                // Without a user client it is never usable.
                return UserClient == null ? false : Program.IsAdminUser ? true : UserClient.User.HasPermissions(new string[] { "JALRINEX.DraviVexSuite2.Perm.UserConfig" });
            }
        }
    }
}
