using System;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Export
{
	/// <summary>
	/// Base class for any DVR recording clip export operation.
	/// </summary>
	/// <remarks>
	/// This class defines basic data and methods neccessary for implementing
	/// 'DVR Export' strategy. For example, it defines methods for DVR selection
	/// and recording export. Further more, it also provides for the basic data
	/// needed for a DVR device such as a name and port number, etc.
	/// </remarks>
	public abstract class RCBaseRecExporter : BaseAsync, IRCRecordingExport
	{
		/// <summary>
		/// Token being used by a base SDK.
		/// </summary>
		protected string m_strToken;
		/// <summary>
		/// Interface to <see cref="DevMngrRemote"/>.
		/// </summary>
		protected IRCDeviceManager m_devMngr;
		/// <summary>
		/// Provides the unique exporter ID.
		/// </summary>
		protected string m_exporterID;

		/// <inherit/>
		public abstract ExportStatus ExportRecordingClip(
				RCDevRecExportRequest requestInfo, RCDevRecExportInfo recInfo,
				RCProgressHandler progHandler, object progUserParam,
				RCParam[] exportParams);

		/// <inherit/>
		public abstract ExportStatus CancelExportRecordingClip(
				RCDevRecExportRequest requestInfo);

		/// <summary>
		/// Class constructor.
		/// </summary>
		public RCBaseRecExporter()
		{
		}

		/// <summary>
		/// Parameterized class constructor.
		/// </summary>
		/// <param name="strToken">The token being used.</param>
		/// <param name="devMngr">An instance of <see cref="DevMngrRemote"/></param>
		public RCBaseRecExporter(string strToken, object devMngr)
		{
			m_strToken = strToken;
			// The 'as' cast leaves m_devMngr null, without an error, when devMngr does not
			// implement IRCDeviceManager.
			m_devMngr = devMngr as IRCDeviceManager;
		}

		/// <summary>
		/// Triggers an update of the progress indicator for display.
		/// </summary>
		/// <param name="handler">
		/// The <see cref="RCProgressHandler"/> being triggered.
		/// </param>
		/// <param name="userParam">The user's custom parameter.</param>
		/// <param name="progValue">The current progression.</param>
		protected void UpdateProgress(RCProgressHandler handler,
				object userParam, ref double progValue)
		{
			if (handler != null)
			{
				// Out-of-range values are reset to 0, not clamped, so 1.2 is reported as 0.
				// Because progValue is passed by ref, the caller's variable is changed as well.
				if (progValue < 0 || progValue > 1)
					progValue = 0;

				RCProgressEventArgs arg = new RCProgressEventArgs(
						new RCProgress(progValue), userParam);

				// The handler runs synchronously on the thread that reported progress.
				handler(this, arg);
			}
		}

		/// <inherit/>
		public IAsyncResult BeginRecordingClipExport(
				RCDevRecExportRequest requestInfo, RCDevRecExportInfo recInfo,
				RCProgressHandler progHandler, object progUserParam,
				RCParam[] exportParams, AsyncCallback callback,
				object asyncState)
		{
			// BaseAsync dispatches by method name. The string must match ExportRecordingClip, and
			// the array must keep its parameter order. EndRecordingClipExport uses the same name.
			return base.BeginInvoke("ExportRecordingClip",
					new object[] { requestInfo, recInfo, progHandler,
							progUserParam, exportParams },
					callback, asyncState);
		}

		/// <inherit/>
		public ExportStatus EndRecordingClipExport(IAsyncResult asyncResult)
		{
			return (ExportStatus) base.EndInvoke("ExportRecordingClip",
					asyncResult);
		}
	}
}
