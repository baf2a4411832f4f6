using System;
using System.Collections.Generic;
using JaldeMex;
using JaldeMex.CCTV;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice
{
    /// <summary>
    /// A base implementation which can helps with creating a Recording Library network service, whether it is part of a device 
    /// or aggregator. It implements the asynchronous calling pattern (Async/Start/End etc) methods, so that service implementers
    /// can narrow scope to implementing the lightweight and synchronous methods from IRCRecordLibrary and later move to a state machine
    /// to optimise as needed.
    /// </summary>
    public abstract class RCRecLibraryBase : RCNetServiceBase, IRCRecordLibrary
    {
        /// <summary>
        /// Open playback sessions keyed by PlayID. Every read and write happens inside
        /// SyncRoot.Enter().
        /// </summary>
        private Dictionary<string, RCDevPlayback> m_plays = new Dictionary<string, RCDevPlayback>();

        public RCRecLibraryBase()
            : base(typeof(IRCRecordLibrary))
        { }

        /// <summary>
        /// Exports a recording into a requested format and writes it to disk.
        /// </summary>
        /// <param name="request">Request indicating the recording ID, export type etc.</param>
        /// <param name="rec">Recording that should be exported</param>
        /// <param name="progressID">Progress ID to update as progress is made.</param>
        /// <returns>Info about the export if successful or a request placed into a queue.</returns>
        protected virtual RCDevRecExport SubExportRecording(RCDevRecExportRequest request, RCDevRec rec, string progressID)
        {
            // The default throws NotSupportedException, so ExportRecording fails after validation
            // unless a subclass overrides this.
            throw new NotSupportedException("Exporting is not supported");
        }

        protected virtual RCDevRecExport SubCancelExportRecording(RCDevRecExportRequest request, string progressID)
        {
            throw new NotSupportedException("Cancelling of Exporting is not supported");
        }

        protected virtual RCDevExportType[] SubGetExportTypes()
        {
            // These two export types are the defaults. Override SubGetExportTypes to offer a
            // different set.
            return new RCDevExportType[] { new RCDevExportType("Watermarked Media File (.rex)", ".rex", "ExportTypeNative"),
                                           new RCDevExportType("Standard MPEG4 File (.mp4)", ".mp4", "ExportTypeMP4") };
        }

        protected virtual RCDevRecExportInfo SubGetExportInfo(RCDevRecExportRequest request, RCDevRec rec)
        {
            // The default throws NotSupportedException. GetExportInfo still validates the
            // recording before reaching it.
            throw new NotSupportedException("Exporting is not supported");
        }

        /// <summary>
        /// Deletes a single export from the given list.
        /// </summary>
        /// <param name="exportID">The ID of the export to be deleted</param>
        protected virtual void SubDeleteExport(string exportID)
        {
            // The default throws NotSupportedException. DeleteExport passes exportID through
            // without any check.
            throw new NotSupportedException("Exporting is not supported");
        }

        /// <summary>
        /// Deletes a recording from this recorder
        /// </summary>
        /// <param name="rec">The recording that is to be deleted.</param>
        /// <param name="force">True when the recording's device is missing or marked as deleted.</param>
        protected virtual void SubDeleteRec(RCDevRec rec, bool force)
        {
            // The default throws NotSupportedException. DeleteRecording calls this only after the
            // existence and CanBeDeleted checks pass.
            throw new NotSupportedException("Cannot delete recordings from this recorder");
        }

        protected virtual RCParam[] GetPlaybackParams()
        {
            ParamList pList = new ParamList();
            RCParam param;

            // Only the credentials the device actually has are included. If neither parameter
            // exists, an empty array is returned.
            param = Device.GetParam("PelviVel.Devices.Param.Username.String");
            if (param != null)
                pList.Add(param);

            param = Device.GetParam("PelviVel.Devices.Param.Password.String");
            if (param != null)
                pList.Add(param);

            return pList.ToArray();
        }

        #region IRCRecordLibrary Members

        /// <summary>
        /// Retrieves a list of tags for recordings, that match the query parameters. The list of tags contains recordings
        /// that relate to more than one recording. The purpose of tags is to provide ranges in time that are of interest
        /// and indicate that a single recording occurs within that range.
        /// </summary>
        /// <param name="query">The parameters controlling the returned set of tags. See RCRecordingTagQuery for more information.</param>
        /// <param name="callback">Async callback to fire when complete</param>
        /// <param name="asyncState">Optional state object to pass to the callback</param>
        /// <returns>IAsyncResult indicating the specific call.</returns>
        public IAsyncResult BeginQueryTags(RCRecTagQuery query, AsyncCallback callback, object asyncState)
        {
            // The operation name given to BeginInvoke must match the one given to EndInvoke in
            // EndQueryTags. The argument array carries the query as its only element.
            return base.BeginInvoke("QueryTags", new object[] { query }, callback, asyncState);
        }

        /// <summary>
        /// Waits until the async operation has completed and returns the object reference.
        /// </summary>
        /// <param name="asyncResult">The IAsyncReturn object that was returned by BeginQueryTags</param>
        /// <returns>An array of zero to many Recording Tags. In this case, zero means that no tags were found that match the query.</returns>
        public RCRecTag[] EndQueryTags(IAsyncResult asyncResult)
        {
            // The cast uses "as", so a result of any other type comes back as null rather than
            // throwing.
            return base.EndInvoke("QueryTags", asyncResult) as RCRecTag[];
        }
        public virtual RCRecTag[] QueryTags(RCRecTagQuery query)
        {
            // The default reports no tags. An empty array means nothing matched, not an error.
            return new RCRecTag[0];
        }

        /// <summary>
        /// Creates a playback session for a specific recording. Playback session supports the ability to playback video, audio and messages and the ability to control the playback.
        /// </summary>
        /// <param name="recID">Recording ID indicating the recording that will be the subject of the playback session.</param>
        /// <returns>The playback session</returns>
        public RCDevPlayback CreatePlayback(string recID)
        {
            LOG.DEBUG( true, "Playback being created for recording '{0}", recID );

            RCDevPlayback play = SubCreatePlayback(recID);
            
            using( SyncRoot.Enter() )
            {
                // Dictionary.Add throws ArgumentException if a session with the same PlayID is
                // already open. The session is only recorded after SubCreatePlayback returns, so a
                // failed create leaves nothing in m_plays.
                m_plays.Add(play.PlayID, play);
            }

            return play;
        }

        protected abstract RCDevPlayback SubCreatePlayback(string recID);

        public void ClosePlayback( string playID )
        {
            LOG.DEBUG(true, "Playback '{0}' is being closed", playID );
            // The subclass closes the session first, and the entry is removed from m_plays
            // afterwards. If SubClosePlayback throws, the session stays registered and GetPlayback
            // still returns it.
            SubClosePlayback(playID);
            using (SyncRoot.Enter())
            {
                m_plays.Remove(playID);
            }
        }

        protected abstract void SubClosePlayback( string playID );


        /// <summary>
        /// Queries for recordings that match the query and the given devices.
        /// </summary>
        /// <param name="query">Query that restricts the set of returned recordings.</param>
        /// <param name="deviceIDs">List of device IDs that should be queried. If null, all devices are returned.</param>
        /// <param name="callback">Async callback to fire when complete</param>
        /// <param name="asyncState">Optional state object to pass to the callback</param>
        /// <returns>Async pattern return object</returns>
        public IAsyncResult BeginQueryRecordings(RCDevRecQuery query, string[] deviceIDs, AsyncCallback callback, object asyncState)
        {
            // The arguments are passed in the same order as QueryRecordings takes them: query,
            // then deviceIDs.
            return BeginInvoke("QueryRecordings", new object[] { query, deviceIDs }, callback, asyncState);
        }

        /// <summary>
        /// Waits until the async operation has completed and returns the object reference.
        /// </summary>
        /// <param name="asyncResult">The IAsyncReturn object that was returned by BeginQueryRecordings</param>
        /// <returns>List of recordings</returns>
        public RCDevRec[] EndQueryRecordings(IAsyncResult asyncResult)
        {
            return base.EndInvoke("QueryRecordings", asyncResult) as RCDevRec[];
        }
        /// <summary>
        /// Queries for recordings that match the query and the given devices.
        /// </summary>
        /// <param name="query">Query that restricts the set of returned recordings.</param>
        /// <param name="deviceIDs">List of device IDs that should be queried. If null, all devices are returned.</param>
        /// <returns>List of recordings</returns>
        public abstract RCDevRec[] QueryRecordings(RCDevRecQuery query, string[] deviceIDs);

        /// <summary>
        /// Request the details of a specific recording
        /// </summary>
        /// <param name="recID">The ID of the recording</param>
        /// <returns>Recording or null</returns>
        public IAsyncResult BeginGetRecording(string recID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("GetRecording", new object[] { recID }, callback, asyncState);
        }

        /// <summary>
        /// Waits until the async operation has completed and returns the object reference.
        /// </summary>
        /// <returns>Recording or null</returns>
        public RCDevRec EndGetRecording(IAsyncResult asyncResult)
        {
            return base.EndInvoke("GetRecording", asyncResult) as RCDevRec;
        }
        /// <summary>
        /// Request the details of a specific recording
        /// </summary>
        /// <param name="recID">The ID of the recording</param>
        /// <returns>Recording or null</returns>
        public abstract RCDevRec GetRecording(string recID);
        /// <summary>
        /// These are explicit interface implementations, reachable only through an IRCRecordLibrary
        /// reference. Subclasses change their behaviour through the Sub hooks.
        /// </summary>
        RCDevExportType[] IRCRecordLibrary.GetExportTypes()
        {
            return SubGetExportTypes();
        }
        RCDevRecExportInfo IRCRecordLibrary.GetExportInfo(RCDevRecExportRequest request)
        {
            ParamCheck.NotNull(request);
            // The recording is looked up by request.RecID. Its existence and IsExportable flag are
            // checked before SubGetExportInfo is called, so overrides always receive an exportable
            // recording.
            RCDevRec rec = GetRecording(request.RecID);
            if (rec == null)
            {
                throw new ArgumentException("No such recording on this recorder");
            }
            if (!rec.IsExportable)
            {
                throw new ArgumentException("Recording is marked as non-exportable");
            }
            return SubGetExportInfo(request, rec);
        }
        RCDevRecExport IRCRecordLibrary.ExportRecording(RCDevRecExportRequest request, string progressID)
        {
            ParamCheck.NotNull(request);
            // ExportRecording applies the same checks as GetExportInfo. A missing or
            // non-exportable recording raises ArgumentException before any progress is registered
            // or the hook runs.
            RCDevRec rec = GetRecording(request.RecID);
            if (rec == null)
            {
                throw new ArgumentException("No such recording on this recorder");
            }
            if (!rec.IsExportable)
            {
                throw new ArgumentException("Recording is marked as non-exportable");
            }
            // A progress entry is only registered when the caller supplies a non-empty progressID,
            // and it starts at 0.
            if (!String.IsNullOrEmpty(progressID))
            {
                RCProgress prog = new RCProgress(0);
                AddProgress(progressID, prog);
            }
            // The finally block calls RemoveProgress whether SubExportRecording returns or throws.
            // So the progress entry never outlives the call, even when the hook fails.
            try
            {
                return SubExportRecording(request, rec, progressID);
            }
            finally
            {
                RemoveProgress(progressID);
            }
        }
        RCDevRecExport IRCRecordLibrary.CancelExportRecording(RCDevRecExportRequest request, string progressID)
        {
            ParamCheck.NotNull(request);
            // Any exception from the cancel hook, including the default NotSupportedException, is
            // logged and turned into a null return. Callers of CancelExportRecording never see it
            // thrown, unlike ExportRecording.
            try
            {
                return SubCancelExportRecording(request, progressID);
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Failed to Cancel Exporting activity: {0}:{1}", progressID, ex.Message);
                return null;
            }
        }
        void IRCRecordLibrary.DeleteExport(string exportID)
        {
            SubDeleteExport(exportID);
        }

        /// <summary>
        /// Gets the playback session given the playback session ID. See RCDevPlayback.
        /// </summary>
        /// <param name="playID">The playback session ID</param>
        /// <param name="callback">Async callback</param>
        /// <param name="asyncState">State object to pass to callback.</param>
        /// <returns></returns>
        IAsyncResult IRCRecordLibrary.BeginGetPlayback(string playID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("GetPlayback", new object[] { playID }, callback, asyncState);
        }

        /// <summary>
        /// Gets the playback session given the playback session ID. See RCDevPlayback.
        /// </summary>
        /// <param name="playID">The playback session ID</param>
        /// <returns>The playback session, or null if the ID is invalid.</returns>
        public virtual RCDevPlayback GetPlayback( string playID )
        {
            RCDevPlayback play;

            using( SyncRoot.Enter() )
            {
                // Lookups of unknown IDs return null rather than throwing. A null playID makes
                // Dictionary.TryGetValue throw ArgumentNullException.
                if( !m_plays.TryGetValue(playID, out play) )
                {
                    return null;
                }
            }

            return play;
        }

        /// <summary>
        /// Waits until the async operation has completed and returns the RCDevPlayback object.
        /// </summary>
        /// <param name="asyncResult">The IAsyncReturn object that was returned by BeginGetPlayback</param>
        /// <returns>An RCDevPlayback object or null</returns>
        RCDevPlayback IRCRecordLibrary.EndGetPlayback(IAsyncResult asyncResult)
        {
            return base.EndInvoke("GetPlayback", asyncResult) as RCDevPlayback;
        }
        public void DeleteRecording(string recID)
        {
            RCDevRec rec = GetRecording(recID);
            if (rec == null)
            {
                // A missing recording is reported as ArgumentException, while a recording that
                // exists but may not be deleted raises InvalidOperationException.
                throw new ArgumentException("No such recording");
            }
            bool force = false;
            // A recording counts as orphaned when it has no device, or when its device's Name and
            // Description are both exactly "Deleted". Matching only one of the two is not enough.
            // For an orphan, force is true and the CanBeDeleted flag is ignored.
            if (rec.Device == null || (rec.Device.Name == "Deleted" && rec.Device.Description == "Deleted"))
            {
                force = true;
            }
            // A normal recording can only be deleted when CanBeDeleted is set. The force flag is
            // passed on so SubDeleteRec can tell an orphan from a normal delete.
            if (!rec.CanBeDeleted && !force)
            {
                throw new InvalidOperationException("Cannot delete this recording");
            }
            SubDeleteRec(rec, force);
        }
        #endregion

    }
}
