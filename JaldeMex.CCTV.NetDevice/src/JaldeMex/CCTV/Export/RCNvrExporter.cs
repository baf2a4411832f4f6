using System;
using System.IO;
using System.Net;
using System.Threading;
using Galvoza.Shared;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Export
{
	/// <summary>
	/// Client side of an export from a ZenviTix recorder. The server runs the export on the
	/// recorder (ZenviTixLibrary) under a progress ID this class polls; the finished file is then
	/// fetched from the recorder's export URL into the export folder and removed from the recorder.
	/// </summary>
	public class RCNvrExporter : RCBaseRecExporter
	{
		/// <summary>Milliseconds between progress polls.</summary>
		private const int ProgressPollTime = 1000;

		/// <summary>User information to be supplied on progress update.</summary>
		private object m_userParam;
		/// <summary>Handler the polled progress goes to.</summary>
		private RCProgressHandler m_progHandler;
		/// <summary>ID the server reports the export's progress under.</summary>
		private string m_progressID;
		/// <summary>Set once the export has been cancelled.</summary>
		private bool m_cancelled;

		/// <summary>
		/// Default class constructor.
		/// </summary>
		public RCNvrExporter() : base()
		{}

		/// <summary>
		/// Parameterized class constructor.
		/// </summary>
		/// <param name="strToken">The token being used.</param>
		/// <param name="devMngr">The server's device manager.</param>
		public RCNvrExporter(string strToken, object devMngr) : base(strToken,
				devMngr)
		{}

		private void OnProgressPoll(object state)
		{
			try
			{
				RCProgress progress = m_devMngr.GetProgress(m_progressID);
				if (progress != null)
				{
					double value = progress.Value;
					UpdateProgress(m_progHandler, m_userParam, ref value);
				}
			}
			catch (Exception e)
			{
				LOG.DEBUG(false, "Failed to get export progress {0}: {1}", m_progressID, e.Message);
			}
		}

		#region Implementation of IRCRecordingExport members

		/// <summary>
		/// Performs export of a single recording clip.
		/// </summary>
		public override ExportStatus ExportRecordingClip(
				RCDevRecExportRequest requestInfo, RCDevRecExportInfo recInfo,
				RCProgressHandler progHandler, object progUserParam,
				RCParam[] exportParams)
		{
			string exportPath = null;
			string exportRecName = null;

			if (exportParams == null)
				throw new ArgumentException("No filepath information provided!");

			for (int i = 0; i < exportParams.Length; i++)
			{
				switch (exportParams[i].FullName)
				{
					case "PelviVel.Export.Param.ExportPath.String":
						exportPath = exportParams[i].AsString;
						break;
					case "PelviVel.Export.Param.ExportName.String":
						exportRecName = exportParams[i].AsString;
						break;
				}
			}

			if (exportPath == null)
				throw new ArgumentException("No filepath information provided!");

			m_userParam = progUserParam;
			m_progHandler = progHandler;
			m_progressID = RCObject.GetNewID();

			RCDevRecExport export;
			try
			{
				// The call returns when the recorder has finished the export.
				using (new Timer(OnProgressPoll, null, ProgressPollTime, ProgressPollTime))
				{
					export = m_devMngr.ExportRecording(m_strToken, requestInfo, m_progressID);
				}
			}
			catch (Exception exp)
			{
				if (m_cancelled)
					return ExportStatus.ExportCancelled;
				throw new RCExportException("Failed to export from the recorder", exp, ExportStatus.ExportError);
			}
			if (m_cancelled)
				return ExportStatus.ExportCancelled;

			// The recorder names the file; a requested name keeps the recorder's extension.
			string fileName = string.IsNullOrEmpty(exportRecName)
				? Path.GetFileName(export.ExportID)
				: exportRecName + Path.GetExtension(export.ExportID);

			try
			{
				using (WebClient client = new WebClient())
				{
					client.DownloadFile(export.ExportUrl, Path.Combine(exportPath, fileName));
				}
			}
			catch (Exception exp)
			{
				throw new RCExportException("Failed to fetch the export from the recorder", exp, ExportStatus.ExportError);
			}

			try
			{
				m_devMngr.DeleteExport(m_strToken, export);
			}
			catch (Exception exp)
			{
				LOG.WARN(true, "Failed to delete export {0} on the recorder: {1}", export.ExportID, exp.Message);
			}

			double done = 1;
			UpdateProgress(m_progHandler, m_userParam, ref done);
			return ExportStatus.Success;
		}

		/// <summary>
		/// Cancels the export on the recorder; the waiting export call then returns Cancelled.
		/// </summary>
		public override ExportStatus CancelExportRecordingClip(
				RCDevRecExportRequest requestInfo)
		{
			m_cancelled = true;
			m_devMngr.CancelExportRecording(m_strToken, requestInfo, m_progressID);
			return ExportStatus.ExportCancelled;
		}
		#endregion
	}
}
