using System;
using System.IO;
using System.Security;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;
using System.Diagnostics;
using System.Runtime.CompilerServices;

// Tracing subsystem
namespace JaldeMex.CCTV
{
	/// <summary>
	/// This class is used for handling logging.
	/// </summary>
	internal static class LOG
	{
		/// <summary>
		/// Every message from this class goes to the logger of this name.
		/// </summary>
		private const string LOG_NAME = "RapidCCTV";
		private static ILogger sm_logger;

		#region construction

		/// <summary>
		/// Static constructor. This sets up the log controller and so on.
		/// </summary>
		static LOG()
		{
			// Initialise the logging system
			sm_logger = LogController.GetLogger( LOG_NAME );

			// Set interface DLL logger
			RCInterfaceLib.SetLogger( new InterfaceLogger() );
		}

		#endregion

		/// <summary>
		/// This method returns the caller name passed to the logger; no caller
		/// information is collected, so it is always empty.
		/// </summary>
		/// <returns></returns>
		[ MethodImpl( MethodImplOptions.NoInlining ) ]
		private static string GetCallerName()
		{
			return "";
		}

		#region Product specific functions

		#region Logging functions

		/// <summary>
		/// Logs an event at the <i>DEBUG</i> level.
		/// </summary>
		/// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]		
		public static void DEBUG( bool deploy, string fmt, params object[] args )
		{
			// Both branches log, so the deploy flag has no effect on output at any level.
			if (deploy)
			{
				sm_logger.DEBUG( GetCallerName(), fmt, args );
			}
			else 
			{
				sm_logger.DEBUG( GetCallerName(), fmt, args );
			}
		}

		/// <summary>
		/// Logs an event at the <i>INFO</i> level.
		/// </summary>
		/// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]		
		public static void INFO( bool deploy, string fmt, params object[] args )
		{
			if (deploy)
			{
				sm_logger.INFO( GetCallerName(), fmt, args );
			}
			else 
			{
				sm_logger.INFO( GetCallerName(), fmt, args );
			}
		}

		/// <summary>
		/// Logs an event at the <i>WARN</i> level.
		/// </summary>
		/// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]		
		public static void WARN( bool deploy, string fmt, params object[] args )
		{
			if (deploy)
			{
				sm_logger.WARN( GetCallerName(), fmt, args );
			}
			else 
			{
				sm_logger.WARN( GetCallerName(), fmt, args );
			}
		}

		/// <summary>
		/// Logs an event at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]		
		public static void ERROR( bool deploy, string fmt, params object[] args )
		{
			if (deploy)
			{
				sm_logger.ERROR( GetCallerName(), fmt, args );
			}
			else 
			{
				sm_logger.ERROR( GetCallerName(), fmt, args );
			}
		}

		/// <summary>
		/// Logs an event at the <i>FATAL</i> level.
		/// </summary>
		/// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]		
		public static void FATAL( bool deploy, string fmt, params object[] args )
		{
			if (deploy)
			{
				sm_logger.FATAL( GetCallerName(), fmt, args );
			}
			else 
			{
				sm_logger.FATAL( GetCallerName(), fmt, args );
			}
		}

		#region MDC (Mapped Diagnostic Context)

		/// <summary>
		/// Sets a single facet of the MDC.
		/// </summary>
		/// <param name="name">The name of the facet; must be a valid identifier.</param>
		/// <param name="value">The string value to be associated with <c>name</c>.</param>
		public static void SetMDC( string name, string value )
		{
			LogController.SetMDC( name, value );
		}

		/// <summary>
		/// Removes a facet from the MDC.
		/// </summary>
		/// <param name="name">The name of the facet to remove.</param>
		public static void RemoveMDC( string name )
		{
			LogController.RemoveMDC( name );
		}

		/// <summary>
		/// Clears the MDC. There is not normally any reason to call this function.
		/// </summary>
		public static void ClearMDC()
		{
			LogController.ClearMDC();
		}

		/// <summary>
		/// Returns the value for the name MDC entry.
		/// </summary>
		/// <param name="name">The name of the MDC item.</param>
		/// <returns>A string containing the value of the named entry, or null for 
		/// entries that are not present.</returns>
		public static string GetMDC( string name )
		{
			return LogController.GetMDC( name );
		}

		#endregion

		#endregion

		#region Exception generation

		/// <summary>
		/// Throws a SecurityException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		public static void SecurityException( string fmt, params object[] args )
		{
			// The message is formatted once and the same text is both logged and carried by the
			// exception.
			string msg = string.Format( fmt, args );
			LOG.ERROR( true, msg );
			// The method never returns normally; callers after it do not reach further code.
			throw new System.Security.SecurityException( msg );
		}

