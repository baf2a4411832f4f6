namespace JaldeMex.CCTV {
    /// <summary>
    /// Schedule type keys.
    /// </summary>
    public static class RCSchedConst {
        public const string ComponentName          = "PelviVel.Schedule";
        public static class Types {
            public const string Root                   = "PelviVel.Schedule.Type";
            public const string Weekly                 = Root + ".Weekly";
            public const string Weekdays               = Root + ".Weekdays";
            /// <summary>
            /// Key text is plural "Weekends" while the field name is Weekend.
            /// </summary>
            public const string Weekend                = Root + ".Weekends";
            public const string SingleDay              = Root + ".SingleDay";
            public const string Always                 = Root + ".Always";
        }
    }

    /// <summary>
    /// Kind of schedule entry. None is for recordings that no schedule made; SPOT is the
    /// spelling some callers use for Spot.
    /// </summary>
    public enum RCSchedType {
        Block, Event, Spot, None,
        SPOT = Spot
    }
}
