/*
 * Runs the recorder as a Windows service that hosts a ZenviTixServer instance as a web service.
 * OnStart wires up the watchdog, checks the license, builds the job, part and record stores,
 * migrates an old record database, optionally starts encoder recording jobs and finally opens the
 * ServiceHost. OnStop and the OnStart failure path release the host and the server and clear the
 * fields, so a null field means that part is not running. Folder properties fall back to defaults
 * under the common application data folder and save them to settings on first use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.IO;

using JaldeMex.CCTV.Utility;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;

using JaldeMex.CCTV.ZenviTix.Store;
using JaldeMex.CCTV.ZenviTix.DraviVex.Properties;

namespace JaldeMex.CCTV.ZenviTix.DraviVex
{
  #region MainService Class

  /// <summary>
  /// Main Windows NT service class for server CCTV software.
  /// </summary>
  internal class MainService : ServiceBase
  {
    private System.ComponentModel.IContainer components = null; // Required by Win. Forms designer.

    /// <summary>
    /// Set in the constructor from ServiceName and used as the event log source and the RCLog
    /// category.
    /// </summary>
    private readonly String LOG_CAT;

    /// <summary>
    /// m_serviceHost and m_server are created in OnStart and set back to null once they are closed
    /// or shut down.
    /// </summary>
    private ServiceHost m_serviceHost;
    private ZenviTixServer m_server;
    private RCWatchdog m_watchdog;
    private String m_customerID;
    private String m_licensePath;

    /// <summary>
    /// Initialisation method - sets up designer stuff
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.ServiceName = "NvrService";
    }

    /// <summary>
    /// Constructor for MainService class - initialise service
    /// </summary>
    public MainService(String[] args)
    {
      // Only the argument count is used; the arguments themselves are not read.
      RCLog.INFO("Service", "Received {0} args", args.Length);
      InitializeComponent();
      // Must follow InitializeComponent, which sets ServiceName; read earlier, it would hold the
      // ServiceBase default instead of "NvrService".
      this.LOG_CAT = this.ServiceName;
    }

    #region Properties

    /// <summary>
    /// Get the path containing the license file
    /// </summary>
    public static string LicenseDir
    {
      get
      {
        // Despite its name, this returns the full path of the license file, e.g.
        // CommonAppData\FendaVan\DraviVexSuite\DraviVexRecorderLicense.ral.
        string licDir;
        string CommonAppData;
        CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        licDir = Path.Combine(CommonAppData, "FendaVan");
        licDir = Path.Combine(licDir, "DraviVexSuite");
        licDir = Path.Combine(licDir, LicenseFileName);
        return licDir;
      }
    }

    /// <summary>
    /// The folder containing recordings
    /// </summary>
    private static string RecFolder
    {
      get
      {
        string value = Settings.Default.RecordFolder;
        // An empty setting is replaced by CommonAppData\RecorderServerData\Recording and saved, so
        // later reads return the stored value and skip this branch. ArchiveFolder, ExportFolder
        // and ConfigDir follow the same pattern with their own subfolders.
        if (string.IsNullOrEmpty(value))
        {
          string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
          value = Path.Combine(commonAppData, "RecorderServerData");
          value = Path.Combine(value, "Recording");
          Settings.Default["RecordFolder"] = value;
          Settings.Default.Save();
        }
        return value;
      }
    }

    /// <summary>
    /// The license file name
    /// </summary>
    public static String LicenseFileName
    { get { return "DraviVexRecorderLicense.ral"; } }

    /// <summary>
    /// The folder containing archives
    /// </summary>
    private static string ArchiveFolder
    {
      get
      {
        string value = Settings.Default.ArchiveFolder;
        if (string.IsNullOrEmpty(value))
        {
          string commonAppData = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
          value = Path.Combine(commonAppData, "RecorderServerData");
          value = Path.Combine(value, "Archive");
         Settings.Default["ArchiveFolder"] = value;
         Settings.Default.Save();
        }
        return value;
      }
    }

    /// <summary>
    /// The folder containing exports
    /// </summary>
    private static string ExportFolder
    {
      get
      {
        string value = Settings.Default.ExportFolder;
        if (string.IsNullOrEmpty(value))
        {
          string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
          value = Path.Combine(commonAppData, "RecorderServerData");
          value = Path.Combine(value, "Export");
          Settings.Default["ExportFolder"] = value;
          Settings.Default.Save();
        }
        return value;
      }
    }

    /// <summary>
    /// The folder containing the 'jobs' database (job settings)
    /// </summary>
    private static string ConfigDir
    {
      get
      {
        string value = Settings.Default.ConfigFolder;
        if (string.IsNullOrEmpty(value))
        {
          string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
          value = Path.Combine(commonAppData, "RecorderServerData");
          value = Path.Combine(value, "Config");
          Settings.Default["ConfigFolder"] = value;
          Settings.Default.Save();
        }
        return value;
      }
    }

    /// <summary>
    /// The folder containing the installed (default) 'db settings' file
    /// </summary>
    private static string InstallerConfigDir
    {
      get 
      {
        // This is the "env" folder next to the running executable, where OnStart reads
        // RCDbSettings.xml.
        FileInfo info = new FileInfo(Assembly.GetExecutingAssembly().Location);
        String dir = Path.Combine(info.DirectoryName, "env");
        return dir;
      }
    }


    /// <summary>
    /// Logs the timeout, then stops this service by finding its entry by name among the installed
    /// services.
    /// </summary>
    private void OnWatchdogTimeout(Object sender, RCWatchdogEventArgs args)
    {
      try { EventLog.WriteEntry(LOG_CAT, "Watchdog timeout has fired! : " + args.Info, EventLogEntryType.Error); }
      catch { }

      // Mono has no service controller: GetServices throws there, on the watchdog's thread.
      try
      {
      ServiceController[] sc = ServiceController.GetServices();
      for (int i = 0; i < sc.Length; i++)
      {
        if (sc[i].ServiceName == this.ServiceName)
        {
          sc[i].Stop();
          sc[i].Close();
        }
      }
      }
      catch (NotImplementedException) { }
    }

    private void LoadAndRunEncoder()
    {
      int cams = 0;
      try 
      { 
        // If the encoder library cannot be loaded, the method returns before any job is started.
        Galvoza.Daldalia.WestwoodAccess acc = new Galvoza.Daldalia.WestwoodAccess();
        cams = acc.CaptureCount;
        Galvoza.Core.Access.AccRouter.GetInstance().RegisterAccessLayer(acc);
      }
      catch (Exception ex)
      {
        Trace.TraceWarning("Failed to load encoder library: {0}", ex.Message);
        return;
      }

      if (Settings.Default.RecordEncoder)
      {
        const int HOUR = 1;
        TimeSpan _StepDuration;
        TimeSpan _EncoderDuration = TimeSpan.FromHours(HOUR);
        try
        {
          _StepDuration = Settings.Default.RecordEncoderLoop;
          // A nonzero loop below one hour is raised to one hour, e.g. 30 minutes becomes 1 hour,
          // while 3 hours stays as it is. Zero is kept as zero. A failure reading the setting
          // falls back to one hour.
          if (_StepDuration != TimeSpan.Zero && _StepDuration < _EncoderDuration)
          {
            _StepDuration= _EncoderDuration;
          }
        }
        catch
        {
          _StepDuration = _EncoderDuration;
        }
        Trace.TraceInformation("Recording from encoders with loop duration {0}", _StepDuration);

        // One job is started per capture input, e.g. CaptureCount 4 gives targets .../mpeg4/0 to
        // .../mpeg4/3.
        for (int input = 0; input < cams; input++)
        {
          try
          {
            ZenviTixSchedule schedule = new ZenviTixSchedule();
            // Start and end at the extreme DateTime values, with no periods, so the schedule is
            // not limited in time.
            schedule.EndUtc = DateTime.MaxValue;
            schedule.StartUtc = DateTime.MinValue;
            schedule.TimeZoneID = null;
            schedule.Periods = null;
            // The loop is passed in hours, e.g. a one-hour TimeSpan gives 1.0.
            schedule.LoopDuration = _StepDuration.TotalHours;
            List<ZenviTixParam> _Params = new List<ZenviTixParam>();
            _Params.Add(new ZenviTixParam("ZenviTix.Params.Source.TransBitrate", 384));
            _Params.Add(new ZenviTixParam("ZenviTix.Params.Source.TransWidth", 352));
            _Params.Add(new ZenviTixParam("ZenviTix.Params.Source.TransHeight", 288));
            _Params.Add(new ZenviTixParam("ZenviTix.Params.Source.TransIFrame", 10000));
            _Params.Add(new ZenviTixParam("ZenviTix.Params.Source.TransQuality", 80));
            ZenviTixSource source = new ZenviTixSource();
            source.Target = String.Format("/westwood/localhost/video/source/mpeg4/{0}", input);
            // The setting is a format pattern whose {0} receives the input index; the job user
            // data at the next steps works the same way.
            source.SourceUserData = String.Format(Settings.Default.EncoderSourceUserDataPattern, input);
            source.Params = _Params.ToArray();
            ZenviTixJobSpec job = new ZenviTixJobSpec();
            job.Schedule = schedule;
            job.Source = source;
            job.JobUserData = String.Format(Settings.Default.EncoderJobUserDataPattern, input);
            ((IZenviTixServer)m_server).StartJob(job);
          }
          catch (Exception e)
          {
            // A failure on one input is logged and the loop moves on to the next input.
            Trace.TraceWarning("Failed to start recording for input {0}: {1}", input, e.Message);
          }
        }
      }
    }

    /// <summary>
    /// Returns the first IPv4 address resolved for the host name, or the loopback address if none
    /// is found. In that case the web service base address is reachable only locally.
    /// </summary>
    private static string LocalIpV4Addr()
    {
      string hName = System.Net.Dns.GetHostName();
      System.Net.IPAddress[] addlist = System.Net.Dns.GetHostAddresses(hName);
      foreach (System.Net.IPAddress ad in addlist)
      {
        if (ad.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
        {
          return ad.ToString();
        }
      }
      return "127.0.0.1";
    }

    #endregion

  #region OnShutdown

  /// <summary>
  /// Invoked by service controller when OS shutting down with the service registered to receive 
  /// shutdown notifications.
  /// </summary>
  protected override void OnShutdown()
  {
      // Shutdown reuses OnStop, so the host and server are released when the OS shuts down.
      OnStop();
      base.OnShutdown();
  }

  #endregion

  #region OnStart

    /// <summary>
    /// Invoked by service controller when service being started
    /// </summary>
    /// <param name="args">args passed from service controller</param>
    protected override void OnStart(string[] args)
    { 
      // Raises the thread pool minimums to 50 worker threads per processor (e.g. 200 on 4 cores)
      // and 100 I/O threads.
      System.Threading.ThreadPool.SetMinThreads(Environment.ProcessorCount * 50, 100);

      // Do startup activities
      try
      {
        // Startup watchdog
        m_watchdog = RCWatchdog.GetInstance();
        // Subscribed first, so a watchdog timeout during the rest of startup still stops the
        // service.
        m_watchdog.WatchdogTimeout += OnWatchdogTimeout;

        // Set some environmental values used later
        m_customerID = "f00c6a05-9ea9-4ddf-954b-b10e549831f1";
        m_licensePath = LicenseDir;

        // Initialise RCLicense
        String licError = null;
        String licCopy = Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, LicenseFileName);
        // The license is tried at LicenseDir first, then at a copy next to the executable. If both
        // fail, the exception sends startup to the cleanup path below.
        if (!ZenviTixServer.Initialise(m_customerID, m_licensePath, out licError)
          && !ZenviTixServer.Initialise(m_customerID, licCopy, out licError))
        {
          throw new Exception("Failed to initialise server library : " + LicenseFileName);
        }

        // A customer ID matching neither the constant nor the saved custom ID marks the server as
        // custom and saves that ID, so the next start skips this branch.
        if (m_customerID != Const.ServerCustomerID
          && m_customerID != Settings.Default.ServerCustomCustomerID)
        {
          Settings.Default.ServerCustom = true;
          Settings.Default.ServerCustomCustomerID = m_customerID;
          Settings.Default.Save();
        }

        // Setup the server
        List<Uri> _Bases = new List<Uri>();
        Uri _BaseAddress = new Uri(string.Format("http://{0}:{1}/{2}",
            LocalIpV4Addr(),
            Settings.Default.WebServicePort,
            Settings.Default.WebServiceName));
        _Bases.Add(_BaseAddress);

        // The connection string from this file is used by both the part store and the record
        // store.
        RCDbSettings _DbSettings = RCDbSettings.FromFile(Path.Combine(InstallerConfigDir, "RCDbSettings.xml"));

        try
        {
          // Reading these properties here also writes any missing default folders into settings.
          // Event log failures are ignored so that logging cannot abort startup.
          EventLog.WriteEntry(LOG_CAT, 
              "Starting service with following configuration:\n"+
              "ConfigFolder  = " + ConfigDir + "\n" +
              "RecordFolder  = " + RecFolder + "\n" +
              "ArchiveFolder = " + ArchiveFolder + "\n" +
              "ExportFolder  = " + ExportFolder, EventLogEntryType.Information);

        }
        catch
        {
        }


        // Created before jobs.sq3 is opened inside it; this does nothing if the folder already
        // exists.
        Directory.CreateDirectory(ConfigDir);

        String jobFilePath = Path.Combine(ConfigDir, "jobs.sq3");
        String jobCnnString = RCConnString.CreateToken("Data Source", jobFilePath);

        ZenviTixJobStore _JobDb = new ZenviTixJobStore(jobCnnString);
        ZenviTixPartStore _PartDb = new ZenviTixPartStore(_DbSettings.ConnectionString);
        String recordsCnnString = _DbSettings.ConnectionString;
        ZenviTixRecStore _RecDb = new ZenviTixRecStore(recordsCnnString);

        m_server = new ZenviTixServer(_JobDb,
					      _RecDb,
					      _PartDb,
                          ServiceName,
                          ConfigDir,
                          RecFolder,
                          ArchiveFolder,
                          ExportFolder,
                          Settings.Default.WebServicePort,
                          "/zenvitix_exports/",
                          12);

        // Import records from old database if it exists
        const string _RECS_DB = "recs.sq3";
        String oldFilePath = Path.Combine(ConfigDir, _RECS_DB);
        // The old recs.sq3 is renamed only after a successful import, so a failed import is tried
        // again on the next start.
        if (File.Exists(oldFilePath))
        {
          String oldTok = RCConnString.CreateToken("Data Source", oldFilePath);
          if (_RecDb.ImportFrom(oldTok))
          {
            File.Move(oldFilePath, oldFilePath + ".migrated");
          }
        }


        // Must run after m_server exists, because LoadAndRunEncoder starts its jobs on it.
        if (Settings.Default.LoadEncoder)
        {
          LoadAndRunEncoder();
        }

        // The host serves this one server instance. It is opened last, after migration and encoder
        // jobs are set up.
        m_serviceHost = new ServiceHost(m_server, _Bases.ToArray());

        m_serviceHost.Open();
      }
      catch (Exception ex)
      {
        // Cleanup stops the watchdog, shuts down the server and closes the host. Each field is
        // nulled in a finally block, so it is cleared even if its shutdown throws.
        if (m_watchdog != null)
        {
          m_watchdog.Shutdown();
        }
        try { EventLog.WriteEntry(LOG_CAT, "Recorder failed to start: " + ex.Message, EventLogEntryType.Error); }
        catch { }
        // The event log is not kept everywhere (Mono writes it nowhere): the service log has it too.
        RCLog.ERROR(LOG_CAT, "Recorder failed to start: {0}", ex.Message);

        if (m_server != null)
        {
          try
          {
            m_server.Shutdown();
          }
          finally
          {
            m_server = null;
          }
        }

        if (m_serviceHost != null)
        {        
          try
          { 
            m_serviceHost.Close(); 
          }
          finally
          {
            m_serviceHost = null;
          }
        }

        // Rethrown so the service controller sees that the start failed.
        throw;
      }

    } // OnStart

  #endregion

  #region OnStop

    /// <summary>
    ///  Invoked by service controller when service being stopped.
    /// </summary>
    protected override void OnStop()
  {
      try
      {
        // The host is closed before the server shuts down. Nulling both lets a later call, such as
        // OnShutdown after OnStop, skip work already done.
        if (m_serviceHost != null)
        {
        m_serviceHost.Close();
        m_serviceHost = null;
        }
        // important that shutdown happens last (after the service host is closed)
        if (m_server != null)
        {
          m_server.Shutdown();
          m_server = null;
        }
      }
      catch (Exception ex)
      {
        try { EventLog.WriteEntry(LOG_CAT, "Recorder failed to stop cleanly: " + ex.Message, EventLogEntryType.Warning); }
        catch { }
        // Logged as a warning, then rethrown to the service controller.
        throw; // propagate
      }
  }

  #endregion

  #region OnPowerEvent

  /// <summary>
  /// Invoked by service controller when PC power settings change
  /// </summary>
  protected override Boolean OnPowerEvent(PowerBroadcastStatus powerStatus)
  {
    switch (powerStatus)
    {
      // Refuses the system's request to suspend; every other power status goes to the base
      // handler.
      case PowerBroadcastStatus.QuerySuspend:
        return false; // Prevent
    }
    // Let the service handle other cases 
    return base.OnPowerEvent(powerStatus);
  }
  
  #endregion

  }

  #endregion

}
