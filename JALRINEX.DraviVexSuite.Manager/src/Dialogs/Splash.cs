/*
 * Defines the splash window shown while the manager starts, plus static helpers that show the
 * login, password change, license and message dialogs on top of it. Each public helper first
 * checks InvokeRequired and, if needed, calls itself again through Invoke and a matching delegate,
 * so dialogs always run on the splash form's thread. PerformLogin runs the login dialog and then
 * applies the password rules: a forced change when no creation time is stored, or refusal when the
 * password has expired. ChangePassword keeps a newline-separated list of old password hashes on
 * the user record to stop reuse.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV.Utility;
using JaldeMex.CCTV.Client;

using JALRINEX.DraviVexSuite.ClientUI;
using JALRINEX.DraviVexSuite.Manager.Dialogs;


namespace JALRINEX.DraviVexSuite.Manager.Dialogs
{
    public partial class Splash : RCSplashBase
    {        
		/// <summary>
		/// Delegate types matching the static helpers, so Invoke can rerun each one with the same
		/// arguments on the splash form's thread.
		/// </summary>
		public delegate RCSplashBase GetFormDelegate();
		private delegate void        HideSplashDelegate();
        private delegate DialogResult ShowFormDelegate      (Form form);
        private delegate DialogResult ShowMBDelegate        (String strMessage, String strTitle, 
                                                             MessageBoxButtons buttons, MessageBoxIcon icon);
        private delegate DialogResult LoginDelegate         (RCServerClient client);

        public static void ShowSplash()
        {
            // Passes this dialog's type to the base ShowSplash overload.
            ShowSplash(typeof(Splash));
        }

        public static void HideSplash()
        {
			if(InvokeRequired)
				Invoke(new HideSplashDelegate(HideSplash));
			else
			{
				// Drops the splash out of topmost and behind other windows so it no longer covers
				// later windows, without closing it.
				Splash.TopMost = false;
				Splash.SendToBack();
			}
        }

        public static DialogResult PerformLogin(RCServerClient client)
        {
			if(InvokeRequired)
				return (DialogResult)Invoke(new LoginDelegate(PerformLogin),
											new Object[] {client});
            // The login dialog is owned by the splash and the splash is lowered first, so the
            // modal login shows above it.
            LoginDlg    login = new LoginDlg(client);

			Splash.AddOwnedForm(login);

			Splash.TopMost = false;
			Splash.SendToBack();

            login.AllowDragging = true;
            login.BringToFront();

			DialogResult result = login.ShowDialog();

            if (result == DialogResult.OK) 
            {
                // After a good login, the user's own record is read back by ID to get its password
                // timestamps; an empty result skips every check and keeps OK.
                RCUser[]    users = UserClient(client).QueryUsers(new RCUserQuery(new string[] {client.User.UserID}));
                if (users.Length > 0)
                {
                RCParam     expiryParam = users[0]["PelviVel.Users.Param.PasswordCreation.DateTime"];
                    if (expiryParam != null)
                    {
                    DateTime    lastWritten = expiryParam.AsDateTime;
                    DateTime    universalTime = lastWritten.ToUniversalTime();
                        // A creation time equal to the minimum DateTime means no real password
                        // date was stored, which forces a change; declining or failing it turns
                        // the login into Cancel.
                        if (RCObject.IsMinDateTime(universalTime))
                        {
                            // Time to change Password
                            if (ChangePassword(client, users))
                            {
                                // Stamps the new creation time so the next login takes the expiry
                                // branch instead of forcing another change.
                                users[0].SetParam("PelviVel.Users.Param.PasswordCreation.DateTime", DateTime.Now);
                                UserClient(client).UpdateUser(users[0]);
                            } 
                            else 
                            {
                                result = DialogResult.Cancel;
                            }
                        } 
                        else 
                        {
                            expiryParam = users[0]["PelviVel.Users.Param.PasswordExpiry.TimeSpan"];
                            if (expiryParam != null)
                            {
                            TimeSpan    expiry = expiryParam.AsTimeSpan;
                            
                                // Expiry is creation time plus the stored span; a password written
                                // 100 days ago with a 90-day span yields Cancel, at 80 days it
                                // stays OK.
                                if ((lastWritten + expiry) < DateTime.Now)
                                {
                                    result = DialogResult.Cancel;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        private static bool ChangePassword (RCServerClient client, RCUser[] users)
        {
            ChangeOwnPasswordDlg    change = new ChangeOwnPasswordDlg();
            bool bError = true;
 
            // bError starts true so the dialog shows at least once; it is set back to true when
            // the new password is found in history, which shows the dialog again, and leaving the
            // dialog with anything but OK returns false.
            while (change.ShowDialog() == DialogResult.OK && bError != false)
            {
                if (UserClient(client) == null)
                {
                    MessageBox.Show(Properties.Resources.UserConfigMsgPasswordChangeFail, 
                                    Properties.Resources.UserConfigCaptionPasswordChangeFail, 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Exclamation);
                    return false;
                }
                // check password history
                RCParam passwordHistory = users[0]["JALRINEX.DraviVexSuite2.Param.PasswordHistory.String"];
                RCParam passwordHistoryCount = SystemSettings.GetSystemSetting(Program.DeviceClient, "JALRINEX.DraviVexSuite2.Param.PasswordHistoryCount.Integer");

                // Without a stored history the array holds one empty entry, so its length is 1
                // when the trim below is computed.
                string[] PasswordHistoryArray = new string[] {""};
				string newPasswordHistory = "";
                bError = false;
                
                if (passwordHistory != null)
                {
                    string passHistory = passwordHistory.AsString;
                    // History is a newline-separated list of password hashes; each is compared
                    // with the hash of the proposed new password.
                    PasswordHistoryArray = passHistory.Split(new Char [] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string passwordinHistoryString in PasswordHistoryArray)
                    {
                        if (passwordinHistoryString == RCPassHasher.HashPassword(RCPassHasher.SecureHash, change.NewPassword))
                        {
                            MessageBox.Show(Properties.Resources.UserConfigMsgPasswordInHistory, 
                                            Properties.Resources.UserConfigCaptionPasswordChangeFail, 
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Exclamation);
                        
                            bError = true;
                        }
                    }
                }
                if (bError == false)
                {
                    try
                    {
                        // The password is changed before the history is rewritten; any exception
                        // here or in the update returns false.
                        UserClient(client).SetUserPassword (client.User.UserID, change.OldPassword, change.NewPassword);
                        // update password History
                        //recalulate history based on history count
                        if (passwordHistoryCount != null && passwordHistoryCount.AsInt16 < PasswordHistoryArray.Length)
                        {
                            // Check length of history array with count
                            for (int countpasswordHistory = PasswordHistoryArray.Length - passwordHistoryCount.AsInt16 + 1;
                                 countpasswordHistory < PasswordHistoryArray.Length; 
                                 countpasswordHistory++)
                            {
                                newPasswordHistory += PasswordHistoryArray[countpasswordHistory] + '\n';
                            }
                        }
                        else
                        {
                            // When no count is set or the list is already within it, the stored
                            // history is kept whole.
                            newPasswordHistory = passwordHistory != null ? passwordHistory.AsString : "";
                        }
                        // add the hash of the current old password to history
                        newPasswordHistory += RCPassHasher.HashPassword(RCPassHasher.SecureHash, change.OldPassword) + '\n';
                        users[0].SetParam("JALRINEX.DraviVexSuite2.Param.PasswordHistory.String", newPasswordHistory); 
                        UserClient(client).UpdateUser(users[0]);
                    }
                    catch
                    {
                        return false;
                    }

                    return true;
                    
                }
            }
			// Reached when the user leaves the dialog without OK.
			return false;
        }
        
        private static RCUserClient UserClient(RCServerClient client)
        {
            // Gets the user-management service client; null results from a failed cast or a
            // missing service, which ChangePassword checks before use.
            return client.GetServiceClient(typeof(IRCUserManager)) as RCUserClient;
        }

        public static DialogResult ShowLicenseForm(Form form)
        {
            if (InvokeRequired)
                return (DialogResult) Invoke(new ShowFormDelegate(ShowLicenseForm), new object[] { form });

			// The license form is owned by the splash and made topmost so it shows above the
			// splash while modal.
			Splash.AddOwnedForm(form);

            form.BringToFront();
            form.TopMost = true;
            return form.ShowDialog();
        }

        public static DialogResult ShowMessagBox(String strMessage, String strTitle, 
            MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (InvokeRequired)
                return (DialogResult)Invoke(new ShowMBDelegate(ShowMessagBox),
                    new object[] { strMessage, strTitle, buttons, icon });

            // Uses the splash as owner so the message box shows above it.
            return MessageBox.Show(Splash, strMessage, strTitle, buttons, icon);
        }

        #region Form Implementation

        public Splash()
        {
            InitializeComponent();

            // The splash starts as a topmost top-level window; HideSplash and the login path later
            // lower it.
            TopLevel = true;
            TopMost = true;

            this.Icon = Properties.Resources.icon_main;

            m_version.Text = String.Format(Properties.Resources.SplashAppVersionPattern, 
                                           AssemblyVersion.Version.Major,
                                           AssemblyVersion.Version.Minor,
                                           AssemblyVersion.Version.MinorRevision);
            
            // A zero MinorRevision or a tainted assembly adds the developer-build suffix to the
            // version text.
            if (AssemblyVersion.IsTainted || (AssemblyVersion.Version.MinorRevision == 0))
                m_version.Text += Properties.Resources.SplashDeveloperBuild;
            
            m_date.Text = AssemblyVersion.VersionDate.ToLongDateString();
            m_copyright.Text = String.Format(Properties.Resources.SplashCopyrightNoticePattern, 
                                             AssemblyVersion.VersionDate.Year);

            m_libraryVersion.Text = String.Format(Properties.Resources.SplashLibraryVersionPattern,
				                                  RCUILib.Version.Major, 
                                    			  RCUILib.Version.Minor, 
				                                  RCUILib.Version.Build, 
                                    			  RCUILib.Version.MinorRevision);
        }

		/// <summary>
		/// Returns the splash form, marshalled to its thread when called from another one.
		/// </summary>
		public static RCSplashBase GetBaseForm()
		{
			if(InvokeRequired)
				return Invoke(new GetFormDelegate(GetBaseForm)) as RCSplashBase;
		
			return Splash;
		}
        #endregion
    }
}
