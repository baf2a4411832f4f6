/*
 * String keys for the broadcasting component, grouped into event parameter, event, parameter and
 * permission classes, each concatenated onto its own Root. Param keys end with a type word such as
 * Integer, Double or String. Everything is const, so code compiled against these values keeps the
 * old text until it is rebuilt.
 */
using System;

namespace JaldeMex.CCTV {
    public static class RCBroadConst {
        public const string ComponentName          = "PelviVel.Broadcasting";
        /// <summary>
        /// Holds the same text as ComponentName, "PelviVel.Broadcasting", but is a separate
        /// constant, so changing one leaves the other as it is.
        /// </summary>
        [RCLocalizable(false)]
        public const string BroadcasterLicense     = "PelviVel.Broadcasting";
        public static class EventParams {
            public const string Root                   = "PelviVel.Broadcasting.Event.Param";
            public const string BroadcastID            = Root + ".BroadcastID.String";
        }
        public static class Events {
            public const string Root                       = "PelviVel.Broadcasting.Event";
            public const string BroadcastCreated           = Root + ".BroadcastCreated";
            public const string BroadcastClosed            = Root + ".BroadcastClosed";
            /// <summary>
            /// Resolves to "PelviVel.Broadcasting.Event.ConnectionCountChanged".
            /// </summary>
            public const string ConnectionCountChanged     = Root + ".ConnectionCountChanged";
        }
        public static class Params {
            public const string Root                   = "PelviVel.Broadcasting.Param";
            /// <summary>
            /// Resolves to "PelviVel.Broadcasting.Param.MaxConnections.Integer".
            /// </summary>
            public const string MaxConnections         = Root + ".MaxConnections.Integer";

            /// <summary>
            /// Transcode settings sit under their own sub-root. For example TranscodeBitrate
            /// becomes "PelviVel.Broadcasting.Param.Transcode.Bitrate.Integer".
            /// </summary>
            public const string TranscodeRoot          = Root + ".Transcode";
            /// <summary>
            /// The only Double-suffixed key in this class:
            /// "PelviVel.Broadcasting.Param.Transcode.Framerate.Double".
            /// </summary>
            public const string TranscodeFramerate     = TranscodeRoot + ".Framerate.Double";
            public const string TranscodeBitrate       = TranscodeRoot + ".Bitrate.Integer";
            public const string TranscodeQuality       = TranscodeRoot + ".Quality.Integer";
            public const string TranscodeIFrameInterval = TranscodeRoot + ".IFrameInterval.Integer";
            public const string TranscodeResolution    = TranscodeRoot + ".Resolution.String";
            public const string TranscodeCodec         = TranscodeRoot + ".Codec.String";
        }
        public static class Perms {
            public const string Root                       = "PelviVel.Broadcasting.Permission";
            public const string CanCreateBroadcast         = Root + ".CanCreateBroadcast";
            /// <summary>
            /// A transcode broadcast has its own permission key, separate from CanCreateBroadcast:
            /// "PelviVel.Broadcasting.Permission.CanCreateTranscodeBroadcast".
            /// </summary>
            public const string CanCreateTranscodeBroadcast = Root + ".CanCreateTranscodeBroadcast";
            public const string CanCloseBroadcast          = Root + ".CanCloseBroadcast";
            public const string CanQueryBroadcast          = Root + ".CanQueryBroadcast";
        }
    } // RCBroadConst
} // namespace JaldeMex.CCTV
