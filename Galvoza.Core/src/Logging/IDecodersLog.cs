using Galvoza.Core.Logging;

namespace Galvoza.Core.Logging
{
	/// <summary>
	/// Interface to the Galvoza logging system
	/// </summary>
	public interface IDecodersLog
	{
		/// <summary>
		/// Log a debugging message
		/// </summary>
		/// <param name="fmt">Format</param>
		/// <param name="args">Arguments</param>
		void Debug(
			string fmt,
			params object[] args
			);

		/// <summary>
		/// Log an information message
		/// </summary>
		/// <param name="fmt">Format</param>
		/// <param name="args">Arguments</param>
		void Info(
			string fmt,
			params object[] args
			);

		/// <summary>
		/// Log a warning message
		/// </summary>
		/// <param name="fmt">Format</param>
		/// <param name="args">Arguments</param>
		void Warn(
			string fmt,
			params object[] args
			);

		/// <summary>
		/// Log an error
		/// </summary>
		/// <param name="fmt">Format</param>
		/// <param name="args">Arguments</param>
		void Error(
			string fmt,
			params object[] args
			);
		
		/// <summary>
		/// Log a user disabling error
		/// </summary>
		/// <param name="fmt">Format</param>
		/// <param name="args">Arguments</param>
		void Fatal(
			string fmt,
			params object[] args
			);
	}
}
