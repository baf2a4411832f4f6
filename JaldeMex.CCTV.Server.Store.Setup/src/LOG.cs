using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Provides easy access to the standard interface to the LOG4NET logging 
	/// facilities. Note that NOT all the methods are exposed - limited by the 
	/// functionality of this class.
	/// </summary>
	internal static class LOG
	{
		private const string LOG_NAME = "PelviVel";

		/// <summary>
		/// Set once by the static constructor and shared by every logging call in the process.
		/// </summary>
		private static Galvoza.NetMedEx.Utility.Logging.ILogger sm_logger;

		static LOG()
		{
			sm_logger = Galvoza.NetMedEx.Utility.Logging.LogController.GetLogger(LOG_NAME);
			// Sends RCInterfaceLib's own logging through this class as soon as LOG is first
			// touched.
			RCInterfaceLib.SetLogger(new InterfaceLogger());
		}

		#region Helpers....

		/// <summary>
		/// NoInlining keeps each wrapper as its own stack frame, so a caller lookup here would find
		/// the real caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetCallerName()
		{
			// Always returns an empty caller name, so log entries carry no caller.
			return "";
		}

		#endregion


		#region Logging class methods....

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DEBUG(bool deploy, string fmt, params object[] args)
		{
			// Both branches are the same; the deploy flag has no effect on the output.
			if (deploy)
				sm_logger.DEBUG(GetCallerName(), fmt, args);
			else
				sm_logger.DEBUG(GetCallerName(), fmt, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void INFO(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
				sm_logger.INFO(GetCallerName(), fmt, args);
			else
				sm_logger.INFO(GetCallerName(), fmt, args);
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WARN(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
				sm_logger.WARN(GetCallerName(), fmt, args);
			else
				sm_logger.WARN(GetCallerName(), fmt, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ERROR(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
				sm_logger.ERROR(GetCallerName(), fmt, args);
			else
				sm_logger.ERROR(GetCallerName(), fmt, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void FATAL(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
				sm_logger.FATAL(GetCallerName(), fmt, args);
			else
				sm_logger.FATAL(GetCallerName(), fmt, args);
		}

		public static void SetMDC(String name, String value)
		{
			Galvoza.NetMedEx.Utility.Logging.LogController.SetMDC(name, value);
		}

		public static void RemoveMDC(String name)
		{
			Galvoza.NetMedEx.Utility.Logging.LogController.RemoveMDC(name);
		}

		public static void ClearMDC()
		{
			Galvoza.NetMedEx.Utility.Logging.LogController.ClearMDC();
		}

		public static String GetMDC(String name)
		{
			return Galvoza.NetMedEx.Utility.Logging.LogController.GetMDC(name);
		}

		#endregion


		#region Exception logging methods....

		/// <summary>
		/// Logs a security exception and throws a SecurityException.
		/// </summary>
		/// <param name="fmt">Format string describing what caused the error.</param>
		/// <param name="args">Parameters referenced in the format string.</param>
		public static void SecurityException(string fmt, params object[] args)
		{
			// Each helper below logs at ERROR level and then always throws, so none of them
			// returns to the caller.
			string str = string.Format(fmt, args);
			ERROR(true, str);
			throw new System.Security.SecurityException(str);
		}

		/// <summary>
		/// Logs a file not found error and throws a FileNotFoundException.
		/// </summary>
		/// <param name="filename">The name of the file not found.</param>
		public static void FileNotFound(string filename)
		{
			string str = String.Format("File '{0}' was not found", filename);
			ERROR(true, str);
			throw new System.IO.FileNotFoundException(str);
		}

		/// <summary>
		/// Logs an assert error and throws a AssertException.
		/// </summary>
		/// <param name="fmt">Format string describing what caused the error.</param>
		/// <param name="args">Parameters referenced in the format string.</param>
		public static void AssertException(string fmt, params object[] args)
		{
			string str = string.Format(fmt, args);
			ERROR(true, str);
			throw new Galvoza.NetMedEx.Utility.AssertException(str);
		}

		/// <summary>
		/// Logs an argument error and throws a ArgumentException.
		/// </summary>
		/// <param name="fmt">Format string describing what caused the error.</param>
		/// <param name="args">Parameters referenced in the format string.</param>
		public static void ArgumentException(string fmt, params object[] args)
		{
			string str = string.Format(fmt, args);
			ERROR(true, str);
			throw new ArgumentException(str);
		}

		/// <summary>
		/// Logs a null argument error and throws a ArgumentNullException.
		/// </summary>
		/// <param name="arg">The name of the argument that was null.</param>
		public static void ArgumentNullException(string arg)
		{
			// Logs "null or zero", though only the argument name reaches the exception.
			ERROR(true, "Argument '{0}' was null or zero", arg);
			throw new ArgumentNullException(arg);
		}

		/// <summary>
		/// Logs an argument out-of-range error and throws a ArgumentOutOfRangeException.
		/// </summary>
		/// <param name="arg">The name of the argument that was out-of-range.</param>
		public static void ArgumentOutOfRangeException(string arg)
		{
			ERROR(true, "Argument '{0}' was out of range", arg);
			throw new ArgumentOutOfRangeException(arg);
		}

		/// <summary>
		/// Logs an invalid operation error and throws a InvalidOperationException.
		/// </summary>
		/// <param name="fmt">Format string describing what caused the error.</param>
		/// <param name="args">Parameters referenced in the format string.</param>
		public static void InvalidOperationException(string fmt, params object[] args)
		{
			string str = string.Format(fmt, args);
			ERROR(true, str);
			throw new InvalidOperationException(str);
		}

		/// <summary>
		/// Logs an object disposed error and throws a ObjectDisposedException.
		/// </summary>
		/// <param name="instance">The object instance that was disposed.</param>
		public static void ObjectDisposed(string instance)
		{
			ERROR(true, "Object '{0}' has been disposed", instance);
			throw new ObjectDisposedException(instance);
		}

		#endregion

	}

	/// <summary>
	/// Implements an interface logger interface for RCInterfaceLib.
	/// </summary>
	class InterfaceLogger: IRCLogger
	{
		public const string LOG_CAT = "PelviVel: ";

		#region IRCLogger Members

		public void Info(string fmt, params object[] args)
		{
			// The prefix is joined to the format string, so any braces in LOG_CAT would be read as
			// format placeholders.
			LOG.INFO(true, LOG_CAT + fmt, args);
		}

		public void Debug(string fmt, params object[] args)
		{
			LOG.DEBUG(true, LOG_CAT + fmt, args);
		}

		public void Warn(string fmt, params object[] args)
		{
			LOG.WARN(true, LOG_CAT + fmt, args);
		}

		public void Fatal(string fmt, params object[] args)
		{
			LOG.FATAL(true, LOG_CAT + fmt, args);
		}

		public void Error(string fmt, params object[] args)
		{
			LOG.ERROR(true, LOG_CAT + fmt, args);
		}

		#endregion
	}

}
