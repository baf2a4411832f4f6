/*
 * Setup installer that runs when the server is installed. Before installing, it deletes the
 * machine-wide startup (Run) registry entries whose data mentions videowall.server. After
 * installing, it starts a Windows restart with a delay and a message for the user. Both steps
 * swallow every exception, so neither one can stop the installation.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Diagnostics;

namespace VideoWall.Server {
	[RunInstaller(true)]
	public class InstallerProgram : System.Configuration.Install.Installer {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.BeforeInstall		+= new InstallEventHandler(InstallerProgram_BeforeInstall);
			this.AfterInstall		+= new InstallEventHandler(InstallerProgram_AfterInstall);
		}
		#endregion

		public InstallerProgram() {
			InitializeComponent();
		}
		
		private void InstallerProgram_AfterInstall(object sender, InstallEventArgs e) {
			try {
				// -r restarts the machine, -t 30 waits 30 seconds first, and -c shows the quoted
				// message.
				Process.Start("shutdown", "-r -t 30 -c \"To complete the installation a reboot is required. Videowall starts automatically on reboot\"");
			} catch {
			}
		}

		private void InstallerProgram_BeforeInstall(object sender, InstallEventArgs e) {
			try {
				RegistryKey regKey;
				// Opened for writing so that DeleteValue works; a missing key returns null and the
				// outer catch ends the step.
				regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
				foreach(string keyName in regKey.GetValueNames()) {
					try {
						// Only string values are checked, and the text is lowercased so the match
						// ignores case; the inner catch lets a value that fails be skipped without
						// stopping the rest.
						if(regKey.GetValueKind(keyName) == RegistryValueKind.String) {
							string data	= (string)regKey.GetValue(keyName);
							if(string.IsNullOrEmpty(data) == false && data.ToLower().Contains("videowall.server")) {
								regKey.DeleteValue(keyName);
							}
						}
					} catch {}
				}
				
				regKey.Close();
			} catch {}
		}
	}
}
