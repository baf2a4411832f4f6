using System;
using Galvoza.NetMedEx.Utility.Logging;

namespace Galvoza.NetMedEx.Utility
{
	#region LOG class
	/// <summary>
	/// Logging for this library. Every message goes to the log4net logger named by LOG_NAME through
	/// LogController; the exception helpers log the message first and then throw.
	/// </summary>
	internal sealed class LOG
	{
		/// <summary>
		/// Every message from this class goes to the logger of this name.
		/// </summary>
		private const string LOG_NAME = "NetMedEx";

		#region class interface
		/// <summary>
		/// Logs an event at the <i>WARN</i> level.
		/// </summary>
		public static void WARN_PUB(string fmt, params object[] args)
		{
			LogController.WARN(LOG_NAME, fmt, args);
		}

		/// <summary>
		/// Logs an event at the <i>ERROR</i> level.
		/// </summary>
		public static void ERROR_PUB(string fmt, params object[] args)
		{
			LogController.ERROR(LOG_NAME, fmt, args);
		}

		/// <summary>
		/// Logs a message at the <i>ERROR</i> level and throws an ArgumentException carrying it.
		/// </summary>
		public static void ArgumentException(string fmt, params object[] args)
		{
			string msg = string.Format(fmt, args);
			LogController.ERROR(LOG_NAME, "{0}", msg);
			throw new System.ArgumentException(msg);
		}

		/// <summary>
		/// Logs a message at the <i>ERROR</i> level and throws an AssertException carrying it.
		/// </summary>
		public static void AssertException(string fmt, params object[] args)
		{
			string msg = string.Format(fmt, args);
			LogController.ERROR(LOG_NAME, "{0}", msg);
			throw new Galvoza.NetMedEx.Utility.AssertException(msg);
		}

		/// <summary>
		/// Logs the use of a disposed object at the <i>WARN</i> level. Nothing is thrown; see
		/// BaseDisposable.CheckDisposed.
		/// </summary>
		public static void ObjectDisposed(string objectName)
		{
			LogController.WARN(LOG_NAME, "Object '{0}' used after it was disposed", objectName);
		}
		#endregion

		#region c'tor
		/// <summary>
		/// constructor; private to inhibit instantiation
		/// </summary>
		private LOG()
		{
			throw new InvalidOperationException("Cannot instantiate this class");
		}
		#endregion
	}
	#endregion
}
