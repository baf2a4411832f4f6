namespace JaldeMex.CCTV
{
    /// <summary>
    /// Logging for the interface library. Every message goes to the IRCLogger that the
    /// application hands to RCInterfaceLib.SetLogger; until one is set, messages are dropped.
    /// </summary>
    internal static class LOG
    {
        /// <summary>
        /// Logs an event at the <i>ERROR</i> level.
        /// </summary>
        /// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
        /// <param name="fmt">A format parameter that uses the .NET syntax.</param>
        /// <param name="args">The format arguments.</param>
        public static void ERROR(bool deploy, string fmt, params object[] args)
        {
            IRCLogger logger = RCInterfaceLib.Logger;
            if (logger != null)
            {
                logger.Error(fmt, args);
            }
        }

        /// <summary>
        /// Logs an event at the <i>WARN</i> level.
        /// </summary>
        /// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
        /// <param name="fmt">A format parameter that uses the .NET syntax.</param>
        /// <param name="args">The format arguments.</param>
        public static void WARN(bool deploy, string fmt, params object[] args)
        {
            IRCLogger logger = RCInterfaceLib.Logger;
            if (logger != null)
            {
                logger.Warn(fmt, args);
            }
        }

        /// <summary>
        /// Logs an event at the <i>INFO</i> level.
        /// </summary>
        /// <param name="deploy"><c>true</c> if this function should exist in deployed code</param>
        /// <param name="fmt">A format parameter that uses the .NET syntax.</param>
        /// <param name="args">The format arguments.</param>
        public static void INFO(bool deploy, string fmt, params object[] args)
        {
            IRCLogger logger = RCInterfaceLib.Logger;
            if (logger != null)
            {
                logger.Info(fmt, args);
            }
        }
    }
}
