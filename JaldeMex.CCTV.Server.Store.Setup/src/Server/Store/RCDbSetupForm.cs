/*
 * Drives setup of the server's SQL database from a modal dialog. OnLoad fills in server and
 * database defaults from the last ConnectionString, and OnClosing with an OK result runs
 * DoDatabaseSetup. That method connects to the server, connects to or creates the database, and
 * then either updates the tables from the stored version or creates them all. SQL comes from
 * embedded resources, or from .sql files when ScriptsFolder is set. Callers set ConnectionString
 * and ScriptsFolder before showing the dialog, and read ConnectionString afterwards, which is
 * non-null only after a successful setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Log = JaldeMex.CCTV.LOG;

namespace JaldeMex.CCTV.Server.Store
{
  public partial class RCDbSetupForm : Form
  {
    public RCDbSetupForm()
    {
      InitializeComponent();
      this.Icon = JaldeMex.CCTV.Server.Store.Properties.Resources.database_setup;

      // set default values for fields
      SetStatus(String.Empty);
      this.ConnectionString = null;

      this.DatabaseName = null;

      // The form cannot work without a database manager, so construction fails at once instead of
      // failing later in OnLoad.
      m_dbMgr = DatabaseManagerProvider.GetManager();
      if (m_dbMgr == null)
      {
        throw new System.ArgumentNullException("Must have a valid IDatabaseMgr");
      }
    }

    #region public interface
    public String DatabaseName
    {
      get { return m_cmbDatabases.Text; }
      set { m_cmbDatabases.Text = value; }
    }

    public String ConnectionString
    {
      get { return m_connectStr; }
      set { m_connectStr = value; }
    }

    public String ScriptsFolder
    {
      get { return m_scriptsFolder; }
      set { m_scriptsFolder = value; }
    }

    /// <summary>
    /// Runs setup with the current settings without showing the dialog by calling the load and
    /// closing handlers directly. It returns OK when setup ran, and Cancel when it failed (the
    /// closing handler then cancels the close).
    /// </summary>
    public DialogResult RunWithoutShowing()
    {
      // Running OnLoad fills the fields exactly as a shown dialog would, so setup uses the same
      // defaults.
      this.OnLoad(new EventArgs());
      this.DialogResult = DialogResult.OK;
      System.ComponentModel.CancelEventArgs closing = new System.ComponentModel.CancelEventArgs(false);
      this.OnClosing(closing);
      return closing.Cancel ? DialogResult.Cancel : DialogResult.OK;
    }
    #endregion

    #region overrides
    /// <summary>
    /// Connections are closed before the designer components are released, so a dialog dismissed
    /// mid-setup does not leave the server or database open.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        DisconnectDatabase();
        DisconnectServer();
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// OnLoad event handler.
    /// </summary>
    /// <remarks>
    /// Default values are set for server and database name from the current connection string.
    /// </remarks>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Mono's Form.OnLoad lists the form as open, and ShowDialog disables every open form, so the
      // dialog shown after RunWithoutShowing failed would come up disabled.
      this.Enabled = true;

      // A false result means the database controller cannot be reached; the else branch then
      // disables OK and the settings panel, leaving only Skip and Cancel.
      bool dbInit = m_dbMgr.Initialise();
      m_txtLocalServer.Text = Environment.MachineName;

      // Try and set defaults based on last used connection string
      // Populate the form based on the database connection string
      String defaultServer;
      String defaultServerInstance;
      String defaultDatabaseName;
      Boolean defaultServerFound = ParseConnection(out defaultServer, out defaultServerInstance,
        out defaultDatabaseName);
      // Assigned before the server list is filled, so the database box shows the parsed or kept
      // name even when listing servers fails.
      DatabaseName = defaultDatabaseName;

      if (dbInit)
      {
        // We can see the database controller so we can list the servers
        PopulateServerList(defaultServer, defaultServerInstance);
        // Labels tell the user whether the previous connection string parsed; a false result from
        // ParseConnection means fallback defaults are in use.
        if (defaultServerFound)
        {
          m_labelInfo1.Text = JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormLabelDatabaseDetected;
          m_labelInfo2.Text = JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormLabelPreviousSettings;
        }
        else
        {
          m_labelInfo1.Text = JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormLabelNoDatabaseDetected;
          m_labelInfo2.Text = JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormLabelStandardSettings;
        }
      }
      else
      {
        m_labelInfo1.Text = JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormLabelServerNotInstalled;
        m_labelInfo2.Text = JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgCancelOrSkip;

        m_buttonOK.Enabled = false;
        m_panelSettings.Enabled = false;
      }
    }

    /// <summary>
    /// OnClosing event handler.
    /// </summary>
    /// <remarks>
    /// If form is closing with a DialogResult of OK, Setup database.
    /// </remarks>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs closingEvent)
    {
      // Cleared first so that Cancel, Skip or a failed setup all leave ConnectionString null; only
      // a successful DoDatabaseSetup sets it again.
      this.ConnectionString = null;

      switch (DialogResult)
      {
        case DialogResult.OK: // When attempting OK with bad setup data, cancel closure
          if (!DoDatabaseSetup())
          {
            // Keeps the dialog open so the user can fix the settings and press OK again.
            closingEvent.Cancel = true;
          }
          break;
        case DialogResult.Ignore:
          // The confirmation defaults to No (Button2), so pressing Enter does not skip setup by
          // accident.
          DialogResult answer = MessageBox.Show(this,
            JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgConfirmSkip,
            JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionConfirmSkip,
            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
          if (answer != DialogResult.Yes)
          {
            closingEvent.Cancel = true;
          }
          break;
      }

      base.OnClosing(closingEvent);
    }
    #endregion

    #region protected
    private bool DoDatabaseSetup()
    {
      // Steps run in a fixed order, and each one needs the connection opened by the one before it;
      // the first failure stops the sequence with false.
      if (!ConnectServer())
      {
        return false;
      }

      // The first attempt shows no error, because a missing database is expected and leads to its
      // creation; only the retry after creation reports failure.
      if (!ConnectDatabase(false))
      {
        if (!CreateDatabase())
        {
          return false;
        }

        if (!ConnectDatabase(true))
        {
          return false;
        }
      }

      // A readable version row means an existing schema that is updated from that version;
      // anything else is treated as an empty database that needs every table.
      if (GetDatabaseVersion())
      {
        if (!UpdateAllTables())
        {
          return false;
        }
      }
      else
      {
        if (!CreateAllTables())
        {
          return false;
        }
      }

      // Read before disconnecting, while the manager still holds the settings that worked.
      this.ConnectionString = m_dbMgr.ConnectionString;

      DisconnectDatabase();
      DisconnectServer();


      return true;
    }

    private bool ConnectServer()
    {
      string serverName = m_cmbSQLServers.Text.Trim();

      SetStatus(String.Format(
        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusConnectingServerPattern,
        serverName));

      // With Windows authentication checked, the user name and password are still passed, but
      // chkWindowsAuth_Click keeps those boxes disabled.
      if (!m_dbMgr.ConnectServer(serverName, chkWindowsAuth.Checked, txtUserName.Text.Trim(),
        txtPassword.Text.Trim()))
      {
        MessageBox.Show(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgConnectServerFail, 
          JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionConnectServerFail,
          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        return false;
      }

      SetStatus(String.Format(
        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusConnectedServerPattern,
        serverName));
      return true;
    }

    private void DisconnectServer()
    {
      m_dbMgr.DisconnectServer();
    }

    private bool ConnectDatabase(bool showError)
    {
      // Uses the text typed or parsed into the database box, so the name need not be one of the
      // list items.
      string name = DatabaseName;

      SetStatus(String.Format(
        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusConnectingDatabasePattern,
        name));

      if (!m_dbMgr.ConnectDatabase(name))
      {
        if (showError)
        {
          MessageBox.Show(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgConnectDatabaseFail,
            JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionConnectDatabaseFail,
            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        return false;
      }

      SetStatus(String.Format(
        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusConnectedDatabasePatern,
        name));

      return true;
    }

    private void DisconnectDatabase()
    {
      // Cleared together with the connection, so a version read from one database is never applied
      // to another.
      this.m_currentDbVersion = null;
      m_dbMgr.DisconnectDatabase();
    }

    private bool CreateDatabase()
    {
      string name = DatabaseName;

      SetStatus(String.Format(
        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusCreatingDatabasePattern,
        name));

      // The name is pasted into the SQL text, so only letters, digits, '_' and '-' are accepted;
      // for example "my db" is rejected because of the space.
      if (!IsValidDatabaseName(name))
      {
        MessageBox.Show(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgCreateDatabaseFail,
                        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionCreateDatabaseFail,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return false;
      }

      try
      {
        String sqlCreateBuffer = GetSql(Scripts.CreateDatabase);
        // Every occurrence of the "<<db name>>" placeholder in the script is replaced with the
        // chosen name.
        sqlCreateBuffer = sqlCreateBuffer.Replace(Pattern_DbName, name);

        m_dbMgr.ExecuteNonQuery(sqlCreateBuffer);

        // Reconnecting to the server after the CREATE runs is followed by ConnectDatabase(true) in
        // DoDatabaseSetup, which opens the new database.
        DisconnectServer();
        ConnectServer();
      }
      catch
      {
        MessageBox.Show(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgCreateDatabaseFail,
                        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionCreateDatabaseFail,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return false;
      }

      SetStatus(String.Format(
        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusCreatedDatabasePattern,
        name));

      return true;
    }

    /// <summary>
    /// Checks each character in turn and returns false at the first one outside the allowed set.
    /// </summary>
    private static bool IsValidDatabaseName(String name)
    {
      if (String.IsNullOrEmpty(name))
      {
        return true;
      }

      foreach (char c in name)
      {
        if (!Char.IsLetterOrDigit(c) && c != '_' && c != '-')
        {
          return false;
        }
      }
      return true;
    }

    private bool GetDatabaseVersion()
    {
      m_currentDbVersion = null;

      SetStatus(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusCheckingVersion);

      try
      {
        String sqlSelect = GetSql(Scripts.GetVersion);
        DataSet dataSet = m_dbMgr.ExecuteQuery(sqlSelect);
        // Only the first table's first row is read; an empty result, a missing row or a value that
        // is not a string throws and is reported as false, like a missing column.
        DataTable table  = dataSet.Tables[0];

        if (table.Columns.Contains(Column_Version))
        {
          m_currentDbVersion = (String) table.Rows[0][Column_Version];
          return true;
        }
      }
      catch
      {
        return false;
      }
      return false;
    }

    private void SetDatabaseVersion()
    {
      String sqlInsert = GetSql(Scripts.SetVersion);
      m_dbMgr.ExecuteNonQuery(sqlInsert);
    }

    private bool CreateAllTables()
    {
      SetStatus(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusCreatingTables);

      try
      {
        // Table creation and the version insert run in one transaction, so a failure leaves
        // neither behind.
        m_dbMgr.BeginTransaction();
        String sqlCreateTables = GetSql(Scripts.CreateAllTables);
        m_dbMgr.ExecuteNonQuery(sqlCreateTables);
        SetDatabaseVersion();
      }
      catch
      {
        m_dbMgr.RollbackTransaction();
        MessageBox.Show(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgCreateTablesFail,
                        JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionCreateTablesFail,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        return false;
      }

      m_dbMgr.CommitTransaction();
      SetStatus(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusCreatedTables);

      return true;
    }

    /// <summary>
    /// Formats version numbers for script names, for example 3 becomes "0003"; a negative value
    /// gives "", which names the scripts without a version such as CreateDatabase.
    /// </summary>
    private String ConvertVersion(int version)
    {
      if (version < 0)
      {
        return("");
      }
      return String.Format("{0:0000}", version); 
    }

    /// <summary>
    /// Returns -1 when the text cannot be parsed, including null, which int.Parse rejects; the
    /// caller treats -1 as a reason to stop the update.
    /// </summary>
    private int ConvertVersion(String versionString)
    {
      try
      {
        switch (versionString)
        {
          // patch - fix for earlier bad version format
          case "1.0.0.1":
          case "1.0.0.2":
            // These two values map to 0, so updating starts from script 0001.
            return(0);  // script 0000
          default:
            return(int.Parse(versionString));
        }
      }
      catch
      {
        MessageBox.Show(
          String.Format(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgBadVersionPattern, versionString),
          JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionBadVersion,
          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
      }
      return (-1);
    }

    private bool UpdateAllTables()
    {
      List<String> updatePath = new List<string>();

      // Find the path of scripts from current version to latest version
      int currentVersion = ConvertVersion(m_currentDbVersion);

      if (currentVersion < 0)
      {
        return false;
      }

      // Collects scripts numbered one above the current version until one is missing; for example,
      // at version 5 with scripts 0006 and 0007 available, both are run in that order and the loop
      // stops at 0008.
      int updateVersion = currentVersion + 1;
      String script;
      while ((script = GetSql(Scripts.UpdateTables, updateVersion)) != null)
      {
        updatePath.Add(script);
        updateVersion++;
      }

      // Apply scripts to database in an transaction
      SetStatus(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusUpdatingTables);
      try
      {
        // Every update script and the new version row are committed together, so a failed script
        // rolls the database back to its old version.
        m_dbMgr.BeginTransaction();
        foreach (String update in updatePath)
        {
          m_dbMgr.ExecuteNonQuery(update);
        }
        SetDatabaseVersion();
      }
      catch
      {
        m_dbMgr.RollbackTransaction();
        MessageBox.Show(
          String.Format(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormMsgUpdateFailPattern, m_currentDbVersion),
          JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormCaptionUpdateFail,
          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        return false;
      }

      m_dbMgr.CommitTransaction();

      SetStatus(JaldeMex.CCTV.Server.Store.Properties.Resources.SetupFormStatusUpdatedTables);
      return true;
    }

    /// <summary>
    /// For example UpdateTables with version 7 gives "UpdateTables0007.sql".
    /// </summary>
    private String GetScriptFileName(Scripts script, int version)
    {
      return string.Format("{0}{1}.sql", script.ToString(), ConvertVersion(version));
    }

    /// <summary>
    /// For example UpdateTables with version 7 gives "Sql_UpdateTables0007"; GetString returns null
    /// for a missing name, which ends the loop in UpdateAllTables.
    /// </summary>
    private String GetScriptResourceName(Scripts script, int version)
    {
      return string.Format("Sql_{0}{1}", script.ToString(), ConvertVersion(version));
    }

    private String GetSql(Scripts script)
    {
      return GetSql(script, -1);
    }

    private String GetSql(Scripts script, int version)
    {
      // Without a scripts folder, the SQL comes from the embedded resources. With one, the folder
      // is resolved against the directory of the executing assembly, and a missing file gives null
      // just as a missing resource does.
      if (ScriptsFolder == null)
      {
        String resourceName = GetScriptResourceName(script, version);
        return(JaldeMex.CCTV.Server.Store.Properties.Resources.ResourceManager.GetString(resourceName));
      }
      else
      {
        String fileName = GetScriptFileName(script, version);
        String path = Path.Combine(Path.GetDirectoryName(
          Assembly.GetExecutingAssembly().Location), Path.Combine(ScriptsFolder, fileName));

        if (File.Exists(path))
        {
          return GetSqlFromFile(path);
        }
        return null;
      }
    }

    private String GetSqlFromFile(String path)
    {
      // FileShare.Read lets other readers open the script at the same time; disposing the
      // StreamReader also closes this stream.
      FileStream fileStream = new FileStream(path,
        FileMode.Open, FileAccess.Read, FileShare.Read);

      using (TextReader reader = new StreamReader(fileStream))
      {
        string content = reader.ReadToEnd();
        return content;
      }
    }

    /// <summary>
    /// Splits the Data Source at the first backslash into machine and instance. For example
    /// "HOST\SQLEXPRESS" gives server "HOST" and instance "SQLEXPRESS", while "HOST" gives server
    /// "HOST" and an empty instance. Returns false, with local-machine defaults, when parsing
    /// throws.
    /// </summary>
    private Boolean ParseConnection(out String server, out String serverInstance, out String dbName)
    {
      try
      {
        String connectionString = ConnectionString;
        // Without a Database token the name already in the field is kept.
        dbName = RCConnString.ParseTokenValue(connectionString, "Database") ?? DatabaseName;
        String dataSource = RCConnString.ParseTokenValue(connectionString, "Data Source");

        int start = 0;

        // Look for instance specification
        int locServerName = dataSource.IndexOf(ServerInstanceSeparator, start);
        if (locServerName < 0)
        {
          // No instance specified, so the whole data source is the machine name (default instance)
          locServerName = dataSource.Length;
        }

        // Extract the machine name from the connection string
        server = dataSource.Substring(start, locServerName-start);

        // Extract the Database Instance Name from the connection string
        start = Math.Min(locServerName+1, dataSource.Length); // Skip past the separator
        // The instance runs to the end of the data source; the Math.Min above makes it empty when
        // there is no separator.
        int locServerInstance = dataSource.Length;
        serverInstance = dataSource.Substring(start, locServerInstance-start);

        return(true);
      }
      catch
      {
        // Fall back to the component machine name if we cannot parse the data source server
        server = m_txtLocalServer.Text;

        // Fall back to default instance name
        serverInstance = DefaultServerInstance;

        // Keep a database name parsed before the error; otherwise fall back through previously
        // used / previous version names
        dbName = RCConnString.ParseTokenValue(ConnectionString, "Database") ?? DatabaseName;
        return(false);
      }
    }

    private void PopulateServerList(String serverWanted, String serverInstanceWanted)
    {
      try
      {
        String[] serverInstances = m_dbMgr.ListServers();

        // The combo box is cleared only when servers were found, so any existing items stay when
        // the list comes back empty.
        if (serverInstances.Length > 0)
        {
          m_cmbSQLServers.Items.Clear();
        }

        Int32 indexToSelect = -1;
        for (int i = 0; i < serverInstances.Length; i++)
        {
          String serverInstance = serverInstances[i];
          
          if (serverInstance != null)
          {
            m_cmbSQLServers.Items.Add(serverInstance);
            // Matches by substring, so the first listed entry that contains both wanted parts is
            // picked; an empty instance name matches every entry.
            if ((serverInstance.IndexOf(serverWanted) >= 0 )&&
                (indexToSelect < 0)&&
                (serverInstance.IndexOf(serverInstanceWanted) >= 0))
            {
              indexToSelect = i;
            }
          }
        }

        if (indexToSelect >= 0)
        {
          // the list is sorted, so find the item's actual position
          indexToSelect = m_cmbSQLServers.Items.IndexOf(serverInstances[indexToSelect]);
        }

        if (indexToSelect < 0)
        {
          // instance wasn't found in servers list, so add it
          indexToSelect = m_cmbSQLServers.Items.Add(String.IsNullOrEmpty(serverInstanceWanted) ? serverWanted :
            serverWanted + ServerInstanceSeparator + serverInstanceWanted);
        }
        m_cmbSQLServers.SelectedIndex = indexToSelect;
      }
      catch(Exception e)
      {
        // Listing servers is optional; the failure is logged, and the user can still type a server
        // name.
        Log.INFO(true, "Database Setup", new object[1] 
          { "Unable to list available servers:\n " + e.Message } );
      }
    }

    private void SetStatus(String status)
    {
      m_statusText.Text = status;
      // Update repaints the box at once, because setup runs on the UI thread and would otherwise
      // show no progress until it finished.
      m_statusText.Update();
    }
    #endregion protected

    #region private
    private const int MaxLoginTimeout = 20;
    /// <summary>
    /// Instance name used when the connection string cannot be parsed.
    /// </summary>
    private const string DefaultServerInstance = "SQLEXPRESS";
    /// <summary>
    /// Placeholder in the CreateDatabase script that CreateDatabase replaces with the database
    /// name.
    /// </summary>
    private const string Pattern_DbName = "<<db name>>";
    /// <summary>
    /// Column that the GetVersion script must return for a version to be recognised.
    /// </summary>
    private const string Column_Version = "VersionValue";
    private const string ServerInstanceSeparator = "\\";

    private IDatabaseMgr m_dbMgr;
    private string m_connectStr;
    private string m_scriptsFolder;
    /// <summary>
    /// Version text read by GetDatabaseVersion and consumed by UpdateAllTables; null when no
    /// database is connected.
    /// </summary>
    private string m_currentDbVersion;

    /// <summary>
    /// Member names form the script resource and file names, so renaming one changes which script
    /// is loaded.
    /// </summary>
    enum Scripts
    {
      CreateDatabase,
      CreateAllTables,
      GetVersion,
      SetVersion,
      UpdateTables
    }
    #endregion

    /// <summary>
    /// Credential fields are usable only when Windows authentication is unchecked; the designer
    /// starts with it checked and the boxes read-only.
    /// </summary>
    private void chkWindowsAuth_Click(object sender, EventArgs e)
    {
      this.txtUserName.ReadOnly = chkWindowsAuth.Checked;
      this.txtPassword.ReadOnly = chkWindowsAuth.Checked;
      this.txtUserName.Enabled = !chkWindowsAuth.Checked;
      this.txtPassword.Enabled = !chkWindowsAuth.Checked;
      this.labelUserName.Enabled = !chkWindowsAuth.Checked;
      this.labelPassword.Enabled = !chkWindowsAuth.Checked;
    }
  }
} // namespace
