/*
 * Text keys for the recording component, plus the RCRecMode enum. Each key is its class's Root
 * plus a suffix, and EventParams and Params keys end with a type word such as String, Integer,
 * TimeSpan, StringArray or Bool. Events sit under sub-roots for playbacks, recordings and jobs. As
 * consts, the values are copied into callers at compile time, so callers must be rebuilt after a
 * change.
 */
namespace JaldeMex.CCTV {
    using System;

    public static class RCRecConst {
        public const string ComponentName          = "PelviVel.Recording";
        /// <summary>
        /// Same text as ComponentName, "PelviVel.Recording", but a separate constant.
        /// </summary>
        [RCLocalizable(false)]
        public const string RecorderLicense        = "PelviVel.Recording";
        public static class EventParams {
            public const string Root                   = "PelviVel.Recording.Event.Param";
            /// <summary>
            /// The field is JobID but the value carries RecordJobID:
            /// "PelviVel.Recording.Event.Param.RecordJobID.String".
            /// </summary>
            public const string JobID                  = Root + ".RecordJobID.String";
            public const string RecordingID            = Root + ".RecordingID.String";
            public const string PlayID                 = Root + ".PlayID.String";
            /// <summary>
            /// FreeDiskBytes and DiskEventLevel use the Integer suffix, while DiskEventDir and
            /// UncDirPath use String.
            /// </summary>
            public const string FreeDiskBytes          = Root + ".FreeDiskBytes.Integer";
            public const string DiskEventLevel         = Root + ".DiskEventLevel.Integer";
            public const string DiskEventDir           = Root + ".DiskEventDir.String";
            public const string UncDirPath             = Root + ".UncDirPath.String";
            /// <summary>
            /// The only StringArray key in this class.
            /// </summary>
            public const string ExportedFileNames      = Root + ".ExportedFileNames.StringArray";
            public const string RecordingTagType       = Root + ".RecordingTagType.String";
            public const string RecordingTagData       = Root + ".RecordingTagData.String";
            public const string PartitionInfo          = Root + ".PartitionInfo.String";
        }
        public static class Events {
            public const string Root                       = "PelviVel.Recording.Event";
            /// <summary>
            /// The disk space events sit directly under Root, as
            /// "PelviVel.Recording.Event.DiskSpaceCritical" and
            /// "PelviVel.Recording.Event.DiskSpaceLow".
            /// </summary>
            public const string DiskSpaceCritical          = Root + ".DiskSpaceCritical";
            public const string DiskSpaceLow               = Root + ".DiskSpaceLow";

            /// <summary>
            /// Sub-root named RCRecPlay, so PlayCreated is
            /// "PelviVel.Recording.Event.RCRecPlay.Created". The recording and job groups below
            /// follow the same shape with RCRecording and RCRecJob.
            /// </summary>
            public const string PlayRoot                   = Root + ".RCRecPlay";
            public const string PlayCreated                = PlayRoot + ".Created";
            public const string PlayClosed                 = PlayRoot + ".Closed";
            public const string PlayStarted                = PlayRoot + ".Started";
            public const string PlayStopped                = PlayRoot + ".Stopped";

            public const string RecordingRoot              = Root + ".RCRecording";
            public const string RecordingCreated           = RecordingRoot + ".Created";
            public const string RecordingStarted           = RecordingRoot + ".Started";
            public const string RecordingStartChange       = RecordingRoot + ".StartChange";
            public const string RecordingStopped           = RecordingRoot + ".Stopped";
            public const string RecordingFinished          = RecordingRoot + ".Finished";
            public const string RecordingDeleted           = RecordingRoot + ".Deleted";
            /// <summary>
            /// The field is RecordingSourceClosed but the value ends in SourceShutdown:
            /// "PelviVel.Recording.Event.RCRecording.SourceShutdown".
            /// </summary>
            public const string RecordingSourceClosed      = RecordingRoot + ".SourceShutdown";
            /// <summary>
            /// The suffix repeats Recording, giving
            /// "PelviVel.Recording.Event.RCRecording.RecordingTagged".
            /// </summary>
            public const string RecordingTagged            = RecordingRoot + ".RecordingTagged";

            public const string JobRoot                    = Root + ".RCRecJob";
            public const string JobCreated                 = JobRoot + ".Created";
            public const string JobStarted                 = JobRoot + ".Started";
            public const string JobFinished                = JobRoot + ".Finished";
        }
        public static class Params {
            public const string Root                   = "PelviVel.Recording.Param";
            public const string RtspServerAddress      = Root + ".RtspServerAddress.String";
            public const string SdkConfigFile          = Root + ".SdkConfigFile.String";
            /// <summary>
            /// Timing parameters use the TimeSpan suffix, for example
            /// "PelviVel.Recording.Param.SchedulerResolution.TimeSpan".
            /// </summary>
            public const string SchedulerResolution    = Root + ".SchedulerResolution.TimeSpan";
            public const string CleanupPeriod          = Root + ".CleanupPeriod.TimeSpan";
            public const string JobRestartRetryPeriod  = Root + ".JobRestartRetryPeriod.TimeSpan";
            public const string DiskSpaceCheckPeriod   = Root + ".DiskSpaceCheckPeriod.TimeSpan";
            /// <summary>
            /// The two disk space levels are Integer-suffixed parameter keys, separate from the
            /// DiskEventLevel event parameter key.
            /// </summary>
            public const string LowDiskSpaceLevel      = Root + ".LowDiskSpaceLevel.Integer";
            public const string CriticalDiskSpaceLevel = Root + ".CriticalDiskSpaceLevel.Integer";
            public const string RecordingDirectory     = Root + ".RecordingDirectory.String";
            public const string DbConnectionString     = Root + ".DbConnectionString.String";
            /// <summary>
            /// TranscodeEnabled and RTSPEnabled are the only Bool-suffixed keys in this class.
            /// </summary>
            public const string TranscodeEnabled       = Root + ".TranscodeEnabled.Bool";
            public const string RTSPEnabled            = Root + ".RTSPEnabled.Bool";
        }
        public static class Perms {
            public const string Root                       = "PelviVel.Recording.Permission";
            /// <summary>
            /// Permissions are plain Root-plus-name keys with no type suffix, for example
            /// "PelviVel.Recording.Permission.CanCreateJobs".
            /// </summary>
            public const string CanCreateJobs              = Root + ".CanCreateJobs";
            public const string CanStopJobs                = Root + ".CanStopJobs";
            public const string CanReadJobInfo             = Root + ".CanReadJobInfo";
            public const string CanReadClipInfo            = Root + ".CanReadClipInfo";
            public const string CanDeleteClips             = Root + ".CanDeleteClips";
            public const string CanExportClips             = Root + ".CanExportClips";
            public const string CanImportClips             = Root + ".CanImportClips";
            public const string CanPlayClips               = Root + ".CanPlayClips";
            public const string CanReadPlayInfo            = Root + ".CanReadPlayInfo";
            public const string CanTagRecording            = Root + ".CanTagRecording";
            public const string CanTagPlayback             = Root + ".CanTagPlayback";
            public const string CanQueryTags               = Root + ".CanQueryTags";
            public const string CanGetStatus               = Root + ".CanGetStatus";
        }
    } // RCRecConst

    /// <summary>
    /// Implicit values are Overwrite 0, Protect 1, Archive 2 and Default 3. Because Default is not
    /// 0, default(RCRecMode) and an unset field of this type are Overwrite, not Default. Reordering
    /// the members changes their numbers.
    /// </summary>
    public enum RCRecMode {
        Overwrite, Protect, Archive, Default
    }
}
