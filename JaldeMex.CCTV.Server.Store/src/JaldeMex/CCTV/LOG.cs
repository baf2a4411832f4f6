using System;

using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Temporarily disable warning about excessive parameters, this is due to the fact that
    /// this file is compiled once, but then included into multiple projects.
    /// </summary>
    #pragma warning disable 3016
    internal static class LOG
    {
        /// <summary>
        /// Name of the shared logger that every message from this class goes through.
        /// </summary>
        private const string LOG_NAME = "RapidCCTV";

        private static Galvoza.NetMedEx.Utility.Logging.ILogger sm_logger;

        //========================================================================
        /// <summary>Static Constructor.</summary>
        static LOG()
        {
            // Runs on first use of LOG, so the interface library gets its logger as soon as
            // anything in this assembly logs.
            sm_logger = LogController.GetLogger(LOG_NAME);

            // Now set the interface logger also.
            RCInterfaceLib.SetLogger(new InterfaceLogger());
        }


        //========================================================================
        /// <summary>Get the name of the routine that called this. Long method name as we need 
        /// to get the stack frame before us.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetCallerName()
        {
            // Frame 0 is this method and frame 1 is the public LOG method, so frame 2 is the real
            // caller. Both levels are marked NoInlining so this count stays right. When the caller
            // is another LOG method, such as the exception helpers, the name reported is LOG
            // itself.
            return new System.Diagnostics.StackFrame(2).GetMethod().DeclaringType.Name;
        }


        //========================================================================
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DEBUG(bool deploy, string fmt, params object[] args)
        {
            // If the deploy flag is set, then for final release, we could log this to a
            // different log. However, at even a Debug level logging is on, so just call the usual.
            if (deploy)
            {
                // Both branches of the deploy flag do the same thing, so the flag has no effect on
                // where the message goes.
                sm_logger.DEBUG(GetCallerName(), fmt, args);
            }
            else
            {
                sm_logger.DEBUG(GetCallerName(), fmt, args);
            }
        }

        //========================================================================
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void INFO(bool deploy, string fmt, params object[] args)
        {
            // If the deploy flag is set, then for final release, we could log this to a
            // different log. However, at even a Debug level logging is on, so just call the usual.
            if (deploy)
            {
                // Same as DEBUG: the deploy flag does not change the output.
                sm_logger.INFO(GetCallerName(), fmt, args);
            }
            else
            {
                sm_logger.INFO(GetCallerName(), fmt, args);
            }
        }

        //========================================================================
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WARN(bool deploy, string fmt, params object[] args)
        {
            // If the deploy flag is set, then for final release, we could log this to a
            // different log. However, at even a Debug level logging is on, so just call the usual.
            if (deploy)
            {
                // Same as DEBUG: the deploy flag does not change the output.
                sm_logger.WARN(GetCallerName(), fmt, args);
            }
            else
            {
                sm_logger.WARN(GetCallerName(), fmt, args);
            }
        }

        //========================================================================
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ERROR(bool deploy, string fmt, params object[] args)
        {
            // If the deploy flag is set, then for final release, we could log this to a
            // different log. However, at even a Debug level logging is on, so just call the usual.
            if (deploy)
            {
                // Same as DEBUG: the deploy flag does not change the output.
                sm_logger.ERROR(GetCallerName(), fmt, args);
            }
            else
            {
                sm_logger.ERROR(GetCallerName(), fmt, args);
            }
        }


        //========================================================================
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void FATAL(bool deploy, string fmt, params object[] args)
        {
            // If the deploy flag is set, then for final release, we could log this to a
            // different log. However, at even a Debug level logging is on, so just call the usual.
            if (deploy)
            {
                // Same as DEBUG: the deploy flag does not change the output.
                sm_logger.FATAL(GetCallerName(), fmt, args);
            }
            else
            {
                sm_logger.FATAL(GetCallerName(), fmt, args);
            }
        }

        #region Mapped Diagnostic Context

        //========================================================================
        /// <summary>
        /// Sets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetMDC(string name, string value)
        {
            // Passed straight to LogController. The value then goes with messages logged through
            // that controller until it is removed or cleared.
            LogController.SetMDC(name, value);
        }

        //========================================================================
        /// <summary>
        /// Removes the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static void RemoveMDC(string name)
        {
            LogController.RemoveMDC(name);
        }

        //========================================================================
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public static void ClearMDC()
        {
            LogController.ClearMDC();
        }

        //========================================================================
        /// <summary>
        /// Gets the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static string GetMDC(string name)
        {
            return LogController.GetMDC(name);
        }
        #endregion Mapped Diagnostic Context

        #region Exception filtering

        //========================================================================
        /// <summary>
        /// Logs and throws a security exception.
        /// </summary>
        /// <param name="fmt">The FMT.</param>
        /// <param name="args">The args.</param>
        public static void SecurityException(string fmt, params object[] args)
        {
            // The message is formatted once here, so the log entry and the exception text are the
            // same string.
            string msg = string.Format(fmt, args);
            // Logged before the throw, so the entry exists even if a caller catches and hides the
            // exception.
            LOG.ERROR(true, msg);
            // These helpers return void but always throw, so the compiler does not know that code
            // after a call cannot be reached.
            throw new System.Security.SecurityException(msg);
        }

        //========================================================================
        /// <summary>
        /// Logs and throws a file not found exception
        /// </summary>
        public static void FileNotFound(string filename)
        {
            // Quotes are put around the name so an empty or padded filename can be seen in the
            // log.
            string msg = string.Format("File '{0}' was not found", filename);
            LOG.ERROR(true, msg);
            throw new System.IO.FileNotFoundException(msg);
        }

        //========================================================================
        /// <summary>
        /// Logs and throws a assert exception.
        /// </summary>
        /// <param name="fmt">The FMT.</param>
        /// <param name="args">The args.</param>
        public static void AssertException(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            LOG.ERROR(true, msg);
            throw new Galvoza.NetMedEx.Utility.AssertException(msg);
        }

        //========================================================================
        /// <summary>
        /// Logs and throws a argument exception.
        /// </summary>
        /// <param name="fmt">The FMT.</param>
        /// <param name="args">The args.</param>
        public static void ArgumentException(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            LOG.ERROR(true, msg);
            throw new System.ArgumentException(msg);
        }

        //========================================================================
        /// <summary>
        /// Logs and throws a argument null exception.
        /// </summary>
        /// <param name="arg">The arg.</param>
        public static void ArgumentNullException(string arg)
        {
            // Logged with the argument name only. The exception's ParamName is set to the same
            // string.
            LOG.ERROR(true, "Argument '{0}' was null or zero", arg);
            throw new System.ArgumentNullException(arg);
        }

        //========================================================================
        /// <summary>
        /// Logs and throws a argument out of range exception.
        /// </summary>
        /// <param name="arg">The arg.</param>
        public static void ArgumentOutOfRangeException(string arg)
        {
            // The exception gets only the parameter name, with no value and no extra message.
            LOG.ERROR(true, "Argument '{0}' was out of range", arg);
            throw new System.ArgumentOutOfRangeException(arg);
        }

        //========================================================================
        /// <summary>
        /// Logs and throws a invalid operation exception.
        /// </summary>
        /// <param name="fmt">The FMT.</param>
        /// <param name="args">The args.</param>
        public static void InvalidOperationException(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            LOG.ERROR(true, msg);
            throw new System.InvalidOperationException(msg);
        }

        //========================================================================
        /// <summary>
        /// Logs and throws a object was disposed exception.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public static void ObjectDisposed(string instance)
        {
            // The instance string becomes the exception's ObjectName.
            LOG.ERROR(true, "Object '{0}' has been disposed", instance);
            throw new System.ObjectDisposedException(instance);
        }

        #endregion Exception filtering
    }
    #pragma warning restore 3016
}
