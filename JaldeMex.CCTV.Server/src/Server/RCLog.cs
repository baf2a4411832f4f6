/*
 * Static logging front that passes each severity level, with a subcategory, format string and
 * arguments, to one logger obtained for the "RCLog" category.
 */
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV.Server
{
	public static class RCLog
	{
		public const string CATEGORY = "RCLog";

		public static void DEBUG(string subCategory, string fmt, params object[] args)
		{
			sm_log.DEBUG(subCategory, fmt, args);
		}

		public static void INFO(string subCategory, string fmt, params object[] args)
		{
			sm_log.INFO(subCategory, fmt, args);
		}

		public static void WARN(string subCategory, string fmt, params object[] args)
		{
			sm_log.WARN(subCategory, fmt, args);
		}

		public static void ERROR(string subCategory, string fmt, params object[] args)
		{
			sm_log.ERROR(subCategory, fmt, args);
		}

		public static void FATAL(string subCategory, string fmt, params object[] args)
		{
			sm_log.FATAL(subCategory, fmt, args);
		}

		/// <summary>
		/// Created during type initialisation, before the first call, so every call shares this one
		/// logger.
		/// </summary>
		private static ILogger sm_log = LogController.GetLogger(CATEGORY);
	}
}
