using System;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Activation;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Discovery;
using JaldeMex.CCTV.UI;
using JALRINEX.DraviVexSuite.Manager.Dialogs;
using JALRINEX.DraviVexSuite.Manager.Properties;

namespace JALRINEX.DraviVexSuite.Manager
{
    /// <summary>
    /// The manager's start: splash, licence, login and main window, and the session every window
    /// reaches through the static members.
    /// </summary>
    internal static class Program
    {
        #region Constants

        /// <summary>
        /// The customer the licence is issued to; no value survives, so a placeholder.
        /// </summary>
        private const string CustomerID = "REPLACE_WITH_CUSTOMER_ID";

        /// <summary>
        /// A licence carrying a channel limit is a Lite licence.
        /// </summary>
        private const string ChannelLimitParam = "JALRINEX.DraviVexSuite.ChannelLimit.Integer";

        /// <summary>
        /// The local server's Windows service (JALRINEX.DraviVexSuite.Service), restarted after a licence upgrade.
        /// </summary>
        private const string NVRServiceName = "DraviVexService";
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(30);

        #endregion

        #region Private Variables

        private static bool sm_isDraviVexFull;

        #endregion

        #region Properties

        /// <summary>
        /// The one session with the server, created by Main.
        /// </summary>
        public static RCServerClient Client { get; internal set; }

        public static RCDeviceClient DeviceClient
        {
            get { return Client.GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient; }
        }

        public static RCUserClient UserClient
        {
            get { return Client.GetServiceClient(typeof(IRCUserManager)) as RCUserClient; }
        }

        public static RCAlarmClient AlarmClient
        {
            get { return Client.GetServiceClient(typeof(IRCAlarmManager)) as RCAlarmClient; }
        }

        public static RCAuditClient AuditClient
        {
            get { return Client.GetServiceClient(typeof(IRCAuditTrail)) as RCAuditClient; }
        }

        public static bool IsAdminUser
        {
            get { return Client.User.HasPermissions(new string[] { "PelviVel.Permission.Administration" }); }
        }

        /// <summary>
        /// The edition, decided from the licence once it is checked.
        /// </summary>
        public static bool IsDraviVexFull
        {
            get { return sm_isDraviVexFull; }
            internal set { sm_isDraviVexFull = value; }
        }

        public static bool IsDraviVexLite
        {
            get { return !sm_isDraviVexFull; }
        }

        /// <summary>
        /// The master licence file of the last licence check.
        /// </summary>
        public static string LicensePath
        {
            get { return RCActivationLib.LicensePath; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Restarts the local server's service so that it reads the upgraded licence; false when
        /// the service can't be controlled.
        /// </summary>
        public static bool RestartNVRService()
        {
            try
            {
                using (ServiceController service = new ServiceController(NVRServiceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                }
                return true;
            }
            catch (Exception ex)
            {
                RCLog.WARN("Program", "Failed to restart service {0}: {1}", NVRServiceName, ex.Message);
                return false;
            }
        }

        #endregion

        #region Entry Point

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

            Splash.ShowSplash();
            try
            {
                if (!RCUILib.Initialise(CustomerID))
                {
                    Splash.ShowLicenseForm(new RCBrandableLicenseForm(CustomerID) { AllowOfflineActivation = true });
                    return;
                }
                IsDraviVexFull = RCUILib.GetLicenseParam(ChannelLimitParam) == null;

                // Without discovery the login still offers the local server and typed addresses.
                if (IsDraviVexFull)
                {
                    try { RCDiscovery.Initialise(); }
                    catch (Exception ex) { RCLog.WARN("Program", "Server discovery unavailable: {0}", ex.Message); }
                }

                ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                Client = new RCServerClient();
                // The Lite login offers only the local server and leaves the client's server as set here.
                if (IsDraviVexLite)
                {
                    string connUrl = string.Format(Settings.Default.ConnUrlPattern, IPAddress.Loopback);
                    Client.SetServer(new RCServer((IRCServer)Activator.GetObject(typeof(IRCServer), connUrl), IPAddress.Loopback));
                }

                if (Splash.PerformLogin(Client) != DialogResult.OK)
                    return;

                Splash.HideSplash();
                Application.Run(new MainForm());
            }
            finally
            {
                if (Client != null)
                {
                    if (Client.IsLoggedIn)
                        Client.Logout();
                    Client.Shutdown();
                }
                if (RCDiscovery.IsInitialised)
                    RCDiscovery.Shutdown();
                RCUILib.Shutdown();
                Splash.CloseSplash();
            }
        }

        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            RCLog.ERROR("Program", "Unhandled exception on the UI thread: {0}", e.Exception);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            RCLog.FATAL("Program", "Unhandled exception in application: {0}", e.ExceptionObject);
        }

        #endregion
    }
}
