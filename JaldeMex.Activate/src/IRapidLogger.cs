namespace JaldeMex.Activate
{
	/// <summary>
	/// Provides a interface for external logging implementations
	/// for AppLib use at runtime, and for design time, to
	/// aid in troubleshooting licensing problems.
	/// 
	/// Copy this into your consumer application and call
	/// AppLib.SetLogger() to wire up the bridge to AppLib.
	/// </summary>
	public interface IRapidLogger
	{
		/// <summary>Log at the Debug level</summary>
		void Debug(string fmt, params object[] args);

		/// <summary>Log at the Info level</summary>
		void Info(string fmt, params object[] args);

		/// <summary>Log at the Warn level</summary>
		void Warn(string fmt, params object[] args);

		/// <summary>Log at the Error level</summary>
		void Error(string fmt, params object[] args);

		/// <summary>Log at the Fatal level</summary>
		void Fatal(string fmt, params object[] args);
	}
}
