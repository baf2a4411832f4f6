namespace Galvoza.Core.Ptz {
    /// <summary>
    /// PTZ movements for BiCom based units.
    /// 
    /// The actual number doesn't matter, but the way it is converted
    /// into a PTZ command within each type does.
    /// </summary>
    internal enum BiComPTZMovement : byte {
        /// <summary>
        /// Values are shared across axes: LEFT, DOWN and OUT are all 0, and RIGHT, UP and IN are
        /// all 1. Enum.ToString and equality cannot tell them apart, so keep the axis separately.
        /// </summary>
        LEFT = 0,
        RIGHT = 1,

        UP = 1,
        DOWN = 0,

        IN = 1,
        OUT = 0
    }
}
