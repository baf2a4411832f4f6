/*
 * Text keys for the recognition component and the handler delegate for its events. Keys are
 * concatenated onto per-class Roots under "PelviVel.Recognition", with detector names, event
 * parameters, events, parameters and permissions each in a nested class. Parameter keys end with a
 * type word. Being const, the values are fixed into calling assemblies at compile time.
 */
namespace JaldeMex.CCTV {
    /// <summary>
    /// Handler shape taking a sender object and RCRecogEventArgs.
    /// </summary>
    public delegate void RCRecogEventHandler(
        object sender,
        RCRecogEventArgs e);

    /// <summary>
    /// Text keys for recognition. The licence key is "PelviVel.Analysis", unlike ComponentName.
    /// </summary>
    public static class RCRecogConst {
        public const string ComponentName          = "PelviVel.Recognition";
        [RCLocalizable(false)]
        public const string RecogLicense           = "PelviVel.Analysis";
        public static class Detectors {
            public const string Root                   = "PelviVel.Recognition.Detectors";
            /// <summary>
            /// Detector names are Root-based, for example ANPR resolves to
            /// "PelviVel.Recognition.Detectors.ANPR". Unknown is one of the four names.
            /// </summary>
            public const string ANPR                   = Root + ".ANPR";
            public const string Motion                 = Root + ".Motion";
            public const string Face                   = Root + ".Face";
            public const string Unknown                = Root + ".Unknown";
        }
        public static class EventParams {
            public const string Root                   = "PelviVel.Recognition.Event.Param";
            public const string DetectorType           = Root + ".RecognitionDetectorType.String";
            /// <summary>
            /// Uses Image as its type word rather than String:
            /// "PelviVel.Recognition.Event.Param.RecognitionImage.Image".
            /// </summary>
            public const string Image                  = Root + ".RecognitionImage.Image";
            public const string Info                   = Root + ".RecognitionInfo.String";
            /// <summary>
            /// Resolves to "PelviVel.Recognition.Event.Param.RecognitionJobID.String", so it
            /// differs from the recording component's job key.
            /// </summary>
            public const string JobID                  = Root + ".RecognitionJobID.String";
        }
        public static class Events {
            public const string Root                       = "PelviVel.Recognition.Event";

            /// <summary>
            /// With the sub-root "PelviVel.Recognition.Event.RCRecogRecog", RecognitionEvent
            /// becomes "PelviVel.Recognition.Event.RCRecogRecog.Event".
            /// </summary>
            public const string RecognitionRoot               = Root + ".RCRecogRecog";
            public const string RecognitionEvent              = RecognitionRoot + ".Event";

            public const string JobRoot                    = Root + ".RCRecogJob";
            /// <summary>
            /// Job events follow the recording component's shape under RCRecogJob, for example
            /// "PelviVel.Recognition.Event.RCRecogJob.Created".
            /// </summary>
            public const string JobCreated                 = JobRoot + ".Created";
            public const string JobStarted                 = JobRoot + ".Started";
            public const string JobFinished                = JobRoot + ".Finished";
        }
        public static class Params {
            public const string Root                   = "PelviVel.Recognition.Param";
            /// <summary>
            /// These names match RCRecConst.Params one for one, but the roots differ, for example
            /// "PelviVel.Recognition.Param.RtspServerAddress.String" here. The two sets of values
            /// therefore never equal each other.
            /// </summary>
            public const string RtspServerAddress      = Root + ".RtspServerAddress.String";
            public const string SdkConfigFile          = Root + ".SdkConfigFile.String";
            public const string SchedulerResolution    = Root + ".SchedulerResolution.TimeSpan";
            public const string CleanupPeriod          = Root + ".CleanupPeriod.TimeSpan";
            public const string JobRestartRetryPeriod  = Root + ".JobRestartRetryPeriod.TimeSpan";
            public const string DiskSpaceCheckPeriod   = Root + ".DiskSpaceCheckPeriod.TimeSpan";
            public const string LowDiskSpaceLevel      = Root + ".LowDiskSpaceLevel.Integer";
            public const string CriticalDiskSpaceLevel = Root + ".CriticalDiskSpaceLevel.Integer";
            public const string RecordingDirectory     = Root + ".RecordingDirectory.String";
            public const string DbConnectionString     = Root + ".DbConnectionString.String";
            public const string TranscodeEnabled       = Root + ".TranscodeEnabled.Bool";
            public const string RTSPEnabled            = Root + ".RTSPEnabled.Bool";
        }
        public static class Perms {
            public const string Root                       = "PelviVel.Recognition.Permission";
            /// <summary>
            /// Four permissions, each also a name in the recording permissions, here under
            /// "PelviVel.Recognition.Permission".
            /// </summary>
            public const string CanCreateJobs              = Root + ".CanCreateJobs";
            public const string CanStopJobs                = Root + ".CanStopJobs";
            public const string CanReadJobInfo             = Root + ".CanReadJobInfo";
            public const string CanGetStatus               = Root + ".CanGetStatus";
        } // Perms
    } // RCRecogConst
} // namespace JaldeMex.CCTV
