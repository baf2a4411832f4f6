/*
 * String keys for the alarm component, each built by appending to a nested Root. Keys in
 * EventParams and Params end with a type word, such as String or TimeSpan, after the name. All are
 * const, so their values are copied into calling assemblies at compile time, and a change here
 * reaches those assemblies only after they are rebuilt.
 */
namespace JaldeMex.CCTV {
    public static class RCAlarmConst {
        public const string ComponentName         = "PelviVel.Alarms";

        public static class EventParams {
            public const string Root                  = "PelviVel.Alarms.Event.Param";
            /// <summary>
            /// For example, AlarmID is "PelviVel.Alarms.Event.Param.AlarmID.String".
            /// </summary>
            public const string AlarmID               = Root + ".AlarmID.String";
            public const string AckUserData           = Root + ".AckUserData.String";
            public const string CloseUserData           = Root + ".CloseUserData.String";
        }

        public static class Events {
            public const string Root = "PelviVel.Alarms.Event";
            public const string AlarmRaised = Root + ".AlarmRaised";
            public const string AlarmAcknowledged = Root + ".AlarmAcknowledged";
            public const string AlarmClosed = Root + ".AlarmClosed";
            public const string AlarmsToRaiseChanged = Root + ".AlarmsToRaiseChanged";
        }

        public static class Params {
            public const string Root = "PelviVel.Alarms.Param";

            public const string CleanupPeriod = Root + ".CleanupPeriod.TimeSpan";
            public const string MaxAlarmAge = Root + ".MaxAlarmAge.TimeSpan";
            /// <summary>
            /// Ends in StringArray rather than String, giving
            /// "PelviVel.Alarms.Param.AlarmsToRaise.StringArray".
            /// </summary>
            public const string AlarmsToRaise = Root + ".AlarmsToRaise.StringArray";
        }

        public static class Perms {
            public const string Root = "PelviVel.Alarms.Permission";
            public const string CanCloseAlarms = Root + ".CanCloseAlarms";
            public const string CanPollAlarms = Root + ".CanPollAlarms";
            /// <summary>
            /// The field is CanAckAlarms but its value spells out
            /// "PelviVel.Alarms.Permission.CanAcknowledgeAlarms", so match on the value, not the
            /// field name.
            /// </summary>
            public const string CanAckAlarms = Root + ".CanAcknowledgeAlarms";
            public const string CanGetAlarmsToRaise = Root + ".CanGetAlarmsToRaise";
            public const string CanSetAlarmsToRaise = Root + ".CanSetAlarmsToRaise";
        }
    }
}