		/// <summary>
		/// Throws a FileNotFoundException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="filename">The name of the file that was not found.</param>
		public static void FileNotFound( string filename )
		{
			string msg = string.Format( "File '{0}' was not found", filename );
			LOG.ERROR( true, msg );
			throw new System.IO.FileNotFoundException( msg );
		}

		/// <summary>
		/// Throws a NetMedEx.Utility.AssertException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		public static void AssertException( string fmt, params object[] args )
		{
			string msg = string.Format( fmt, args );
			LOG.ERROR( true, msg );
			throw new Galvoza.NetMedEx.Utility.AssertException( msg );
		}

		/// <summary>
		/// Throws an ArgumentException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		public static void ArgumentException( string fmt, params object[] args )
		{
			string msg = string.Format( fmt, args );
			LOG.ERROR( true, msg );
			throw new System.ArgumentException( msg );
		}

		/// <summary>
		/// Throws an ArgumentNullException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="arg">The name of the argument that was null.</param>
		public static void ArgumentNullException( string arg )
		{
			// The log text says null or zero, but the exception thrown is always
			// ArgumentNullException carrying only the argument name.
			LOG.ERROR( true, "Argument '{0}' was null or zero", arg );
			throw new System.ArgumentNullException( arg );
		}

		/// <summary>
		/// Throws an ArgumentOutOfRangeException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="arg">The name of the argument that was out of range.</param>
		public static void ArgumentOutOfRangeException( string arg )
		{
			LOG.ERROR( true, "Argument '{0}' was out of range", arg );
			throw new System.ArgumentOutOfRangeException( arg );
		}

		/// <summary>
		/// Throws an InvalidOperationException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="fmt">A format parameter that uses the .NET syntax (ECMA 335:1.1 section 7.8.6).</param>
		/// <param name="args">The format arguments.</param>
		public static void InvalidOperationException( string fmt, params object[] args )
		{
			string msg = string.Format( fmt, args );
			LOG.ERROR( true, msg );
			throw new System.InvalidOperationException( msg );
		}

		/// <summary>
		/// Throws an ObjectDisposedException and logs a message at the <i>ERROR</i> level.
		/// </summary>
		/// <param name="instance"></param>
		public static void ObjectDisposed( string instance )
		{
			LOG.ERROR( true, "Object '{0}' has been disposed", instance );
			throw new System.ObjectDisposedException( instance );
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Logger for the interface library.
	/// </summary>
	internal sealed class InterfaceLogger : IRCLogger
	{
		/// <summary>
		/// Prefixed to every format string, so messages from the interface library can be told
		/// apart in the shared log.
		/// </summary>
		public const string LOG_CAT = "RapidCCTV: ";
	
		#region IRCLogger Members

		public void Info(string fmt, params object[] args)
		{
			// The prefix joins the format string, not the message, so any braces in it would be
			// read as format items.
			LOG.INFO( true, LOG_CAT + fmt, args );
		}
		
		public void Debug(string fmt, params object[] args)
		{
			LOG.DEBUG( true, LOG_CAT + fmt, args );
		}
		
		public void Warn(string fmt, params object[] args)
		{
			LOG.WARN( true, LOG_CAT + fmt, args );
		}
		
		public void Fatal(string fmt, params object[] args)
		{
			LOG.FATAL( true, LOG_CAT + fmt, args );
		}
		
		public void Error(string fmt, params object[] args)
		{
			LOG.ERROR( true, LOG_CAT + fmt, args );
		}

		#endregion
	}

	/// <summary>
	/// Logger for the licensing subsystem.
	/// </summary>
	internal class LicenseLogger : JaldeMex.Activate.IRapidLogger
	{
		#region IRapidLogger Members

		/// <summary>
		/// Info and Debug from the licensing subsystem are dropped; only Warn, Error and Fatal
		/// reach the log.
		/// </summary>
		public void Info(string fmt, params object[] args)
		{
			// We don't care about Info messages.
		}
		
		public void Debug(string fmt, params object[] args)
		{
			// We don't care about Debug messages.
		}
		
		public void Warn(string fmt, params object[] args)
		{
			LOG.WARN( true, fmt, args );
		}
		
		public void Fatal(string fmt, params object[] args)
		{
			LOG.FATAL( true, fmt, args );
		}
		
		public void Error(string fmt, params object[] args)
		{
			LOG.ERROR( true, fmt, args );
		}

		#endregion
	}
}
