using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;

using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Static facade over the "PelviVel" logger, with helpers that log an error and then throw.
	/// </summary>
	internal static class LOG
	{
		#region Instance variables
		private const string LOG_NAME = "PelviVel";
		private static ILogger sm_logger;
		#endregion

		/// <summary>
		/// Runs once, on first use of LOG. Interface library logging is only routed here after that
		/// first use.
		/// </summary>
		static LOG()
		{
			sm_logger = LogController.GetLogger(LOG_NAME);

			// The first time we hit LOG we should set up the interface library's logger
			RCInterfaceLib.SetLogger(new InterfaceLogger());
		}

		/// <summary>
		/// Always returns an empty string, so every entry has an empty caller name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetCallerName()
		{
            return "";
		}

		/// <summary>
		/// Both branches make the same call, so the deploy flag does not change what is logged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DEBUG(bool deploy, string fmt, params object[] args) {
			if (deploy) {
				sm_logger.DEBUG(GetCallerName(), fmt, args);
			}
			else {
				sm_logger.DEBUG(GetCallerName(), fmt, args);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void INFO(bool deploy, string fmt, params object[] args) {
			if (deploy) {
				sm_logger.INFO(GetCallerName(), fmt, args);
			}
			else {
				sm_logger.INFO(GetCallerName(), fmt, args);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WARN(bool deploy, string fmt, params object[] args) {
			if (deploy) {
				sm_logger.WARN(GetCallerName(), fmt, args);
			}
			else {
				sm_logger.WARN(GetCallerName(), fmt, args);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ERROR(bool deploy, string fmt, params object[] args) {
			if (deploy) {
				sm_logger.ERROR(GetCallerName(), fmt, args);
			}
			else {
				sm_logger.ERROR(GetCallerName(), fmt, args);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void FATAL(bool deploy, string fmt, params object[] args) {
			if (deploy) {
				sm_logger.FATAL(GetCallerName(), fmt, args);
			}
			else {
				sm_logger.FATAL(GetCallerName(), fmt, args);
			}
		}

		/// <summary>
		/// The MDC helpers pass straight through to LogController.
		/// </summary>
		public static void SetMDC(string name, string value)
		{
			LogController.SetMDC(name, value);
		}

		public static void RemoveMDC(string name)
		{
			LogController.RemoveMDC(name);
		}

		public static void ClearMDC()
		{
			LogController.ClearMDC();
		}

        public static string GetMDC(string name)
        {
            return LogController.GetMDC(name);
        }

		/// <summary>
		/// Security exception wrapper
		/// </summary>
		/// <remarks>This function always throws a SecurityException with the provided error</remarks>
		/// <param name="message">string description of the exception</param>
		public static void SecurityException(string fmt, params object[] args)
		{
			// A fmt and args mismatch throws FormatException here, before anything is logged.
			string message = string.Format(fmt, args);
			ERROR(true, message);
			throw new SecurityException(message);
		}

		/// <summary>
		/// File Not Found exception wrapper
		/// </summary>
		/// <remarks>This function always throws a FileNotFoundException with the filename</remarks>
		public static void FileNotFound(string filename)
		{
			string message = string.Format("File '{0}' was not found", filename);
			ERROR(true, message);
			// Only the message is set; the exception's FileName property is left unset.
			throw new FileNotFoundException(message);
		}

		/// <summary>
		/// Assert Exception exception wrapper
		/// </summary>
		/// <remarks>This function always throws a AssertException with the provided error</remarks>
		/// <param name="message">string description of the exception</param>
		public static void AssertException(string fmt, params object[] args)
		{
			string message = string.Format(fmt, args);
			ERROR(true, message);
			throw new AssertException(message);
		}

		/// <summary>
		///Argument Exception exception wrapper
		/// </summary>
		/// <remarks>This function always throws a ArgumentException with the provided error</remarks>
		/// <param name="message">string description of the exception</param>
		public static void ArgumentException(string fmt, params object[] args)
		{
			string message = string.Format(fmt, args);
			ERROR(true, message);
			throw new System.ArgumentException(message);
		}

		/// <summary>
		///Argument Exception exception wrapper
		/// </summary>
		/// <remarks>This function always throws a ArgumentNullException with the provided error</remarks>
		/// <param name="message">string description of the exception</param>
		public static void ArgumentNullException(string arg)
		{
			// arg is used as the parameter name, not as the message.
			ERROR(true, "Argument '{0}' was null or zero", arg);
			throw new System.ArgumentNullException(arg);
		}

		/// <summary>
		/// Argument Out of Range exception wrapper
		/// </summary>
		/// <remarks>This function always throws a ArgumentOutOfRangeException with the provided error</remarks>
		/// <param name="message">string description of the exception</param>
		public static void ArgumentOutOfRangeException(string arg)
		{
			ERROR(true, "Argument '{0}' was out of range", arg);
			// ArgumentOutOfRangeException takes arg as ParamName.
			throw new System.ArgumentOutOfRangeException(arg);
		}

		/// <summary>
		/// Invalid Operation exception wrapper
		/// </summary>
		/// <remarks>This function always throws a InvalidOperationException with the provided error</remarks>
		/// <param name="message">string description of the exception</param>
		public static void InvalidOperationException(string fmt, params object[] args)
		{
			string message = string.Format(fmt, args);
			ERROR(true, message);
			throw new System.InvalidOperationException(message);
		}

		/// <summary>
		/// Object Disposed exception wrapper
		/// </summary>
		/// <remarks>This function always throws a ObjectDisposedException with the provided error</remarks>
		/// <param name="message">string description of the exception</param>
		public static void ObjectDisposed(string instance)
		{
			ERROR(true, "Object '{0}' has been disposed", instance);
			// instance becomes the exception's ObjectName.
			throw new System.ObjectDisposedException(instance);
		}
	}
}
