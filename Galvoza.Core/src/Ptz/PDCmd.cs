/*
 * Two byte code tables: PDCmd, whose values are all odd numbers from 3 to 55, and PDPreset, which
 * gives names to preset numbers.
 */
namespace Galvoza.Core.Ptz {
    internal enum PDCmd : byte {
        SET_PRESET = 3,
        CLR_PRESET = 5,
        GO_PRESET = 7,
        /// <summary>
        /// Codes 9 and 11 mean aux set and clear here, where PPCmd uses the same codes for auto
        /// scan start and stop.
        /// </summary>
        SET_AUX = 9,
        CLEAR_AUX = 11,
        REMOTE_RESET = 15,
        ZONE_START = 17,
        ZONE_END = 19,
        WRITE_CHAR = 21,
        CLR_SCREEN = 23,
        ALARM_ACK = 25,
        ZONE_SCAN_ON = 27,
        ZONE_SCAN_OFF = 29,
        PATTERN_START = 31,
        PATTERN_STOP = 33,
        RUN_PATTERN = 35,
        ZOOM_SPEED = 37,
        FOCUS_SPEED = 39,
        RESET_DEFAULTS = 41,
        AUTO_FOCUS = 43,
        AUTO_IRIS = 45,
        AGC = 47,
        BACKLIGHT = 49,
        WHITE_WHITE_BAL = 51,
        PHASE_DELAY = 53,
        SHUTTER_SPEED = 55
    }

    /// <summary>
    /// Matches PPPreset at 92 to 99 and at 34, names 33 FLIP180 instead of FLIP, and adds ON and
    /// OFF at 1 and 2.
    /// </summary>
    internal enum PDPreset : byte {
        SCAN_BEGIN_AUTO = 99,
        SCAN_BEGIN_FRAME = 98,
        SCAN_BEGIN_RANDOM = 97,
        SCAN_STOP = 96,
        ENTER_MENU = 95,
        REMOTE_RESET = 94,
        LIMIT_STOP_RIGHT = 93,
        LIMIT_STOP_LEFT = 92,
        HOME = 34,
        FLIP180 = 33,
        ON = 1,
        OFF = 2
    }
}
