/*
 * Byte command codes for one PTZ protocol, with a ushort table for extended commands.
 */
namespace Galvoza.Core.Ptz {
    internal enum SMCmd : byte {
        /// <summary>
        /// Every SMCmd value is 129 or higher. Axes come in triples of two directions and a stop,
        /// for example pan 129, 130 and 131.
        /// </summary>
        PAN_LEFT = 129,
        PAN_RIGHT = 130,
        PAN_STOP = 131,
        TILT_UP = 132,
        TILT_DOWN = 133,
        TILT_STOP = 134,
        FOCUS_NEAR = 135,
        FOCUS_FAR = 136,
        FOCUS_STOP = 137,
        ZOOM_IN = 138,
        ZOOM_OUT = 139,
        ZOOM_STOP = 140,
        FAST = 141,
        FASTEST = 142,
        FAST_STOP = 143,
        IRIS_OPEN = 144,
        IRIS_CLOSE = 145,
        IRIS_STOP = 146,
        ALL_STOP = 147,
        ACK = 151,
        SUSPEND = 152,
        RESUME = 153,
        FASTER = 154,
        FASTER_STOP = 155,
        DEFINE_PATTERN1 = 160,
        DEFINE_PATTERN2 = 161,
        DEFINE_PATTERN3 = 162,
        SAVE_PATTERN = 163,
        RUN_PATTERN1 = 176,
        RUN_PATTERN2 = 177,
        RUN_PATTERN3 = 178,
        PATTERN_END = 184
    }

    /// <summary>
    /// Ushort because most values exceed a byte: SET_PRESET and GO_PRESET are 0xC701 and 0xC702,
    /// and FLIP180 to EXIT_MENU are 0xCC00 to 0xCC02.
    /// </summary>
    internal enum SMExt : ushort {
        GOTO_POSITION = 166,
        RELATIVE_PTZ = 192,
        SET_PRESET = 50945,
        GO_PRESET = 50946,
        FLIP180 = 52224,
        ENTER_MENU = 52225,
        EXIT_MENU = 52226
    }
}
