/*
 * Bridges the generic recording library to a ZenviTix NVR: it resolves client recording IDs to the
 * NVR's own IDs through the device, forwards export, delete, playback and query calls to the NVR
 * server, and converts the NVR's results back into generic recording, tag and playback objects. An
 * export blocks while it polls the NVR for progress and relays it to the client. While an export
 * runs, it stores a client-to-NVR progress ID pair in a shared map, and cancellation finds the NVR
 * export through that pair.
 */
using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Export;
using JaldeMex.CCTV.NetDevice.ZenviTix;
using Galvoza.NetMedEx.Utility;
using System.Collections.Generic;
using System.Threading;
using Galvoza.Core;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
    /// <summary>
    /// library implementation for zenviTix devices
    /// </summary>
    internal class ZenviTixLibrary : RCRecLibraryBase
    {
        /// <summary>
        /// Delay in milliseconds between progress polls while an export runs.
        /// </summary>
        private const int ProgressPollSleep = 500;

        /// <summary>
        /// Holds the mapping between the progress ID given to the client for export
        /// and the correct progress ID recognised by the NVR
        /// </summary>
        /// <remarks>ClientID, NVR Progess ID</remarks>
        private Dictionary<string, string> m_progressIdMap = new Dictionary<string, string>();

        /// <summary>
        /// construct
        /// </summary>
        public ZenviTixLibrary()
        {
        }

        /// <summary>
        /// short cut to library device
        /// </summary>
        private ZenviTixDevice Device
        {
            // The `as` cast yields null when the base device is not a ZenviTixDevice, so every
            // member that uses Device or NvrServer then fails with a null reference.
            get { return base.Device as ZenviTixDevice; }
        }

        /// <summary>
        /// short cut to NVR server
        /// </summary>
        private ZenviTixServer NvrServer
        {
            get { return Device.NvrServer; }
        }

        /// <summary>
        /// Only checks that the recording resolves to a real NVR ID and throws if it does not. The
        /// returned info uses the requested time range and names RCNvrExporter as the exporter
        /// type.
        /// </summary>
        protected override RCDevRecExportInfo SubGetExportInfo(RCDevRecExportRequest request, RCDevRec rec)
        {
            string recID;
            if (!Device.TryGetRealRecID(rec.RecID, out recID))
            {
                LOG.ERROR(true, "Failed to find real recording ID");
                throw new ArgumentException("Failed to find recording to export");
            }
            return new RCDevRecExportInfo(rec, request.StartUtc, request.EndUtc, typeof(RCNvrExporter), null, null);
        }

        private static string GenerateExportUrl(ZenviTixExportInfo exportInfo, string networkAddress)
        {
            string url = string.Format("http://{0}{1}{2}", networkAddress, (exportInfo.HttpPort == 0) ? "" : (":" + exportInfo.HttpPort), exportInfo.HttpPath);
            return url;
        }

        protected override RCDevRecExport SubExportRecording(RCDevRecExportRequest request, RCDevRec rec, string progressID)
        {            
            ZenviTixExportType exportType;
            // Only these two type strings are accepted, and any other throws before the NVR is
            // contacted.
            switch (request.ExportType)                
            {
            case "ExportTypeMP4": 
                exportType = ZenviTixExportType.Mp4;
                break;

            case "ExportTypeNative":
                exportType = ZenviTixExportType.Native;
                break;

            default:
                LOG.ERROR(true, "Unknown export type '{0}'", request.ExportType);
                throw new ArgumentException("Unknown export type");
            }

            string recID;
            if (!Device.TryGetRealRecID(rec.RecID, out recID))
            {
                LOG.ERROR(true, "Failed to find real recording ID");
                throw new ArgumentException("Failed to find recording to export");
            }

            ZenviTixExportRequest req = new ZenviTixExportRequest();
            req.ExportType = exportType;

            req.Segment = new ZenviTixSegment();
            req.Segment.EndUtc = request.EndUtc;
            req.Segment.RecID = recID;
            req.Segment.StartUtc = request.StartUtc;

            ZenviTixProgress progress;
            ZenviTixExportInfo exportInfo;
            try
            {
                // Any exception inside this try, including the one thrown for a null progress, is
                // logged and rethrown wrapped in an ApplicationException.
                progress = NvrServer.BeginExport(req);

                if (progress == null)
                {
                    LOG.ERROR(true, "Invalid progress returned from begin export");
                    throw new ApplicationException("Unable to export recording");
                }
                try
                {
                    // Dictionary.Add throws on a null or duplicate client ID. That failure is only
                    // logged, so the export goes on, but it then cannot be cancelled through this
                    // map.
                    AddProgressIdMap(progressID, progress.ProgressID);
                }
                catch(Exception e)
                {
                    LOG.WARN(true, "Failed to add the progess IDs to the Progress ID map: Client:{0} NVR:{1}: Exception: {2}",
                        progressID, progress.ProgressID, e.Message);
                }

                // Blocks the calling thread until the NVR reports completion, re-fetching progress
                // every ProgressPollSleep milliseconds.
                while (!progress.IsComplete)
                {
                    // Progress is relayed only when the client supplied an ID, and a failed relay
                    // never stops the export.
                    if (!string.IsNullOrEmpty(progressID))
                    {
                        try
                        {
                            UpdateProgress(progressID, new RCProgress(progress.Value));
                        }
                        catch (Exception e)
                        {
                            LOG.WARN(true, "Failed to update progress: {0}", e);
                        }
                    }
                    Thread.Sleep(ProgressPollSleep);
                    progress = NvrServer.GetProgress(progress.ProgressID);
                }
                // EndExport supplies the file name, the actual time range and the HTTP location
                // used to build the result.
                exportInfo = NvrServer.EndExport(progress.ProgressID);                
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Failed to export recording: {0}", e);
                throw new ApplicationException("Failed to export recording", e);
            }
            finally
            {
                // Runs on success and on failure, so cancellation is only possible while this
                // method is still polling.
                RemoveProgessIdMap(progressID);
            }
            return new RCDevRecExport(exportInfo.Filename, rec, exportInfo.ExportStartUtc, exportInfo.ExportEndUtc,
                GenerateExportUrl(exportInfo, Device.NetworkAddress), request.ExportType);
        }

        protected override RCDevRecExport SubCancelExportRecording(RCDevRecExportRequest request, string progressID)
        {
            try
            {
                // The dictionary indexer throws KeyNotFoundException when no export with this
                // client ID is in progress. That error is logged and rethrown below.
                string nvrProgressID = GetNVRProgressID(progressID);

                ZenviTixExportInfo exportInfo = NvrServer.CancelExport(nvrProgressID);
                // The returned export is rebuilt from the recording named in the request, using
                // the file and times the NVR reports for the cancelled export.
                RCDevRec rec = GetRecording(request.RecID);
                // If the recording no longer resolves, GetRecording returns null and the export is
                // built with a null recording.
                return new RCDevRecExport(exportInfo.Filename, rec, exportInfo.ExportStartUtc, exportInfo.ExportEndUtc,
                                            GenerateExportUrl(exportInfo, Device.NetworkAddress), request.ExportType);
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Failed to Cancel Export recording: {0}: {1}", request.RecID, e.Message);
                throw e;
            }

        }

        /// <summary>
        /// Deletes an exported recording
        /// </summary>
        /// <param name="exportID">Whatever exportIDm, was given for SubGetExportInfo method</param>
        protected override void SubDeleteExport(string exportID)
        {
            // The export ID is passed to the NVR as the export name, with no partition given.
            ZenviTixDeleteExportRequest req = new ZenviTixDeleteExportRequest();
            req.ExportName = exportID;
            req.ExportPartition = null;

            NvrServer.DeleteExport(req);
        }

        /// <summary>
        /// delete one recording
        /// </summary>
        /// <param name="rec">the recording to delete</param>
        protected override void SubDeleteRec(RCDevRec rec, bool force)
        {
            ParamCheck.NotNull(rec);
            // A forced delete skips the CanBeDeleted check.
            if (!rec.CanBeDeleted && !force)
            {
                throw new InvalidOperationException("Cannot delete this recording");
            }
            string recID;
            if (!Device.TryGetRealRecID(rec.RecID, out recID))
            {
                LOG.ERROR(true, "Failed to get the real recording ID for this");
                throw new ArgumentException("Not a valid recording for this recorder");
            }
            if (force)
            {
                // A forced delete first removes the recording's schedule through the record
                // service, then deletes the recording on the NVR.
                ZenviTixRecSvc recSvc = GetService(typeof(IRCRecordService)) as ZenviTixRecSvc;
                recSvc.DeleteSchedule(rec.ScheduleID);
            }
            NvrServer.Delete(recID, true, true, false, true);
        }

        private void AddProgressIdMap(string clientID, string nvrID)
        {
            lock(m_progressIdMap)
            {
                m_progressIdMap.Add(clientID, nvrID);
            }
        }

        private void RemoveProgessIdMap(string clientID)
        {
            lock (m_progressIdMap)
            {
                try
                {
                    // Removing a missing key just returns false. A null key throws
                    // ArgumentNullException, which is logged and ignored here.
                    m_progressIdMap.Remove(clientID);
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, string.Format("Tried to remove Client ID: {0} from Progess ID Map, ignoring error: {1}", clientID, e.Message));
                }
            }
        }

        private string GetNVRProgressID(string clientID)
        {
            string nvrId;
            lock(m_progressIdMap)
            {
                // Throws when the client ID has no entry, so callers must handle a missing export.
                nvrId = m_progressIdMap[clientID];
            }
            return nvrId;
        }

        protected override RCDevPlayback SubCreatePlayback(string recID)
        {
            string realRecId;
            // Recording IDs that do not resolve to this recorder are rejected before any NVR call.
            if (!Device.TryGetRealRecID(recID, out realRecId))
            {
                throw new ArgumentException("Recording is not hosted on this recorder");
            }
            ZenviTixPlayback playback = NvrServer.CreatePlayback(realRecId);
            RCParam[] playbackParams = GetPlaybackParams();
            // The device converts the NVR playback into the generic form, applying the library's
            // current playback parameters.
            return Device.ConvertPlayback(playback, playbackParams);
        }

        protected override void SubClosePlayback(string playID)
        {
            NvrServer.ClosePlayback(playID);
        }

        public override RCRecTag[] QueryTags(RCRecTagQuery query)
        {
            // The generic query is turned into the NVR's form, and each returned tag the device
            // cannot convert (null) is left out of the result.
            ZenviTixTagQuery nvrQuery = Device.ConvertTagQuery(query);
            ZenviTixTag[] nvrTags = NvrServer.QueryTags(nvrQuery);
            List<RCRecTag> converted = new List<RCRecTag>(nvrTags.Length);
            foreach (ZenviTixTag tag in nvrTags)
            {
                RCRecTag c = Device.ConvertTag(tag);
                if (c != null)
                {
                    converted.Add(c);
                }
            }
            return converted.ToArray();
        }

        public override RCDevRec[] QueryRecordings(RCDevRecQuery query, string[] deviceIDs)
        {
            // The query is limited to the given device IDs during conversion. Recordings the
            // device cannot convert are dropped, so the result may hold fewer items than the NVR
            // returned.
            ZenviTixRecQuery nvrQuery = Device.ConvertRecQuery(query, deviceIDs);

            ZenviTixRec[] nvrRecs = NvrServer.QueryRecs(nvrQuery);
            List<RCDevRec> converted = new List<RCDevRec>(nvrRecs.Length);
            foreach (ZenviTixRec rec in nvrRecs)
            {
                RCDevRec c = Device.ConvertRecording(rec);
                if (c != null)
                {
                    converted.Add(c);
                }
            }
            return converted.ToArray();
        }

        /// <summary>
        /// Returns null rather than throwing when the ID does not resolve, when the NVR has no such
        /// recording, or when the server call fails.
        /// </summary>
        public override RCDevRec GetRecording(string recID)
        {
            string nvrRec;
            if (!Device.TryGetRealRecID(recID, out nvrRec))
            {
                return null;
            }
            try
            {
                ZenviTixRec rec = NvrServer.GetRecInfo(nvrRec);
                if (rec == null)
                {
                    return null;
                }
                return Device.ConvertRecording(rec);
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Failed to get recording info from server: {0}", e);
                return null;
            }
        }
    }
}
