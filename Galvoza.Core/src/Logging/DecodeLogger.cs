
/*
 * Adapts IDecodersLog onto LOG: Info and Debug discard their messages, while Warn, Fatal and Error
 * pass format and arguments to the matching LOG call.
 */
using log4net;

namespace Galvoza.Core.Logging
{
	public sealed class DecodeLogger : IDecodersLog
	{
		#region IDecodersLog Members

		public void Info(string fmt, params object[] args)
		{
		}

		public void Debug(string fmt, params object[] args)
		{
		}

		public void Warn(string fmt, params object[] args)
		{
			LOG.WARN_EX(fmt, args);
		}

		public void Fatal(string fmt, params object[] args)
		{
			LOG.FATAL_EX(fmt, args);
		}

		public void Error(string fmt, params object[] args)
		{
			LOG.ERROR_EX(fmt, args);
		}

		#endregion
	}
}
