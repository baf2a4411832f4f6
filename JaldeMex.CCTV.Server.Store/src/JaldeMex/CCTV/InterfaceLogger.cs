/******************************************************************************
** LOG categories at start of message, just incase we run in another idr.
** Also, conveniently prefixes any message, so easier to disable during testing.
******************************************************************************/

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Forwards each IRCLogger call to LOG with the deploy flag set. LOG's static constructor
    /// registers an instance of this class through RCInterfaceLib.SetLogger.
    /// </summary>
    internal sealed class InterfaceLogger : IRCLogger
    {
        /// <summary>
        /// The prefix becomes part of the format string, so Info("Camera {0}", 3) logs "RapidCCTV:
        /// Camera 3". It must not contain braces.
        /// </summary>
        public const string LOG_CAT = "RapidCCTV: ";

        ///////////////////////////////////////////////////////////////////////
        public void Info(string fmt, params object[] args)
        {
            // LOG records the type name two stack frames above its GetCallerName, which here is
            // this class rather than its caller.
            LOG.INFO(true, LOG_CAT + fmt, args);
        }


        ///////////////////////////////////////////////////////////////////////
        public void Debug(string fmt, params object[] args)
        {
            LOG.DEBUG(true, LOG_CAT + fmt, args);
        }

        ///////////////////////////////////////////////////////////////////////
        public void Warn(string fmt, params object[] args)
        {
            LOG.WARN(true, LOG_CAT + fmt, args);
        }

        ///////////////////////////////////////////////////////////////////////
        public void Fatal(string fmt, params object[] args)
        {
            LOG.FATAL(true, LOG_CAT + fmt, args);
        }

        ///////////////////////////////////////////////////////////////////////
        public void Error(string fmt, params object[] args)
        {
            LOG.ERROR(true, LOG_CAT + fmt, args);
        }
    }
}
