using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using JALRINEX.DraviVexSuite.Server;

namespace JALRINEX.DraviVexSuite.Service
{
	/// <summary>
	/// The main service class which instructs the Windows OS on
	/// what actions need to be undertaken based on the SCM (service control manager)
	/// </summary>
	public sealed class MainService : ServiceBase
	{
		/// <summary>
		/// Used as the service name, the event log source and a folder name, so it must equal the
		/// installer's service name.
		/// </summary>
		private const string LOG_CAT = "DraviVexService";
		/// <summary>
		/// Relative sub-directory which contains the environment files
		/// </summary>
		private const string EnvSubDir = "env";

		private DraviVexServer m_server = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public MainService()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initialises the component
		/// </summary>
		private void InitializeComponent()
		{
			this.CanHandlePowerEvent = true;
			this.CanShutdown = true;
			this.ServiceName = LOG_CAT;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		/// <summary>
		/// Called when the service is started by the SCM
		/// </summary>
		/// <param name="args"></param>
		protected override void OnStart(string[] args)
		{
			string env_dir = string.Empty;
			try
			{
				// set the current directory to the common application directory specific to this service
				// this being :
				// \Documents and Settings\All Users\Application Data\PRIVAZA\DraviVexService
				// on Windows 2000 and Windows XP
				env_dir = System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					"PRIVAZA");

				// The working folder is CommonApplicationData\PRIVAZA\<ServiceName>, shared by all
				// users, so renaming the service moves it.
				env_dir = System.IO.Path.Combine(env_dir,this.ServiceName);
				if (!Directory.Exists(env_dir))
				{
					Directory.CreateDirectory(env_dir);
				}

				// now the env folder relative to the executable
				// is copied to the working directory
				// Need to make sure the relative directory exists
				string raw_env_dir = System.IO.Path.Combine(
					Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
					EnvSubDir);
				// With no env folder beside the executable nothing is copied and the working
				// folder is used as it is.
				if (Directory.Exists(raw_env_dir))
				{
					// recurse through the env directory copying files and directories where they dont exist
					DirectoryInfo raw_env_di = new DirectoryInfo(raw_env_dir);
					foreach(FileInfo src_fi in raw_env_di.GetFiles())
					{
						// check the destination file
						string dst_file = System.IO.Path.Combine(env_dir,src_fi.Name);
						// A file is copied when it is missing or when the source was written
						// later. A destination changed after the source is kept. UTC times keep
						// daylight saving shifts from forcing copies.
						FileInfo dst_fi = new FileInfo(dst_file);
						// if it doesnt exist then copy
						// if the version is less than the source then overwrite
						if ( ! dst_fi.Exists || dst_fi.LastWriteTimeUtc < src_fi.LastWriteTimeUtc )
						{
							src_fi.CopyTo(dst_file,true);
						}
					}
					// now run through any directories in the env folder
					foreach( DirectoryInfo src_di in raw_env_di.GetDirectories() )
					{
						// make the corresponding folder in the destination, if it doesnt exit
						string dst_di_path = System.IO.Path.Combine(
							env_dir,
							src_di.Name);
						// Only one level below env is copied. Deeper folders are not created and
						// their files are skipped.
						if ( ! Directory.Exists( dst_di_path ) )
						{
							Directory.CreateDirectory(dst_di_path);
						}

						foreach(FileInfo src_fi in src_di.GetFiles())
						{
							// check the destination file
							string dst_file = System.IO.Path.Combine(dst_di_path,src_fi.Name);
							FileInfo dst_fi = new FileInfo(dst_file);
							// if it doesnt exist then copy
							// if the version is less than the source then overwrite
							if ( ! dst_fi.Exists || dst_fi.LastWriteTimeUtc < src_fi.LastWriteTimeUtc )
							{
								src_fi.CopyTo(dst_file,true);
							}
						}
					}
				}

				// Set only after the copy succeeds, so relative paths used by the server resolve
				// against the working folder with the newest files.
				Environment.CurrentDirectory = env_dir;
			}

			catch(Exception x)
			{
				// Logging failures are swallowed so they cannot replace the original exception.
				// The rethrow makes the SCM report the start as failed.
				try
				{
					EventLog.WriteEntry(LOG_CAT,"Setting working directory failed \nPath used: " + env_dir + "\nException: " + x.Message, EventLogEntryType.Error);
				}
				catch{}
				throw;
			}

			try
			{
				EventLog.WriteEntry(LOG_CAT,"Working Directory set to: " + Environment.CurrentDirectory, EventLogEntryType.Information);
			}
			catch{}

			try
			{
				if ( ! DraviVexServer.IsLicensed() )
				{
					try
					{
						EventLog.WriteEntry(
							LOG_CAT,
							"DraviVex service failed to start.\nNo valid license was found\nRun the LicenceChecker application from the Start Menu to generate a new licence.",
							EventLogEntryType.Warning);
					}
					catch{}
					// Kill ends the process at once, so OnStop does not run for this start.
					Process.GetCurrentProcess().Kill();
					return;
				}

				// initialise discovery
				try
				{
					// A discovery failure is only logged. Startup goes on, and clients must then
					// connect by IP address.
					JaldeMex.CCTV.Discovery.RCDiscovery.Initialise();
				}
				catch(Exception x)
				{
					string msg = 
						"Unable to initialise discovery service.\n" + 
						"This server will only be contactable directly using its IP address.";
					
					try
					{
						EventLog.WriteEntry(
							LOG_CAT,
							msg + "\nError=" + x.Message,
							EventLogEntryType.Warning);
					}
					catch{}
				}

				// Initialise the Server
				m_server = new DraviVexServer();

				// Start listening for remote calls from clients
				m_server.StartRemoting();
			}
			catch(Exception x)
			{
				try
				{
					EventLog.WriteEntry(LOG_CAT,"DraviVex service failed to start: " + x.Message, EventLogEntryType.Error);
				}
				catch{}
				throw;
			}
		}

		/// <summary>
		/// Called by the SCM when the user sends a stop signal to the service
		/// </summary>
		protected override void OnStop()
		{
			try
			{
				// shutdown discovery service
				JaldeMex.CCTV.Discovery.RCDiscovery.Shutdown();

				// Stop listening for remote (Client) requests
				m_server.StopRemoting();

				// Shutdown the server and all video/alarm services and streams 
				m_server.Shutdown();
			}
			catch(Exception x)
			{
				try
				{
					EventLog.WriteEntry(LOG_CAT,"Error occurred during shutdown: " + x.Message, EventLogEntryType.Information);
				}
				catch{}
				throw;
			}
		}

		/// <summary>
		/// This method is called when the system is shutting down 
		/// (through the Shutdown system event)
		/// </summary>
		protected override void OnShutdown()
		{
			// A system shutdown runs the same stop sequence as a manual stop.
			OnStop();
			base.OnShutdown();
		}

		/// <summary>
		/// Called by the SCM when the system environment changes its state
		/// </summary>
		protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
		{
			switch ( powerStatus )
			{
				// Returning false denies the suspend query, keeping the machine awake while the
				// service runs. Every other event goes to the base class.
				case PowerBroadcastStatus.QuerySuspend :
					// disallow the request so we can prevent the system going to sleep
					// while the service is running
					return false;

				default :
					// default processing for the other options
					break;
			}
			return base.OnPowerEvent (powerStatus);
		}
	}
}
