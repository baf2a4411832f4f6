/*
 * Static log4net facade. The static constructor configures log4net from a logging.config file
 * beside the running assembly. Each call then goes to a logger named "SDK" (the *_SDK methods) or
 * to one named after the calling method's declaring type. Conditional attributes compile calls in
 * only where the caller defines CS_LOGGING_SDK or CS_LOGGING_FULL, and the non-SDK DEBUG and INFO
 * methods need CS_LOGGING_FULL. PUSH/POP and SET/GET/DEL attach context to entries through
 * log4net's NDC and MDC.
 */
using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Config;

namespace Galvoza.Core.Logging
{
    /// <summary>
    /// log4net wrapper class for Codebase
    /// LOG.ERROR is most severe error
    /// LOG.warn is  non fatal.  indicates media stutter or media rate change or network slowdown, but doesnt impact functionality
    /// LOG.FATAL is a complete corruption error.
    /// LOG.INFO is webserver information logging
    /// LOG.DEBUG is debugging information that might help tracking problems down
    /// </summary>
	public sealed class	LOG 
	{
		private LOG() 
		{
			// Keeps the class static-only even if the private constructor is reached through
			// reflection.
			throw new InvalidOperationException("Cannot instantiate this class");
		}


		static LOG()
		{
			// Leaves a configuration already set up elsewhere in the process in place instead of
			// replacing it.
			if (log4net.LogManager.GetLoggerRepository().Configured) {
				INFO_SDK("Logging has already been configured");
				return;
			}

			string	logconfigpath;
			// GetEntryAssembly can return null, so the calling and then the executing assembly are
			// tried, and the config is sought beside the first one found.
			Assembly assem = Assembly.GetEntryAssembly();
			if (assem == null) {
				assem  = Assembly.GetCallingAssembly();
			}
			if (assem == null) {
				assem = Assembly.GetExecutingAssembly();
			}
			logconfigpath = assem.Location;
			logconfigpath = Path.GetDirectoryName(logconfigpath);
			logconfigpath = Path.Combine(logconfigpath,"logging.config");
			if (!File.Exists(logconfigpath)) {
				string base_directory = assem.CodeBase;
				if (base_directory.StartsWith("file:///")) {
					base_directory = base_directory.Substring(8);
					logconfigpath = Path.GetDirectoryName(base_directory);
					logconfigpath = Path.Combine(logconfigpath,"logging.config");
				}
			}
			FileInfo	logConfig = new FileInfo(logconfigpath);
			// Watching also reloads the settings whenever that file changes.
			log4net.Config.XmlConfigurator.ConfigureAndWatch(logConfig);
			// These go through INFO_SDK, so they appear only when this assembly is compiled with
			// CS_LOGGING_SDK.
			INFO_SDK("Logging configured from "+logconfigpath);
			INFO_SDK("Logging started");
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private static ILog  GetLogger4Caller()
		{
			StackFrame frame;
			// Frame 0 is this method, frame 1 the LOG method that called it, and frame 2 that
			// method's caller. NoInlining on both keeps the count right.
			frame = new StackFrame(2);
			return LogManager.GetLogger(frame.GetMethod().DeclaringType);
		}
		
		[Conditional("CS_LOGGING_FULL")]
		[Conditional("CS_LOGGING_SDK")]
		public static void PUSH(string push)
		{
			log4net.NDC.Push(push);
		}

		/// <summary>
		/// Unlike PUSH, POP has no Conditional attribute, so its calls stay in every build; GET
		/// stands the same way against SET and DEL.
		/// </summary>
		public static string POP()
		{
			return log4net.NDC.Pop();
		}

		[Conditional("CS_LOGGING_FULL")]
		[Conditional("CS_LOGGING_SDK")]
		public static void SET(string key, string value)
		{
			log4net.MDC.Set(key,value);
		}
		
		public static string GET(string key)
		{
			return log4net.MDC.Get(key);
		}

		[Conditional("CS_LOGGING_FULL")]
		[Conditional("CS_LOGGING_SDK")]
		public static void DEL(string key)
		{
			log4net.MDC.Remove(key);
		}

		//normal debug is completely disabled on release builds
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void DEBUG_SDK(string format, params object [] args)
		{
			ILog	logger;
			
			logger = log4net.LogManager.GetLogger("SDK");
			// Checking the level first skips String.Format when debug output is off. The format
			// follows String.Format rules, so a literal brace must be doubled even with no args.
			if (logger.IsDebugEnabled) {
				logger.Debug(String.Format(format,args));
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void DEBUG(Object logObject) 
		{
		}

       [MethodImpl(MethodImplOptions.NoInlining)]
       [Conditional("CS_LOGGING_FULL")]
		public static void DEBUG_EX(string fmt,params object [] args) 
		{
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void DEBUG(Object logObject, Exception ex) 
		{
		}
		
		//informational messages should be in release builds...
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void INFO_SDK(string format, params object [] args)
		{
			ILog logger; 
			logger = LogManager.GetLogger("SDK");
			if (logger.IsInfoEnabled) {
				logger.Info(String.Format(format,args));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void INFO(Object logObject) 
		{
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void INFO_EX(string fmt,params object [] args) 
		{
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void INFO(Object logObject, Exception ex) 
		{
		}

		//warning should be in release builds since they are important
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN_SDK(string format, params object [] args)
		{
			ILog logger; 
			logger = LogManager.GetLogger("SDK");
			if (logger.IsWarnEnabled) {
				logger.Warn(String.Format(format,args));
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN(Object logObject) 
		{
			// Hands the object straight to log4net, which applies its own level check, so nothing
			// is formatted here.
			GetLogger4Caller().Warn(logObject);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN_EX(string fmt,params object [] args) 
		{
			ILog logger; 
			logger = GetLogger4Caller();
			if (logger.IsWarnEnabled) {
				logger.Warn(String.Format(fmt,args));
			}
		}
		
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN(Object logObject, Exception ex) 
		{
			GetLogger4Caller().Warn(logObject,ex);
		}
		
    
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void ERROR_SDK(string format, params object [] args)
		{
			ILog logger; 
			logger = LogManager.GetLogger("SDK");
			if (logger.IsErrorEnabled) {
				logger.Error(String.Format(format,args));
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void ERROR(Object logObject) 
		{
			GetLogger4Caller().Error(logObject);
		}    

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void ERROR_EX(string fmt,params object [] args) 
		{
			ILog logger; 
			logger = GetLogger4Caller();
			if (logger.IsErrorEnabled) {
				logger.Error(String.Format(fmt,args));
			}
		}
		
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void ERROR(Object logObject, Exception ex) 
		{
			GetLogger4Caller().Error(logObject,ex);
		}
		
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void FATAL_SDK(string format, params object [] args)
		{
			ILog logger; 
			logger = LogManager.GetLogger("SDK");
			if (logger.IsFatalEnabled) {
				logger.Fatal(String.Format(format,args));
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void FATAL(Object logObject) 
		{
			GetLogger4Caller().Fatal(logObject);
		}
	
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void FATAL_EX(string fmt,params object [] args) 
		{
			ILog logger; 
			logger = GetLogger4Caller();
			if (logger.IsFatalEnabled) {
				logger.Fatal(String.Format(fmt,args));
			}
		}
		
        [MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void FATAL(Object logObject, Exception ex) 
		{
			GetLogger4Caller().Fatal(logObject,ex);
		}

		[Conditional("__CS_LOG_ON")]
		public static void ShutDown() 
		{
			// Compiled in only where __CS_LOG_ON is defined, a symbol separate from those the
			// logging methods use.
			LogManager.ShutdownRepository();
		}
	}


}
