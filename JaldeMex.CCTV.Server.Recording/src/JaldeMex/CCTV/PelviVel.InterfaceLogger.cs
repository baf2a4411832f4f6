/*
 * Sends all of this component's logging to one named logger from the shared logging controller. It
 * also gives the interface library an adapter, so that library's log calls reach the same logger.
 * The static constructor runs before the first use of any LOG member: it fetches the logger and
 * registers the adapter. Each level method passes its format and arguments to the logger with an
 * empty caller name, and the deploy flag does not change which call is made. The exception helpers
 * format a message, log it at error level and then throw, so callers never return from them
 * normally.
 */
using System;

namespace JaldeMex.CCTV
{
	internal static class LOG
	{
		private const string LOG_NAME = "PelviVel";

		/// <summary>
		/// Shared by every level method and assigned once, in the static constructor.
		/// </summary>
		private static Galvoza.NetMedEx.Utility.Logging.ILogger sm_logger;

		static LOG()
		{
			sm_logger = Galvoza.NetMedEx.Utility.Logging.LogController.GetLogger(LOG_NAME);
			// Because registration happens here, the first use of any LOG member also connects the
			// interface library's logging to this logger.
			RCInterfaceLib.SetLogger(new InterfaceLogger());
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetCallerName()
		{
			// Returns an empty string, so logged entries carry no caller name.
			return "";
		}
		
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void DEBUG(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
			{
				sm_logger.DEBUG(GetCallerName(), fmt, args);
			}
			else
			{
				sm_logger.DEBUG(GetCallerName(), fmt, args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void INFO(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
			{
				sm_logger.INFO(GetCallerName(), fmt, args);
			}
			else
			{
				sm_logger.INFO(GetCallerName(), fmt, args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void WARN(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
			{
				sm_logger.WARN(GetCallerName(), fmt, args);
			}
			else
			{
				sm_logger.WARN(GetCallerName(), fmt, args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ERROR(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
			{
				sm_logger.ERROR(GetCallerName(), fmt, args);
			}
			else
			{
				sm_logger.ERROR(GetCallerName(), fmt, args);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void FATAL(bool deploy, string fmt, params object[] args)
		{
			if (deploy)
			{
				sm_logger.FATAL(GetCallerName(), fmt, args);
			}
			else
			{
				sm_logger.FATAL(GetCallerName(), fmt, args);
			}
		}

		/// <summary>
		/// Mapped diagnostic context values go straight to the logging controller; these four MDC
		/// methods keep no state of their own.
		/// </summary>
		public static void SetMDC(string name, string value)
		{
			Galvoza.NetMedEx.Utility.Logging.LogController.SetMDC(name, value);
		}

		public static void RemoveMDC(string name)
		{
			Galvoza.NetMedEx.Utility.Logging.LogController.RemoveMDC(name);
		}

		public static void ClearMDC()
		{
			Galvoza.NetMedEx.Utility.Logging.LogController.ClearMDC();
		}

		public static string GetMDC(string name)
		{
			return Galvoza.NetMedEx.Utility.Logging.LogController.GetMDC(name);
		}

		#region Exception handling

		/// <summary>
		/// Each exception helper logs at error level with deploy set before it throws, so the
		/// failure is recorded even if a caller catches the exception.
		/// </summary>
		public static void SecurityException(string fmt, params object[] args)
		{
			// The message is formatted once, so the log entry and the exception text match.
			string err = string.Format(fmt, args);
			ERROR(true, err);
			throw new System.Security.SecurityException(err);
		}

		public static void FileNotFound(string filename)
		{
			string err = string.Format("File '{0}' was not found", filename);
			ERROR(true, err);
			throw new System.IO.FileNotFoundException(err);
		}

		public static void AssertException(string fmt, params object[] args)
		{
			string err = string.Format(fmt, args);
			ERROR(true, err);
			throw new Galvoza.NetMedEx.Utility.AssertException(err);
		}

		public static void ArgumentException(string fmt, params object[] args)
		{
			string err = string.Format(fmt, args);
			ERROR(true, err);
			throw new System.ArgumentException(err);
		}

		public static void ArgumentNullException(string arg)
		{
			// The argument name is passed to the logger as a format argument, while the exception
			// receives only the name itself.
			ERROR(true, "Argument '{0}' was null or zero", arg);
			throw new System.ArgumentNullException(arg);
		}

		public static void ArgumentOutOfRangeException(string arg)
		{
			ERROR(true, "Argument '{0}' was out of range", arg);
			throw new System.ArgumentOutOfRangeException(arg);
		}

		public static void InvalidOperationException(string fmt, params object[] args)
		{
			string err = string.Format(fmt, args);
			ERROR(true, err);
			throw new System.InvalidOperationException(err);
		}
 
		public static void ObjectDisposed(string instance)
		{
			ERROR(true, "Object '{0}' has been disposed", instance);
			throw new System.ObjectDisposedException(instance);
		}

		#endregion
	}

	/// <summary>
	/// Adapter given to the interface library. Each method puts LOG_CAT in front of the format and
	/// forwards to the LOG level of the same name with deploy set to true.
	/// </summary>
	internal sealed class InterfaceLogger : IRCLogger
	{
		public const string LOG_CAT = "PelviVel: ";

		public void Info(string fmt, params object[] args)
		{
			// The prefix goes on the format string, not on the arguments, so argument indices stay
			// the same: "{0} ready" becomes "PelviVel: {0} ready".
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
	}
}
