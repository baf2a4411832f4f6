/*
 * Routes this assembly's logging to one logger named "RapidCCTV". On first use it also installs an
 * InterfaceLogger into RCInterfaceLib, so that library's messages come back through these methods
 * with a fixed prefix. The level methods pass an empty caller name with the format and its
 * arguments. Both branches of the deploy flag make the same call, so the flag does not change what
 * is logged. The exception helpers format a message, log it at error level and then throw, so they
 * never return normally. The context methods pass straight through to LogController.
 */
using System;
using System.IO;
using System.Security;
using System.Runtime.CompilerServices;

using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV
{
    internal static class LOG
    {
        #region Constants 

        private const string  LOG_NAME = "RapidCCTV";

        #endregion

        //==============================================================================================================
        #region Constructors

        static LOG()
        {
            // sm_logger is assigned before SetLogger, so any message coming back through
            // InterfaceLogger already finds a logger.
            sm_logger = LogController.GetLogger(LOG_NAME);
            RCInterfaceLib.SetLogger(new InterfaceLogger());
        }

        #endregion
        //==============================================================================================================
        #region Util

        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetCallerName()
        {
            // Every message therefore carries an empty caller name.
            return "";
        }

        #endregion

        //==============================================================================================================
        #region Standard logging methods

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

        #endregion
        //==============================================================================================================
        #region MDC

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

        #endregion
        //==============================================================================================================
        #region Exception helpers

        public static void SecurityException(string fmt, params object[] args)
        {
            string msg = String.Format(fmt, args);
            ERROR(true, msg);
            throw new SecurityException(msg);
        }

        public static void FileNotFound(string filename)
        {
            string msg = String.Format("File '{0}' was not found", filename);
            ERROR(true, msg);
            throw new FileNotFoundException(msg);
        }

        public static void AssertException(string fmt, params object[] args)
        {
            string msg = String.Format(fmt, args);
            ERROR(true, msg);
            throw new AssertException(msg);
        }

        public static void ArgumentException(string fmt, params object[] args)
        {
            string msg = String.Format(fmt, args);
            ERROR(true, msg);
            throw new ArgumentException(msg);
        }

        /// <summary>
        /// Takes only the argument name, which goes into both the logged text and the thrown
        /// exception.
        /// </summary>
        public static void ArgumentNullException(string arg)
        {
            ERROR(true, "Argument '{0}' was null or zero", arg);
            throw new ArgumentNullException(arg);
        }

        public static void ArgumentOutOfRangeException(string arg)
        {
            ERROR(true, "Argument '{0}' was out of range", arg);
            throw new ArgumentOutOfRangeException(arg);
        }

        public static void InvalidOperationException(string fmt, params object[] args)
        {
            string msg = String.Format(fmt, args);
            ERROR(true, msg);
            throw new InvalidOperationException(msg);
        }

        /// <summary>
        /// Logs before throwing, so the message is recorded whatever a caller then does with the
        /// exception.
        /// </summary>
        public static void ObjectDisposed(string instance)
        {
            ERROR(true, "Object '{0}' has been disposed", instance);
            throw new ObjectDisposedException(instance);
        }

        #endregion

        //==============================================================================================================
        #region Data
        private static ILogger sm_logger;
        #endregion
    }

    //******************************************************************************************************************
    internal sealed class InterfaceLogger : IRCLogger
    {
        /// <summary>
        /// The prefix is joined to the format string itself, so the placeholders in fmt still line
        /// up with args.
        /// </summary>
        public const string LOG_CAT = "RapidCCTV: ";

        public void Info(string fmt, params object[] args)
        {
            // Every level is forwarded with deploy set to true, each to the matching LOG method.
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
