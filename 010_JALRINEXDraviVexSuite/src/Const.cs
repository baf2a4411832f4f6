using System;
using System.Collections.Generic;
using JaldeMex.CCTV;

namespace JALRINEX.DraviVexSuite
{
    /// <summary>
    /// Static holder for the config keys, permission names, authorised actions and event name table
    /// shared across the suite; every key here is built on Root, so changing Root renames every
    /// stored setting and permission.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// Changing this prefix orphans every param and permission already stored under the old
        /// prefix, since none of them would be found again by name.
        /// </summary>
        public const string Root = "JALRINEX.DraviVexSuite2."; //This is the root of all the Rapid config tags seen by the Rapid system
        /// <summary>
        /// Holds the same text that Params.ParamsRoot appends to Root, so the two must stay in
        /// step.
        /// </summary>
        public const string ParamString = "Param.";
        /// <summary>
        /// Holds the same text that Perms.PermsRoot appends to Root, so the two must stay in step.
        /// </summary>
        public const string PermString = "Perm.";

        /// <summary>
        /// The suffix after the last dot appears to name the value's type, as with the entries in
        /// Params.
        /// </summary>
        public const string ServiceIDParam = Root + "ServiceID.String";
        public const string DeviceTypeNameParam = Root + "Devices.DeviceTypeName.String";

        /// <summary>
        /// Fixed identifier for the discovery service type; any change stops this build matching
        /// peers that still use the old value.
        /// </summary>
        public static readonly Guid DraviVexServerDiscoveryServiceType = new Guid("{43BD862B-4F92-4f08-BB4C-43F50E1BE437}");

