/*
 * Implements IRCLogger by forwarding each level to the matching LOG method, with LOG_CAT in front
 * of every message.
 */
namespace JaldeMex.CCTV
{
    internal sealed class InterfaceLogger : IRCLogger
    {
        /// <summary>
        /// The prefix is joined onto fmt itself rather than passed in args, so it becomes part of
        /// the format string.
        /// </summary>
        public const string LOG_CAT = "PelviVel: ";

        public void Info(string fmt, params object[] args)
        {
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
