using System;
using Galvoza.Shared;

namespace JaldeMex.CCTV.Export
{
	/// <summary>
	/// Thrown when an export fails, carrying the status of the export.
	/// </summary>
	public class RCExportException : Exception
	{
		private ExportStatus m_status;

		public RCExportException(string message, Exception inner, ExportStatus status)
			: base(message, inner)
		{
			m_status = status;
		}

		/// <summary>
		/// The status of the failed export.
		/// </summary>
		public ExportStatus Status { get { return m_status; } }
	}
}
