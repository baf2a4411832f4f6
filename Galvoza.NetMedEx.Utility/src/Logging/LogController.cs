/*
 * Gives the program its log4net loggers and sets log4net up once, in the static constructor,
 * before any member runs. Setup reads logging.config from the entry assembly's folder and has
 * log4net watch that file. The internal DEBUG to FATAL helpers write setup messages under a
 * category name. GetLogger hands out one cached logger per name. The MDC methods pass straight
 * through to log4net's per-thread context.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace Galvoza.NetMedEx.Utility.Logging
{
	public sealed class LogController
	{
		public const string LOGGING_CONFIG_FILE_NAME = "logging.config";
		private const string CAT_LOGGING = "Logging";
		internal const string CAT_SEP = ".";
		private static Hashtable sm_loggers;

		/// <summary>
		/// Runs once per process. If something has already configured the log4net repository, setup
		/// stops after one message and leaves that configuration in place.
		/// </summary>
		static LogController()
		{
			sm_loggers = Hashtable.Synchronized( new Hashtable() );
			if ( LogManager.GetLoggerRepository().Configured )
			{
				INFO( CAT_LOGGING, "Logging has already been configured" );
				return;
			}

			string path = null;

			Assembly asm = null;

			// If there is no entry assembly, as can happen when unmanaged code hosts the process,
			// it falls back to the calling assembly and then to this one.
			asm = Assembly.GetEntryAssembly();
			if (asm == null)
			{
				asm = Assembly.GetCallingAssembly();
			}
			if (asm == null)
			{
				asm = Assembly.GetExecutingAssembly();
			}
			path = asm.Location;

			path = Path.GetDirectoryName(path);
			path = Path.Combine(path, LOGGING_CONFIG_FILE_NAME);

			if ( File.Exists( path ) == false )
			{
				string codeBase  = asm.CodeBase;
				if ( codeBase.StartsWith( @"file:///" ))
				{
					codeBase = codeBase.Substring( 8 );
					path = Path.GetDirectoryName( codeBase );
					path = Path.Combine( path, LOGGING_CONFIG_FILE_NAME );
				}
			}
			
			if (File.Exists(path) == false)
			{
				string codeBase  = asm.Location;
				if ( codeBase.StartsWith( @"file:///" ))
				{
					codeBase = codeBase.Substring( 8 );
					path = Path.GetDirectoryName( codeBase );
					path = Path.Combine( path, LOGGING_CONFIG_FILE_NAME );
				}
			}

			// Watching makes log4net reload the settings when the file changes, so levels can be
			// changed without a restart.
			DOMConfigurator.ConfigureAndWatch( new FileInfo(path) );
			INFO( CAT_LOGGING, "Logging configured from '{0}'", path );
		    INFO(CAT_LOGGING, "Logging started");
            INFO(CAT_LOGGING, "**************************************************");
		}

		internal static void DEBUG( string category, string format, params object[] args )
		{
			ILog logger = LogManager.GetLogger( category );
			// Checking the level first means string.Format only runs for messages that will be
			// written.
			if ( logger.IsDebugEnabled )
				logger.Debug( string.Format( format, args ) );
		}
		
		internal static void INFO( string category, string format, params object[] args )
		{
			ILog logger = LogManager.GetLogger( category );
			if ( logger.IsInfoEnabled )
				logger.Info( string.Format( format, args ) );
		}

		internal static void WARN( string category, string format, params object[] args )
		{
			ILog logger = LogManager.GetLogger( category );
			if ( logger.IsWarnEnabled )
				logger.Warn( string.Format( format, args ) );
		}

		internal static void ERROR( string category, string format, params object[] args )
		{
			ILog logger = LogManager.GetLogger( category );
			if ( logger.IsErrorEnabled )
				logger.Error( string.Format( format, args ) );
		}

		internal static void FATAL( string category, string format, params object[] args )
		{
			ILog logger = LogManager.GetLogger( category );
			if ( logger.IsFatalEnabled )
				logger.Fatal( string.Format( format, args ) );
		}

		public static ILogger GetLogger( string name )
		{
			StringCheck.AlphaNumAlphaStart( name );
			Logger returnMe;
			ILogger result;
			// Hashtable.Synchronized only guards single calls, so the lock makes the Contains
			// check and the insert one step. Without it, two threads could each create a logger
			// for the same name.
			lock ( sm_loggers.SyncRoot )
			{
				if ( sm_loggers.Contains( name ) == false )
				{
					INFO( CAT_LOGGING, "Log '{0}' starting", name );
					returnMe = new Logger( name );
					sm_loggers[ name ] = returnMe;
				}
				result = sm_loggers[ name ] as ILogger;
			}
			return result;
		}


		public static void SetMDC( string name, string value )
		{
			log4net.MDC.Set( name, value );
		}

		public static void RemoveMDC( string name )
		{
			log4net.MDC.Remove( name );
		}

		public static void ClearMDC()
		{
			log4net.MDC.Clear();
		}

		public static string GetMDC( string name )
		{
			return ( log4net.MDC.Get( name ) );
		}

		private LogController()
		{
			throw new InvalidOperationException( "Cannot instantiate this class" );
		}
	}
}
