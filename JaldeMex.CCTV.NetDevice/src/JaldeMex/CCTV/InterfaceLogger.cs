/*
 * Forwards each IRCLogger level to the matching LOG method, always with deploy true.
 */
namespace JaldeMex.CCTV
{
	internal sealed class InterfaceLogger : IRCLogger
	{
		#region Instance variables
		public const string LOG_CAT = "PelviVel: ";
		#endregion

		#region IRCLogger Members

		public void Info(string fmt, params object[] args)
		{
			// The prefix is joined to the format string, not to the arguments, so args still fill
			// the caller's placeholders.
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

		#endregion
	}
}
