using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Configuration.Install;
using System.ComponentModel;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// Installation class for the PelviVel database setup process. 
	/// </summary>
	/// <remarks>
	/// This class is called by installers which use the .NET installation facilities.
	/// Note that in this context, this class does not itself create or update 
	/// databases; this is handled by the RCDbSetupForm class.
	/// </remarks>
	[RunInstaller(true)]
	public class RCDbSetupInstaller : Installer
	{
		#region Constants....

		/// <summary>
		/// Key to use when looking for the connection string of a database
		/// during installation.
		/// </summary>
		public const string ConnectionKey = "DbConnection";

		/// <summary>
		/// Key to use when looking for the name of a database during installation.
		/// </summary>
		public const string DatabaseNameKey = "DbName";

		/// <summary>
		/// Key to use when looking for the folder containing the database scripts
		/// during installation.
		/// </summary>
		public const string ScriptsFolderKey = "ScriptsFolder";

		/// <summary>
		/// Key to use when looking for the connection string of a database prior
		/// to a new database being created during installation.
		/// </summary>
		private const string PrevConnectionKey = "Prev_DbConnection";

		/// <summary>
		/// Key to use when looking for the name of a database prior to a new database
		/// being created during installation.
		/// </summary>
		private const string PrevDatabaseNameKey = "Prev_DbName";

		/// <summary>
		/// Name of folder containing all the application modifiable files.
		/// </summary>
		private const string EnvSubDir = "env";

		#endregion

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Gets the name of the settings file used to store database settings.
		/// </summary>
		private string ConfigFileName
		{
			get
			{
				// The settings file sits in the env folder beside this assembly, not in the
				// working directory.
				return Path.Combine(
					Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
					Path.Combine(EnvSubDir, "RCDbSettings.xml"));
			}
		}

		public RCDbSetupInstaller()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Tries to get a value of a named parameter.
		/// </summary>
		/// <param name="key">The name of the parameter required.</param>
		/// <returns>The value of the parameter.</returns>
		/// <remarks>
		/// Parameters are passed using "installutil /param=value" on the command line.
		/// If the parameter was not set, this method will return null.
		/// </remarks>
		private string GetInstallParam(string key)
		{
			// An absent parameter gives null, which later counts as empty in Install.
			if (Context.Parameters.ContainsKey(key))
				return Context.Parameters[key];
			else
				return null;
		}

		private RCDbSettings ReadFromConfig()
		{
			return RCDbSettings.FromFile(ConfigFileName);
		}

		private void WriteToConfig(RCDbSettings settings)
		{
			try
			{
				settings.Save(ConfigFileName);
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(
					String.Format(Properties.Resources.SetupInstallerWriteConfigFailMsg,
						e.Message), Properties.Resources.SetupInstallerDBSetupCaption);
			}
		}

		private void UndoConfigChanges(IDictionary savedState)
		{
			RCDbSettings settings = ReadFromConfig();
			// Only keys that Install saved are restored, so a rollback before Install saved
			// anything leaves the file as it is.
			if (savedState.Contains(PrevConnectionKey))
				settings.ConnectionString = savedState[PrevConnectionKey] as string;
			if (savedState.Contains(PrevDatabaseNameKey))
				settings.DatabaseName = savedState[PrevDatabaseNameKey] as string;
			try
			{
				// Failures only show a message box and are not thrown again, so Rollback always
				// goes on.
				settings.Save(ConfigFileName);
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(
					String.Format(Properties.Resources.SetupInstallerDBUndoFailMsg,
					e.Message), Properties.Resources.SetupInstallerDBSetupCaption);
			}
		}

		#region Installer Overrides...

		public override void Install(IDictionary stateSaver)
		{
		  base.Install(stateSaver);
			RCDbSettings settings = ReadFromConfig();

			// The earlier values must be saved before anything can change them, so that Rollback
			// can restore them; Add throws if a key is already present.
			stateSaver.Add(PrevConnectionKey, settings.ConnectionString);
			stateSaver.Add(PrevDatabaseNameKey, settings.DatabaseName);

			// Settings already in the file win over command line parameters, which only fill
			// blanks.
			if (string.IsNullOrEmpty(settings.ConnectionString))
				settings.ConnectionString = GetInstallParam(ConnectionKey);
			if (string.IsNullOrEmpty(settings.DatabaseName))
				settings.DatabaseName = GetInstallParam(DatabaseNameKey);
			string scriptsFolder = GetInstallParam(ScriptsFolderKey);

			RCDbSetupForm form = new RCDbSetupForm();
			form.ConnectionString = settings.ConnectionString;
			form.DatabaseName = settings.DatabaseName;
			form.ScriptsFolder = scriptsFolder;
			
			// This step is interactive; ShowDialog blocks until the user closes the setup form.
			System.Windows.Forms.DialogResult result = form.ShowDialog();
			switch (result)
			{
				case System.Windows.Forms.DialogResult.OK:
					settings.ConnectionString = form.ConnectionString;
					settings.DatabaseName = form.DatabaseName;
					stateSaver.Add(ConnectionKey, settings.ConnectionString);
					stateSaver.Add(DatabaseNameKey, settings.DatabaseName);
					// A failed write only shows a message box, so the install still carries on.
					WriteToConfig(settings);
					break;
				// Ignore skips database setup and leaves the settings file as it was.
				case System.Windows.Forms.DialogResult.Ignore:
					// Don't do anything else....
					return;
				default:
					// Throwing makes the install framework roll back, which restores the saved
					// settings.
					throw new InstallException("User cancelled database setup");
			}                                                                             
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);
		}

		public override void Rollback(IDictionary savedState)
		{
			base.Rollback(savedState);
			// The earlier settings are put back after the base rollback has run.
			UndoConfigChanges(savedState);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
		}

		#endregion

		#region Component Designer generated code
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
