#define CS_LOGGING_FULL
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace Galvoza.Branding
{
	/// <summary>LOG implements logging using log4net.</summary>
    public sealed class LOG 
    {
		#region LOG Constructor

		/// <summary>The constructor throws as LOG is static.</summary>
		private LOG() 
		{
			throw new InvalidOperationException(
				"Cannot instantiate this class");
		}

        /// <summary>
        /// Static constructor to configure things
        /// </summary>
        static LOG()
        {

            /* If the logging has already been configured,
             * for example if the companion app is calling us,
             * then we're set, just return.
             *          
             * */
            if (LogManager.GetLoggerRepository().Configured)
            {               
                return;
            }

            string s;

            // try to get the name of the file from the Assembly's executable
            // path name
            Assembly a = Assembly.GetEntryAssembly();

            if (a == null)
                a = Assembly.GetCallingAssembly();

            if (a == null)
                a = Assembly.GetExecutingAssembly();


            s = a.Location;

            s = Path.GetDirectoryName(s);
            s = Path.Combine(s, "logging.config");

            if (!File.Exists(s))
            {
                string p = a.CodeBase;;

                if (p.StartsWith("file:///"))
                {
                    p = p.Substring(8);
                    s = Path.GetDirectoryName(p);
                    s = Path.Combine(s, "logging.config");
                }
            }

            DOMConfigurator.ConfigureAndWatch(new FileInfo(s));

            INFO("Logging configured from " + s);
            INFO("Logging started");
        }
		#endregion 

		#region LOG Helpers

		#region GetLogger4Caller

		/// <summary>
		/// Gets the log4net logger to use for this log4c.LOG instance.
		/// </summary>
		/// <returns>The log4net.ILog to use.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ILog GetLogger4Caller()
		{
			StackFrame sf = new StackFrame( 2 );
			return(LogManager.GetLogger(sf.GetMethod().DeclaringType));
		}

		#endregion 

		#region PUSH

		/// <summary>
		/// LOG helper to push additional code onto the log4net NDC (Nested
		/// Diagnostics Context).
		/// </summary>
		/// <param name="push">The code to push.</param>
		[Conditional("CS_LOGGING_SDK"),Conditional("CS_LOGGING_FULL")]
		public static void PUSH(string push)
		{
			log4net.NDC.Push(push);
		}

		#endregion 

		#region POP

		/// <summary>
		/// LOG helper to pop off the top block of code in the log4net NDC 
		/// (Nested Diagnostics Context).
		/// </summary>
		public static string POP()
		{
			return log4net.NDC.Pop();
		}

		#endregion

		#region SET

		/// <summary>
		/// LOG helper to set a key in the log4net MDC (Mapped Diagnostics 
		/// Context).
		/// </summary>
		/// <param name="key">The key to set.</param>
		/// <param name="value">The value to set.</param>
		[Conditional("CS_LOGGING_SDK"),Conditional("CS_LOGGING_FULL")]
		public static void SET(string key, string value)
		{
			log4net.MDC.Set(key, value);
		}

		#endregion

		#region GET

		/// <summary>
		/// LOG helper to get a key in the log4net MDC (Mapped Diagnostics 
		/// Context).
		/// </summary>
		/// <param name="key">The key to get.</param>
		/// <returns>The log4net.MDC.Get(key).</returns>
		public static string GET(string key)
		{
			return log4net.MDC.Get(key);
		}

		#endregion 

		#region DEL
		/// <summary>
		/// LOG helper to delete a key in the log4net MDC (Mapped Diagnostics 
		/// Context).
		/// </summary>
		/// <param name="key">The key to del.</param>

        [Conditional("CS_LOGGING_SDK"), Conditional("CS_LOGGING_FULL")]
		public static void DEL(string key)
		{
            // MDC seems to have a bug where if you unps something that has not been 
            // pushed, it causes an array exception. So we just perform a remove here
            // instead.

            log4net.MDC.Remove(key);
		}
		#endregion

		#region DEBUG_SDK
		/// <summary>LOG a formated string to ILog.Debug.</summary>
		/// <param name="fmt">The format string.</param>
		/// <param name="args">The arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void DEBUG_SDK(string format, params object[] args)
		{
		}
		#endregion 

		#region DEBUG

		/// <summary>LOG to ILog.Debug.</summary>
		/// <param name="logObject">The object to log.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void DEBUG(object logObject)
		{
			ILog log = GetLogger4Caller();
			log.Debug(logObject);
		}
		#endregion

		#region DEBUG_EX

		/// <summary>LOG a formated string to ILog.Debug.</summary>
		/// <param name="fmt">The format string.</param>
		/// <param name="args">The arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void DEBUG_EX(string fmt, params object[] args)
		{
			ILog log = GetLogger4Caller();

			if (log.IsDebugEnabled)
				log.Debug(string.Format(fmt, args));
		}
		#endregion 

		#region DEBUG

		/// <summary>LOG to ILog.Debug.</summary>
		/// <param name="logObject">The object to log.</param>
		/// <param name="ex">The exception to log.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void DEBUG(object logObject, Exception ex)
		{
			ILog log = GetLogger4Caller();
			log.Debug(logObject, ex);
		}
		#endregion 

		#region OTHER METHODS

		#region INFO
		/// <summary>LOG a formated string to ILog.Info.</summary>
		/// <param name="fmt">The format string.</param>
		/// <param name="args">The arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void INFO_SDK(string format, params object[] args)
		{
		}
		#endregion 

		#region INFO

		/// <summary>LOG to ILog.Info.</summary>
		/// <param name="logObject">The object to log.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void INFO(object logObject)
		{
			ILog log = GetLogger4Caller();
			log.Info(logObject);
		}
		#endregion

		#region INFO_EX

		/// <summary>LOG a formated string to ILog.Info.</summary>
		/// <param name="fmt">The format string.</param>
		/// <param name="args">The arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void INFO_EX(string fmt, params object[] args)
		{
			ILog log = GetLogger4Caller();

			if (log.IsInfoEnabled)
				log.Info(string.Format(fmt, args));
		}
		#endregion 

		#region INFO

		/// <summary>LOG to ILog.Info.</summary>
		/// <param name="logObject">The object to log.</param>
		/// <param name="ex">The exception to log.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_FULL")]
		public static void INFO(object logObject, Exception ex)
		{
			ILog log = GetLogger4Caller();
			log.Info(logObject, ex);
		}
		#endregion 

		#region WARN
		/// <summary>LOG a formated string to ILog.Warn.</summary>
		/// <param name="fmt">The format string.</param>
		/// <param name="args">The arguments.</param>

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN_SDK(string format, params object[] args)
		{
		}
		#endregion 

		#region WARN

		/// <summary>LOG to ILog.Warn.</summary>
		/// <param name="logObject">The object to log.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN(object logObject)
		{
		}
		#endregion

		#region WARN_EX

		/// <summary>LOG a formated string to ILog.Warn.</summary>
		/// <param name="fmt">The format string.</param>
		/// <param name="args">The arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN_EX(string fmt, params object[] args)
		{
		}
		#endregion 

		#region WARN

		/// <summary>LOG to ILog.Warn.</summary>
		/// <param name="logObject">The object to log.</param>
		/// <param name="ex">The exception to log.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void WARN(object logObject, Exception ex)
		{
		}

		#endregion
		
		#region ERROR

		/// <summary>LOG a formated string to ILog.Error.</summary>
		/// <param name="fmt">The format string.</param>
		/// <param name="args">The arguments.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("CS_LOGGING_SDK")]
		public static void ERROR_SDK(string format, params object[] args)
		{
		}
		#endregion

        #region ERROR

        /// <summary>LOG to ILog.Error.</summary>
        /// <param name="logObject">The object to log.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("CS_LOGGING_SDK")]
        public static void ERROR(object logObject)
        {
        }
        #endregion

        #region ERROR

        /// <summary>LOG a formated string to ILog.Error.</summary>
        /// <param name="fmt">The format string.</param>
        /// <param name="args">The arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("CS_LOGGING_SDK")]
        public static void ERROR_EX(string fmt, params object[] args)
        {
        }
        #endregion

        #region ERROR

        /// <summary>LOG to ILog.Error.</summary>
        /// <param name="logObject">The object to log.</param>
        /// <param name="ex">The exception to log.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("CS_LOGGING_SDK")]
        public static void ERROR(object logObject, Exception ex)
        {
        }
        #endregion

        #region FATAL
        /// <summary>LOG a formated string to ILog.Fatal.</summary>
        /// <param name="fmt">The format string.</param>
        /// <param name="args">The arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("CS_LOGGING_SDK")]
        public static void FATAL_SDK(string format, params object[] args)
        {
        }
        #endregion
        #region FATAL
        /// <summary>LOG to ILog.Fatal.</summary>
        /// <param name="logObject">The object to log.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("CS_LOGGING_SDK")]
        public static void FATAL(object logObject)
        {
        }
        #endregion

        #region FATAL_EX
        /// <summary>LOG a formated string to ILog.Fatal.</summary>
        /// <param name="fmt">The format string.</param>
        /// <param name="args">The arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("CS_LOGGING_SDK")]
        public static void FATAL_EX(string fmt, params object[] args)
        {
        }
        #endregion
        #region FATAL
        /// <summary>LOG to ILog.Fatal.</summary>
        /// <param name="logObject">The object to log.</param>
        /// <param name="ex">The exception to log.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("CS_LOGGING_SDK")]
        public static void FATAL(object logObject, Exception ex)
        {
        }
        #endregion
        #endregion

        #endregion

        #region Static Methods

        /// <summary>
        /// Tlis method will shutdown the logging engine which causes the buffers
        /// to be flushed etc.. So backup files are properly closed.
        /// </summary>
        [Conditional("__CS_LOG_ON")]
        public static void ShutDown()
        {
            LogManager.ShutdownRepository();
        }

        #endregion
	}
}
