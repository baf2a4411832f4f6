using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.IO;

using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A shim class to interface delegating logs from the application.
    /// This keeps output independent from the actual logger, and allows us to
    /// standardize the destinations and formats of the logs.
    /// Wherever possible, the using block should be in a try / catch,
    /// as log exceptions generally mean something is wrong, and we prefer
    /// program continuance as opposed to crashing.
    /// </summary>
    internal static class LOG
    {
        /// <summary>
        /// The constant name of the logger.
        /// </summary>
        private const string LOG_NAME = "PelviVel";

        /// <summary>
        /// The logger object.
        /// </summary>
        static ILogger sm_logger;
        /// <summary>
        /// Initializes static objects for the class. This will automatically be
        /// run once while the program is running.
        /// </summary>
        static LOG()
        {
            // The static constructor runs once, before the first use of any LOG member. It also
            // hands an InterfaceLogger to RCInterfaceLib, so that registration only happens once
            // something touches LOG.
            sm_logger = LogController.GetLogger(LOG_NAME);
            RCInterfaceLib.SetLogger(new InterfaceLogger());
        }

        #region Logging usings
        /// <summary>
        /// Gets the caller name passed to the logger. Always empty.
        /// </summary>
        /// <returns>An empty string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCallerName()
        {
            // The caller name passed to every logger call is always the empty string.
            return "";
        }

        /// <summary>
        /// Declares a DEBUG statement.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DEBUG(bool deploy, string fmt, params object[] args)
        {
            // When deploy is false, the message is dropped and the arguments are never formatted.
            if (deploy)
            {
                sm_logger.DEBUG(GetCallerName(), fmt, args);
            }
        }
        /// <summary>
        /// Declares an INFO statement.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void INFO(bool deploy, string fmt, params object[] args)
        {
            if (deploy)
            {
                sm_logger.INFO(GetCallerName(), fmt, args);
            }
        }
        /// <summary>
        /// Declares a WARN statement.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WARN(bool deploy, string fmt, params object[] args)
        {
            if (deploy)
            {
                sm_logger.WARN(GetCallerName(), fmt, args);
            }
        }
        /// <summary>
        /// Declares an ERROR statement.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ERROR(bool deploy, string fmt, params object[] args)
        {
            if (deploy)
            {
                sm_logger.ERROR(GetCallerName(), fmt, args);
            }
        }

        /// <summary>
        /// Declares a FATAL statement. Fatal statements should only be used in cases where
        /// processing should not proceed any further (like before an exception).
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FATAL(bool deploy, string fmt, params object[] args)
        {
            if (deploy)
            {
                sm_logger.FATAL(GetCallerName(), fmt, args);
            }
        }

        /// <summary>
        /// Sets an MDC property to the designated value for log messages to show.
        /// </summary>
        /// <param name="name">The name of the property to set.</param>
        /// <param name="value">The value to set the property.</param>
        public static void SetMDC(string name, string value)
        {
            // MDC values are kept by LogController, not by this class. This class only forwards
            // them.
            LogController.SetMDC(name, value);
        }

        /// <summary>
        /// Removes an MDC property from the list of displayable properties.
        /// </summary>
        /// <param name="name">The name of the property to remove.</param>
        public static void RemoveMDC(string name)
        {
            LogController.RemoveMDC(name);
        }

        /// <summary>
        /// Clears all information that can be viewed in a log message.
        /// </summary>
        public static void ClearMDC()
        {
            LogController.ClearMDC();
        }

        /// <summary>
        /// Gets the value of the specified property in the MDC.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <returns>The value of the specified property.</returns>
        public static string GetMDC(string name)
        {
            return LogController.GetMDC(name);
        }

        /// <summary>
        /// Prints an ERROR statement and throws the designated exception.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        public static void SecurityException(string fmt, params object[] args)
        {
            // The message is formatted once here. It is then logged and used as the exception
            // text, so the log entry and the exception say the same thing.
            string msg = string.Format(fmt, args);
            // The message is logged with deploy forced to true, so these errors are never filtered
            // out by the caller.
            ERROR(true, msg);
            // These helpers never return normally. Code after a call to one of them runs only if
            // the throw is caught.
            throw new SecurityException(msg);
        }
        /// <summary>
        /// Prints an ERROR statement and throws the designated exception.
        /// </summary>
        /// <param name="filename">The file that can't be found.</param>
        public static void FileNotFound(string filename)
        {
            // The exception carries only the message text. The file name is not set as a separate
            // property.
            string msg = string.Format("File '{0}' was not found", filename);
            ERROR(true, msg);
            throw new FileNotFoundException(msg);
        }
        /// <summary>
        /// Prints an ERROR statement and throws the designated exception.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        public static void AssertException(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            ERROR(true, msg);
            throw new AssertException(msg);
        }
        /// <summary>
        /// Prints an ERROR statement and throws the designated exception.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        public static void ArgumentException(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            ERROR(true, msg);
            throw new ArgumentException(msg);
        }
        /// <summary>
        /// Prints an ERROR statement and throws an ArgumentNullException.
        /// </summary>
        /// <param name="arg">The name of the null argument.</param>
        public static void ArgumentNullException(string arg)
        {
            // The exception is built from the argument name alone. The logged text says "null or
            // zero" even though the thrown type is ArgumentNullException.
            ERROR(true, "Argument '{0}' was null or zero", arg);
            throw new ArgumentNullException(arg);
        }
        /// <summary>
        /// Prints an ERROR statement and throws an ArgumentOutOfRangeException.
        /// </summary>
        /// <param name="arg">The name of the argument.</param>
        public static void ArgumentOutOfRangeException(string arg)
        {
            // Only the argument name is passed to the exception. The actual value is not logged or
            // thrown.
            ERROR(true, "Argument '{0}' was out of range", arg);
            throw new ArgumentOutOfRangeException(arg);
        }
        /// <summary>
        /// Prints an ERROR statement and throws the designated exception.
        /// </summary>
        /// <param name="fmt">The format of the print out.</param>
        /// <param name="args">The arguments to use in the format.</param>
        public static void InvalidOperationException(string fmt, params object[] args)
        {
            string msg = string.Format(fmt, args);
            ERROR(true, msg);
            throw new InvalidOperationException(msg);
        }
        /// <summary>
        /// Prints an ERROR statement and throws an ObjectDisposedException.
        /// </summary>
        /// <param name="instance">The name of the instance being used.</param>
        public static void ObjectDisposed(string instance)
        {
            // The instance name becomes the ObjectDisposedException object name, and the log line
            // repeats it.
            ERROR(true, "Object '{0}' has been disposed", instance);
            throw new ObjectDisposedException(instance);
        }
        #endregion
    }
}
