using Galvoza.NetMedEx.Utility.Logging;

namespace VideoWall.Server
{
	/// <summary>
	/// A small wrapper around the logging system.
	/// </summary>
	public static class MPDLog
	{
		public const string CATEGORY = "MPDLog";
        private static ILogger sm_log = LogController.GetLogger(CATEGORY);

		public static void DEBUG( string subCategory, string fmt, params object[] args) { sm_log.DEBUG(subCategory, fmt, args ); }	// used for messages that would be useful for determining activity when developing
		public static void INFO( string subCategory, string fmt, params object[] args ) { sm_log.INFO(subCategory, fmt, args ); }	// used for messages related to a normal operation of the system
		public static void WARN( string subCategory, string fmt, params object[] args ) { sm_log.WARN(subCategory, fmt, args ); }	// used for messages related to unexpected behavior of the system
		public static void ERROR( string subCategory, string fmt, params object[] args ){ sm_log.ERROR(subCategory, fmt, args); }	// used for messages related to some error detection or state
		public static void FATAL( string subCategory, string fmt, params object[] args ){ sm_log.FATAL(subCategory, fmt, args); }	// used for messages related to a fatal failure, shutdown, etc
	}
}