        /// <summary>
        /// Maps each event type key to its localised display name. The lookups run once, when the
        /// class is first touched, so a culture change afterwards is not reflected. Adding a key
        /// twice throws during type initialisation, which makes the whole Const class unusable.
        /// </summary>
        public static Dictionary<string, string> DictEventTypes = new Dictionary<string, string>()
            {
                { "RapidCCTV.Devices.Event.CommsLost",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.CommsLost")},
                { "RapidCCTV.Devices.Event.CommsRestored",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.CommsRestored")},
                { "RapidCCTV.Devices.Event.ConnectionFailed",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.ConnectionFailed")},
                { "RapidCCTV.Devices.Event.DeviceAdded",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.DeviceAdded")},
                { "RapidCCTV.Devices.Event.DeviceConnected",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.DeviceConnected")},
                { "RapidCCTV.Devices.Event.DeviceConnecting",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.DeviceConnecting")},
                { "RapidCCTV.Devices.Event.DeviceDisconnected",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.DeviceDisconnected")},
                { "RapidCCTV.Devices.Event.DeviceRemoved",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.DeviceRemoved")},
                { "RapidCCTV.Devices.Event.DeviceUpdated",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.DeviceUpdated")},
                { "RapidCCTV.Devices.Event.MotionDetection",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.MotionDetection")},
                { "RapidCCTV.Devices.Event.StreamLost",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.StreamLost")},
                { "RapidCCTV.Devices.Event.TriggerAlarm",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.TriggerAlarm")},
                { "RapidCCTV.Devices.Event.VideoLost",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.VideoLost")},
                { "RapidCCTV.Devices.Event.VideoRestored",RCConstLookup.GetLocalized("RapidCCTV.Devices.Event.VideoRestored")},
                { "RapidCCTV.Event.ServerShutdown",RCConstLookup.GetLocalized("RapidCCTV.Event.ServerShutdown")},
                { "RapidCCTV.Event.ServerStarted",RCConstLookup.GetLocalized("RapidCCTV.Event.ServerStarted")},
                { "RapidCCTV.Event.ServiceHosted",RCConstLookup.GetLocalized("RapidCCTV.Event.ServiceHosted")},
                { "RapidCCTV.Event.ServiceShutdown",RCConstLookup.GetLocalized("RapidCCTV.Event.ServiceShutdown")},
                { "RapidCCTV.Event.LeaseLost",RCConstLookup.GetLocalized("RapidCCTV.Event.LeaseLost")},
                { "RapidCCTV.Event.CustomEvent",RCConstLookup.GetLocalized("RapidCCTV.Event.CustomEvent")},
                { "RapidCCTV.Alarms.Event.AlarmAcknowledged",RCConstLookup.GetLocalized("RapidCCTV.Alarms.Event.AlarmAcknowledged")},
                { "RapidCCTV.Alarms.Event.AlarmClosed",RCConstLookup.GetLocalized("RapidCCTV.Alarms.Event.AlarmClosed")},
                { "RapidCCTV.Alarms.Event.AlarmRaised",RCConstLookup.GetLocalized("RapidCCTV.Alarms.Event.AlarmRaised")},
                { "RapidCCTV.Alarms.Event.AlarmsToRaiseChanged",RCConstLookup.GetLocalized("RapidCCTV.Alarms.Event.AlarmsToRaiseChanged")},
                { "RapidCCTV.Audit.Event.CurrentProfileChanged",RCConstLookup.GetLocalized("RapidCCTV.Audit.Event.CurrentProfileChanged")},
                { "RapidCCTV.Audit.Event.ProfileAdded",RCConstLookup.GetLocalized("RapidCCTV.Audit.Event.ProfileAdded")},
                { "RapidCCTV.Audit.Event.ProfileRemoved",RCConstLookup.GetLocalized("RapidCCTV.Audit.Event.ProfileRemoved")},
                { "RapidCCTV.Audit.Event.ProfileUpdated",RCConstLookup.GetLocalized("RapidCCTV.Audit.Event.ProfileUpdated")},
                { "RapidCCTV.Audit.Event.QueryExecuted",RCConstLookup.GetLocalized("RapidCCTV.Audit.Event.QueryExecuted")},
                { "RapidCCTV.Audit.Event.AuditTrailCleared",RCConstLookup.GetLocalized("RapidCCTV.Audit.Event.AuditTrailCleared")}, 
                { "RapidCCTV.Users.Event.GroupAdded",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.GroupAdded")},
                { "RapidCCTV.Users.Event.GroupDeleted",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.GroupDeleted")},
                { "RapidCCTV.Users.Event.GroupMembersChanged",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.GroupMembersChanged")},
                { "RapidCCTV.Users.Event.GroupUpdated",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.GroupUpdated")},
                { "RapidCCTV.Users.Event.SecurityFailure",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.SecurityFailure")},
                { "RapidCCTV.Users.Event.SessionTimeout",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.SessionTimeout")},
                { "RapidCCTV.Users.Event.UserAdded",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.UserAdded")},
                { "RapidCCTV.Users.Event.UserDeleted",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.UserDeleted")},
                { "RapidCCTV.Users.Event.UserLogin",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.UserLogin")},
                { "RapidCCTV.Users.Event.UserLogout",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.UserLogout")},
                { "RapidCCTV.Users.Event.UserUpdated",RCConstLookup.GetLocalized("RapidCCTV.Users.Event.UserUpdated")}, 
                { "RapidCCTV.Mapping.Event.MapsetAdded",RCConstLookup.GetLocalized("RapidCCTV.Mapping.Event.MapsetAdded")},
                { "RapidCCTV.Mapping.Event.MapsetDeleted",RCConstLookup.GetLocalized("RapidCCTV.Mapping.Event.MapsetDeleted")},
                { "RapidCCTV.Mapping.Event.MapsetUpdated",RCConstLookup.GetLocalized("RapidCCTV.Mapping.Event.MapsetUpdated")}, 
                { "RapidCCTV.Recording.Event.RCRecording.Created",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.Created")},
                { "RapidCCTV.Recording.Event.RCRecording.Deleted",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.Deleted")},
                { "RapidCCTV.Recording.Event.RCRecording.Finished",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.Finished")},
                { "RapidCCTV.Recording.Event.RCRecording.SourceShutdown",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.SourceShutdown")},
                { "RapidCCTV.Recording.Event.RCRecording.StartChange",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.StartChange")},
                { "RapidCCTV.Recording.Event.RCRecording.Started",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.Started")},
                { "RapidCCTV.Recording.Event.RCRecording.Stopped",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.Stopped")},
                { "RapidCCTV.Recording.Event.RCRecording.RecordingTagged",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecording.RecordingTagged")},
                { "RapidCCTV.Recording.Event.DiskSpaceCritical",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.DiskSpaceCritical")},
                { "RapidCCTV.Recording.Event.DiskSpaceLow",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.DiskSpaceLow")},
                { "RapidCCTV.Recording.Event.RCRecJob.Created",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecJob.Created")},
                { "RapidCCTV.Recording.Event.RCRecJob.Finished",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecJob.Finished")},
                { "RapidCCTV.Recording.Event.RCRecJob.Started",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecJob.Started")},
                { "RapidCCTV.Recording.Event.RCRecPlay.Closed",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecPlay.Closed")},
                { "RapidCCTV.Recording.Event.RCRecPlay.Created",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecPlay.Created")},
                { "RapidCCTV.Recording.Event.RCRecPlay.Started",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecPlay.Started")},
                { "RapidCCTV.Recording.Event.RCRecPlay.Stopped",RCConstLookup.GetLocalized("RapidCCTV.Recording.Event.RCRecPlay.Stopped")}                  
            };

        /// <summary>
        /// Names of actions checked for authorisation, kept apart from the user permissions in
        /// Perms.
        /// </summary>
        public static class AuthActions
        {
            /// <summary>
            /// This is spelled out rather than built from Const.Root, and it has no trailing dot,
            /// so the entries below add their own leading dot.
            /// </summary>
            public const string Root = "JALRINEX.DraviVexSuite2.AuthActions";
            public const string PlayBack = Root + ".PlayBack";
            public const string LiveVideo = Root + ".LiveVideo";
        }

        //These must be unique for each device type in RC. Re-use will cause RC to be unable to deserialise the config!
        public static class Params
        {
            /// <summary>
            /// Prefix shared by every entry below, matching Const.Root + ParamString.
            /// </summary>
            public const string ParamsRoot = Const.Root + "Param.";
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
            /// The key text says PersistedLayout while the member is PersistLayout; stored data is
            /// found by the key text, not by the member name.
            /// </summary>
            public const string PersistLayout = Const.Root + "Param.PersistedLayout.ByteArray";
            public const string ShowCameraTitle = Const.Root + "Param.ShowCameraTitle.Bool";
        }

        /// User permissions ///
        public static class Perms
        {
            /// <summary>
            /// Resolves to Const.Root, because the nested class has no Root of its own;
            /// AuthActions.Root is not in scope here.
            /// </summary>
            public const string PermsRoot = Root + "Perm.";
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
