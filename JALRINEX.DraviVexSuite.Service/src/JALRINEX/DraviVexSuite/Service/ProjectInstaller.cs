using System.Configuration.Install;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Collections;
using System.ComponentModel;
using Microsoft.Win32;

namespace JALRINEX.DraviVexSuite.Service
{
	/// <summary>
	/// Installer class for the Windows service
	/// Installation tools pick up classes with the RunInstaller(true) attribute
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private ServiceProcessInstaller m_serviceProcessInstaller;
		private ServiceInstaller m_serviceInstaller;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public ProjectInstaller()
		{
			m_serviceProcessInstaller = new ServiceProcessInstaller();
			// LocalSystem gives the service rights to write under CommonApplicationData and to
			// call the base library services.
			m_serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
			
			m_serviceInstaller = new ServiceInstaller();
			// Manual start: the service does not start at boot and must be started by hand or by
			// another program.
			m_serviceInstaller.StartType = ServiceStartMode.Manual;
			// Must match MainService.ServiceName. The registry key and the service controllers
			// below are found by this name.
			m_serviceInstaller.ServiceName = "DraviVexService";
			m_serviceInstaller.DisplayName = "DraviVex Service";

			Installers.AddRange(new Installer[] {m_serviceProcessInstaller,m_serviceInstaller});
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
		/// Called after installation of the service
		/// </summary>
		/// <param name="savedState"></param>
		protected override void OnAfterInstall(IDictionary savedState)
		{
			base.OnAfterInstall (savedState);

			ServiceController controller = new ServiceController(m_serviceInstaller.ServiceName);
			try
			{
			}
			finally
			{
				controller.Dispose();
			}
		}

		/// <summary>
		/// Installs the service
		/// </summary>
		/// <param name="stateSaver"></param>
		public override void Install(IDictionary stateSaver)
		{
			// base.Install must run first. It creates the service's registry key under
			// HKLM\System\CurrentControlSet\Services that the description is written to.
			base.Install (stateSaver);

			// write the Description value to the registry
			RegistryKey key = 
				Registry.LocalMachine.OpenSubKey("System");
			key = key.OpenSubKey("CurrentControlSet");
			key = key.OpenSubKey("Services");
			// Only the service's own key is opened for writing. The parent keys are opened
			// read-only.
			key = key.OpenSubKey(m_serviceInstaller.ServiceName, true);

			key.SetValue("Description", 
				"DraviVex Service provides the back-end processing and supplies device/user/alarm management and auditing services to DraviVex Client applications.");

		}

		public override void Uninstall(IDictionary savedState)
		{
			// ensure the service is stopped
			ServiceController controller = new ServiceController(m_serviceInstaller.ServiceName);
			try
			{
				// stop the service if its running
				if (controller.Status == ServiceControllerStatus.Running)
				{
					controller.Stop();
				}
			}
			finally
			{
				controller.Dispose();
			}
			// The stop request is sent before base.Uninstall removes the service registration.
			base.Uninstall (savedState);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
	}
}
