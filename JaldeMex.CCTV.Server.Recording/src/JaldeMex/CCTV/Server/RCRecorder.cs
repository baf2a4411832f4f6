/*
 * Exposes recording jobs, clip queries, playback sessions, tagging, import/export and status as an
 * authenticated service built on a recording SDK whose server, recorder, player and database
 * interfaces are fetched in OnHosted. OnHosted sets parameter defaults, initialises the SDK
 * library, builds the scheduler, schedules the periodic disk-space check and restarts stored jobs,
 * so the interface methods rely on hosting having run first. Active jobs are kept in m_jobs by job
 * ID under SyncRoot and, when persistent, also in the optional job store. Job ID, device ID and
 * user data for a clip are read back from the recording's extended data rows. Tags are written as
 * bracketed metadata strings and parsed back by QueryTags with a regular expression. A
 * device-removal event from the server finishes and drops every job recording that device.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;

using JaldeMex.CCTV;

using Galvoza.Core;
using Galvoza.Core.Data;
using Galvoza.Shared;
using Galvoza.Shared.Data;
using Galvoza.Core.Validate;
using Galvoza.NetMedEx.Utility;

using Galvoza.SDKs.NMRecordSDK;

using JaldeMex.CCTV.Server.Properties;
using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
    using Scheduler = Galvoza.NetMedEx.Utility.Scheduler;

    /// <summary>
    /// Event names are declared in two RCEvent groups: the playback events, and the recording, disk
    /// and job events; only the second group sets PropagateToClient to true.
    /// </summary>
    [RCEvent(new string[] {
        "PelviVel.Recording.Event.RCRecPlay.Closed",
        "PelviVel.Recording.Event.RCRecPlay.Created",
        "PelviVel.Recording.Event.RCRecPlay.Started",
        "PelviVel.Recording.Event.RCRecPlay.Stopped" })]
    [RCEvent(new string[] {
        "PelviVel.Recording.Event.RCRecording.Created",
        "PelviVel.Recording.Event.RCRecording.Deleted",
        "PelviVel.Recording.Event.RCRecording.Finished",
        "PelviVel.Recording.Event.RCRecording.StartChange",
        "PelviVel.Recording.Event.RCRecording.Started",
        "PelviVel.Recording.Event.RCRecording.Stopped",
        "PelviVel.Recording.Event.RCRecording.RecordingTagged",
        "PelviVel.Recording.Event.RCRecording.SourceShutdown",
        "PelviVel.Recording.Event.DiskSpaceLow",
        "PelviVel.Recording.Event.DiskSpaceCritical",
        "PelviVel.Recording.Event.RCRecJob.Created",
        "PelviVel.Recording.Event.RCRecJob.Finished",
        "PelviVel.Recording.Event.RCRecJob.Started" }, PropagateToClient = true)]
    public class RCRecorder : RCClientServiceBase, IRCRecorder, IRCServerEventSink
    {
        // Bytes per megabyte, used only to turn byte counts into MB for log text; integer division
        // truncates, so 1,572,864 bytes logs as 1MB and a negative margin such as -524,288 bytes
        // logs as 0MB.
        const long MB_DIV = (1024 * 1024);
        // Prefix inside the first bracket of every tag metadata string; QueryTags builds both its
        // search pattern and its parsing regex around this text, so changing it stops existing
        // tags from being found.
        internal const string TagToken = "RapidCCTV_TAG";
        // Playback tags written by TagPlayback start with this marker; the play group of
        // QueryTags' regex matches the PLAYBACK suffix.
        internal const string PlayTagToken = TagToken + " PLAYBACK";
        // Recording-tag marker; QueryTags marks a parsed tag as a recording tag when the rec
        // group, which matches this RECORDING suffix, succeeds.
        internal const string RecTagToken = TagToken + " RECORDING";

        // Shared by every instance and handed to the base class by the constructor as the
        // service's name and interface type.
        static readonly RCServiceInfo sm_info = new RCServiceInfo("PelviVel.Recording", typeof(IRCRecorder));

        // The four SDK interfaces stay null until OnHosted assigns them from the server interface,
        // so every interface method depends on hosting having happened first.
        INmrServer m_server;
        INmrRecorder m_recorder;
        INmrPlayer m_player;
        INmrDatabase m_database;

        // The constructor creates a default scheduler; OnHosted replaces it with one using
        // SchedulerResolution, and that one is passed to every RecJobEntry and disposed in
        // Dispose.
        Scheduler m_scheduler;

        // Null when built through the parameterless constructor; then persistent jobs are refused
        // in CreateJob and OnHosted restarts no stored jobs.
        IRCRecJobStore m_jobStore;
        // Maps job ID to its started RecJobEntry; every read and write of this table happens
        // inside SyncRoot, and Hashtable.Add throws if the ID is already present.
        Hashtable m_jobs = new Hashtable();

        // Chains to the store constructor with null, giving a recorder without persistent jobs.
        public RCRecorder()
            : this(null)
        { }

        // Only records the store and makes a scheduler; the SDK is not touched until OnHosted.
        public RCRecorder(IRCRecJobStore recJobStore)
            : base(sm_info)
        {
            this.m_jobStore = recJobStore;
            this.m_scheduler = new Scheduler();
        }

        // The access check runs before the lookup so an inaccessible device is rejected before its
        // details are read; the device returned may still be null, which GetClipInfo tests for.
        RCDevice GetDeviceChecked(string deviceID)
        {
            CheckCanAccess(deviceID);
            return GetDevice(deviceID);
        }

        // Gives a value to every parameter this class reads, and runs first in OnHosted so the
        // GetParam calls there find values. Low level is 1,073,741,824 bytes and critical
        // 268,435,456 bytes, both within int range. The empty connection string makes
        // IsUsingSqlDatabase false, so the SDK is initialised with no connection string.
        void SetDefaultValues()
        {
            DefVal("PelviVel.Recording.Param.SdkConfigFile.String", Path.Combine("config", "RecordSDKConfig.xml"));
            DefVal("PelviVel.Recording.Param.SchedulerResolution.TimeSpan", TimeSpan.FromMilliseconds(250));
            DefVal("PelviVel.Recording.Param.CleanupPeriod.TimeSpan", TimeSpan.FromMinutes(1));
            DefVal("PelviVel.Recording.Param.JobRestartRetryPeriod.TimeSpan", TimeSpan.FromSeconds(10));
            DefVal("PelviVel.Recording.Param.DiskSpaceCheckPeriod.TimeSpan", TimeSpan.FromSeconds(30));
            DefVal("PelviVel.Recording.Param.LowDiskSpaceLevel.Integer", 1024 * 1024 * 1024);
            DefVal("PelviVel.Recording.Param.CriticalDiskSpaceLevel.Integer", 256 * 1024 * 1024);
            DefVal("PelviVel.Recording.Param.RecordingDirectory.String", System.IO.Path.Combine(System.Environment.CurrentDirectory, "RecordingData"));
            DefVal("PelviVel.Recording.Param.DbConnectionString.String", string.Empty);
            DefVal("PelviVel.Recording.Param.TranscodeEnabled.Bool", true);
            DefVal("PelviVel.Recording.Param.RTSPEnabled.Bool", true);
        }

        // Scheduler callback for the periodic disk check. The critical test comes first and wins.
        // With the defaults: 200MB free raises DiskCritical, 500MB raises DiskLow, 2GB raises
        // nothing. Critical uses <= and low uses <, so free space exactly equal to the low level
        // raises no event, while exactly the critical level raises DiskCritical.
        void CheckDiskSpace(object sender, ScheduledEventArgs e)
        {
            LOG.DEBUG(true, "Checking Disk Space");
            // GetAvailableDiskSpace returns 0 when the directory can't be created or measured, so
            // with a non-negative critical level a failed check lands in the critical branch.
            long freeBytes = GetAvailableDiskSpace();
            long criticalBytes = GetParam("PelviVel.Recording.Param.CriticalDiskSpaceLevel.Integer").AsInt64;
            long warnBytes = GetParam("PelviVel.Recording.Param.LowDiskSpaceLevel.Integer").AsInt64;

            // These margins go negative once free space is below a level; they only feed the debug
            // log.
            LOG.DEBUG(true, "Recording directory has {0}MB left before low level", (freeBytes - warnBytes) / MB_DIV);
            LOG.DEBUG(true, "Recording directory has {0}MB left before critical level", (freeBytes - criticalBytes) / MB_DIV);

            // Both events carry the free bytes, the level crossed and the directory checked, and
            // are raised against the universal resource because they belong to no single device.
            if (freeBytes <= criticalBytes)
            {
                LOG.WARN(true, "Disk space is below critical level: {0} <= {1}", freeBytes, criticalBytes);
                RaiseEvent(Events.DiskCritical, Global.UniversalResource,
                    new RCParam(Params.FreeDiskBytes, freeBytes),
                    new RCParam(Params.DiskEventLevel, criticalBytes),
                    new RCParam(Params.DiskEventDir, CurrentRecordingDirectory));
            }
            else if (freeBytes < warnBytes)
            {
                LOG.WARN(true, "Disk space is below low level: {0} <= {1}", freeBytes, warnBytes);
                RaiseEvent(Events.DiskLow, Global.UniversalResource,
                    new RCParam(Params.FreeDiskBytes, freeBytes),
                    new RCParam(Params.DiskEventLevel, warnBytes),
                    new RCParam(Params.DiskEventDir, CurrentRecordingDirectory));
            }
        }

        // Fixed loopback address and port; it does not follow the RTSPEnabled parameter.
        string RtspServerAddr
        {
            get
            {
                return "127.0.0.1:554";
            }
        }

        // Resolves the play session through the player, then builds the RCRecPlay around the
        // caller's clip.
        RCRecPlay PlayFromPlayID(string playID, RCRecClip clip)
        {
            return PlayFromPlaySet(m_player.GetSessionInfo(playID), clip);
        }

        RCRecPlay PlayFromPlaySet(NmrPlaySet playSet, RCRecClip clip)
        {
            ParamCheck.NotNull(playSet);
            // A lookup by one play ID must give exactly one row; anything else fails the
            // ParamCheck before indexing.
            ParamCheck.AreEqual(1, playSet.Plays.Count);

            return PlayFromPlaySet(playSet.Plays[0], clip);
        }

        // Only the play ID is taken from the row; times and device come from the clip.
        RCRecPlay PlayFromPlaySet(NmrPlaySet.PlaysRow play, RCRecClip clip)
        {
            return new RCRecPlay(play.PlayID, clip);
        }

        // Reads the recording's session info from the database and pulls the job ID out of its
        // extended data.
        string JobIDFromClipID(string clipID)
        {
            return JobIDFromRecSet(m_database.GetSessionInfo(clipID));
        }

        // Returns the RecID of the single row, so the clip ID handed back by ImportClip is the SDK
        // recording ID itself.
        string ClipIDFromRecID(string recId)
        {
            NmrRecSet res = m_database.GetSessionInfo(recId);
            ParamCheck.AreEqual(1, res.Recs.Count);
            // Can't assume the data here... we'll silently fail somewhere else
            return res.Recs[0].RecID;
        }

        // Fetches the database row for the recording and converts it using the device already
        // resolved by the caller.
        RCRecClip ClipFromRecID(string recId, RCDevice device)
        {
            return ClipFromRecSet(m_database.GetSessionInfo(recId), device);
        }

        RCRecClip ClipFromRecSet(NmrRecSet recSet, RCDevice device)
        {
            ParamCheck.NotNull(recSet);
            // Exactly one recording row is required; a missing or ambiguous recording fails here.
            ParamCheck.AreEqual(1, recSet.Recs.Count);

            return ClipFromRecSet(recSet.Recs[0], device);
        }

        // Maps a playback to the recording it plays by reading RecID from the single play row.
        string ClipIDFromPlayID(string playID)
        {
            NmrPlaySet plays = m_player.GetSessionInfo(playID);
            ParamCheck.AreEqual(1, plays.Plays.Count);

            // Can't assume the data here... we'll silently fail somewhere else
            return plays.Plays[0].RecID;
        }

        // Builds a clip from one row: null when no job ID is found or the row has no source. A
        // device ID mismatch only logs and carries on with the passed device, which may be
        // RCDevice.UnknownDevice or a deleted-device placeholder from GetClipInfo. Start and end
        // times go through ToUniversalTime, so SDK times are treated as local unless their kind is
        // already UTC.
        RCRecClip ClipFromRecSet(NmrRecSet.RecsRow rec, RCDevice device)
        {
            string jobID = JobIDFromRecSet(rec);

            if (jobID == null)
            {
                LOG.WARN(true, "Failed to find job ID for recording {0}.", rec.RecID);
                return null;
            }

            if (rec.Source == null || rec.Source == string.Empty)
            {
                LOG.WARN(true, "Failed to find source for recording {0}", rec.RecID);
                return null;
            }

            if (device.DeviceID != DevIDFromRecSet(rec))
            {
                LOG.WARN(true, "Device IDs don't match");
            }

            return new RCRecClip(device,
                rec.StartTime.ToUniversalTime(),
                rec.EndTime.ToUniversalTime(),
                rec.RecID, jobID, UserDataFromRec(rec));
        }

        // Session-level wrapper that insists on one row before reading the job ID.
        string JobIDFromRecSet(NmrRecSet rec)
        {
            ParamCheck.NotNull(rec);
            ParamCheck.AreEqual(1, rec.Recs.Count);

            return JobIDFromRecSet(rec.Recs[0]);
        }

        // Chains play ID to recording ID, then reads the device ID from the recorder's session
        // info for that recording.
        string DevIDFromPlayID(string playID)
        {
            return DevIDFromRecSet(m_recorder.GetSessionInfo(ClipIDFromPlayID(playID)));
        }

        // Device lookup by clip uses the recorder's session info, whereas clip details come from
        // the database.
        string DevIDFromClipID(string clipID)
        {
            return DevIDFromRecSet(m_recorder.GetSessionInfo(clipID));
        }

        string DevIDFromRecSet(NmrRecSet rec)
        {
            ParamCheck.NotNull(rec);
            ParamCheck.AreEqual(1, rec.Recs.Count);
            
            return DevIDFromRecSet(rec.Recs[0]);
        }

        // The first extended data row named ExtData_DeviceID wins; without one the string
        // "Unknown" is returned, which GetClipInfo treats as a recording with no device.
        string DevIDFromRecSet(NmrRecSet.RecsRow rec)
        {
            foreach (NmrRecSet.ExtDataRow extData in rec.GetExtDataRows())
            {
                if (extData.Name == RecJobEntry.ExtData_DeviceID)
                {
                    return extData.Value;
                }
            }
            return "Unknown";
        }

        // Same scan for ExtData_JobID, also returning "Unknown" when no row carries a job ID.
        string JobIDFromRecSet(NmrRecSet.RecsRow rec)
        {
            foreach (NmrRecSet.ExtDataRow extData in rec.GetExtDataRows())
            {
                if (extData.Name == RecJobEntry.ExtData_JobID)
                {
                    return extData.Value;
                }
            }
            return "Unknown";
        }

        // Unlike the device and job lookups, missing user data gives null.
        string UserDataFromRec(NmrRecSet.RecsRow rec)
        {
            foreach (NmrRecSet.ExtDataRow extData in rec.GetExtDataRows())
            {
                if (extData.Name == RecJobEntry.ExtData_UserData)
                {
                    return extData.Value;
                }
            }
            return null;
        }

        // Rebuilds an entry for each stored job at hosting time, passing a null device. If any
        // Start throws, that entry is finished and the exception propagates, stopping the loop and
        // OnHosted; jobs already started remain in m_jobs.
        void StartScheduledRecordings()
        {
            RCRecJob[] jobs = m_jobStore.ListJobs();
            foreach (RCRecJob recJob in jobs)
            {
                // This is a bit hacky, since all these objects are intricately linked, and should
                // never be instantiated without calling start/finish. The object is fairly passive
                // however, so this will do for now.
                RecJobEntry entry = new RecJobEntry(recJob, null, m_recorder, this, m_scheduler);

                // The lock is taken per job, so other callers can get in between job restarts.
                using (SyncRoot.Enter())
                {
                    try
                    {
                        entry.Start();
                    }
                    catch
                    {
                        entry.Finish();
                        throw;
                    }
                    // A job enters the table only after Start succeeded.
                    m_jobs.Add(recJob.JobID, entry);
                }
            }
        }

        // This silly thing just converts us to interface so we can call these
        // from within a delegate
        IRCRecorder IThis { get { return this; } }

        // Progress callback for import and export: the SDK hands back the progressID given
        // alongside the handler, which is used to update that progress entry; the method returns
        // true on every call.
        bool OnProgressUpdate(object param, double progress)
        {
            string progressID = param as string;
            UpdateProgressValue(progressID, progress);
            return true;
        }

        // Sealed so subclasses keep this licensing product name.
        protected sealed override string GetLicenseProductName()
        {
            return "RapidCCTV.Recording";
        }

        // Disposes the scheduler before the SDK library is shut down, then closes the job store
        // only if it reports RequiresClose; base.Dispose runs in finally even when one of these
        // steps throws.
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    m_scheduler.Dispose();

                    NMRServerLib.Shutdown();

                    if (m_jobStore != null && m_jobStore.RequiresClose)
                    {
                        m_jobStore.Close();
                    }
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        // A new recording directory must pass the writable-directory check before base.OnSetParam
        // stores it; if the check throws, the base call is never reached and the value is not
        // stored.
        protected override void OnSetParam(RCParam param)
        {
            switch (param.FullName)
            {
                case "PelviVel.Recording.Param.RecordingDirectory.String":
                    {
                        // Attempt to create recording directory
                        ParamCheck.CanCreateWritableDirectory(param.AsString);
                        break;
                    }
            }

            base.OnSetParam(param);
        }

        // Order matters: defaults before any GetParam, licence and SDK initialisation before
        // fetching the interfaces, scheduler before the disk check and job restarts that use it,
        // and base.OnHosted only after everything succeeded.
        protected override void OnHosted()
        {
            SetDefaultValues();

            // Initialise server lib
            GalvozaLicenseProvider.RapidRecordInit();

            // The connection string is passed only when one is configured; otherwise null is
            // passed.
            NMRServerLib.Initialise(
                GetParam("PelviVel.Recording.Param.SdkConfigFile.String").AsString,
                GetParam("PelviVel.Recording.Param.RTSPEnabled.Bool").AsBoolean,
                IsUsingSqlDatabase ?
                DbConnectionString : null,
                GetParam("PelviVel.Recording.Param.TranscodeEnabled.Bool").AsBoolean);
            m_server = NMRServerLib.GetServerInterface();
            m_recorder = m_server.GetRecorder();
            m_player = m_server.GetPlayer();
            m_database = m_server.GetDatabase();

            // Replaces the constructor's scheduler with one whose resolution comes from
            // parameters, 250ms by default.
            m_scheduler = new Scheduler(
                GetParam("PelviVel.Recording.Param.SchedulerResolution.TimeSpan").AsTimeSpan);

            // Built with this service and the SDK server; the local reference is not kept.
            NmrEventHandler handler = new NmrEventHandler(this, m_server);

            //  Schedule periodic disk space check
            TimeSpan diskSpaceCheckInterval = GetParam("PelviVel.Recording.Param.DiskSpaceCheckPeriod.TimeSpan").AsTimeSpan;
            // The configured interval, 30 seconds by default, is passed for both timing arguments;
            // CheckDiskSpace receives null state.
            m_scheduler.SchedulePeriodicEvent(diskSpaceCheckInterval, diskSpaceCheckInterval,
                new ScheduledEventHandler(CheckDiskSpace), null);

            //  Start Jobs
            if (m_jobStore != null)
            {
                // Any job that fails to start aborts hosting here, before base.OnHosted runs.
                StartScheduledRecordings();
            }

            base.OnHosted();
        }

        // Internal wrapper so other types in the assembly can read this service's parameters.
        internal RCParam GetRecParam(string paramName)
        {
            return GetParam(paramName);
        }

        // Job events carry only the job ID parameter, with the device ID as the event resource;
        // CheckDisposed runs inside the lock so the disposed test and the raise happen together.
        internal void RaiseJobEvent(string eventType, string deviceID, string jobID)
        {
            ParamCheck.NotNullOrEmpty(jobID);

            using (SyncRoot.Enter())
            {
                CheckDisposed();

                RaiseEvent(eventType, deviceID, new RCParam(Params.RecordJobID, jobID));
            }
        }

        // Useful if you don't know the device ID or the job ID
        internal void RaiseRecEvent(string eventType, string recID,
            params RCParam[] eventParams)
        {
            using (SyncRoot.Enter())
            {
                string jobID = JobIDFromClipID(recID);
                string devID = DevIDFromClipID(recID);

                RaiseRecEvent(eventType, devID, recID, jobID, eventParams);
            }
        }

        // Always prepends the recording ID and job ID parameters before any extras; a tag event
        // therefore carries four parameters: recording ID, job ID, tag type and tag data.
        internal void RaiseRecEvent(string eventType, string deviceID, string recID, string jobID,
            params RCParam[] eventParams)
        {
            using (SyncRoot.Enter())
            {
                CheckDisposed();

                ArrayList extParams = new ArrayList();
                extParams.Add(new RCParam("PelviVel.Recording.Event.Param.RecordingID.String", recID));
                extParams.Add(new RCParam("PelviVel.Recording.Event.Param.RecordJobID.String", jobID));
                if (eventParams != null)
                {
                    extParams.AddRange(eventParams);
                }

                RaiseEvent(eventType, deviceID, (RCParam[])extParams.ToArray(typeof(RCParam)));

                // A source shutdown is also passed to the owning job, found in m_jobs by the job
                // ID supplied to this call.
                if (eventType == "PelviVel.Recording.Event.RCRecording.SourceShutdown")
                {
                    RecJobEntry entry = m_jobs[jobID] as RecJobEntry;
                    entry.HandleSourceClosed();
                }
            }
        }

        // Waits at most SharedInfo.DefSyncTimeout for the lock instead of blocking; on timeout it
        // logs the event name and throws a NonPublicException wrapping a TimeoutException, and no
        // event is raised.
        internal void RaisePlayEvent(string eventType, string playID)
        {
            if (SyncRoot.TryEnter(SharedInfo.DefSyncTimeout))
            {
                try
                {
                    CheckDisposed();

                    // The device ID is derived from the play's recording, so the play session must
                    // still exist when this runs.
                    string deviceID = DevIDFromPlayID(playID);

                    RaiseEvent(eventType, deviceID, new RCParam(Params.PlayID, playID));
                }
                finally
                {
                    SyncRoot.Exit();
                }
            }
            else
            {
                LOG.ERROR(true, "Event '{0}'", eventType);
                throw new NonPublicException(new TimeoutException());
            }
        }

        public string CurrentRecordingDirectory
        {
            get
            {
                return GetParam("PelviVel.Recording.Param.RecordingDirectory.String").AsString;
            }
        }

        public bool TranscodeEnabled
        {
            get
            {
                return GetParam("PelviVel.Recording.Param.TranscodeEnabled.Bool").AsBoolean;
            }
        }

        // Falls back to an empty string when the parameter is missing, which IsUsingSqlDatabase
        // reads as no SQL database.
        public string DbConnectionString
        {
            get
            {
                RCParam connStringParam = GetParam("PelviVel.Recording.Param.DbConnectionString.String");
                if (connStringParam != null)
                {
                    return connStringParam.AsString;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool IsUsingSqlDatabase
        {
            get
            {
                return DbConnectionString != string.Empty;
            }
        }

        // Creates the recording directory if it is missing, then asks for its free space. Returns
        // 0 when creation or measurement fails, so callers see a failure as no space rather than
        // an exception.
        public long GetAvailableDiskSpace()
        {
            string recordingDir = CurrentRecordingDirectory;

            if (!Directory.Exists(recordingDir))
            {
                try
                {
                    Directory.CreateDirectory(recordingDir);
                }
                catch (Exception e)
                {
                    LOG.WARN(true, "Failed to create recording directory: {0}", e.Message);
                    return 0;
                }
            }

            LOG.DEBUG(true, "Checking directory '{0}' for available space", recordingDir);
            long freeBytes;
            try
            {
                freeBytes = (long)Sys.GetDiskSpace(recordingDir);

                long freeMbytes = freeBytes / MB_DIV;
                LOG.DEBUG(true, "Recording directory has {0}MB free", freeMbytes);
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to get free disk space for '{0}': {1}", recordingDir, e.Message);
                return 0;
            }
            return freeBytes;
        }

        #region IRCRecorder Members

        // Returns false instead of throwing when the caller lacks CanCreateJobs or access to the
        // device.
        [RCPermission("PelviVel.Recording.Permission.CanCreateJobs")]
        bool IRCRecorder.CanRecordDevice(string token, string deviceID)
        {
            ParamCheck.NotNullOrEmpty(deviceID);

            using (Authenticate(token))
            {
                return HasPermission("PelviVel.Recording.Permission.CanCreateJobs") && CanAccess(deviceID);
            }
        }

        // Device access and lookup happen before the lock. Inside it the persistence check comes
        // first so no job starts that could not be stored. A Start failure is cleaned up with
        // Finish and rethrown. The job enters m_jobs, then the store if persistent, and the
        // caller's own JobID is returned.
        [RCPermission("PelviVel.Recording.Permission.CanCreateJobs")]
        string IRCRecorder.CreateJob(string token, RCRecJob job)
        {
            ParamCheck.NotNull(job);

            using (Authenticate(token))
            {
                // Check that we can access that device, and get its info
                RCDevice device = GetDeviceChecked(job.DeviceID);

                // Now create the job
                RecJobEntry entry = new RecJobEntry(job, device, m_recorder, this, m_scheduler);

                using (SyncRoot.Enter())
                {

                    // Now check if we can persist the job if needs be
                    if (job.Persistent && m_jobStore == null)
                    {
                        LOG.ERROR(true, "RCRecorder has no persistent recording store");
                        throw new InvalidOperationException("Cannot persist recording jobs on this server");
                    }

                    try
                    {
                        entry.Start();
                    }
                    catch (Exception e)
                    {
                        LOG.ERROR(true, "Failed to start recording job: {0}", e.Message);
                        entry.Finish();
                        throw;
                    }

                    // Add new job
                    m_jobs.Add(job.JobID, entry);

                    // Persist if required
                    if (job.Persistent)
                    {
                        m_jobStore.AddJob(job);
                    }

                    return job.JobID;
                }
            }
        }

        // The job must exist and its device be accessible. It is finished, dropped from m_jobs,
        // and RemoveJob is called on any store even for jobs that were never persistent.
        [RCPermission("PelviVel.Recording.Permission.CanStopJobs")]
        void IRCRecorder.FinishJob(string token, string jobID)
        {
            ParamCheck.NotNullOrEmpty(jobID);

            using (Authenticate(token))
            {
                using (SyncRoot.Enter())
                {
                    // Check the job is valid
                    RecJobEntry entry = m_jobs[jobID] as RecJobEntry;
                    ParamCheck.NotNull(entry);

                    // Check our access level for this job
                    CheckCanAccess(entry.Job.DeviceID);

                    entry.Finish();

                    m_jobs.Remove(entry.Job.JobID);
                    if (m_jobStore != null)
                    {
                        m_jobStore.RemoveJob(entry.Job.JobID);
                    }
                }
            }
        }

        // Each job is added at most once: non-continuous jobs through IncludePeriodicJobs,
        // continuous ones through IncludeContinuousJobs; with both flags false the result is
        // empty.
        [RCPermission("PelviVel.Recording.Permission.CanReadJobInfo")]
        RCRecJob[] IRCRecorder.QueryJobs(string token, RCRecJobQuery query)
        {
            using (Authenticate(token))
            {
                using (SyncRoot.Enter())
                {
                    ArrayList jobList = new ArrayList();

                    foreach (RecJobEntry entry in m_jobs.Values)
                    {
                        if (query.IncludePeriodicJobs && !entry.Job.IsContinuous)
                        {
                            jobList.Add(entry.Job);
                        }
                        else if (query.IncludeContinuousJobs && entry.Job.IsContinuous)
                        {
                            jobList.Add(entry.Job);
                        }
                    }

                    return (RCRecJob[])jobList.ToArray(typeof(RCRecJob));
                }
            }
        }

        // Returns null rather than throwing for an unknown job ID.
        [RCPermission("PelviVel.Recording.Permission.CanReadJobInfo")]
        RCRecJob IRCRecorder.GetJobInfo(string token, string jobID)
        {
            using (Authenticate(token))
            {
                using (SyncRoot.Enter())
                {
                    RecJobEntry entry = m_jobs[jobID] as RecJobEntry;
                    return entry == null ? null : entry.Job;
                }
            }
        }

        // Resolves the clip's device before the clip: the "Unknown" sentinel maps to
        // RCDevice.UnknownDevice, otherwise GetDeviceChecked applies the access check. A null
        // device becomes a deleted-device placeholder for admins and a null result for others.
        // Many methods call this only as an access check.
        [RCPermission("PelviVel.Recording.Permission.CanReadClipInfo")]
        RCRecClip IRCRecorder.GetClipInfo(string token, string clipID)
        {
            ParamCheck.NotNullOrEmpty(clipID);

            using (Authenticate(token))
            {
                RCDevice device = null;
                string devId = DevIDFromClipID(clipID);

                if (devId == "Unknown")
                {
                    // This is a special case - this device has no associated device details
                    device = RCDevice.UnknownDevice;
                }
                else
                {
                    // Attempt to load device
                    device = GetDeviceChecked(devId);
                }

                if (device == null && IsAdmin)
                {
                    // Admin users can find out which device it was, even if it was removed
                    device = RCDevice.DeletedDevice(devId);
                }

                if (device == null)
                {
                    // If we can't access the device, then we can't get the clip info
                    LOG.WARN(true, "Failed to get device info for clip");
                    return null;
                }

                return ClipFromRecID(clipID, device);
            }
        }

        // Chooses one of three database lookups by query kind; a device query checks access to
        // each device and merges per-device results filtered by each device's Target as the
        // source.
        [RCPermission("PelviVel.Recording.Permission.CanReadClipInfo")]
        RCRecClip[] IRCRecorder.QueryClips(string token, RCRecClipQuery query)
        {
            using (Authenticate(token))
            {
                ParamCheck.NotNull(query);

                NmrRecSet recs = null;

                // Run recording query
                if (query.IsAllClipQuery)
                {
                    recs = m_database.GetSessionsByDateTime(
                        query.StartUTC, query.EndUTC, false,
                        null, null, NmrMetaFlags.WholeWord);
                }
                else if (query.IsJobBasedQuery)
                {
                    recs = m_database.GetSessionsByDateTime(
                        query.StartUTC, query.EndUTC, false,
                        null, query.JobID, NmrMetaFlags.WholeWord);

                    // If in the future we want to break around source, etc, then add new query methods to SDK
                }
                else if (query.IsDeviceBasedQuery)
                {
                    recs = new NmrRecSet();
                    for (int i = 0; i < query.DeviceIDs.Length; ++i)
                    {
                        RCDevice device = GetDeviceChecked(query.DeviceIDs[i]);

                        string deviceSource = device.Target;
                        NmrRecSet res = m_database.GetSessionsByDateTime(
                            query.StartUTC, query.EndUTC, false, deviceSource,
                            null, NmrMetaFlags.WholeWord);

                        recs.Merge(res);
                    }
                }
                else
                {
                    throw new ArgumentException("Unknown query supplied");
                }

                // Build return list
                ArrayList clipList = new ArrayList();

                // Go through each clip, filter it by the quary criteria and add to list
                foreach (NmrRecSet.RecsRow row in recs.Recs)
                {
                    // Active means started and not finished. An active clip is dropped when
                    // IncludeActiveClips is false; any other clip, including one not yet started,
                    // passes the next test only through IncludeFinishedClips. With
                    // IncludeActiveClips true and IncludeFinishedClips false, only active clips
                    // remain.
                    if (!(!query.IncludeActiveClips && row.HasStarted && !row.HasFinished))
                    {
                        if (query.IncludeFinishedClips || (row.HasStarted && !row.HasFinished))
                        {
                            // The two playback filters are independent; with both
                            // IncludePlayingClips and IncludeNonPlayingClips false, every clip is
                            // skipped.
                            if (!query.IncludePlayingClips)
                            {
                                // Check for playback - don't include it if it has one
                                NmrPlaySet plays = m_player.GetSessionsByRec(row.RecID);
                                if (plays.Plays.Count != 0)
                                {
                                    // Don't include this recording as it has playbacks
                                    continue;
                                }
                            }

                            if (!query.IncludeNonPlayingClips)
                            {
                                // Check for playback - don't include it if it doesn't have one
                                NmrPlaySet plays = m_player.GetSessionsByRec(row.RecID);
                                if (plays.Plays.Count == 0)
                                {
                                    // Don't include this recording as it doesn't have playbacks
                                    continue;
                                }
                            }

                            // Add to list
                            RCRecClip clip = IThis.GetClipInfo(token, row.RecID);
                            if (clip != null)
                            {
                                clipList.Add(clip);
                            }
                        }
                    }
                }

                return (RCRecClip[])clipList.ToArray(typeof(RCRecClip));
            }
        }

        // Each clip is handled on its own: missing clips are skipped, failures are logged and the
        // loop continues, so the call does not report which deletions failed.
        [RCPermission("PelviVel.Recording.Permission.CanDeleteClips")]
        void IRCRecorder.DeleteClips(string token, string[] clipIDs)
        {
            ParamCheck.NotNull(clipIDs);

            using (Authenticate(token))
            {
                for (int i = 0; i < clipIDs.Length; ++i)
                {
                    try
                    {
                        // Get info for this camera (for events only)
                        RCRecClip clip = IThis.GetClipInfo(token, clipIDs[i]);
                        if (clip == null)
                        {
                            // No info about this clip (deleted already???)
                            continue;
                        }

                        m_recorder.DeleteSession(clipIDs[i]);

                        RaiseRecEvent("PelviVel.Recording.Event.RCRecording.Deleted", clip.Device.DeviceID, clip.ClipID, clip.JobID);
                    }
                    catch (Exception e)
                    {
                        LOG.ERROR(true, "Failed to delete clip {0}: {1}", clipIDs[i], e.Message);
                    }
                }
            }
        }

        // GetClipInfo is used only for its access check and its result discarded; the destination
        // folder must be creatable and writable. A progress entry is created only for a non-empty
        // progressID, and the same ID is handed to the SDK as the callback parameter.
        [RCPermission("PelviVel.Recording.Permission.CanExportClips")]
        void IRCRecorder.ExportClip(string token, string clipID, string uncPath, string progressID)
        {
            using (Authenticate(token))
            {
                // Check access for this clip
                ParamCheck.NotNullOrEmpty(clipID);
                ParamCheck.NotNullOrEmpty(uncPath);
                IThis.GetClipInfo(token, clipID);

                // Check access to the destination
                ParamCheck.CanCreateWritableDirectory(Path.GetDirectoryName(uncPath));

                // Add progress if required
                ProgressUpdateHandler progress = null;
                if (progressID != null && progressID != string.Empty)
                {
                    CreateProgress(progressID, Resources.ExportingClipMsg);
                    progress = new ProgressUpdateHandler(OnProgressUpdate);
                }

                try
                {
                    m_recorder.ExportSession(
                        clipID, uncPath,
                        DateTime.MinValue, DateTime.MaxValue, // Large range means whole clip
                        progress, progressID, FileFormat.Proprietary, SignalFormat.Video, progressID, null);
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, "Failed to export clip '{0}': {1}", clipID, e.Message);
                    throw;
                }
                finally
                {
                    // Remove progress
                    RemoveProgress(progressID);
                }
            }
        }

        // Requires a clip the caller can see, opens a player session for it, takes the first play
        // row and raises Created. If raising the event times out, the session already exists.
        [RCPermission("PelviVel.Recording.Permission.CanPlayClips")]
        RCRecPlay IRCRecorder.CreatePlayback(string token, string clipID)
        {
            ParamCheck.NotNullOrEmpty(clipID);

            using (Authenticate(token))
            {
                RCRecClip clip = IThis.GetClipInfo(token, clipID);
                if (clip == null)
                {
                    throw new ArgumentException("No such recording clip");
                }

                // Create playback session
                NamedValue[] extParams = { new NamedValue("ffwdIFrameOnly", 4) };
                NmrPlaySet playSet = m_player.CreateSessionEx(clipID, false, null, null, extParams);

                RCRecPlay rec = PlayFromPlaySet(playSet.Plays[0], clip);
                RaisePlayEvent("PelviVel.Recording.Event.RCRecPlay.Created", rec.PlayID);

                return rec;
            }
        }

        // Access to a playback is decided through its clip: ClipIDFromPlayID needs exactly one
        // play row, and an invisible clip produces an ArgumentException.
        [RCPermission("PelviVel.Recording.Permission.CanReadPlayInfo")]
        RCRecPlay IRCRecorder.GetPlaybackInfo(string token, string playID)
        {
            ParamCheck.NotNullOrEmpty(playID);

            using (Authenticate(token))
            {
                RCRecClip clip = IThis.GetClipInfo(token, ClipIDFromPlayID(playID));
                if (clip == null)
                {
                    throw new ArgumentException("No such playback session");
                }

                return PlayFromPlayID(playID, clip);
            }
        }

        // A null filter lists every play session. Each play goes through GetPlaybackInfo; errors,
        // including access failures, are logged and that play is left out instead of failing the
        // list.
        [RCPermission("PelviVel.Recording.Permission.CanReadPlayInfo")]
        RCRecPlay[] IRCRecorder.ListPlaybacks(string token, string recIDFilter)
        {
            using (Authenticate(token))
            {
                ArrayList playList = new ArrayList();

                NmrPlaySet plays = null;
                if (recIDFilter != null)
                {
                    plays = m_player.GetSessionsByRec(recIDFilter);
                }
                else
                {
                    plays = m_player.GetSessions();
                }

                foreach (NmrPlaySet.PlaysRow row in plays.Plays)
                {
                    try
                    {
                        RCRecPlay play = IThis.GetPlaybackInfo(token, row.PlayID);
                        if (play != null)
                        {
                            playList.Add(play);
                        }
                    }
                    catch (Exception e)
                    {
                        LOG.ERROR(true, "Failed to get info for playback '{0}': {1}", row.PlayID, e.Message);
                    }
                }
                return (RCRecPlay[])playList.ToArray(typeof(RCRecPlay));
            }
        }

        // The device ID is read before DeleteSession because the play can no longer be resolved
        // afterwards; the Closed event is therefore raised directly with the saved ID rather than
        // through RaisePlayEvent.
        [RCPermission("PelviVel.Recording.Permission.CanPlayClips")]
        void IRCRecorder.ClosePlayback(string token, string playID)
        {
            ParamCheck.NotNullOrEmpty(playID);

            using (Authenticate(token))
            {
                // Check we have access rights to this playback object ===========================
                RCRecPlay play = IThis.GetPlaybackInfo(token, playID);
                if (play == null)
                {
                    throw new ArgumentException("No such playback session");
                }

                // Get deviceID before deleting
                string deviceID = DevIDFromPlayID(playID);

                // Now we delete the playback
                m_player.DeleteSession(playID);
                RaiseEvent(Events.RCRecPlayClosed, deviceID, new RCParam(Params.PlayID, playID));
            }
        }

        // The creation time is captured at entry, before authentication. The tag time must lie
        // within the clip's UTC start and end, both bounds inclusive.
        [RCPermission("PelviVel.Recording.Permission.CanTagPlayback")]
        void IRCRecorder.TagPlayback(string token, string playbackID, string tagType, string tagData, DateTime tagTimeUTC)
        {
            DateTime createTimeUTC = DateTime.UtcNow;

            ParamCheck.NotNullOrEmpty(playbackID);
            ParamCheck.NotNullOrEmpty(tagType);

            using (Authenticate(token))
            {
                // Check we have access rights to this playback object ===========================
                RCRecPlay play = IThis.GetPlaybackInfo(token, playbackID);
                if (play == null)
                {
                    throw new ArgumentException("No such playback session");
                }

                // Check tag time is within play time
                if (tagTimeUTC < play.Clip.StartTimeUtc || tagTimeUTC > play.Clip.EndTimeUtc)
                {
                    throw new ArgumentOutOfRangeException("tagTimeUTC", "Tag time must be within recording period");
                }

                // Start with play token [RapidCCTV_TAG PLAYBACK][tagTime][createTime][userID][tagType]user data
                string newEntry = string.Format(
                    "[{0}][{1}][{2}][{3}][{4}]{5}", PlayTagToken, tagTimeUTC.Ticks, createTimeUTC.Ticks, UserID, tagType, tagData);
                m_player.AddMetaData(play.PlayID, newEntry, true);

                // Tag the recording event we are playing back
                RaiseRecEvent("PelviVel.Recording.Event.RCRecording.RecordingTagged", play.Clip.ClipID,
                    new RCParam("PelviVel.Recording.Event.Param.RecordingTagType.String", tagType),
                    new RCParam("PelviVel.Recording.Event.Param.RecordingTagData.String", tagData));
            }
        }

        // The job must exist and its device be accessible; the entry returns the clip ID it tagged
        // or null when nothing is being recorded, in which case false is returned and no event is
        // raised.
        [RCPermission("PelviVel.Recording.Permission.CanTagRecording")]
        bool IRCRecorder.TagRecording(string token, string jobID, string tagType, string tagData)
        {
            DateTime createTimeUTC = DateTime.UtcNow;

            ParamCheck.NotNullOrEmpty(jobID);
            ParamCheck.NotNullOrEmpty(tagType);

            using (Authenticate(token))
            {
                using (SyncRoot.Enter())
                {
                    // Check that the job exists
                    RecJobEntry jobEntry = m_jobs[jobID] as RecJobEntry;
                    ParamCheck.NotNull(jobEntry);

                    // Check that we have access to this job
                    CheckCanAccess(jobEntry.Job.DeviceID);

                    // Attempt the tag
                    string clipID = jobEntry.TagRecording(UserID, createTimeUTC, tagType, tagData);
                    if (clipID == null)
                    {
                        // No recording being saved at this time
                        return false;
                    }

                    RaiseRecEvent("PelviVel.Recording.Event.RCRecording.RecordingTagged", clipID,
                        new RCParam("PelviVel.Recording.Event.Param.RecordingTagType.String", tagType),
                        new RCParam("PelviVel.Recording.Event.Param.RecordingTagData.String", tagData));
                }

                return true;
            }
        }

        // Session counts come from the recorder and player; free space comes from
        // GetAvailableDiskSpace, which reports 0 on failure.
        [RCPermission("PelviVel.Recording.Permission.CanGetStatus")]
        RCRecStatus IRCRecorder.GetStatus(string token)
        {
            using (Authenticate(token))
            {
                return new RCRecStatus(
                    m_recorder.GetMaxActiveSessionCount(), m_recorder.GetCurrentActiveSessionCount(),
                    m_player.GetMaxSessionCount(), m_player.GetCurrentSessionCount(),
                    GetAvailableDiskSpace());
            }
        }

        // Builds the metadata search pattern from the query flags: play tags alone add the
        // PLAYBACK suffix, recording tags alone add RECORDING, both give a two-way pattern, and
        // neither throws ArgumentException.
        [RCPermission("PelviVel.Recording.Permission.CanQueryTags")]
        RCRecTag[] IRCRecorder.QueryTags(string token, RCRecTagQuery query)
        {
            using (Authenticate(token))
            {
                string tagToken = string.Format("\\[{0}", TagToken);
                if (query.PlayTags)
                {
                    if (query.RecTags)
                    {
                        tagToken = tagToken + " (PLAYBACK)|(RECORDING)\\]";
                    }
                    else
                    {
                        tagToken = tagToken + " PLAYBACK\\]";
                    }
                }
                else if (query.RecTags)
                {
                    tagToken = tagToken + " RECORDING\\]";
                }
                else
                {
                    throw new ArgumentException("Query must be for one of recording tags or play tags");
                }

                NmrRecSet result = null;
                // A single-clip query searches one recording with no date limits; otherwise
                // GetSessionsByState is searched with the same pattern.
                if (query.SingleClip)
                {
                    result = m_database.GetSessionMetaData(query.RecID,
                        DateTime.MinValue, DateTime.MaxValue, // We don't want date limits for one clip
                        tagToken, NmrMetaFlags.WholeWord);
                }
                else
                {
                    result = m_database.GetSessionsByState(true, true,
                        null, null, tagToken, NmrMetaFlags.WholeWord);
                }

                // Need to do duplicate regex here so we can check creation time etc
                Regex tagRegex = new Regex("\\[RapidCCTV_TAG ((?<play>PLAYBACK)|(?<rec>RECORDING))\\]\\[(?<tagTicks>[0-9]+)\\]\\[(?<createTicks>[0-9]+)\\]\\[(?<userID>[a-zA-Z0-9]+)\\]\\[(?<tagType>[a-zA-Z0-9]+)\\](?<tag>.*)$");

                // Gather regex results
                ArrayList tagList = new ArrayList();
                foreach (NmrRecSet.MetaDataRow metaData in result.MetaData)
                {
                    Match match = tagRegex.Match(metaData.MetaData);
                    if (match.Success)
                    {
                        // Build the return data
                        DateTime tagTime = new DateTime(long.Parse(match.Groups["tagTicks"].Value));
                        DateTime createTime = new DateTime(long.Parse(match.Groups["createTicks"].Value));

                        DateTime testTime;
                        // CreationTime selects whether the date range filters on when the tag was
                        // made or on the moment it marks.
                        if (query.CreationTime)
                        {
                            testTime = createTime;
                        }
                        else
                        {
                            testTime = tagTime;
                        }

                        // Max and min sentinels leave that end open; both bounds are inclusive, so
                        // StartUTC at its minimum and EndUTC at 10:00 keeps every tag at or before
                        // 10:00.
                        if (RCObject.IsMaxDateTime(query.EndUTC) || query.EndUTC >= testTime)
                        {
                            if (RCObject.IsMinDateTime(query.StartUTC) || query.StartUTC <= testTime)
                            {
                                try
                                {
                                    // Clip lookup also enforces device access; a null clip or a
                                    // thrown error only drops this tag.
                                    RCRecClip clip = IThis.GetClipInfo(token, metaData.RecID);
                                    if (clip == null)
                                    {
                                        LOG.WARN(true, "Failed to get clip info");
                                        continue;
                                    }

                                    RCRecTag outTag = new RCRecTag(tagTime, createTime, match.Groups["userID"].Value, match.Groups["tagType"].Value, match.Groups["tag"].Value, clip, match.Groups["rec"].Success);
                                    tagList.Add(outTag);
                                }
                                catch (Exception e)
                                {
                                    LOG.WARN(true, "Failed to get clip information: {0}", e.Message);
                                }
                            }
                        }
                    }
                }
                return (RCRecTag[])tagList.ToArray(typeof(RCRecTag));
            }
        }

        // Opening and closing the source file checks it is readable, and fails before any progress
        // entry exists. The clip is imported into the current recording directory, and the
        // progress entry is removed only if one was created.
        [RCPermission("PelviVel.Recording.Permission.CanImportClips")]
        string IRCRecorder.ImportClip(string token, string uncpath, string progressID)
        {
            using (Authenticate(token))
            {
                // Check import source is OK
                File.OpenRead(uncpath).Close();

                // Add progress if required
                ProgressUpdateHandler progress = null;
                if (progressID != null && progressID != string.Empty)
                {
                    CreateProgress(progressID, Resources.ImportingClipMsg);
                    progress = new ProgressUpdateHandler(OnProgressUpdate);
                }

                string destDir = GetParam("PelviVel.Recording.Param.RecordingDirectory.String").AsString;
                try
                {
                    // Import the clip
                    string recId = m_recorder.ImportSession(
                        uncpath, destDir, progress, progressID);

                    // Now fetch the clipID for this recording
                    return ClipIDFromRecID(recId);
                }
                finally
                {
                    if (progress != null)
                    {
                        RemoveProgress(progressID);
                    }
                }
            }
        }

        // The UTC bounds are converted to local time for the SDK. A temporary segment is cut,
        // exported whole, then deleted in finally; a delete failure is only logged so it doesn't
        // replace an export error.
        [RCPermission("PelviVel.Recording.Permission.CanExportClips")]
        void IRCRecorder.ExportPartialClip(string token, string clipID, DateTime startUTC, DateTime endUTC, string uncPath, string progressID)
        {
            using (Authenticate(token))
            {
                // Check access for this clip
                ParamCheck.NotNullOrEmpty(clipID);
                ParamCheck.NotNullOrEmpty(uncPath);
                IThis.GetClipInfo(token, clipID);

                // Check access to the destination
                ParamCheck.CanCreateWritableDirectory(Path.GetDirectoryName(uncPath));

                // Add progress if required
                ProgressUpdateHandler progress = null;
                if (progressID != null && progressID != string.Empty)
                {
                    CreateProgress(progressID, Resources.ExportingClipMsg);
                    progress = new ProgressUpdateHandler(OnProgressUpdate);
                }

                try
                {
                    string tempClip = m_recorder.CreateSegmentEx(clipID, startUTC.ToLocalTime(), endUTC.ToLocalTime(), null);
                    try
                    {
                        m_recorder.ExportSession(tempClip, uncPath, DateTime.MinValue, DateTime.MaxValue, // Large range means whole clip
                            progress, progressID, FileFormat.Proprietary, SignalFormat.Video, progressID, null);
                    }
                    finally
                    {
                        try
                        {
                            m_recorder.DeleteSession(tempClip);
                        }
                        catch (Exception e)
                        {
                            LOG.ERROR(true, "Failed to delete extracted clip: {0}", e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, "Failed to export clip '{0}': {1}", clipID, e.Message);
                    throw;
                }
                finally
                {
                    // Remove progress
                    RemoveProgress(progressID);
                }
            }
        }
        #endregion

        #region IRCServerEventSink Members

        // Handles device removal under SyncRoot. An event without a device ID parameter is logged
        // and ignored. Matching jobs are finished in one pass and removed in a second, because the
        // Hashtable cannot be changed while its Values are being enumerated.
        void IRCServerEventSink.SendEvent(RCEvent evt)
        {
            using (SyncRoot.Enter())
            {
                // If a source device was removed, we need to stop recording on that source
                switch (evt.EventType)
                {
                    case "PelviVel.Devices.Event.DeviceRemoved":
                        // Get device ID
                        RCParam deviceParam = evt["PelviVel.Devices.Event.Param.DeviceID.String"];
                        if (deviceParam == null)
                        {
                            LOG.WARN(true, "RCDevice removal event has no device ID");
                            return;
                        }

                        // Kill any jobs for the device that was removed
                        ArrayList jobsToRemove = new ArrayList();

                        foreach (RecJobEntry entry in m_jobs.Values)
                        {
                            // Check if the job was associated with the device
                            if (entry.Job.DeviceID == deviceParam.AsString)
                            {
                                entry.Finish();
                                jobsToRemove.Add(entry.Job.JobID);
                            }
                        }

                        // Remove the jobs we deleted
                        foreach (string jobToRemoveID in jobsToRemove)
                        {
                            m_jobs.Remove(jobToRemoveID);
                            if (m_jobStore != null)
                            {
                                m_jobStore.RemoveJob(jobToRemoveID);
                            }
                        }
                        break;
                }
            }
        }

        // A new array on each call, naming the one server event SendEvent acts on.
        string[] IRCServerEventSink.HandledEvents
        {
            get
            {
                return new string[] { "PelviVel.Devices.Event.DeviceRemoved" };
            }
        }

        #endregion
    }
}
