using System;
using System.Collections;
using System.IO;
using System.Text;
using Galvoza.Core.Data;
using Galvoza.NetMedEx.Utility;
using Galvoza.SDKs.NMAccessSDK;
using Galvoza.Shared;
using System.Threading;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Export
{
	/// <summary>
	/// Class for communicating exports to a physical DVR.
	/// </summary>
	public class RCDvrExporter : RCBaseRecExporter
	{
		private const double DVR_EXPORT_SPEED = 3;
		/// <summary>
		/// This is the upper limit for the requested frame rate, and also the rate sent when no
		/// ExportSourceRate parameter is given.
		/// </summary>
		private const double DVR_MAX_FR = 200;

		/// <summary>User information to be supplied on progress update.</summary>
		private object m_userParam;
		/// <summary>Status of the export operation.</summary>
		private ExportStatus m_expStatus;
		/// <summary>Current export client.</summary>
		private ExportClient m_expClient;
		/// <summary>Signals export completion event.</summary>
		private AutoResetEvent m_evComplete = new AutoResetEvent(false);

		/// <summary>
		/// Default class constructor.
		/// </summary>
		public RCDvrExporter() : base()
		{}

		/// <summary>
		/// Parameterized class constructor.
		/// </summary>
		/// <param name="strToken">The token being used.</param>
		/// <param name="devMngr">
		/// An instance of <see cref="dev.DevMngrRemote"/>.
		/// </param>
		public RCDvrExporter(string strToken, object devMngr) : base(strToken,
				devMngr)
		{}

		/// <summary>
		/// Channels a progress from <see cref="ExportClient"/> to
		/// <see cref="BaseAsync"/>.
		/// </summary>
		/// <param name="objSender">
		/// The sender of the progress feedback, in this case an
		/// <see cref="ExportClient"/>.
		/// </param>
		/// <param name="fraction">
		/// The progress fraction.
		/// </param>
		/// <returns></returns>
		private bool HandleProgress(object objSender, double fraction)
		{
			// ExportRecordingClip stores the progress handler in UserState, so the handler is
			// taken from the client that raised the event.
			ExportClient exp = objSender as ExportClient;

			// Sender is in charge of maintaining this object's format!
			RCProgressHandler progressHandler = exp.UserState as RCProgressHandler;
			UpdateProgress(progressHandler, m_userParam, ref fraction);

			return true;
		}

		/// <summary>
		/// Set the export event to completed with the appropriate status.
		/// </summary>
		/// <param name="objSender">The sender of the event.</param>
		/// <param name="status">The status of the export operation.</param>
		private void OnExportFinished(object objSender, ExportStatus status)
		{
			// Dispose closes and nulls m_evComplete. This check keeps a late completion from
			// touching the closed event.
			if (IsDisposed == false)
			{
				m_expStatus = status;
				m_evComplete.Set();
			}
		}

		/// <summary>
		/// Performs the necessary disposal actions.
		/// </summary>
		/// <param name="isDisposing">
		/// True if explicitly disposed, false if triggered through finalizer.
		/// </param>
		protected override void Dispose(bool isDisposing)
		{
			try
			{
				if (isDisposing)
					if (IsDisposed == false)
						if (m_evComplete != null)
						{
							// Setting the event before closing it releases any thread blocked in
							// WaitOne in ExportRecordingClip.
							m_evComplete.Set();
							m_evComplete.Close();
							m_evComplete = null;
						}
			}
			finally
			{
				// Runs in finally so base cleanup still happens if closing the event throws.
				base.Dispose(isDisposing);
			}
		}

		#region Implementation of IRCRecordingExport members

		/// <summary>
		/// Provides for a textual representation of <see cref="RCDevRecExportRequest"/>.
		/// </summary>
		/// <param name="exportReq">Export request to be formatted.</param>
		/// <returns>String representation of the request.</returns>
		private string FormatExportRequest(RCDevRecExportRequest exportReq)
		{
			StringBuilder rv = new StringBuilder();

			rv.AppendLine("Device Name     :" + exportReq.DeviceName);
			rv.AppendLine("Location        :" + exportReq.Location);

			string hadDevice = "NULL";
			if (exportReq.Device != null)
				hadDevice = string.Format("Valid with ID:{0}", exportReq.Device.DeviceID);

			rv.AppendLine("Device Ref      :" + hadDevice);

			rv.AppendLine("Recorder ID     :" + exportReq.RecorderID);
			rv.AppendLine("Recording ID    :" + exportReq.RecID);
			rv.AppendLine("Export Type     :" + exportReq.ExportType);
			rv.AppendLine("Start Time UTC  :" + exportReq.StartUtc.ToString());
			rv.AppendLine("End Time UTC    :" + exportReq.EndUtc.ToString());
			rv.AppendLine("Export Status   :" + exportReq.ExportStatus.ToString());
			rv.AppendLine("Hash Key        : " + exportReq.GetHashKey);
			RCEvent xevent = exportReq.GetEvent;
			string eventID = "0";
			if (xevent != null)
				eventID = xevent.EventID;
			rv.AppendLine("Event           : " + xevent);

			return rv.ToString();
		}

		/// <summary>
		/// Provides for a textual representation of <see cref="RCParam"/>[]
		/// </summary>
		/// <param name="parameters">Parameter array to be formatted.</param>
		/// <returns>String representation of the parameters.</returns>
		private string FormatParams(RCParam[] parameters)
		{
			StringBuilder rv = new StringBuilder();

			if (parameters != null && parameters.Length > 0)
			{
				for (int i = 0; i < parameters.Length; i++)
					rv.AppendLine(parameters[i].FullName + ":"
							+ parameters[i].AsString);
			}
			else
				rv.AppendLine("None");

			return rv.ToString();
		}

		/// <summary>
		/// Provides for a textual representation of <see cref="RCDevRec"/>
		/// </summary>
		/// <param name="rcDevRec">Instance of recording to be formatted.</param>
		/// <returns>String representation of the recording.</returns>
		private string FormatRCDevRec(RCDevRec rcDevRec)
		{
			if (rcDevRec == null)
				return "NULL";

			StringBuilder rv = new StringBuilder();

			// To avoid catching the possible null reference Device.DeviceID
			string hadDevice = "NULL";
			if (rcDevRec.Device != null)
				hadDevice = rcDevRec.Device.DeviceID;

			rv.AppendLine("Device ID    :" + hadDevice);
			rv.AppendLine("Start UTC    :" + rcDevRec.StartUtc.ToString());
			rv.AppendLine("End UTC      :" + rcDevRec.EndUtc.ToString());
			rv.AppendLine("Recording ID :" + rcDevRec.RecID);
			rv.AppendLine("Is Exportable:" + ((rcDevRec.IsExportable) ? "Yes" : "No"));
			rv.AppendLine("Recorder ID  :" + rcDevRec.RecorderID);

			return rv.ToString();
		}

		/// <summary>
		/// Provides for a textual representation of <see cref="RCDevRecExportInfo"/>.
		/// </summary>
		/// <param name="recInfo">The recording to be formatted.</param>
		/// <returns>String representation of the recording.</returns>
		private string FormatRecInfo(RCDevRecExportInfo recInfo)
		{
			StringBuilder rv = new StringBuilder();

			rv.AppendLine("Export URI   :" + recInfo.ExportURI);
			rv.AppendLine("Start UTC    :" + recInfo.StartUtc.ToString());
			rv.AppendLine("End UTC      :" + recInfo.EndUtc.ToString());
			rv.AppendLine("Exporter Type:" + recInfo.ExporterType.ToString());
			rv.AppendLine("Recording    :" + FormatRCDevRec(recInfo.Recording));
			rv.AppendLine("Params       : " + FormatParams(recInfo.Params));

			return rv.ToString();
		}


		/// <summary>
		/// Performs export of a single recording clip.
		/// </summary>
		/// <param name="requestInfo"></param>
		/// <param name="recInfo"></param>
		/// <param name="progHandler"></param>
		/// <param name="progUserParam"></param>
		/// <param name="exportParams"></param>
		/// <returns></returns>
		public override ExportStatus ExportRecordingClip(
				RCDevRecExportRequest requestInfo, RCDevRecExportInfo recInfo,
				RCProgressHandler progHandler, object progUserParam,
				RCParam[] exportParams)
		{
			string exportPath = string.Empty;
			string exportRecName = string.Empty;
			string watermark = string.Empty;
			string exportTarget = string.Empty;
			double exportSpeed = DVR_MAX_FR;
			string dvrUser = string.Empty;
			string dvrPwd = string.Empty;
			// Used only for the raw export type; native always uses ".rex".
			string exportExt = ".rex";

			// Process parameters
			if (exportParams == null)
				throw new ArgumentException("No filepath information provided!");

			// Kept in an instance field and passed to every progress update. Exports running at
			// the same time on one instance would share this value.
			m_userParam = progUserParam;
			m_expStatus = default(ExportStatus);
			m_evComplete.Reset();

			for (int i = 0; i < exportParams.Length; i++)
			{
				// Unrecognised names are ignored. A repeated name overwrites the earlier value.
				switch (exportParams[i].FullName)
				{
					case "PelviVel.Export.Param.ExportExt.String":
					{
						exportExt = exportParams[i].AsString;
						break;
					}

					case "PelviVel.Export.Param.ExportTarget.String":
					{
						exportTarget = exportParams[i].AsString;
						break;
					}

					case "PelviVel.Export.Param.ExportSourceRate.Double":
					{
						// Values above DVR_MAX_FR are capped below. A zero or negative value sends
						// no frame rate at all.
						exportSpeed = exportParams[i].AsDouble;
						break;
					}

					case "PelviVel.Export.Param.ExportPath.String":
					{
						exportPath = exportParams[i].AsString;
						break;
					}

					case "PelviVel.Export.Param.ExportName.String":
					{
						exportRecName = exportParams[i].AsString;
						break;
					}

					case "PelviVel.Export.Param.Watermark.String":
					{
						watermark = exportParams[i].AsString;
						break;
					}

					case "PelviVel.Devices.Param.Username.String":
					{
						dvrUser = exportParams[i].AsString;
						break;
					}

					case "PelviVel.Devices.Param.Password.String":
					{
						dvrPwd = exportParams[i].AsString;
						break;
					}
				}
			}

			// Ensure that the export speed is not exceeding max fr of a device
			if (exportSpeed > DVR_MAX_FR)
				exportSpeed = DVR_MAX_FR;

			// Checks for resources
			if (exportPath == null)
				throw new ArgumentException("No filepath information provided!");

			// Creates the filename (if not provided)
			if (exportRecName == null || exportRecName == string.Empty)
			{
				// Requires recInfo.Recording.Device to be non-null. Hyphens stand in for colons in
				// the times so the name is a valid Windows file name.
				exportRecName = recInfo.Recording.Device.Name;
				exportRecName = exportRecName + " ( " +
						requestInfo.StartUtc.ToLocalTime().ToString(
						"yyyy'-'MM'-'dd'T'HH'-'mm'-'ss") + " TO " +
						requestInfo.EndUtc.ToLocalTime().ToString(
						"yyyy'-'MM'-'dd'T'HH'-'mm'-'ss") + " )";
			}

			FileFormat exportType;

			// Export the recording if it exists
			switch (requestInfo.ExportType)
			{
				case "ExportTypeMP4":
					exportRecName = exportRecName + ".mp4";
					exportType = FileFormat.MP4;
					break;
				case "ExportTypeNative":
					exportRecName = exportRecName + ".rex";
					exportType = FileFormat.JaldeMex;
					break;
				case "ExportTypeRaw":
					exportRecName = exportRecName + exportExt;
					exportType = FileFormat.RawRTP;
					break;
				default:
					throw new ArgumentException("Unknown export type");
			}

			// When exportPath is empty, Path.Combine returns just the name, so the file is placed
			// relative to the current directory.
			string exportTargetFile = Path.Combine(exportPath, exportRecName);

			// The duration is computed from the two UTC values, so converting the start to local
			// time does not change it.
			m_expClient = new ExportClient(exportTargetFile, exportType,
					SignalFormat.AnyFile,
					requestInfo.StartUtc.ToLocalTime(),
					requestInfo.EndUtc - requestInfo.StartUtc,
					watermark, null);

			m_expClient.UserState = progHandler;
			m_expClient.ProgressUpdateEvent +=
					new ProgressUpdateHandler(HandleProgress);
			// Handlers are attached before Connect so that an early completion is seen. The
			// AutoResetEvent stays signalled until WaitOne consumes it, so a completion before the
			// wait is not lost.
			m_expClient.ExportCompletedEvent +=
					new ExportCompletionStatus(OnExportFinished);

			try
			{
				// Exports the recording...
				ArrayList lstParam = new ArrayList();
				if (exportSpeed > 0)
					lstParam.Add(new NamedValue(
							"framerate", exportSpeed));
				if (dvrUser != string.Empty)
					lstParam.Add(new NamedValue(
							"username", dvrUser));
				if (dvrPwd != string.Empty)
					lstParam.Add(new NamedValue(
							"password", dvrPwd));

				m_expClient.Connect(exportTarget,
						(NamedValue[]) lstParam.ToArray(typeof(NamedValue)));

				// A cancel that arrives before this point has already set Cancelled, so Start is
				// skipped.
				if (m_expClient.CanStartAndStop && m_expStatus != ExportStatus.ExportCancelled)
					m_expClient.Start();

				// Waits with no timeout. Only OnExportFinished, CancelExportRecordingClip or
				// Dispose can release it.
				m_evComplete.WaitOne();
			}
			catch (Exception exp)
			{
				// Every failure, including one from the wait, reaches the caller as
				// RCExportException with status Failed.
				throw new RCExportException("Failed to create an export connection", exp, ExportStatus.ExportError);
			}
			finally
			{
				// The client is disposed on every path, and m_expClient is cleared afterwards.
				m_expClient.Dispose();
				m_expClient = null;
			}

			return m_expStatus;
		}

		/// <summary>
		/// Simply sets the event that will unblock the waiting thread.
		/// </summary>
		/// <param name="requestInfo"></param>
		public override ExportStatus CancelExportRecordingClip(
				RCDevRecExportRequest requestInfo)
		{
			// The status is set before the event, so the thread released from WaitOne returns
			// Cancelled.
			m_expStatus = ExportStatus.ExportCancelled;
			ExportClient client = m_expClient;
			if (client != null)
				client.CancelExport();

			m_evComplete.Set();
			return m_expStatus;
		}
		#endregion
	}
}
