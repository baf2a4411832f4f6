using System;
using JaldeMex.CCTV;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Client
{
    /// <summary>
    /// Client-side wrapper of the RCRecorder
    /// service.
    /// </summary>
    public class RCRecorderClient : RCServiceClient
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="client">The client that
        /// is accessing a resource service</param>
        /// <param name="service">The kind of service
        /// accessed by the client</param>
        public RCRecorderClient(RCServerClient client,
            IRCClientService service)
            : base(client, typeof(IRCRecorder), service)
        {
        }
        #endregion

        #region Events

        /// <summary>
        /// These keys name the handler lists kept by the base class; OnEvent raises each one by the
        /// same constant, so a key must not be renamed on one side only.
        /// </summary>
        private const string RecordingTaggedEvent = "RecordingTagged";
        private const string RecordingSourceClosedEvent = "RecordingSourceClosed";
        private const string RecordingDeletedEvent = "RecordingDeleted";
        private const string JobCreatedEvent = "JobCreated";
        private const string RecordingStartedEvent = "RecordingStarted";
        private const string RecordingStoppedEvent = "RecordingStopped";
        private const string JobFinishedEvent = "JobFinished";
        private const string DiskSpaceLowEvent = "DiskSpaceLow";
        private const string DiskSpaceCriticalEvent = "DiskSpaceCritical";

        /// <summary>
        /// The key reads "RecordingStartChanged" while the server event type mapped to it in
        /// OnEvent ends in "StartChange"; the two strings are separate and either can change alone.
        /// </summary>
        private const string RecordingStartChangeEvent = "RecordingStartChanged";


        /// <summary>
        /// Notification that a recording is low on disk space.
        /// </summary>
        /// <remarks>
        /// Recorders are required to throw these events whenever free
        /// disk space falls below a certain threshold.
        /// </remarks>
        public event RCDiskSpaceEventHandler DiskSpaceLow
        {
            // Handlers are stored under a string key in the base class, not in a field, so
            // subscribers of different events never mix as long as the keys differ.
            add { AddHandler(DiskSpaceLowEvent, value); }
            remove { RemoveHandler(DiskSpaceLowEvent, value); }
        }

        /// <summary>
        /// Notification that a recording is critically low on disk space.
        /// </summary>
        /// <remarks>
        /// Recorders are required to throw these events whenever free
        /// disk space falls below a certain threshold.
        /// </remarks>
        public event RCDiskSpaceEventHandler DiskSpaceCritical
        {
            add { AddHandler(DiskSpaceCriticalEvent, value); }
            remove { RemoveHandler(DiskSpaceCriticalEvent, value); }
        }
        
        /// <summary>
        /// Notification that one or more recordings had their primary encoding
        /// source shutdown unexpectedly.
        /// </summary>
        public event RCRecEventHandler RecordingSourceClosed
        {
            add { AddHandler(RecordingSourceClosedEvent, value); }
            remove { RemoveHandler(RecordingSourceClosedEvent, value); }
        }
        /// <summary>
        /// Notification during a recording deletion attempt.
        /// </summary>
        /// <remarks>
        /// These events may be thrown while attempting a DeleteRecordings call, regardless
        /// of whether the attempt succeeds or fails.
        /// </remarks>
        public event RCRecEventHandler RecordingDeleted
        {
            add { AddHandler(RecordingDeletedEvent, value); }
            remove { RemoveHandler(RecordingDeletedEvent, value); }
        }
        /// <summary>
        /// Notification that a new recording job was created.
        /// </summary>
        public event RCRecEventHandler JobCreated
        {
            add { AddHandler(JobCreatedEvent, value); }
            remove { RemoveHandler(JobCreatedEvent, value); }
        }

        /// <summary>
        /// Raised when the server sends the StartChange event type; its arguments carry the job ID
        /// and, if present, the recording ID.
        /// </summary>
        public event RCRecEventHandler RecordingStartChanged
        {
            add { AddHandler(RecordingStartChangeEvent, value); }
            remove { RemoveHandler(RecordingStartChangeEvent, value); }
        }

        /// <summary>
        /// Notification of a recorder attempting to start a new recording.
        /// </summary>
        /// <remarks>
        /// For now the only way to track down errors resulting from starting a recording
        /// are through these event notifications and the application logs on the recorder host.
        /// </remarks>
        public event RCRecEventHandler RecordingStarted
        {
            add { AddHandler(RecordingStartedEvent, value); }
            remove { RemoveHandler(RecordingStartedEvent, value); }
        }

        /// <summary>
        /// Notification that a recording has completed.
        /// Recording has stopped.
        /// </summary>
        public event RCRecEventHandler RecordingStopped
        {
            add { AddHandler(RecordingStoppedEvent, value); }
            remove { RemoveHandler(RecordingStoppedEvent, value); }
        }

        /// <summary>
        /// Notification that a recording job has finished.
        /// </summary>
        /// <remarks>
        /// After a job finishes, new recordings cannot be added to that job,
        /// and the recorder server will begin consuming disk space if enough
        /// recordings on the server have been marked for deletion.
        /// </remarks>
        public event RCRecEventHandler JobFinished
        {
            add { AddHandler(JobFinishedEvent, value); }
            remove { RemoveHandler(JobFinishedEvent, value); }
        }

        /// <summary>
        /// Notification that new tag has been set to this entity.
        /// </summary>
        public event RCRecEventHandler RecordingTagged
        {
            add { AddHandler(RecordingTaggedEvent, value); }
            remove { RemoveHandler(RecordingTaggedEvent, value); }
        }
        /// <summary>
        /// Builds disk space arguments from the server event in the order free bytes, level,
        /// directory; the level is read as a 64-bit integer like the byte count.
        /// </summary>
        private RCDiskSpaceEventArgs DiskArgsFromEvent(RCEvent evt)
        {
            return new RCDiskSpaceEventArgs(evt["PelviVel.Recording.Event.Param.FreeDiskBytes.Integer"].AsInt64,
                                          evt["PelviVel.Recording.Event.Param.DiskEventLevel.Integer"].AsInt64,
                                          evt["PelviVel.Recording.Event.Param.DiskEventDir.String"].AsString);
        }

        /// <summary>
        /// Builds recording arguments; the job ID is always read, while the recording ID stays null
        /// when the event lacks that parameter, as job events may.
        /// </summary>
        private RCRecEventArgs ArgsFromEvent(RCEvent evt)
        {
            string jobID = evt["PelviVel.Recording.Event.Param.RecordJobID.String"].AsString;
            string recordingID = null;
            // The recording parameter is checked for null before use, unlike the job parameter
            // above, so job-level events without a recording still produce arguments.
            RCParam p = evt["PelviVel.Recording.Event.Param.RecordingID.String"];
            if (p != null)
            {
                recordingID = p.AsString;
            }
            return new RCRecEventArgs(jobID, recordingID);
        }

        /// <inheritdoc/>
        protected override void OnEvent(RCEvent evt)
        {
            // Maps each server event type to the local event key; handlers run through
            // CallEventAsync, so they must not assume they run on the thread that delivered the
            // event.
            switch (evt.EventType)
            {
                case "PelviVel.Recording.Event.RCRecording.RecordingTagged":
                    CallEventAsync(RecordingTaggedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.RCRecording.SourceShutdown":
                    CallEventAsync(RecordingSourceClosedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.RCRecording.Deleted":
                    CallEventAsync(RecordingDeletedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.RCRecJob.Created":
                    CallEventAsync(JobCreatedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.RCRecording.Started":
                    CallEventAsync(RecordingStartedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.RCRecording.Stopped":
                    CallEventAsync(RecordingStoppedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.RCRecJob.Finished":
                    CallEventAsync(JobFinishedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.DiskSpaceLow":
                    CallEventAsync(DiskSpaceLowEvent, DiskArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.DiskSpaceCritical":
                    CallEventAsync(DiskSpaceCriticalEvent, DiskArgsFromEvent(evt));
                    break;
                case "PelviVel.Recording.Event.RCRecording.StartChange":
                    CallEventAsync(RecordingStartChangeEvent, ArgsFromEvent(evt));
                    break;
                // Unknown event types are logged and dropped rather than thrown, so a newer server
                // sending extra events does not break this client.
                default:
                    LOG.WARN(true, "Not handling event: {0}", evt.EventType);
                    break;
            }
        }

        
        #endregion
        #region Service getter
        /// <summary>
        /// Typed view of the base service; the "as" cast yields null if the base holds some other
        /// interface, and every call below would then fail with a null reference.
        /// </summary>
        private IRCRecorder Service
        {
            get { return base.Service as IRCRecorder; }
        }
        #endregion
        #region Methods

        #region CanRecordDevice
        /// <summary>
        /// Begin an asynchronous call to CanRecordDevice.
        /// </summary>
        /// <param name="deviceID">ID of the device to record</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>Wait handle for the asychronous operation</returns>
        /// <seealso cref="IRCRecorder.CanRecordDevice"/>
        public IAsyncResult BeginCanRecordDevice(
            string deviceID,
            AsyncCallback callback, object asyncState)
        {
            // The method name string must match the synchronous method below, since BeginInvoke
            // and EndInvoke look the operation up by this name.
            return BeginInvoke(
                "CanRecordDevice", new object[] { deviceID },
                callback, asyncState);
        }

        /// <summary>
        /// Examines a device to see if the connected recorder supports recording for the device.
        /// Accepts or rejects device for recording on a given host based on the device configuration
        /// that defines which recorders are valid for each device.
        /// </summary>
        /// <param name="deviceID">ID of device to record</param>
        /// <returns><b>True</b> if the recorder supports recording for this device.</returns>
        /// <seealso cref="IRCRecorder.CanRecordDevice"/>
        public bool CanRecordDevice(string deviceID)
        {
            // Rejects null or empty IDs on the client before any server round trip.
            ParamCheck.NotNullOrEmpty(deviceID);
            return Service.CanRecordDevice(Token, deviceID);
        }

        /// <summary>
        /// Ends a call to CanRecordDevice.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public bool EndCanRecordDevice(IAsyncResult asyncResult)
        {
            // The cast unboxes directly, so the invoked method must return a bool; a null result
            // would throw here.
            return (bool)EndInvoke("CanRecordDevice", asyncResult);
        }
        #endregion
        #region CreateJob

        /// <summary>
        /// Gets a value indicating whether the
        /// <see cref="M:CreateJob"/> can be used.
        /// </summary>
        public bool CanCreateJob
        {
            get { return CanCallMethod("CreateJob"); }
        }

        /// <summary>
        /// Begins an asynchronous call to CreateJob.
        /// </summary>
        /// <param name="job">A recording job</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that references the 
        /// asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.CreateJob"/>
        public IAsyncResult BeginCreateJob(RCRecJob job,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "CreateJob", new object[] { job },
                callback, asyncState);
        }

        /// <summary>
        /// Creates a job.
        /// </summary>
        /// <param name="job">RCRecJob object describing
        /// the job for which recordings are made</param>
        /// <returns>The ID of the job</returns>
        /// <seealso cref="IRCRecorder.CreateJob"/>
        public string CreateJob(RCRecJob job)
        {
            // A null job is rejected before the log line, which reads job.JobID.
            ParamCheck.NotNull(job);
            LOG.INFO(true, "Starting job: {0}", job.JobID);
            return Service.CreateJob(Token, job);
        }

        /// <summary>
        /// Ends a call to CreateJob.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public string EndCreateJob(IAsyncResult asyncResult)
        {
            return EndInvoke("CreateJob", asyncResult) as string;
        }
        #endregion

        #region FinishJob
        /// <summary>
        /// Gets a value indicating whether <see cref="M:FinishJob"/> can be used.
        /// </summary>
        public bool CanFinishJob
        {
            get { return CanCallMethod("FinishJob"); }
        }

        /// <summary>
        /// Begins a call to FinishJob.
        /// </summary>
        /// <param name="jobID">The job ID</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>A reference to the asynchronous
        /// operation.</returns>
        /// <seealso cref="IRCRecorder.FinishJob"/>
        public IAsyncResult BeginFinishJob(string jobID,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "FinishJob", new object[] { jobID },
                callback, asyncState);
        }

        /// <summary>
        /// Finishes a recording job.
        /// </summary>
        /// <param name="jobID">The ID of the job</param>
        /// <seealso cref="IRCRecorder.FinishJob"/>
        public void FinishJob(string jobID)
        {
            ParamCheck.NotNullOrEmpty(jobID);
            LOG.INFO(true, "Finishing job: {0}", jobID);
            Service.FinishJob(Token, jobID);
        }

        /// <summary>
        /// Ends a call to FinishJob.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public void EndFinishJob(IAsyncResult asyncResult)
        {
            EndInvoke("FinishJob", asyncResult);
        }
        #endregion

        #region ImportClip
        /// <summary>
        /// Gets a value indicating whether <see cref="M:ImportClip"/> can be used.
        /// </summary>
        public bool CanImportClip
        {
            get { return CanCallMethod("ImportClip"); }
        }

        /// <summary>
        /// Begins a call to ImportClip.
        /// </summary>
        /// <param name="uncPath">The import path</param>
        /// <param name="handler">The progress handler to receive updates</param>
        /// <param name="userParam">User object passed to progress handler</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>A reference to the
        /// asynchronous operation.</returns>
        /// <seealso cref="IRCRecorder.ImportClip"/>
        public IAsyncResult BeginImportClip(string uncPath,
            RCProgressHandler handler, object userParam,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "ImportClip", new object[] { uncPath, handler, userParam },
                callback, asyncState);
        }

        /// <summary>
        /// Imports footage from a shared or local file path.
        /// </summary>
        /// <param name="uncPath">The path from which to import</param>
        /// <param name="handler">The progress handler to receive updates</param>
        /// <param name="userParam">User object passed to progress handler</param>
        /// <returns>The ID of the recording that was imported</returns>
        /// <seealso cref="IRCRecorder.ImportClip"/>
        public string ImportClip(string uncPath, RCProgressHandler handler, object userParam)
        {
            // The handler is required because a progress poller is always created; the path itself
            // is not checked and is passed to the server as given.
            ParamCheck.NotNull(handler);
            LOG.INFO(true, "Importing clip from path '{0}'", uncPath);
            // The poller's ProgressID lets the server report progress on this operation; the
            // poller is disposed in finally so it stops whether the import returns or throws.
            RCProgressPoller poller = new RCProgressPoller(Service, handler, userParam, this);
            try
            {
                return Service.ImportClip(Token, uncPath, poller.ProgressID);
            }
            finally
            {
                poller.Dispose();
            }
        }

        /// <summary>
        /// Ends a call to ImportClip.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public string EndImportClip(IAsyncResult asyncResult)
        {
            return (string)EndInvoke("ImportClip", asyncResult);
        }
        #endregion
        #region ExportClip

        /// <summary>
        /// Gets a value indicating whether the <see cref="M:ExportClip"/> can be used.
        /// </summary>
        public bool CanExportClip
        {
            get { return CanCallMethod("ExportClip"); }
        }

        /// <summary>
        /// Begin an asynchronous call to ExportClip.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <param name="uncPath">The export path</param>
        /// <param name="handler">The progress handler to receive updates</param>
        /// <param name="userParam">User object passed to progress handler</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that references 
        /// the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.ExportClip"/>
        public IAsyncResult BeginExportClip(string clipID, string uncPath,
            RCProgressHandler handler, object userParam,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "ExportClip", new object[] { clipID, uncPath, handler, userParam },
                callback, asyncState);
        }

        /// <summary>
        /// Exports a previously recorded clip as a "MetaMedia" file.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <param name="uncPath">The export path</param>
        /// <param name="handler">The progress handler to receive updates</param>
        /// <param name="userParam">User object passed to progress handler</param>
        /// <seealso cref="IRCRecorder.ExportClip"/>
        public void ExportClip(string clipID, string uncPath,
            RCProgressHandler handler, object userParam)
        {
            // Both the clip ID and handler are required, but the export path is passed through
            // unchecked.
            ParamCheck.NotNullOrEmpty(clipID);
            ParamCheck.NotNull(handler);
            LOG.INFO(true, "Exporting clip '{0}' to '{1}'", clipID, uncPath);
            RCProgressPoller poller = new RCProgressPoller(Service, handler, userParam, this);
            try
            {
                Service.ExportClip(Token, clipID, uncPath, poller.ProgressID);
            }
            finally
            {
                poller.Dispose();
            }
        }

        /// <summary>
        /// Ends a call to ExportClip.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public void EndExportClip(IAsyncResult asyncResult)
        {
            EndInvoke("ExportClip", asyncResult);
        }
        #endregion

        #region ExportPartialClip

        /// <summary>
        /// Gets a value indicating whether <see cref="M:ExportPartialClip"/> can be used.
        /// </summary>
        public bool CanExportPartialClip
        {
            get { return CanCallMethod("ExportPartialClip"); }
        }

        /// <summary>
        /// Begin an asynchronous call to ExportPartialClip.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <param name="startUTC">The beginning position of the clip to export</param>
        /// <param name="endUTC">The ending position of the clip to export</param>
        /// <param name="uncPath">The export path</param>
        /// <param name="handler">The progress handler to receive updates</param>
        /// <param name="userParam">User object passed to progress handler</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>A wait handle.</returns>
        public IAsyncResult BeginExportPartialClip(string clipID, DateTime startUTC, DateTime endUTC,
                                                    string uncPath, RCProgressHandler handler, object userParam, AsyncCallback callback, object asyncState)
        {
            // Argument order must match the ExportPartialClip signature, since BeginInvoke passes
            // the array positionally.
            object[] paramList = { clipID, startUTC, endUTC, uncPath, handler, userParam };
            return BeginInvoke("ExportPartialClip", paramList, callback, asyncState);
        }

        /// <summary>
        /// Exports a subset of a single recording to its original format or as a "MetaMedia" file.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <param name="startUTC">The beginning position of the clip to export</param>
        /// <param name="endUTC">The ending position of the clip to export</param>
        /// <param name="uncPath">The export path</param>
        /// <param name="handler">The progress handler to receive updates</param>
        /// <param name="userParam">User object passed to progress handler</param>
        public void ExportPartialClip(string clipID, DateTime startUTC, DateTime endUTC, 
            string uncPath, RCProgressHandler handler, object userParam)
        {
            ParamCheck.NotNullOrEmpty(clipID);
            ParamCheck.NotNull(handler);
            LOG.INFO(true, "Exporting clip '{0}' to '{1}'", clipID, uncPath);
            // Same poller pattern as ImportClip: created before the call so its ProgressID exists,
            // and disposed in finally on every exit path.
            RCProgressPoller poller = new RCProgressPoller(Service, handler, userParam, this);
            try
            {
                // The start and end times are passed on unchecked; ordering and range are left to
                // the server.
                Service.ExportPartialClip(Token, clipID, startUTC, endUTC, uncPath, poller.ProgressID);
            }
            finally
            {
                poller.Dispose();
            }
        }

        /// <summary>
        /// Ends a call to ExportPartialClip.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public void EndExportPartialClip(IAsyncResult asyncResult) { EndInvoke("ExportPartialClip", asyncResult); }
        #endregion

        #region QueryJobs
        /// <summary>
        /// Gets a value indicating whether the
        /// <see cref="M:QueryJobs"/> can be used.
        /// </summary>
        public bool CanQueryJobs
        {
            get { return CanCallMethod("QueryJobs"); }
        }

        /// <summary>
        /// Begin an asynchronous call to QueryJobs.
        /// </summary>
        /// <param name="query">Query object describing the
        /// type of jobs to return</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.QueryJobs"/>
        public IAsyncResult BeginQueryJobs(RCRecJobQuery query,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "QueryJobs", new object[] { query },
                callback, asyncState);
        }

        /// <summary>
        /// Get an array of recording jobs based on a criteria described by a <b>RCRecJobQuery</b> object.
        /// </summary>
        /// <param name="query">Query object describing the
        /// type of jobs to return</param>
        /// <returns>Array of recording jobs conforming to the criteria.</returns>
        /// <seealso cref="IRCRecorder.QueryJobs"/>
        public RCRecJob[] QueryJobs(RCRecJobQuery query)
        {
            ParamCheck.NotNull(query);
            LOG.INFO(true, "Listing RecordJobs");
            return Service.QueryJobs(Token, query);
        }

        /// <summary>
        /// Ends a call to QueryJobs.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecJob[] EndQueryJobs(IAsyncResult asyncResult)
        {
            return EndInvoke("QueryJobs", asyncResult) as RCRecJob[];
        }
        #endregion

        #region GetJobInfo

        /// <summary>
        /// Gets a value indicating whether <see cref="M:GetJobInfo"/> can be used.
        /// </summary>
        public bool CanGetJobInfo
        {
            get { return CanCallMethod("GetJobInfo"); }
        }

        /// <summary>
        /// Begin an asynchronous call to GetJobInfo.
        /// </summary>
        /// <param name="jobID">The job ID</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.GetJobInfo"/>
        public IAsyncResult BeginGetJobInfo(string jobID,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "GetJobInfo", new object[] { jobID },
                callback, asyncState);
        }

        /// <summary>
        /// Retrieve the information about a recording job as a <b>RCRecJob</b> object.
        /// </summary>
        /// <param name="jobID">The job ID</param>
        /// <returns>Recording job object.</returns>
        /// <seealso cref="IRCRecorder.GetJobInfo"/>
        public RCRecJob GetJobInfo(string jobID)
        {
            ParamCheck.NotNullOrEmpty(jobID);
            LOG.INFO(true, "Getting job information for: {0}", jobID);
            return Service.GetJobInfo(Token, jobID);
        }

        /// <summary>
        /// Ends a call to GetJobInfo.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecJob EndGetJobInfo(IAsyncResult asyncResult)
        {
            return EndInvoke("GetJobInfo", asyncResult) as RCRecJob;
        }
        #endregion

        #region GetClipInfo
        /// <summary>
        /// Gets a value indicating whether <see cref="M:GetClipInfo"/> can be used.
        /// </summary>
        public bool CanGetClipInfo
        {
            get { return CanCallMethod("GetClipInfo"); }
        }

        /// <summary>
        /// Begin an asynchronous call to GetClipInfo.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.GetClipInfo"/>
        public IAsyncResult BeginGetClipInfo(string clipID,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "GetClipInfo", new object[] { clipID },
                callback, asyncState);
        }

        /// <summary>
        /// Retrieve the information about a clip as a <b>RCRecClip</b> object.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <returns>Recording clip object.</returns>
        /// <seealso cref="IRCRecorder.GetClipInfo"/>
        public RCRecClip GetClipInfo(string clipID)
        {
            ParamCheck.NotNullOrEmpty(clipID);
            LOG.INFO(true, "Getting clip info for: {0}", clipID);
            return Service.GetClipInfo(Token, clipID);
        }

        /// <summary>
        /// Ends a call to GetClipInfo.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecClip EndGetClipInfo(IAsyncResult asyncResult)
        {
            return EndInvoke("GetClipInfo", asyncResult) as RCRecClip;
        }
        #endregion

        #region QueryClips
        /// <summary>
        /// Gets a value indicating whether the <see cref="M:QueryClips"/> can be used.
        /// </summary>
        public bool CanQueryClips
        {
            get { return CanCallMethod("QueryClips"); }
        }

        /// <summary>
        /// Begin an asynchronous call to QueryClips.
        /// </summary>
        /// <param name="query">Query object describing the clip types to return</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.QueryClips"/>
        public IAsyncResult BeginQueryClips(RCRecClipQuery query,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "QueryClips", new object[] { query },
                callback, asyncState);
        }

        /// <summary>
        /// Get an array of recording clips based on a criteria described by
        /// an RCRecClipQuery object.
        /// </summary>
        /// <param name="query">Query object describing the clip to return</param>
        /// <returns>Array of recording clips conforming to the criteria</returns>
        /// <seealso cref="IRCRecorder.QueryClips"/>
        public RCRecClip[] QueryClips(RCRecClipQuery query)
        {
            ParamCheck.NotNull(query);
            LOG.DEBUG(true, "Listing recordings");
            return Service.QueryClips(Token, query);
        }

        /// <summary>
        /// Ends a call to QueryClips.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecClip[] EndQueryClips(IAsyncResult asyncResult)
        {
            return EndInvoke("QueryClips", asyncResult) as RCRecClip[];
        }
        #endregion

        #region DeleteClips
        /// <summary>
        /// Gets a value indicating whether <see cref="M:DeleteClips"/> can be used.
        /// </summary>
        public bool CanDeleteClips
        {
            get { return CanCallMethod("DeleteClips"); }
        }

        /// <summary>
        /// Begin an asynchronous call to DeleteClips.
        /// </summary>
        /// <param name="clipIDs">Array listing the IDs of the clips to delete</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.DeleteClips"/>
        public IAsyncResult BeginDeleteClips(string[] clipIDs,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "DeleteClips", new object[] { clipIDs },
                callback, asyncState);
        }

        /// <summary>
        /// Delete clips from the recorder based on their clip ids.
        /// </summary>
        /// <param name="clipIDs">Array listing the IDs of the clips to delete</param>
        /// <seealso cref="IRCRecorder.DeleteClips"/>
        public void DeleteClips(string[] clipIDs)
        {
            ParamCheck.NotNull(clipIDs);
            // An empty array returns at once without a server call, so no RecordingDeleted events
            // are raised for it.
            if (clipIDs.Length == 0) return;
            LOG.INFO(true, "Deleting {0} recordings", clipIDs.Length);
            Service.DeleteClips(Token, clipIDs);
        }

        /// <summary>
        /// Ends a call to DeleteClips.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public void EndDeleteClips(IAsyncResult asyncResult)
        {
            EndInvoke("DeleteClips", asyncResult);
        }
        #endregion

        #region CreatePlayback
        /// <summary>
        /// Gets a value indicating whether <see cref="M:CreatePlayback"/> can be used.
        /// </summary>
        public bool CanCreatePlayback
        {
            get { return CanCallMethod("CreatePlayback"); }
        }

        /// <summary>
        /// Begin an asynchronous call to CreatePlayback.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.CreatePlayback"/>
        public IAsyncResult BeginCreatePlayback(string clipID,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "CreatePlayback", new object[] { clipID },
                callback, asyncState);
        }

        /// <summary>
        /// Creates a playback object from a recording clip.
        /// </summary>
        /// <param name="clipID">The recording clip ID</param>
        /// <returns>An RCRecPlay
        /// object if a valid recording clip is provided.</returns>
        /// <seealso cref="IRCRecorder.CreatePlayback"/>
        public RCRecPlay CreatePlayback(string clipID)
        {
            ParamCheck.NotNullOrEmpty(clipID);
            LOG.INFO(true, "Creating playback for clip: {0}", clipID);
            // In-process results are returned as given; for a remote server the playback is
            // rewritten to point at the server address on the default playback port.
            RCRecPlay result = Service.CreatePlayback(Token, clipID);
            if (result != null && !ServerRef.InProcess)
            {
                result = RCRecPlay.MakeRemote(result, ServerRef.Address, DefaultPlaybackPort);
            }
            return result;
        }
        /// <summary>Default port on which to reconnect to playback servers.</summary>
        private const int DefaultPlaybackPort = 554;

        /// <summary>
        /// Ends a call to CreatePlayback.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecPlay EndCreatePlayback(IAsyncResult asyncResult)
        {
            return EndInvoke("CreatePlayback", asyncResult) as RCRecPlay;
        }
        #endregion

        #region ListPlaybacks
        /// <summary>
        /// Gets a value indicating whether <see cref="M:ListPlaybacks"/> can be used.
        /// </summary>
        public bool CanListPlaybacks
        {
            get { return CanCallMethod("ListPlaybacks"); }
        }

        /// <summary>
        /// Begin an asynchronous call to ListPlaybacks.
        /// </summary>
        /// <param name="recIDFilter">Optional filter criteria</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.ListPlaybacks"/>
        public IAsyncResult BeginListPlaybacks(string recIDFilter,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "ListPlaybacks", new object[] { recIDFilter },
                callback, asyncState);
        }

        /// <summary>
        /// Get an array listing the IDs of live playbacks. An optional recording ID may be provided to
        /// filter the list to a particular recording.
        /// </summary>
        /// <param name="recIDFilter">Optional filter criteria</param>
        /// <returns>Array of playback info.</returns>
        /// <seealso cref="IRCRecorder.ListPlaybacks"/>
        public RCRecPlay[] ListPlaybacks(string recIDFilter)
        {
            // No filter check here: a null filter lists all playbacks. The log text has no space
            // before "for", so filtered output runs the words together.
            LOG.INFO(true, "Listing playbacks{0}", recIDFilter == null ? "" : "for " + recIDFilter);
            RCRecPlay[] result = Service.ListPlaybacks(Token, recIDFilter);
            // Each element is replaced in place in the returned array, so the caller gets the
            // remote form of every playback.
            if (result != null && !ServerRef.InProcess)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = RCRecPlay.MakeRemote(result[i], ServerRef.Address, DefaultPlaybackPort);
                }
            }
            return result;
        }

        /// <summary>
        /// Ends a call to ListPlaybacks.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecPlay[] EndListPlaybacks(IAsyncResult asyncResult)
        {
            return EndInvoke("ListPlaybacks", asyncResult) as RCRecPlay[];
        }
        #endregion

        #region GetPlaybackInfo
        /// <summary>
        /// Gets a value indicating whether <see cref="M:GetPlaybackInfo"/> can be used.
        /// </summary>
        public bool CanGetPlaybackInfo
        {
            get { return CanCallMethod("GetPlaybackInfo"); }
        }

        /// <summary>
        /// Begin an asynchronous call to GetPlaybackInfo.
        /// </summary>
        /// <param name="playID">The playback session ID</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.GetPlaybackInfo"/>
        public IAsyncResult BeginGetPlaybackInfo(string playID,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "GetPlaybackInfo", new object[] { playID },
                callback, asyncState);
        }

        /// <summary>
        /// Get information about a playback as an RCRecPlay object.
        /// </summary>
        /// <param name="playID">The playback session ID</param>
        /// <returns>RCRecPlay object.</returns>
        /// <seealso cref="IRCRecorder.GetPlaybackInfo"/>
        public RCRecPlay GetPlaybackInfo(string playID)
        {
            ParamCheck.NotNullOrEmpty(playID);
            LOG.INFO(true, "Getting playback info for: {0}", playID);
            RCRecPlay result = Service.GetPlaybackInfo(Token, playID);
            // Same remote rewrite as CreatePlayback, so addresses from either path agree.
            if (result != null && !ServerRef.InProcess)
            {
                result = RCRecPlay.MakeRemote(result, ServerRef.Address, DefaultPlaybackPort);
            }
            return result;
        }

        /// <summary>
        /// Ends a call to GetPlaybackInfo.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecPlay EndGetPlaybackInfo(IAsyncResult asyncResult)
        {
            return EndInvoke("GetPlaybackInfo", asyncResult) as RCRecPlay;
        }
        #endregion

        #region ClosePlayback
        /// <summary>
        /// Gets a value indicating whether <see cref="M:ClosePlayback"/> can be used.
        /// </summary>
        public bool CanClosePlayback
        {
            get { return CanCallMethod("ClosePlayback"); }
        }

        /// <summary>
        /// Begin an asynchronous call to ClosePlayback.
        /// </summary>
        /// <param name="playID">The playback session ID</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.ClosePlayback"/>
        public IAsyncResult BeginClosePlayback(string playID,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "ClosePlayback", new object[] { playID },
                callback, asyncState);
        }

        /// <summary>
        /// Close a playback session. Playback object must have been created by a previous
        /// call to CreatePlayback.
        /// </summary>
        /// <param name="playID">The playback session ID</param>
        /// <seealso cref="IRCRecorder.ClosePlayback"/>
        public void ClosePlayback(string playID)
        {
            ParamCheck.NotNullOrEmpty(playID);
            LOG.INFO(true, "Closing playback: {0}", playID);
            Service.ClosePlayback(Token, playID);
        }

        /// <summary>
        /// Ends a call to ClosePlayback.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public void EndClosePlayback(IAsyncResult asyncResult)
        {
            EndInvoke("ClosePlayback", asyncResult);
        }
        #endregion

        #region TagRecording
        /// <summary>
        /// Gets a value indicating whether <see cref="M:TagRecording"/> can be used.
        /// </summary>
        public bool CanTagRecording
        {
            get { return CanCallMethod("TagRecording"); }
        }

        /// <summary>
        /// Begin an asynchronous call to TagRecording.
        /// </summary>
        /// <param name="jobID">ID of a recording job</param>
        /// <param name="tagType">Tag type</param>
        /// <param name="tagData">Tag data</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.TagRecording"/>
        public IAsyncResult BeginTagRecording(string jobID,
            string tagType, string tagData,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "TagRecording", new object[] { jobID, tagType, tagData },
                callback, asyncState);
        }

        /// <summary>
        /// Creates a tag for a recording job.
        /// </summary>
        /// <param name="jobID">ID of a recording job</param>
        /// <param name="tagType">Tag type</param>
        /// <param name="tagData">Tag data</param>
        /// <seealso cref="IRCRecorder.TagRecording"/>
        public void TagRecording(string jobID, string tagType, string tagData)
        {
            // Only the job ID is checked; tag type and tag data may be null or empty and go to the
            // server as given.
            ParamCheck.NotNullOrEmpty(jobID);
            Service.TagRecording(Token, jobID, tagType, tagData);
        }

        /// <summary>
        /// Ends a call to TagRecording.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public void EndTagRecording(IAsyncResult asyncResult)
        {
            EndInvoke("TagRecording", asyncResult);
        }
        #endregion

        #region TagPlayback
        /// <summary>
        /// Gets a value indicating whether <see cref="M:TagPlayback"/> can be used.
        /// </summary>
        public bool CanTagPlayback
        {
            get { return CanCallMethod("TagPlayback"); }
        }

        /// <summary>
        /// Begin an asynchronous call to TagPlayback.
        /// </summary>
        /// <param name="playID">Playback session ID</param>
        /// <param name="tagType">Tag type</param>
        /// <param name="tagData">Tag data</param>
        /// <param name="tagTimeUTC">Time of the tag</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.TagPlayback"/>
        public IAsyncResult BeginTagPlayback(string playID,
            string tagType, string tagData, DateTime tagTimeUTC,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "TagPlayback", new object[] { playID, tagType, tagData, tagTimeUTC },
                callback, asyncState);
        }

        /// <summary>
        /// Creates a tag for a playback.
        /// </summary>
        /// <param name="playID">Playback session ID</param>
        /// <param name="tagType">Tag type</param>
        /// <param name="tagData">Tag data</param>
        /// <param name="tagTimeUTC">Time of the tag</param>
        /// <seealso cref="IRCRecorder.TagPlayback"/>
        public void TagPlayback(string playID,
            string tagType, string tagData, DateTime tagTimeUTC)
        {
            ParamCheck.NotNullOrEmpty(playID);
            Service.TagPlayback(Token, playID, tagType, tagData, tagTimeUTC);
        }

        /// <summary>
        /// Ends a call to TagPlayback.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public void EndTagPlayback(IAsyncResult asyncResult)
        {
            EndInvoke("TagPlayback", asyncResult);
        }
        #endregion

        #region QueryTags
        /// <summary>
        /// Gets a value indicating whether <see cref="M:QueryTags"/> can be used.
        /// </summary>
        public bool CanQueryTags
        {
            get { return CanCallMethod("QueryTags"); }
        }

        /// <summary>
        /// Begin an asynchronous call to QueryTags.
        /// </summary>
        /// <param name="query">Describes the type of tags to query</param>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that 
        /// references the asynchronous call.</returns>
        /// <seealso cref="IRCRecorder.QueryTags"/>
        public IAsyncResult BeginQueryTags(RCRecTagQuery query,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "QueryTags", new object[] { query },
                callback, asyncState);
        }

        /// <summary>
        /// Queries for recording tags.
        /// </summary>
        /// <param name="query">Describes the type of tags to query</param>
        /// <returns>Array of tags matching the query.</returns>
        /// <seealso cref="IRCRecorder.QueryTags"/>
        public RCRecTag[] QueryTags(RCRecTagQuery query)
        {
            ParamCheck.NotNull(query);
            return Service.QueryTags(Token, query);
        }

        /// <summary>
        /// Ends a call to QueryTags.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecTag[] EndQueryTags(IAsyncResult asyncResult)
        {
            return EndInvoke("QueryTags", asyncResult) as RCRecTag[];
        }
        #endregion

        #region GetStatus

        /// <summary>
        /// Begins an asynchronous call to GetStatus.
        /// </summary>
        /// <param name="callback">User callback to notify upon operation completion</param>
        /// <param name="asyncState">User object passed to callback</param>
        /// <returns>An IAsyncResult that
        /// references the asynchronous call.</returns>
        public IAsyncResult BeginGetStatus(
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke(
                "GetStatus", new object[] { },
                callback, asyncState);
        }

        /// <summary>
        /// Gets the current status of the recording service.
        /// </summary>
        /// <returns>An RCRecStatus object describing the status
        /// of the recording service.</returns>
        public RCRecStatus GetStatus()
        {
            // Takes no arguments apart from the session token and does no logging, unlike the
            // other synchronous calls.
            return Service.GetStatus(Token);
        }

        /// <summary>
        /// Ends a call to GetStatus.
        /// </summary>
        /// <param name="asyncResult">The wait handle</param>
        public RCRecStatus EndGetStatus(IAsyncResult asyncResult)
        {
            return EndInvoke("GetStatus", asyncResult) as RCRecStatus;
        }
        #endregion

        #endregion
    }
}
