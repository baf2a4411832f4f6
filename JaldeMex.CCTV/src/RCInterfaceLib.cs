using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Library-wide settings of the interface library: the logger its classes write to and
    /// its version.
    /// </summary>
    public static class RCInterfaceLib
    {
        /// <summary>
        /// Each application's LOG class sets this once; the last one set receives the messages.
        /// </summary>
        static IRCLogger sm_logger;

        /// <summary>
        /// Sets the logger that receives the messages of the interface library.
        /// </summary>
        /// <param name="logger">Logger to use; null drops the messages</param>
        public static void SetLogger(IRCLogger logger)
        {
            sm_logger = logger;
        }

        /// <summary>
        /// Gets the logger set through SetLogger, or null.
        /// </summary>
        internal static IRCLogger Logger
        {
            get { return sm_logger; }
        }

        /// <summary>
        /// Gets the version of the interface library.
        /// </summary>
        public static Version Version
        {
            get { return AssemblyVersion.Version; }
        }
    }
}
