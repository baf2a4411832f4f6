/*
 * Runs the service process: Main hands one MainService to the service control manager, and any
 * exception that escapes Run or reaches the app domain unhandled is written to the Windows event
 * log.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace JALRINEX.DraviVexSuite.Service
{
	internal sealed class Program
	{
		private static void Main(string[] args)
		{
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler (OnUnhandledException);
			try
			{
				ServiceBase[] services = new ServiceBase[] {new MainService()};
				ServiceBase.Run(services);
			}
			catch (Exception x) 
			{
				HandleExceptions(x);
			}
		}

		private static void HandleExceptions(Exception ex)
		{
			try
			{
				// Any failure while writing the log entry is swallowed, so reporting an exception
				// can never throw a second one.
				EventLog.WriteEntry("DraviVexService","Exception " + ex.Message, EventLogEntryType.Error);
			}
			catch{}
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			HandleExceptions(e.ExceptionObject as Exception);
		}
	}
}
