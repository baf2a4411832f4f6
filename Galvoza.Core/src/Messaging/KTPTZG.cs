namespace Galvoza.Core.Messaging {
    /// <summary>
    /// Each STOP value is its START value plus 16. For example, START_LEFT 48 pairs with STOP_LEFT
    /// 64, and ZOOM_IN 52 pairs with STOP_ZOOMIN 68.
    /// </summary>
    public enum KTPTZG : byte {
        INIT = 0,
        START_LEFT = 48,
        STOP_LEFT = 64,
        START_RIGHT = 49,
        STOP_RIGHT = 65,
        START_DOWN = 51,
        STOP_DOWN = 67,
        START_UP = 50,
        STOP_UP = 66,
        ZOOM_IN = 52,
        STOP_ZOOMIN = 68,
        ZOOM_OUT = 53,
        STOP_ZOOM_OUT = 69,
        STORE_PRESET = 80,
        GOTO_PRESET = 81,
        IRIS_OPEN = 56,
        IRIS_OPEN_STOP = 72,
        IRIS_CLOSE = 57,
        IRIS_CLOSE_STOP = 73,
        FOCUS_FAR = 55,
        FOCUS_FAR_STOP = 71,
        FOCUS_NEAR = 54,
        FOCUS_NEAR_STOP = 70,
        /// <summary>
        /// Not a command: the client SDK's "no stop pending" mark (INIT, 0, is a real code).
        /// </summary>
        PTZ_BAD = 0xFF
    }
}
