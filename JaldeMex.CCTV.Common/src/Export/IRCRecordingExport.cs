using Galvoza.Shared;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Export
{
	/// <summary>
	/// Exports a recording clip from a recording device.
	/// </summary>
	public interface IRCRecordingExport
	{
		/// <summary>
		/// Exports a single recording clip, reporting progress to the handler.
		/// </summary>
		ExportStatus ExportRecordingClip(
				RCDevRecExportRequest requestInfo, RCDevRecExportInfo recInfo,
				RCProgressHandler progHandler, object progUserParam,
				RCParam[] exportParams);

		/// <summary>
		/// Cancels the export of a recording clip.
		/// </summary>
		ExportStatus CancelExportRecordingClip(RCDevRecExportRequest requestInfo);
	}
}
