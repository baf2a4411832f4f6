/*
 * Static logging helpers that pair each severity with an event log entry type and forward the
 * subcategory, format string and arguments to the private _log.
 */
using System.Diagnostics;

namespace VideoWall.Web.Quorum
{
    class Log
    {
        /// <summary>
        /// DEBUG shares the Information type with INFO; only the "_D" suffix tells them apart, so
        /// "BasePage" becomes "BasePage_D".
        /// </summary>
        public static void DEBUG(string subCategory, string fmt, params object[] args)
        {
            _log(EventLogEntryType.Information, subCategory + "_D", fmt, args);
        }

        public static void INFO(string subCategory, string fmt, params object[] args)
        {
            _log(EventLogEntryType.Information, subCategory, fmt, args);
        }

        public static void WARN(string subCategory, string fmt, params object[] args)
        {
            _log(EventLogEntryType.Warning, subCategory, fmt, args);
        }

        public static void ERROR(string subCategory, string fmt, params object[] args)
        {
            _log(EventLogEntryType.Error, subCategory, fmt, args);
        }

        /// <summary>
        /// FATAL likewise shares Error with ERROR and is marked by an "_F" suffix.
        /// </summary>
        public static void FATAL(string subCategory, string fmt, params object[] args)
        {
            _log(EventLogEntryType.Error, subCategory + "_F", fmt, args);
        }


        private static void _log(EventLogEntryType logType, string subCategory, string fmt, params object[] args)
        {
        }

    }
}
