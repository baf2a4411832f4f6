/*
 * Holds the fixed string tags this suite uses to name its configuration parameters, permissions
 * and authorization actions, plus a table of event tags with their localized display text. Most
 * parameter and permission tags are built by appending a segment to Root, so changing Root renames
 * all of them at once. The const strings are copied into calling code at compile time, while the
 * Guid and the event table are static fields set up when the class's static initializers run. The
 * nested classes only group names; they hold no state and need no call order.
 */
using System;
using System.Collections.Generic;
using JaldeMex.CCTV;

namespace JALRINEX.DraviVexSuite
{
    public static class Const
    {
        /// <summary>
        /// Ends with a dot so each appended segment forms a dotted path, e.g. Root +
        /// "ServiceID.String" gives "JALRINEX.DraviVexSuite2.ServiceID.String"; being const, a
        /// change here needs every referencing assembly rebuilt.
        /// </summary>
        public const string Root = "JALRINEX.DraviVexSuite2."; //This is the root of all the Rapid config tags seen by the Rapid system
        /// <summary>
        /// Same text as the segment Params.ParamsRoot and Perms.PermsRoot add after Root, which
        /// they spell out inline rather than reuse.
        /// </summary>
        public const string ParamString = "Param.";
        public const string PermString = "Perm.";

        /// <summary>
        /// The last dotted segment names the value's kind by suffix, as with .String here and
        /// .Integer, .Bool, .StringPath and .ByteArray in Params.
        /// </summary>
        public const string ServiceIDParam = Root + "ServiceID.String";
        public const string DeviceTypeNameParam = Root + "Devices.DeviceTypeName.String";

        /// <summary>
        /// A Guid cannot be a C# constant, so this is static readonly and parsed from the braced
        /// text once, during static initialization.
        /// </summary>
        public static readonly Guid DraviVexServerDiscoveryServiceType = new Guid("{43BD862B-4F92-4f08-BB4C-43F50E1BE437}");

