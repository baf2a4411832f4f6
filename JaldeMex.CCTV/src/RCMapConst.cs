/*
 * String keys and fixed texts for the mapping component: license and component names, map page
 * naming, a trigger URL pattern, and event, parameter, permission and type keys built on per-class
 * Roots. Param keys end with a type word such as Integer, String or TimeSpan. As consts, their
 * values are fixed into calling code at compile time.
 */
namespace JaldeMex.CCTV {
    public static class RCMapConst {
        public const string ComponentName          = "PelviVel.Mapping";
        [RCLocalizable(false)]
        public const string MappingLicense         = "PelviVel.Mapping";
        [RCLocalizable(false)]
        public const string MapPageSuffix          = ".htm";
        /// <summary>
        /// Built from MapPageSuffix, so it reads "index.htm", and changing the suffix changes both.
        /// </summary>
        [RCLocalizable(false)]
        public const string MapIndexPage           = "index" + MapPageSuffix;
        /// <summary>
        /// TriggerRegex repeats this text literally instead of using TriggerRoot, so a change here
        /// must be made there as well.
        /// </summary>
        [RCLocalizable(false)]
        public const string TriggerRoot            = "video://targets";
        [RCLocalizable(false)]
        public const string TriggerRegex           = @"video://targets(?<trigger>(/[a-zA-Z0-9_.\-]+)+)(((\?)?$)|((\?(?<query>[^;:/&=?]+=[^;:/&=?]*)(&((?<query>[^;:/&=?]+=[^;:/&=?]*)))*)?$))";
        public static class EventParams {
            public const string Root                   = "PelviVel.Mapping.Event.Param";
            public const string MapsetID               = Root + ".MapsetID.String";
        }
        public static class Events {
            public const string Root                       = "PelviVel.Mapping.Event";
            public const string MapsetUpdated              = Root + ".MapsetUpdated";
            public const string MapsetDeleted              = Root + ".MapsetDeleted";
            public const string MapsetAdded                = Root + ".MapsetAdded";
        }
        public static class Params {
            public const string Root                   = "PelviVel.Mapping.Param";

            /// <summary>
            /// Resolves to "PelviVel.Mapping.Param.HttpPort.Integer". HttpRxTimeout below is the
            /// only TimeSpan key in this class.
            /// </summary>
            public const string HttpPort               = Root + ".HttpPort.Integer";
            public const string HttpAddr               = Root + ".HttpAddr.String";
            public const string HttpPriority           = Root + ".HttpPriority.Integer";
            public const string HttpDocRoot            = Root + ".HttpDocRoot.String";
            public const string HttpListenQueue        = Root + ".HttpListenQueue.Integer";
            public const string HttpKeepAliveThreshold = Root + ".HttpKeepAliveThreshold.Integer";
            public const string HttpMaxRequests        = Root + ".HttpMaxRequests.Integer";
            public const string HttpRxTimeout          = Root + ".HttpRxTimeout.TimeSpan";
        }
        public static class Perms {
            public const string Root = "PelviVel.Mapping.Permission";
            public const string CanUpdateMapset        = Root + ".CanUpdateMapset";
            public const string CanDeleteMapset        = Root + ".CanDeleteMapset";
            public const string CanUploadMap           = Root + ".CanUploadMap";
            public const string CanDownloadMap         = Root + ".CanDownloadMap";
            /// <summary>
            /// CanUseMaps is a key of its own, separate from the upload, download, update and
            /// delete permissions above it.
            /// </summary>
            public const string CanUseMaps             = Root + ".CanUseMaps";
        }
        public static class Types {
            public const string Root               = "PelviVel.Mapping.Type";
            /// <summary>
            /// Camera resolves to "PelviVel.Mapping.Type.Camera" and Unknown to
            /// "PelviVel.Mapping.Type.Unknown".
            /// </summary>
            public const string Camera             = Root + ".Camera";
            public const string Alarm              = Root + ".Alarm";
            public const string Unknown            = Root + ".Unknown";
        } // Types
    } // RCMapConst
} // namespace JaldeMex.CCTV
