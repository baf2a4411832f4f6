using System;
using System.Windows.Forms;
using System.Reflection;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV.Server;
using System.Threading;
using System.Net;

namespace VideoWall.Server
{
  static class Program
  {
    static Program()
    {
      // int.MaxValue means no limit. Each limit keeps this value when the licence does not supply
      // the parameter.
      sm_maxViews    = int.MaxValue;
      sm_maxMonitors = int.MaxValue;
      sm_entryLevel = false;
      // WebUrl stays empty unless the web server starts.
      sm_webUrl = string.Empty;
    }

    private static int sm_maxViews;
    private static int sm_maxMonitors;
    private static bool sm_entryLevel;
    private static string sm_webUrl;

    /// <summary>
    /// Returns the brand used for this application.
    /// </summary>
    public static Galvoza.Branding.Brand Brand
    {
      get
      {
        return Galvoza.Branding.BrandingManager.GetManager().CurrentBrand;
      }
    }

    /// <summary>
    /// Returns the maximum number of views supported by the activated
    /// license.
    /// </summary>
    public static int MaxViews
    {
      get
      {
        return sm_maxViews;
      }
    }

    /// <summary>
    /// Returns the maximum number of monitors supported by the activated
    /// license.
    /// </summary>
    public static int MaxMonitors
    {
      get
      {
        return sm_maxMonitors;
      }
    }

    /// <summary>
    /// Returns the type of license: false for NVR license, true for Display
    /// license.
    /// </summary>
    public static bool EntryLevel
    {
      get
      {
        return sm_entryLevel;
      }
    }

    /// <summary>
    /// Returns the base Url of the web site (only available after
    /// successful start up).
    /// </summary>
    public static string WebUrl
    {
      get
      {
        return sm_webUrl;
      }
    }

    private static void AskDemoLicenseQuestion()
    {
      // The default button is No, so pressing Enter keeps the demo licence.
      DialogResult res = MessageBox.Show(
        "Would you like to activate this application?" +
        "\n\n" +
        "If you select No the application will continue using the demo license.",
        "Activate or Demo",
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question,
        MessageBoxDefaultButton.Button2);

      if (res == DialogResult.Yes)
      {
        // After the licence form the process exits with -1. The new licence is used only on the
        // next launch.
        ShowLicenseForm(true);

        // force a restart
        Environment.Exit(-1);
      }
    }

    private static void ValidateLicense()
    {
      // A failed check never continues in this process. It shows the licence form and then exits.
      if (!JaldeMex.CCTV.Activation.RCActivationLib.PerformLicenseCheck(Properties.Settings.Default.CustProdID))
      {
        ShowLicenseForm(true);

        // force a restart
        Environment.Exit(-1);
      }
    }

    /// <summary>
    /// Used to show the license form for this application.
    /// </summary>
    /// <param name="showRestart">true=show restart button.</param>
    public static DialogResult ShowLicenseForm(bool showRestart)
    {
      JaldeMex.CCTV.Activation.RCBrandableLicenseForm frm =
        new JaldeMex.CCTV.Activation.RCBrandableLicenseForm(Properties.Settings.Default.CustProdID);

      frm.AllowOfflineActivation  = true;
      frm.AllowRestart            = showRestart;

      if (!String.IsNullOrEmpty(Brand.GetString("WallAppName")))
      {
        frm.BrandedName = Brand.GetString("WallAppName");
      }

      return frm.ShowDialog();
    }

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(params string [] args)
    {
      /////////////////////////////////////////////////
      // Make sure there is only one instance running
      // on this host
      bool createNew;
      // The "Global\\" prefix makes the mutex machine-wide across sessions. A second instance
      // returns silently, and this one holds ownership until ReleaseMutex at the end of Main.
      Mutex mutex = new Mutex(true, "Global\\VideoWall.Server", out createNew);
      if (!createNew)
        return;

      /////////////////////////////////////////////////
      // Setup the new Thread pool limit these appear to 
      // deadlock some machines
      ThreadPool.SetMinThreads(Environment.ProcessorCount * 50, 1000);

      /////////////////////////////////////////////////
      // Setup the unhandled exception trap           
      Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);

      /////////////////////////////////////////////////
      // OK Now start the application
      Application.EnableVisualStyles();
      // This must run before any window is created. ValidateLicense below may show a form, so the
      // order matters.
      Application.SetCompatibleTextRenderingDefault(false);

      // The licence is checked before either SDK is initialised.
      ValidateLicense();

      /////////////////////////////////////////////////
      // Setup the license and server SDKs
      RCUILib.Initialise(Properties.Settings.Default.CustProdID);

      RCServerLib.Initialise(Properties.Settings.Default.CustProdID, null);

