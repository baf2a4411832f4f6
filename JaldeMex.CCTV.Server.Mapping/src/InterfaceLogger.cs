/*
 * Adapts the IRCLogger interface to the static LOG helper, so messages logged through that
 * interface reach the same named logger with LOG_CAT put in front of the format string; LOG
 * registers an instance with RCInterfaceLib.
 */
namespace JaldeMex.CCTV
{
    internal sealed class InterfaceLogger : IRCLogger
    {
    	#region Constants
    	public const string LOG_CAT = "PelviVel: ";    	
    	#endregion

    	#region Method Declarations
        public void Info (string fmt, params object[] args)
        {
            LOG.INFO(true, LOG_CAT + fmt, args);
        }

        public void Debug (string fmt, params object[] args)
        {
            LOG.DEBUG(true, LOG_CAT + fmt, args);
        }

        public void Warn (string fmt, params object[] args)
        {
            LOG.WARN(true, LOG_CAT + fmt, args);
        }

        public void Fatal (string fmt, params object[] args)
        {
            LOG.FATAL(true, LOG_CAT + fmt, args);
        }

        public void Error (string fmt, params object[] args)
        {
            LOG.ERROR(true, LOG_CAT + fmt, args);
        }
        #endregion
    }
}
