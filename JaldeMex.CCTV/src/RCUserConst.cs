/*
 * Text keys and fixed IDs for the user component: event parameters, events, parameters and
 * permissions built on per-class Roots under "PelviVel.Users", plus two plain ID strings.
 * Parameter and event parameter keys end with a type word such as String, StringArray, DateTime or
 * TimeSpan. As consts, the values are copied into callers when those are compiled.
 */
namespace JaldeMex.CCTV {
    public static class RCUserConst {
        public const string ComponentName = "PelviVel.Users";
        /// <summary>
        /// Plain strings, not Root-based keys: DeletedUserID is "DeletedUser" and UnknownSessionID
        /// is "UnknownSessionID".
        /// </summary>
        public const string DeletedUserID = "DeletedUser";
        public const string UnknownSessionID = "UnknownSessionID";

        public static class EventParams {
            public const string Root = "PelviVel.Users.Event.Param";
            public const string FullName = Root + ".FullName.String";
            /// <summary>
            /// The field is Username but the value uses UserName:
            /// "PelviVel.Users.Event.Param.UserName.String". Default string equality is
            /// case-sensitive, so "Username" will not match.
            /// </summary>
            public const string Username = Root + ".UserName.String";
            public const string UserID = Root + ".UserID.String";
            public const string SessionID = Root + ".SessionID.String";
            public const string GroupID = Root + ".GroupID.String";
            /// <summary>
            /// The only StringArray key in this class.
            /// </summary>
            public const string GroupMembers = Root + ".GroupMembers.StringArray";
        }

        public static class Events {
            public const string Root = "PelviVel.Users.Event";
            /// <summary>
            /// Events sit directly under Root, for example UserLogin is
            /// "PelviVel.Users.Event.UserLogin".
            /// </summary>
            public const string UserLogin = Root + ".UserLogin";
            public const string UserLogout = Root + ".UserLogout";
            public const string SessionTimeout = Root + ".SessionTimeout";
            public const string SecurityFailure = Root + ".SecurityFailure";
            public const string GroupMembersChanged = Root + ".GroupMembersChanged";
            public const string GroupAdded = Root + ".GroupAdded";
            public const string GroupDeleted = Root + ".GroupDeleted";
            public const string GroupUpdated = Root + ".GroupUpdated";
            public const string UserAdded = Root + ".UserAdded";
            public const string UserDeleted = Root + ".UserDeleted";
            public const string UserUpdated = Root + ".UserUpdated";
        }

        public static class Params {
            public const string Root = "PelviVel.Users.Param";
            /// <summary>
            /// Uses the DateTime type word, giving
            /// "PelviVel.Users.Param.PasswordCreation.DateTime".
            /// </summary>
            public const string PasswordCreation = Root + ".PasswordCreation.DateTime";
            /// <summary>
            /// The field name ends in Period but the value does not:
            /// "PelviVel.Users.Param.PasswordExpiry.TimeSpan". PasswordWarningPeriod likewise
            /// resolves to "PelviVel.Users.Param.PasswordWarning.TimeSpan".
            /// </summary>
            public const string PasswordExpiryPeriod = Root + ".PasswordExpiry.TimeSpan";
            public const string PasswordWarningPeriod = Root + ".PasswordWarning.TimeSpan";
        }

        public static class Perms {
            public const string Root = "PelviVel.Users.Permission";
            public const string CanModifyUserData = Root + ".CanModifyUserData";
            public const string CanModifyGroupData = Root + ".CanModifyGroupData";
            public const string CanModifyPassword = Root + ".CanModifyPassword";
            public const string CanListPermissions = Root + ".CanListPermissions";
            public const string CanQueryUsers = Root + ".CanQueryUsers";
            public const string CanQueryGroups = Root + ".CanQueryGroups";
            public const string CanSuperviseViewing = Root + ".CanSuperviseViewing";
            public const string CanViewWithSupervision = Root + ".CanViewWithSupervision";
        }
    }
}
