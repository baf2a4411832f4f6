using System;
using System.ServiceProcess;
using System.Threading;

namespace JaldeMex.CCTV.ZenviTix.DraviVex
{
  /// <summary>
  /// Summary description for Program.
  /// </summary>
  static class Program
  {
    /// <summary>
    /// Main entry point for the service implementation DLL
    /// </summary>
    static void Main(string[] args)
    {

      // Setup unhandled exception logging
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

      // Provide support for running as a service.
      try
      {
        ServiceBase.Run(new MainService(args));
      }
      catch (Exception ex)
      {
        HandleExceptions(ex);
      }
    }

    /// <summary>
    /// Handle uncaught exceptions
    /// </summary>
    private static void HandleExceptions(Exception ex)
    {
      // A thread abort is not logged, since it is an expected way for a thread to end.
      if (ex is ThreadAbortException)
        return;

      // Logging failures are swallowed, so the handler itself never throws.
      try { System.Diagnostics.EventLog.WriteEntry("ZenviTixService", "Exception " + ex.Message, System.Diagnostics.EventLogEntryType.Error); }
      catch { }
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // ExceptionObject is cast with "as", so an object that is not an Exception arrives here as
      // null.
      HandleExceptions(e.ExceptionObject as Exception);
    }
  }
}
