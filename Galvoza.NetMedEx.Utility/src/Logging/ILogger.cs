/*
 * Declares a logging contract with five severity levels, each taking a category, a format string
 * and its arguments.
 */
namespace Galvoza.NetMedEx.Utility.Logging
{
	public interface ILogger
	{       
        void DEBUG(string category, string format, params object[] args);
		void INFO(string category, string format, params object[] args);

		void WARN(string category, string format, params object[] args);
		void ERROR(string category, string format, params object[] args);
		void FATAL(string category, string format, params object[] args);
	}
}
