using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// Performs database setup.
	/// </summary>
  public class RCDbSetup
	{
		#region Constants....

		/// <summary>
		/// Key to use when looking for the connection string of a database.
		/// </summary>
		public const string ConnectionKey = "DbConnection";

		/// <summary>
		/// Key to use when looking for the name of a database.
		/// </summary>
		public const string DatabaseNameKey = "DbName";

		/// <summary>
		/// Key to use when looking for the folder containing the database scripts.
		/// </summary>
		public const string ScriptsFolderKey = "ScriptsFolder";

		/// <summary>
		/// Key to use when looking for the connection string of a database prior
		/// to a new database being created.
		/// </summary>
		private const string PrevConnectionKey = "Prev_DbConnection";

		/// <summary>
		/// Key to use when looking for the name of a database prior to a new database
		/// being created.
		/// </summary>
		private const string PrevDatabaseNameKey = "Prev_DbName";

		/// <summary>
		/// Name of folder containing all the application modifiable files.
		/// </summary>
		private const string EnvSubDir = "env";

		#endregion

    private string m_connection = null;

    private string m_databaseName = null;

    private string m_scriptsFolder = null;

    private bool m_automatic = false;

		/// <summary>
		/// Gets the name of the settings file used to store database settings.
		/// </summary>
		private string ConfigFileName
		{
			get
			{
				return Path.Combine(
					Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
					Path.Combine(EnvSubDir, "RCDbSettings.xml"));
			}
		}

    public RCDbSetup()
    {
    }

    public string Connection
    {
      get { return this.m_connection; }
      set { this.m_connection = value; }
    }

    public string DatabaseName
    {
      get { return this.m_databaseName; }
      set { this.m_databaseName = value; }
    }

    public string ScriptsFolder
    {
      get { return this.m_scriptsFolder; }
      set { this.m_scriptsFolder = value; }
    }

    public bool Automatic
    {
      get { return this.m_automatic; }
      set { this.m_automatic = value; }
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

		private void UndoConfigChanges(System.Collections.IDictionary savedState)
		{
			RCDbSettings settings = ReadFromConfig();
			if (savedState.Contains(PrevConnectionKey))
				settings.ConnectionString = savedState[PrevConnectionKey] as string;
			if (savedState.Contains(PrevDatabaseNameKey))
				settings.DatabaseName = savedState[PrevDatabaseNameKey] as string;
			try
			{
				settings.Save(ConfigFileName);
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(
					String.Format(Properties.Resources.SetupInstallerDBUndoFailMsg,
					e.Message), Properties.Resources.SetupInstallerDBSetupCaption);
			}
		}

		#region Public methods...

		public void Install(Dictionary<string, string> stateSaver)
		{
			RCDbSettings settings = ReadFromConfig();

			// Like the installer, this saves the earlier values first, and the dictionary must not
			// already hold these keys.
			stateSaver.Add(PrevConnectionKey, settings.ConnectionString);
			stateSaver.Add(PrevDatabaseNameKey, settings.DatabaseName);

			// Values already in the settings file win over the properties set on this object.
			if (string.IsNullOrEmpty(settings.ConnectionString))
				settings.ConnectionString = this.Connection;
			if (string.IsNullOrEmpty(settings.DatabaseName))
				settings.DatabaseName = this.DatabaseName;
			string scriptsFolder = ScriptsFolder;

			RCDbSetupForm form = new RCDbSetupForm();
			form.ConnectionString = settings.ConnectionString;
			form.DatabaseName = settings.DatabaseName;
			form.ScriptsFolder = scriptsFolder;

      DialogResult result = DialogResult.Cancel;
      if (this.m_automatic)
      {
        // In automatic mode setup runs without a form and falls back to the dialog only if that
        // run fails.
        result = form.RunWithoutShowing();
        if (result != DialogResult.OK)
        {
          result = form.ShowDialog();
        }
      }
      else
      {
        result = form.ShowDialog();
      }

			// Only OK leads to the settings file being written below.
			switch (result)
			{
				case System.Windows.Forms.DialogResult.OK:
					settings.ConnectionString = form.ConnectionString;
					settings.DatabaseName = form.DatabaseName;
					stateSaver.Add(ConnectionKey, settings.ConnectionString);
					stateSaver.Add(DatabaseNameKey, settings.DatabaseName);
          break;
				case System.Windows.Forms.DialogResult.Ignore:
          // Don't do anything else....
					return;
				default:
					// Cancelling throws a plain Exception rather than InstallException, since no
					// installer framework is involved here.
					throw new Exception("User cancelled database setup");
			}                             
      
      // The write happens only on OK; Ignore returns earlier and cancelling throws.
      WriteToConfig(settings);
		}

		#endregion

	}
}
