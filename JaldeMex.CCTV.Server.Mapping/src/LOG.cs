/*
 * Wraps one named logger from LogController behind static level methods, and adds helpers that log
 * a message at ERROR and then throw a matching exception. The static constructor runs on first use
 * of any member: it fetches the logger and registers an InterfaceLogger with RCInterfaceLib, so
 * that library's logging comes back through these methods. The MDC methods pass straight through
 * to LogController's mapped diagnostic context.
 */
using System;
using System.Runtime.CompilerServices;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Logging helper class.
    /// </summary>
    internal static class LOG
    {
    	#region Constants
        private const string LOG_NAME = "PelviVel";
        #endregion

    	#region Static Declarations
        /// <summary>
        /// Set once by the static constructor and used by every level method.
        /// </summary>
        static ILogger sm_logger;

        static LOG()
        {
            sm_logger = LogController.GetLogger (LOG_NAME);
            // From here on, log calls made by RCInterfaceLib go to InterfaceLogger, which forwards
            // them to the level methods below with its own prefix.
            RCInterfaceLib.SetLogger (new InterfaceLogger ());
        }

        /// <summary>
        /// Supplies the empty name passed as the first argument of every logger call below.
        /// NoInlining keeps it and its callers as separate stack frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCallerName()
        {
             return "";
        }

        /// <summary>
        /// Both branches make the same call, so either value of deploy writes the message at DEBUG
        /// level. INFO, WARN, ERROR and FATAL follow the same pattern.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DEBUG(bool deploy, string fmt, params object[] args)
        {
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

        public static void SetMDC (string name, string value)
        {
            LogController.SetMDC (name, value);
        }

        public static void RemoveMDC(string name)
        {
            LogController.RemoveMDC (name);
        }

        public static void ClearMDC()
        {
            LogController.ClearMDC ();
        }

        public static string GetMDC(string name)
        {
            return LogController.GetMDC (name);
        }

        /// <summary>
        /// Each exception helper formats the message once, logs it at ERROR, then throws. The
        /// helpers are declared void, so the compiler does not know that control never returns, and
        /// callers may need their own return or throw after the call.
        /// </summary>
        public static void SecurityException (string fmt, params object[] args)
        {
            string msg = string.Format (fmt, args);
            ERROR (true, msg);
            throw new System.Security.SecurityException (msg);
        }

        public static void FileNotFound (string filename)
        {
            string msg = string.Format ("File '{0}' was not found", filename);
            ERROR (true, msg);
            throw new System.IO.FileNotFoundException (msg);
        }

        public static void AssertException (string fmt, params object[] args)
        {
            string msg = string.Format (fmt, args);
            ERROR (true, msg);
            throw new Galvoza.NetMedEx.Utility.AssertException (msg);
        }

        public static void ArgumentException(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            ERROR(true, msg);
            throw new System.ArgumentException(msg);
        }

        /// <summary>
        /// arg fills the log message's placeholder and becomes the exception's parameter name.
        /// </summary>
        public static void ArgumentNullException (string arg)
        {
            ERROR(true, "Argument '{0}' was null or zero", arg);
            throw new System.ArgumentNullException (arg);
        }

        public static void ArgumentOutOfRangeException(string arg)
        {
            ERROR(true, "Argument '{0}' was out of range", arg);
            throw new System.ArgumentOutOfRangeException(arg);
        }

        public static void InvalidOperationException ( string fmt, params object[] args)
        {
            string msg = string.Format (fmt, args);
            ERROR (true, msg);
            throw new System.InvalidOperationException (msg);
        }

        /// <summary>
        /// instance becomes the object name of the ObjectDisposedException.
        /// </summary>
        public static void ObjectDisposed(string instance)
        {
            ERROR(true, "Object '{0}' has been disposed", instance);
            throw new ObjectDisposedException(instance);
        }
        #endregion
    }
}