      RCParam param = RCUILib.GetLicenseParam("RapidVideoWall.MaxMonitors.Integer");

      if (param != null)
      {
        sm_maxMonitors = param.AsInt32;
      }

      param = RCUILib.GetLicenseParam("RapidVideoWall.MaxViews.Integer");

      if (param != null)
      {
        sm_maxViews = param.AsInt32;
      }

      param = RCUILib.GetLicenseParam("RapidVideoWall.ProductType.String");

      // The comparison ignores case. Any other value, or no value, leaves the full product type.
      if (param != null && param.AsString.ToLowerInvariant() == "display")
      {
        sm_entryLevel = true;
      }

      // Any exception from the demo lookup or the dialog is swallowed and startup carries on.
      // Choosing Yes still ends the process through Environment.Exit.
      try
      {
        param = RCUILib.GetLicenseParam("RapidVideoWall.DemoTimeout.TimeSpan");

        if (param != null)
        {
          // is a demo
          AskDemoLicenseQuestion();
        }
      }
      catch
      {        
      }

      /////////////////////////////////////////////////
      // Setup the web system
      if (args.Length < 1)
        args = new string[1];
      String webAppDir = "";
      /////////////////////////////////////////////////
      // Setup the location of the web root    
      // Added to fix 32 bitness problem with WOW64 installs
      webAppDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "WebApp"));
      
      ///////////////////////////////////////////////
      // Start up the TCP server
      Galvoza.WebServer.CSWebServer webServer = null;

      try
      {
        // The web root is resolved from the executable's own folder, not the working directory.
        RCServerLib.CreateWebServer(RCWebServerType.ASPNET,
          webAppDir,
          null);

        // The shortcut points at localhost, while WebUrl uses the machine's IPv4 address so other
        // hosts can reach it. If any step here throws, WebUrl stays empty and only the shortcut
        // message is logged.
        CreateInternetShortcut(string.Format("http://localhost:{0}", RCServerLib.HTTPPort));

        sm_webUrl = string.Format("http://{0}:{1}",
          LocalIpV4AddrAsString(), RCServerLib.HTTPPort);
      }
      catch
      {
        MPDLog.ERROR("VideoWall", "Could not write Internet shortcut file");
      }

      /////////////////////////////////////////////////
      // Create the two "static" modules
      MPDSystem mpd = new MPDSystem(args[0]);

      MainForm mainForm = new MainForm(mpd);

      VideoWall.Server.Modules.VidosModule vidosModule = null;
      // A Display licence (EntryLevel) never creates the Vidos module.
      if (!EntryLevel)
      {
        vidosModule = new VideoWall.Server.Modules.VidosModule(mpd);
      }

      VideoWall.Server.Modules.EventDrivenModule evtDrivenModule = new VideoWall.Server.Modules.EventDrivenModule(mpd);

      /////////////////////////////////////////////////
      // Simple message loop 
      Application.Run(mainForm);

      /////////////////////////////////////////////////
      // On exit dispose of the modules
      if (vidosModule != null)
      {
        // Each module is disposed in its own try, so a failure in one does not stop the other or
        // the SDK shutdown.
        try
        {
          vidosModule.Dispose();
        }
        catch
        {
        }
        finally
        {
          vidosModule = null;
        }
      }

      if (evtDrivenModule != null)
      {
        try
        { 
          evtDrivenModule.Dispose();
        }
        catch
        {
        }
        finally
        {
          evtDrivenModule = null;
        }
      }

      /////////////////////////////////////////////////
      // Dispose the SDKs
      if (webServer != null)
      {
        try
        {
          webServer.Stop();
        }
        catch
        {
        }
        finally
        {
          webServer = null;
        }
      }

      RCUILib.Shutdown();

      /////////////////////////////////////////////////
      // Release the mutex for the next application
      mutex.ReleaseMutex();
    }


    private static string LocalIpV4AddrAsString()
    {
      return LocalIpV4Addr().ToString();
    }

    private static System.Net.IPAddress LocalIpV4Addr()
    {

      string strHostName = System.Net.Dns.GetHostName();

      IPAddress[] ipAddresses = System.Net.Dns.GetHostAddresses(strHostName);

      // The first IPv4 address in DNS order is used. On a machine with several adapters this need
      // not be the one clients can reach.
      foreach (IPAddress hostAddress in ipAddresses)
      {
        if (hostAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
        {
          return hostAddress;
        }
      }

      return IPAddress.Parse("127.0.01");
    }


    static void CurrentDomainUnhandledException(object sender,
      UnhandledExceptionEventArgs e)
    {
      MPDLog.FATAL("", "An unhandled exception occured: {0}",
        e.ExceptionObject.ToString());
    }

    static void ApplicationThreadException(object sender,
        ThreadExceptionEventArgs e)
    {
      MPDLog.FATAL("", "An unhandled exception occured: Message: {0} Stack: {1} Inner: {2}",
        e.Exception.Message, e.Exception.StackTrace.ToString(), 
        e.Exception.InnerException != null ? e.Exception.InnerException.ToString() : string.Empty);
    }

    static void CreateInternetShortcut(string rootUrl)
    {
      // WebConfig.url is written next to the entry assembly and overwritten on each start.
      string url = System.IO.Path.Combine(
        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "WebConfig.url");

      System.IO.TextWriter writer = new System.IO.StreamWriter(
        url,
        false,
        System.Text.Encoding.UTF8,
        1024);

      // The shortcut file has an [InternetShortcut] section header followed by a URL= line.
      writer.WriteLine("[InternetShortcut]");
      writer.Write(string.Format("URL={0}", rootUrl));
      writer.Close();

      // Setting Normal clears attributes such as read-only or hidden on the file.
      System.IO.File.SetAttributes(url, System.IO.FileAttributes.Normal);
    }
  }

  /// <summary>
  /// Responsible for storing the view information.
  /// </summary>
  internal sealed class ViewStore
  {
    /// <summary>
    /// Holds one view's stored service. Every key is prefixed with the view index, so views sharing
    /// one store do not collide.
    /// </summary>
    public ViewStore(SettingsStore store, int index)
    {
      ParamCheck.NotNull(store);
      ParamCheck.NotNegative(index);

      m_store = store;
      m_index = index;
      m_keepAspect = false;
    }

    private string GetName(string name)
    {
      // For example, index 2 and "DeviceService" give the key "2:DeviceService".
      return string.Format("{0}:{1}", m_index, name);
    }

    private string StoredServiceType
    {
      get
      {
        return GetValue(ServiceType, null);
      }
      set
      {
        SetValue(ServiceType, value);
      }
    }

    private string GetValue(string name, string def)
    {
      return m_store.GetValue(GetName(name), def);
    }

    private void SetValue(string name, string value)
    {
      m_store.SetValue(GetName(name), value);
    }

    private void DeleteValue(string name)
    {
      m_store.DeleteValue(GetName(name));
    }

    /// <summary>
    /// Deleting ServiceType makes both HasStoredDevice and HasStoredSalvo false.
    /// </summary>
    public void ClearStoredService()
    {
      // NOTE: we don't reset the keep aspect settings here.

      DeleteValue(ServiceType);
      DeleteValue(DeviceService);
      DeleteValue(SalvoService);
    }

    public void StoreService(MPDDevice device)
    {
      // if the device object is invalid don't bother saving it.
      if (!device.IsValid)
        return;

      using (System.IO.StringWriter writer = new System.IO.StringWriter())
      {
        sm_devSer.Serialize(writer, device);
        SetValue(DeviceService, writer.ToString());
        // The type marker is written after the payload, so a failed serialize never marks the view
        // as holding a device.
        StoredServiceType   = DeviceService;
      }
    }

    public MPDDevice StoredDevice
    {
      get
      {
        string str = GetValue(DeviceService, null);

        // Reading has a side effect. Device data whose marker says otherwise is deleted, and an
        // empty device is returned.
        if (str == null || StoredServiceType != DeviceService)
        {
          DeleteValue(DeviceService);
          return new MPDDevice();
        }

        try
        {
          using (System.IO.StringReader reader = new System.IO.StringReader(str))
          {
            return (MPDDevice)sm_devSer.Deserialize(reader);
          }
        }
        catch
        {
          // Unreadable XML is deleted, so later reads return an empty device without parsing it
          // again.
          DeleteValue(DeviceService);
          return new MPDDevice();
        }
      }
    }

    public bool HasStoredDevice
    {
      get
      {
        return StoredServiceType == DeviceService;
      }
    }

    public bool HasStoredSalvo
    {
      get
      {
        return StoredServiceType == SalvoService;
      }
    }

    /// <summary>
    /// This value is held in memory only, starts false and is never written to the store.
    /// </summary>
    public bool KeepAspectRatio
    {
      get
      {
        return m_keepAspect;
      }
      set
      {
        m_keepAspect = value;
      }
    }

    public int Index
    {
      get
      {
        return m_index;
      }
    }

    // fields
    private const string ServiceType    = "ServiceType";
    private const string DeviceService  = "DeviceService";
    private const string SalvoService   = "SalvoService";

    private SettingsStore m_store;
    private int m_index;
    private bool m_keepAspect;
    private static System.Xml.Serialization.XmlSerializer sm_devSer
       = new System.Xml.Serialization.XmlSerializer(typeof(MPDDevice));
  }
}
