using System;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface for interacting with a recording library.</summary>
	public interface IRCRecordLibrary : IRCNetDevService
	{
		// Playback

		/// <summary>Creates a playback object to retrieve a stream from the specified recording.</summary>
		/// <param name="recID">ID of the recording to retrieve a stream from.</param>
		/// <returns>A RCDevPlayback object from this recording library.</returns>
		/// <exception cref="JaldeMex.CCTV.NetDevice.RCNetDevException"> Thrown if there is a problem retrieving information.</exception>
		RCDevPlayback CreatePlayback(string recID);

		/// <summary>Closes a playback connection with the specified ID.</summary>
		/// <param name="playID">ID of the playback object to close.</param>
		/// <exception cref="JaldeMex.CCTV.NetDevice.RCNetDevException"> Thrown if there is a problem closing the playback.</exception>
		void ClosePlayback(string playID);

		// Query/get recording

		/// <summary>Queries for the recordings in the library matching the criteria in the RCDevRecQuery from the appropriate devices.</summary>
		/// Synchronous standin for <see cref="IRCRecordLibrary.BeginQueryRecordings"/>
		/// <param name="query">Describes which recordings to identify.</param>
		/// <param name="deviceIDs">List of device IDs of devices to query recordings from. If null, all devices are queried.</param>
		/// <returns>A list of RCDevRec objects containing information about matching recordings.</returns>
		IAsyncResult BeginQueryRecordings(RCDevRecQuery query, string[] deviceIDs, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of BeginQueryRecordings and EndQueryRecordings; a null device list
		/// means every device is queried.
		/// </summary>
		RCDevRec[] QueryRecordings(RCDevRecQuery query, string[] deviceIDs);
		/// <summary>Ends a BeginQueryRecordings call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCRecordLibrary.BeginQueryRecordings"/> call.</param>
		/// <returns>A list of RCDevRec objects containing information about matching recordings.</returns>
		RCDevRec[] EndQueryRecordings(IAsyncResult asyncResult);

		/// <summary>Exports a recording, given the specified request.</summary>
		/// Combined with <see cref="JaldeMex.CCTV.NetDevice.RCNetDevService.GetProgress"/> it provides an async export.
		/// Externally handled asynchronously via any call to GetProgress.
		/// <param name="request">RCDevRecExportRequest describing how to export the recording.</param>
		/// <param name="progressID">ID to use for progress tracking.  If the ID already exists, an exception will be thrown.</param>
		/// <returns>A RCDevRecExport object with an ExportID that can be used to cancel the export if not completed.</returns>
		RCDevRecExport ExportRecording(RCDevRecExportRequest request, string progressID);
		/// <summary>
		/// Takes the same request and progress ID that were given to ExportRecording.
		/// </summary>
		RCDevRecExport CancelExportRecording(RCDevRecExportRequest request, string progressID);

		/// <summary>Get information about a particular recording.</summary>
		/// Synchronous standin for <see cref="IRCRecordLibrary.BeginGetRecording"/>
		/// <param name="recID">The unique ID for the desired recording.</param>
		/// <returns></returns>
		IAsyncResult BeginGetRecording(string recID, AsyncCallback callback, object asyncCallback);
		/// <summary>
		/// Blocking counterpart of BeginGetRecording and EndGetRecording.
		/// </summary>
		RCDevRec GetRecording(string recID);

		/// <summary>
		/// Async form of QueryTags; finish it with EndQueryTags.
		/// </summary>
		IAsyncResult BeginQueryTags(RCRecTagQuery query, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Completes BeginQueryTags and returns the matching tags.
		/// </summary>
		RCRecTag[] EndQueryTags(IAsyncResult asyncResult);
		/// <summary>
		/// Blocking counterpart of BeginQueryTags and EndQueryTags.
		/// </summary>
		RCRecTag[] QueryTags(RCRecTagQuery query);

		/// <summary>Ends a BeginGetRecording call.</summary>
		/// <param name="asyncResult"><see cref="System.IAsyncResult"/> object from the associated <see cref="IRCRecordLibrary.BeginGetRecording"/> call.</param>
		/// <returns></returns>
		RCDevRec EndGetRecording(IAsyncResult asyncResult);

		/// <summary>Retrieves information about a particular RCDevPlayback item.</summary>
		/// Synchronous standin for <see cref="IRCRecordLibrary.BeginGetPlayback"/>
		/// <param name="playID">ID of the playback item to retrieve information about.</param>
		/// <returns>An RCDevPlayback item with information about the item with the given ID.</returns>
		IAsyncResult BeginGetPlayback(string playID, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of BeginGetPlayback and EndGetPlayback.
		/// </summary>
		RCDevPlayback GetPlayback(string playID);
		/// <summary>Ends a BeginGetPlayback call.</summary>
		/// <param name="asyncResult"><see cref="System.IAsyncResult"/> object from the associated <see cref="IRCRecordLibrary.BeginGetPlayback"/> call.</param>
		/// <returns>An RCDevPlayback item with information about the item with the given ID.</returns>
		RCDevPlayback EndGetPlayback(IAsyncResult asyncResult);

		/// <summary>Remove recording from this library.</summary>
		/// <param name="recID">Deletes the recording.</param>
		void DeleteRecording(string recID);
		/// <summary>Remove export from this library.</summary>
		/// <param name="exportID">Deletes the export.</param>
		void DeleteExport(string exportID);
		/// <summary>Gets a list of device export types for output to other applications..</summary>
		/// <returns>The list of RCDevExportTypes.</returns>
		RCDevExportType[] GetExportTypes();
		/// <summary>Gets the specific export info for a device export type.</summary>
		/// <param name="request">Includes the device, recording information, and the associated <see cref="IRCDevExportType"/> to return info for.</param>
		/// <returns>RCDevRecExportInfo containing the export type and a meta string of supporting information about the export.</returns>
		RCDevRecExportInfo GetExportInfo(RCDevRecExportRequest request);
	}
}
