namespace Galvoza.NetMedEx.Utility.Logging
{
	/// <summary>
	/// The ILogger handed out by LogController.GetLogger. Each category is written to the log4net
	/// logger "name.category", or to "name" itself when the category is empty.
	/// </summary>
	internal sealed class Logger : ILogger
	{
		private readonly string m_name;

		public Logger(string name)
		{
			m_name = name;
		}

		private string GetLoggerName(string category)
		{
			if (category == null || category.Length == 0)
				return m_name;
			return m_name + LogController.CAT_SEP + category;
		}

		public void DEBUG(string category, string format, params object[] args)
		{
			LogController.DEBUG(GetLoggerName(category), format, args);
		}

		public void INFO(string category, string format, params object[] args)
		{
			LogController.INFO(GetLoggerName(category), format, args);
		}

		public void WARN(string category, string format, params object[] args)
		{
			LogController.WARN(GetLoggerName(category), format, args);
		}

		public void ERROR(string category, string format, params object[] args)
		{
			LogController.ERROR(GetLoggerName(category), format, args);
		}

		public void FATAL(string category, string format, params object[] args)
		{
			LogController.FATAL(GetLoggerName(category), format, args);
		}
	}
}
