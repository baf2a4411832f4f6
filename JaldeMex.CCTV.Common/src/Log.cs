/*
 * Wraps one named logger with level methods and thin pass-throughs for the logger's mapped
 * diagnostic context. It also provides helpers that log a message at error level and then throw a
 * matching exception. Every level method forwards the format string and arguments together with
 * the result of GetCallerName.
 */
using System;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;
using System.Runtime.CompilerServices;

namespace JaldeMex.CCTV {
    internal static class LOG {

        private const string LOG_NAME = "RapidCCTV";
        private static ILogger sm_logger;

        static LOG() {
            // The static constructor fetches the logger once, before any member of LOG is first
            // used, and all calls share it.
            sm_logger = LogController.GetLogger(LOG_NAME);
        }

        /// <summary>
        /// NoInlining keeps this and each level method as a separate frame on the call stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCallerName() {
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DEBUG(bool deploy, string fmt, params object[] args) {
            if (deploy)
                sm_logger.DEBUG(GetCallerName(), fmt, args);
            else
                sm_logger.DEBUG(GetCallerName(), fmt, args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void INFO(bool deploy, string fmt, params object[] args) {

            if (deploy)
                sm_logger.INFO(GetCallerName(), fmt, args);
            else
                sm_logger.INFO(GetCallerName(), fmt, args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WARN(bool deploy, string fmt, params object[] args) {

            if (deploy)
                sm_logger.WARN(GetCallerName(), fmt, args);
            else
                sm_logger.WARN(GetCallerName(), fmt, args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ERROR(bool deploy, string fmt, params object[] args) {

            if (deploy)
                sm_logger.ERROR(GetCallerName(), fmt, args);
            else
                sm_logger.ERROR(GetCallerName(), fmt, args);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FATAL(bool deploy, string fmt, params object[] args) {

            if (deploy)
                sm_logger.FATAL(GetCallerName(), fmt, args);
            else
                sm_logger.FATAL(GetCallerName(), fmt, args);
        }
        /// <summary>
        /// These four methods pass straight through to LogController, so the values are handled
        /// there, not in this class.
        /// </summary>
        public static void SetMDC(string name, string value) {
            LogController.SetMDC(name, value);
        }
        public static void RemoveMDC(string name) {
            LogController.RemoveMDC(name);
        }
        public static void ClearMDC() {
            LogController.ClearMDC();
        }
        public static string GetMDC(string name) {
            return LogController.GetMDC(name);
        }
        /// <summary>
        /// Each helper below always throws after logging, but the compiler treats it as a normal
        /// void call. Callers that must return a value still need a return or throw after calling
        /// it.
        /// </summary>
        public static void SecurityException(string fmt, params object[] args) {

            string msg = String.Format(fmt, args);

            // The message is logged before the throw, so it is recorded even when a caller catches
            // the exception.
            LOG.ERROR(true, msg);
            throw new System.Security.SecurityException(msg);
        }
        public static void FileNotFound(string filename) {

            string msg = String.Format("File '{0}' was not found", filename);

            LOG.ERROR(true, msg);
            throw new System.IO.FileNotFoundException(msg);
        }
        public static void AssertException(string fmt, params object[] args) {

            string msg = String.Format(fmt, args);

            LOG.ERROR(true, msg);
            throw new AssertException(msg);
        }
        public static void ArgumentException(string fmt, params object[] args) {

            string msg = String.Format(fmt, args);

            LOG.ERROR(true, msg);
            throw new ArgumentException(msg);
        }
        public static void ArgumentNullException(string arg) {

            LOG.ERROR(true, "Argument '{0}' was null or zero", arg);
            throw new ArgumentNullException(arg);
        }
        public static void ArgumentOutOfRangeException(string arg) {

            LOG.ERROR(true, "Argument '{0}' was out of range", arg);
            throw new ArgumentOutOfRangeException(arg);
        }
        public static void InvalidOperationException(string fmt, params object[] args) {

            string msg = String.Format(fmt, args);

            LOG.ERROR(true, msg);
            throw new InvalidOperationException(msg);
        }
        public static void ObjectDisposed(string instance) {

            LOG.ERROR(true, "Object '{0}' has been disposed", instance);
            throw new ObjectDisposedException(instance);
        }
    }
}
