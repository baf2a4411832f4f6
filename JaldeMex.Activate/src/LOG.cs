namespace JaldeMex.Activate
{
	/// <summary>
	/// Logging for the licence library; everything goes to the logger given to
	/// RAValidator.SetLogger, and nowhere while there is none.
	/// </summary>
	internal sealed class LOG
	{
		private static IRapidLogger sm_logger;

		private LOG()
		{
			throw new System.InvalidOperationException("Cannot instantiate this class");
		}

		public static IRapidLogger Logger
		{
			get { return sm_logger; }
			set { sm_logger = value; }
		}

		public static void DEBUG(string fmt, params object[] args)
		{
			IRapidLogger logger = sm_logger;
			if (logger != null) logger.Debug(fmt, args);
		}

		public static void INFO(string fmt, params object[] args)
		{
			IRapidLogger logger = sm_logger;
			if (logger != null) logger.Info(fmt, args);
		}

		public static void WARN(string fmt, params object[] args)
		{
			IRapidLogger logger = sm_logger;
			if (logger != null) logger.Warn(fmt, args);
		}

		public static void ERROR(string fmt, params object[] args)
		{
			IRapidLogger logger = sm_logger;
			if (logger != null) logger.Error(fmt, args);
		}
	}
}