        /// <summary>
        /// Maps each event tag to the text RCConstLookup.GetLocalized returns for that same tag,
        /// with one call per entry made once during static initialization and never refreshed here.
        /// The collection initializer calls Add, so a repeated key throws ArgumentException,
        /// failing the type's initialization so later use of its static fields throws
        /// TypeInitializationException; an exception from GetLocalized does the same. The field is
        /// public, static and not readonly, so any caller can replace or edit the table. Indexing
        /// with an unlisted tag throws KeyNotFoundException; TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<string, string> DictEventTypes = new Dictionary<string, string>()
            {
                { "PelviVel.Devices.Event.CommsLost",RCConstLookup.GetLocalized("PelviVel.Devices.Event.CommsLost")},
                { "PelviVel.Devices.Event.CommsRestored",RCConstLookup.GetLocalized("PelviVel.Devices.Event.CommsRestored")},
                { "PelviVel.Devices.Event.ConnectionFailed",RCConstLookup.GetLocalized("PelviVel.Devices.Event.ConnectionFailed")},
                { "PelviVel.Devices.Event.DeviceAdded",RCConstLookup.GetLocalized("PelviVel.Devices.Event.DeviceAdded")},
                { "PelviVel.Devices.Event.DeviceConnected",RCConstLookup.GetLocalized("PelviVel.Devices.Event.DeviceConnected")},
                { "PelviVel.Devices.Event.DeviceConnecting",RCConstLookup.GetLocalized("PelviVel.Devices.Event.DeviceConnecting")},
                { "PelviVel.Devices.Event.DeviceDisconnected",RCConstLookup.GetLocalized("PelviVel.Devices.Event.DeviceDisconnected")},
                { "PelviVel.Devices.Event.DeviceRemoved",RCConstLookup.GetLocalized("PelviVel.Devices.Event.DeviceRemoved")},
                { "PelviVel.Devices.Event.DeviceUpdated",RCConstLookup.GetLocalized("PelviVel.Devices.Event.DeviceUpdated")},
                { "PelviVel.Devices.Event.MotionDetection",RCConstLookup.GetLocalized("PelviVel.Devices.Event.MotionDetection")},
                { "PelviVel.Devices.Event.StreamLost",RCConstLookup.GetLocalized("PelviVel.Devices.Event.StreamLost")},
                { "PelviVel.Devices.Event.TriggerAlarm",RCConstLookup.GetLocalized("PelviVel.Devices.Event.TriggerAlarm")},
                { "PelviVel.Devices.Event.VideoLost",RCConstLookup.GetLocalized("PelviVel.Devices.Event.VideoLost")},
                { "PelviVel.Devices.Event.VideoRestored",RCConstLookup.GetLocalized("PelviVel.Devices.Event.VideoRestored")},
                { "PelviVel.Event.ServerShutdown",RCConstLookup.GetLocalized("PelviVel.Event.ServerShutdown")},
                { "PelviVel.Event.ServerStarted",RCConstLookup.GetLocalized("PelviVel.Event.ServerStarted")},
                { "PelviVel.Event.ServiceHosted",RCConstLookup.GetLocalized("PelviVel.Event.ServiceHosted")},
                { "PelviVel.Event.ServiceShutdown",RCConstLookup.GetLocalized("PelviVel.Event.ServiceShutdown")},
                { "PelviVel.Event.LeaseLost",RCConstLookup.GetLocalized("PelviVel.Event.LeaseLost")},
                { "PelviVel.Event.CustomEvent",RCConstLookup.GetLocalized("PelviVel.Event.CustomEvent")},
                { "PelviVel.Alarms.Event.AlarmAcknowledged",RCConstLookup.GetLocalized("PelviVel.Alarms.Event.AlarmAcknowledged")},
                { "PelviVel.Alarms.Event.AlarmClosed",RCConstLookup.GetLocalized("PelviVel.Alarms.Event.AlarmClosed")},
                { "PelviVel.Alarms.Event.AlarmRaised",RCConstLookup.GetLocalized("PelviVel.Alarms.Event.AlarmRaised")},
                { "PelviVel.Alarms.Event.AlarmsToRaiseChanged",RCConstLookup.GetLocalized("PelviVel.Alarms.Event.AlarmsToRaiseChanged")},
                { "PelviVel.Audit.Event.CurrentProfileChanged",RCConstLookup.GetLocalized("PelviVel.Audit.Event.CurrentProfileChanged")},
                { "PelviVel.Audit.Event.ProfileAdded",RCConstLookup.GetLocalized("PelviVel.Audit.Event.ProfileAdded")},
                { "PelviVel.Audit.Event.ProfileRemoved",RCConstLookup.GetLocalized("PelviVel.Audit.Event.ProfileRemoved")},
                { "PelviVel.Audit.Event.ProfileUpdated",RCConstLookup.GetLocalized("PelviVel.Audit.Event.ProfileUpdated")},
                { "PelviVel.Audit.Event.QueryExecuted",RCConstLookup.GetLocalized("PelviVel.Audit.Event.QueryExecuted")},
                { "PelviVel.Audit.Event.AuditTrailCleared",RCConstLookup.GetLocalized("PelviVel.Audit.Event.AuditTrailCleared")}, 
                { "PelviVel.Users.Event.GroupAdded",RCConstLookup.GetLocalized("PelviVel.Users.Event.GroupAdded")},
                { "PelviVel.Users.Event.GroupDeleted",RCConstLookup.GetLocalized("PelviVel.Users.Event.GroupDeleted")},
                { "PelviVel.Users.Event.GroupMembersChanged",RCConstLookup.GetLocalized("PelviVel.Users.Event.GroupMembersChanged")},
                { "PelviVel.Users.Event.GroupUpdated",RCConstLookup.GetLocalized("PelviVel.Users.Event.GroupUpdated")},
                { "PelviVel.Users.Event.SecurityFailure",RCConstLookup.GetLocalized("PelviVel.Users.Event.SecurityFailure")},
                { "PelviVel.Users.Event.SessionTimeout",RCConstLookup.GetLocalized("PelviVel.Users.Event.SessionTimeout")},
                { "PelviVel.Users.Event.UserAdded",RCConstLookup.GetLocalized("PelviVel.Users.Event.UserAdded")},
                { "PelviVel.Users.Event.UserDeleted",RCConstLookup.GetLocalized("PelviVel.Users.Event.UserDeleted")},
                { "PelviVel.Users.Event.UserLogin",RCConstLookup.GetLocalized("PelviVel.Users.Event.UserLogin")},
                { "PelviVel.Users.Event.UserLogout",RCConstLookup.GetLocalized("PelviVel.Users.Event.UserLogout")},
                { "PelviVel.Users.Event.UserUpdated",RCConstLookup.GetLocalized("PelviVel.Users.Event.UserUpdated")}, 
                { "PelviVel.Mapping.Event.MapsetAdded",RCConstLookup.GetLocalized("PelviVel.Mapping.Event.MapsetAdded")},
                { "PelviVel.Mapping.Event.MapsetDeleted",RCConstLookup.GetLocalized("PelviVel.Mapping.Event.MapsetDeleted")},
                { "PelviVel.Mapping.Event.MapsetUpdated",RCConstLookup.GetLocalized("PelviVel.Mapping.Event.MapsetUpdated")}, 
                { "PelviVel.Recording.Event.RCRecording.Created",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.Created")},
                { "PelviVel.Recording.Event.RCRecording.Deleted",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.Deleted")},
                { "PelviVel.Recording.Event.RCRecording.Finished",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.Finished")},
                { "PelviVel.Recording.Event.RCRecording.SourceShutdown",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.SourceShutdown")},
                { "PelviVel.Recording.Event.RCRecording.StartChange",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.StartChange")},
                { "PelviVel.Recording.Event.RCRecording.Started",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.Started")},
                { "PelviVel.Recording.Event.RCRecording.Stopped",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.Stopped")},
                { "PelviVel.Recording.Event.RCRecording.RecordingTagged",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecording.RecordingTagged")},
                { "PelviVel.Recording.Event.DiskSpaceCritical",RCConstLookup.GetLocalized("PelviVel.Recording.Event.DiskSpaceCritical")},
                { "PelviVel.Recording.Event.DiskSpaceLow",RCConstLookup.GetLocalized("PelviVel.Recording.Event.DiskSpaceLow")},
                { "PelviVel.Recording.Event.RCRecJob.Created",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecJob.Created")},
                { "PelviVel.Recording.Event.RCRecJob.Finished",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecJob.Finished")},
                { "PelviVel.Recording.Event.RCRecJob.Started",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecJob.Started")},
                { "PelviVel.Recording.Event.RCRecPlay.Closed",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecPlay.Closed")},
                { "PelviVel.Recording.Event.RCRecPlay.Created",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecPlay.Created")},
                { "PelviVel.Recording.Event.RCRecPlay.Started",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecPlay.Started")},
                { "PelviVel.Recording.Event.RCRecPlay.Stopped",RCConstLookup.GetLocalized("PelviVel.Recording.Event.RCRecPlay.Stopped")}                  
            };

        /// <summary>
        /// Action names for authorization checks; this nested Root hides Const.Root inside the
        /// class and has no trailing dot, so each action supplies its own leading dot.
        /// </summary>
        public static class AuthActions
        {
            public const string Root = "JALRINEX.DraviVexSuite2.AuthActions";
            /// <summary>
            /// Resolves to "JALRINEX.DraviVexSuite2.AuthActions.PlayBack", using the nested Root
            /// rather than Const.Root.
            /// </summary>
            public const string PlayBack = Root + ".PlayBack";
            public const string LiveVideo = Root + ".LiveVideo";
        }

        //These must be unique for each device type in RC. Re-use will cause RC to be unable to deserialise the config!
        public static class Params
        {
            /// <summary>
            /// Names Const.Root explicitly; the result equals Root + ParamString,
            /// "JALRINEX.DraviVexSuite2.Param.", though the entries below repeat the literal rather
            /// than build on ParamsRoot.
            /// </summary>
            public const string ParamsRoot = Const.Root + "Param.";
            /// <summary>
            /// SystemSettings.SetSystemSettings seeds defaults for every tag in this class except
            /// ParamsRoot, PasswordHistory and PersistLayout.
            /// </summary>
            public const string PasswordHistory = Const.Root + "Param.PasswordHistory.String";
            public const string InactivityTimeout = Const.Root + "Param.InactivityTimeout.Integer";
            public const string PTZTimeout = Const.Root + "Param.PTZTimeout.Integer";
            public const string SnapshotLocation = Const.Root + "Param.SnapshotLocation.StringPath";
            public const string KeepAspectRatio = Const.Root + "Param.KeepAspectRatio.Bool";
            public const string PasswordExpiry = Const.Root + "Param.PasswordExpiry.Integer";
            public const string PasswordReminder = Const.Root + "Param.PasswordReminder.Integer";
            public const string PasswordHistoryCount = Const.Root + "Param.PasswordHistoryCount.Integer";
            public const string MaxCPUUsage = Const.Root + "Param.MaxCPUUsage.Integer";
            public const string PlaybackOffsetTime = Const.Root + "Param.PlaybackOffsetTime.Integer";
            public const string ShowWatermark = Const.Root + "Param.ShowWatermark.Bool";
            public const string LoadPersistedLayout = Const.Root + "Param.LoadPersistedLayout.Bool";
            /// <summary>
            /// The field is PersistLayout but the tag text says PersistedLayout, so anything
            /// matching on the tag string must use the latter; its ByteArray suffix marks the one
            /// binary value here.
            /// </summary>
            public const string PersistLayout = Const.Root + "Param.PersistedLayout.ByteArray";
            public const string ShowCameraTitle = Const.Root + "Param.ShowCameraTitle.Bool";
        }

        /// User permissions ///
        public static class Perms
        {
            /// <summary>
            /// Inside Perms, Root resolves to Const.Root because this class declares none, giving
            /// "JALRINEX.DraviVexSuite2.Perm."; unlike Params, the entries build on PermsRoot, e.g.
            /// UserConfig becomes "JALRINEX.DraviVexSuite2.Perm.UserConfig".
            /// </summary>
            public const string PermsRoot = Root + "Perm.";
            /// <summary>
            /// Permission tags carry no kind suffix, unlike the parameter tags.
            /// </summary>
            public const string UserConfig = PermsRoot + "UserConfig";
            public const string DeviceConfig = PermsRoot + "DeviceConfig";
            public const string AlarmsConfig = PermsRoot + "AlarmsConfig";
            public const string RecordScheduling = PermsRoot + "RecordScheduling";
            public const string AuditTrail = PermsRoot + "AuditTrail";
            public const string SystemConfig = PermsRoot + "SystemConfig";
            public const string MapConfig = PermsRoot + "MapConfig";
            public const string CloseApp = PermsRoot + "CloseApp";
        }
    }
}
