/*
 * Shows an About window whose read-only text box is filled on load with version, build, login,
 * library and license details. The Upgrade button asks for a license key, activates it, rebuilds
 * the text and restarts the recorder service. The Logging button turns logging off or on by
 * deleting or restoring logging.config beside the executable and in its Recorder subfolder, using
 * a ".disabled" backup copy. For admin users, Ctrl+L replaces the text with the client and
 * recorder log files.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.ClientUI;
using JALRINEX.DraviVexSuite.Manager.Properties;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Activation;
using JaldeMex.CCTV.UI;

using System.Text.RegularExpressions;

namespace JALRINEX.DraviVexSuite.Manager.Dialogs {
	public partial class AboutDlg : Form {
		#region fields
		/// <summary>
		/// All three paths are set once in the constructor. The log path and the recorder path both
		/// end in logging.config, and the disabled path is the log path plus ".disabled".
		/// </summary>
		private string m_strLogPath;
		private string m_strLogDisabledPath;
		private string m_strRecorderLogPath;
		#endregion

		public AboutDlg() {
			this.InitializeComponent();
			this.Icon = Resources.icon_main;

			m_strLogPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The recorder path is built from the executable's directory before the next line
			// overwrites m_strLogPath with the file path, so these lines must stay in this order.
			m_strRecorderLogPath = Path.Combine(m_strLogPath, "Recorder");
			m_strLogPath = Path.Combine(m_strLogPath, "logging.config");
			m_strRecorderLogPath = Path.Combine(m_strRecorderLogPath, "logging.config");
			m_strLogDisabledPath = m_strLogPath + ".disabled";

			// The button caption only checks the client config; whether the recorder config exists
			// does not affect it.
			if (File.Exists(m_strLogPath)) {
				m_btnLogging.Text = Resources.AboutDlgDisableLog;
			} else {
				m_btnLogging.Text = Resources.AboutDlgEnableLog;
			}
		}

		private void OnOkClick(Object sender, EventArgs e) {
			this.Close();
		}

		private void OnInfoBoxKeyDown(Object sender , KeyEventArgs e) {

			// Ctrl+A selects the whole text, because the key name is compared as a string.
			if((e.Control == true) && (e.KeyCode.ToString()=="A")) {
				m_infoBox.SelectAll();
			}

			// Only admins get the log dump; it discards the info text built by SetupInfoText.
			if((e.Control == true) && (e.KeyCode.ToString()=="L") && Program.IsAdminUser) {

				string strLogPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string strRecorderLogPath = Path.Combine(strLogPath, "Recorder");
				strLogPath = Path.Combine(strLogPath, "log-roll-text.txt");
				strRecorderLogPath = Path.Combine(strRecorderLogPath, "log-roll-text.txt");

				m_infoBox.Text = "";

				if(File.Exists(strLogPath) == true) {

					m_infoBox.Text += "CLIENT LOG :" + Environment.NewLine;
					// The log is read from a "_tmp" copy, which overwrites any earlier copy, and
					// the copy is deleted afterwards; the live file is never opened directly.
					File.Copy(strLogPath,strLogPath + @"_tmp",true);

					m_infoBox.Text += File.ReadAllText(strLogPath + @"_tmp") + Environment.NewLine;
					File.Delete(strLogPath + @"_tmp");

				} else {
					m_infoBox.Text += "CLIENT LOG not found." + Environment.NewLine;
				}

				if(File.Exists(strRecorderLogPath) == true) {

					m_infoBox.Text += "NVR LOG :" + Environment.NewLine;
					File.Copy(strRecorderLogPath,strRecorderLogPath+@"_tmp",true);

					m_infoBox.Text += File.ReadAllText(strRecorderLogPath + @"_tmp") + Environment.NewLine;
					File.Delete(strRecorderLogPath + @"_tmp");

				} else {
					m_infoBox.Text += "RECORDER LOG not found." + Environment.NewLine;
				}
			}
		}//OnInfoBoxKeyDown()

		private void SetupInfoText() {

			//Version
			m_infoBox.Text =	string.Format(Resources.SplashAppVersionPattern,
											AssemblyVersion.Version.Major,
											AssemblyVersion.Version.Minor,
											AssemblyVersion.Version.MinorRevision);
			// A build is marked as a developer build if it is tainted or its MinorRevision is 0.
			if (AssemblyVersion.IsTainted || AssemblyVersion.Version.MinorRevision == 0) {
				m_infoBox.Text += Resources.SplashDeveloperBuild;
			}

			m_infoBox.Text += Environment.NewLine;

			//Build Date
			m_infoBox.Text += AssemblyVersion.VersionDate.ToLongDateString();

			m_infoBox.Text += Environment.NewLine;
			//Copyright
			m_infoBox.Text +=	string.Format(Resources.SplashCopyrightNoticePattern,
											AssemblyVersion.VersionDate.Year);

			m_infoBox.Text += Environment.NewLine;
			m_infoBox.Text += Environment.NewLine;

			//Login User
			m_infoBox.Text += string.Format(	Resources.MainFormStatusLoggedInPattern,
												Program.Client.User.Username,
												Program.Client.ServerInfo.ServerID);

			m_infoBox.Text += Environment.NewLine;

			m_infoBox.Text += string.Format(Resources.MainFormStatusClientVersionPattern,
												AssemblyVersion.VersionString);
			m_infoBox.Text += Environment.NewLine;
			// The server version line appears only while logged in; the username and server ID
			// above are read either way.
			if(Program.Client.IsLoggedIn == true) {
				m_infoBox.Text +=	string.Format(Resources.MainFormStatusServerVersionPattern,
										Program.Client.ServerInfo.ProductVersion);
			} else {
				m_infoBox.Text += Resources.MainFormStatusNotLoggedIn;
			}

			m_infoBox.Text += Environment.NewLine;
			m_infoBox.Text += string.Format(Resources.SplashLibraryVersionPattern,
								RCUILib.Version.Major,
								RCUILib.Version.Minor,
								RCUILib.Version.Build,
								RCUILib.Version.MinorRevision);

			m_infoBox.Text += Environment.NewLine;
			if(Program.IsDraviVexFull) {
				//license key
				try {
					// Get LicenseKey from LicensePath by regex
					Regex regex = new Regex(@"master\.(?<key>[\w-]+)\.ral", RegexOptions.Compiled);
					// For example, a path containing "master.AB-12.ral" yields the key "AB-12". If
					// anything throws here, the path is logged and no key line is written.
					string key = regex.Match(Program.LicensePath).Result("${key}");
					m_infoBox.Text += "License Key: " + key + Environment.NewLine;
				} catch {
					RCLog.INFO("About", "Failed to retrieve licensekey from {0}.\n", Program.LicensePath);
				}
			} else {
				//License - Lite
				m_infoBox.Text +=	"DraviVex LITE" + Environment.NewLine;

				RCParam[] lv_Upgrades	= RCActivationLib.GetLicenseParamWithUpgrades("JALRINEX.DraviVexSuite.ChannelLimit.Integer");
				if (lv_Upgrades != null && lv_Upgrades.Length > 0) {
					// Every returned upgrade adds its integer, so upgrades of 4 and 8 print "12
					// Channel Recording". A null or empty result prints no line.
					int	capacity = 0;
					foreach(RCParam upgrade in lv_Upgrades) {
						capacity += upgrade.AsInt32;
					}
					m_infoBox.Text += string.Format("LITE License : {0} Channel Recording", capacity) + Environment.NewLine;
				}
			}
		}//SetupInfoText()

		private void OnUpgradeClick(object sender, EventArgs e) {
			TextQueryForm dlg = new TextQueryForm(Resources.AboutDlgCaptionUpgradeKey, Resources.AboutDlgMsgUpgradeKey);

			// An invalid key or a failed activation shows a message and prompts again. Only a
			// cancel or a successful activation ends the loop.
			bool again = true;
			while (again) {
				this.UseWaitCursor = false;
				if (dlg.ShowDialog() == DialogResult.OK) {
					if (!RCActivationLib.MatchLicense(dlg.UserText)) {
						MessageBox.Show(Resources.AboutDlgMsgInvalidLicenseKey, Resources.AboutDlgCaptionInvalidLicenseKey);
						continue;
					}

					// The wait cursor covers activation and is turned off before each message box.
					this.UseWaitCursor = true;

					if (!RCActivationLib.Activate(RCActivationLib.CustomerID,
													dlg.UserText, false)) {
						this.UseWaitCursor = false;
						MessageBox.Show(Resources.AboutDlgMsgFailedToActivate, Resources.AboutDlgCaptionInvalidLicenseKey);
						continue;
					}

					//re-setup info
					SetupInfoText();

					this.UseWaitCursor = false;
					MessageBox.Show(Resources.AboutDlgCaptionUpgradeSuccess, Resources.AboutDlgMsgUpgradeSuccess);
					this.UseWaitCursor = true;

					// A failed service restart is only reported; the loop still ends.
					if(!Program.RestartNVRService()) {
						this.UseWaitCursor = false;
						MessageBox.Show(Resources.AboutDlgMsgNVRRestartFail, Resources.AboutDlgCaptionNVRRestartFail);
					}
					again = false;
				} else {
					again = false;
				}
			}
			this.UseWaitCursor = false;
		}

		private void OnLoggingClick(object sender, EventArgs e) {

			// A .disabled backup is made only if none exists yet. Deleting the client config also
			// deletes the recorder config. Restoring copies the backup to the client path, and
			// also to the recorder path when the Recorder directory exists. If neither file
			// exists, nothing changes. Any exception other than access denial is swallowed,
			// leaving the caption as it was.
			try {

				if(File.Exists(m_strLogPath)) {

					if(!File.Exists(m_strLogDisabledPath)) {
						File.Copy(m_strLogPath,m_strLogDisabledPath);
					}

					File.Delete(m_strLogPath);

					if(File.Exists(m_strRecorderLogPath)) {
						File.Delete(m_strRecorderLogPath);
					}

					m_btnLogging.Text = Resources.AboutDlgEnableLog;
				} else if(File.Exists(m_strLogDisabledPath)) {
					File.Copy(m_strLogDisabledPath,m_strLogPath);

					if(Directory.Exists(Path.GetDirectoryName(m_strRecorderLogPath))) {
						File.Copy(m_strLogDisabledPath,m_strRecorderLogPath);
					}


					m_btnLogging.Text = Resources.AboutDlgDisableLog;
				}
			}
			catch(UnauthorizedAccessException) {
				MessageBox.Show(Resources.AboutDlgMsgPermissionDenied,
								Resources.AboutDlgCaptionPermissionDenied,
								MessageBoxButtons.OK,
								MessageBoxIcon.Error);
			}
			catch {
			}
		}


		/// <summary>
		/// Connected to Load in the designer, so the text is built once the dialog's controls
		/// exist.
		/// </summary>
		private void OnLoad(object sender, EventArgs e) {
			this.SetupInfoText();
		}
	}
}
