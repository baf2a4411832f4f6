using System.Collections;
using System.ServiceProcess;
using System.Configuration.Install;

using JaldeMex.CCTV.ZenviTix.DraviVex.Properties;

namespace JaldeMex.CCTV.ZenviTix
{
  /// <summary>
  /// Summary description for ProjectInstaller.
  /// </summary>
  [System.ComponentModel.RunInstaller(true)]
  public class ProjectInstaller : System.Configuration.Install.Installer
  {
    private System.ServiceProcess.ServiceProcessInstaller m_serviceProcessInstaller;
    private System.ServiceProcess.ServiceInstaller m_serviceInstaller;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Constructor for project installer class
    /// </summary>
    public ProjectInstaller()
    {
      // Perform additional initialisation

      // Initialise the service process object with default values
      this.m_serviceProcessInstaller = new ServiceProcessInstaller();
      // Runs as LocalSystem, which can write to the common application data folders and the event
      // log.
      this.m_serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
    
      // Initialise the service object with default values
      this.m_serviceInstaller = new ServiceInstaller();
      // Starts automatically at boot, so recording resumes without a logon.
      this.m_serviceInstaller.StartType = ServiceStartMode.Automatic;
      // Must match the ServiceName set in MainService, or the service controller cannot find the
      // service.
      this.m_serviceInstaller.ServiceName = "NvrService";
      this.m_serviceInstaller.DisplayName = "NVR Recording Service";
      this.m_serviceInstaller.Description = "Part of the NVR Recorder";

      // Add these objects to the installer collection in installers class
      Installers.AddRange(new System.Configuration.Install.Installer[] { this.m_serviceProcessInstaller, this.m_serviceInstaller });
    }

    #region Dispose
    
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region OnAfterInstall

    /// <summary>
    /// Called after the install method is called
    /// </summary>
    protected override void OnAfterInstall(IDictionary savedState)
    {
      base.OnAfterInstall(savedState);
       
      ServiceController serviceController = new ServiceController(m_serviceInstaller.ServiceName);
      try
      {
      }
      finally
      {
        serviceController.Dispose();
      }
    }

    #endregion

    #region Uninstall

    public override void Uninstall(IDictionary savedState)
    {
      ServiceController serviceController = new ServiceController(m_serviceInstaller.ServiceName);

      try
      {

        // Stop the service if need be
        if (serviceController.Status == ServiceControllerStatus.Running)
        {
          serviceController.Stop();
        }
      }
      finally
      {
        serviceController.Dispose();
      }

      // Unregisters only after the stop request has been made.
      base.Uninstall(savedState);
    }

    #endregion
  }
}
