/*
 * Byte command codes, all odd from 3 to 39, along with named preset numbers; codes 3 to 39 are
 * shared with PDCmd.
 */
namespace Galvoza.Core.Ptz {
    internal enum PPCmd : byte {
        SET_PRESET = 3,
        CLR_PRESET = 5,
        GO_PRESET = 7,
        /// <summary>
        /// Codes 9 and 11 start and stop auto scan, but PDCmd gives them to aux set and clear, so
        /// the two tables can't be swapped.
        /// </summary>
        AUTO_SCAN_START = 9,
        AUTO_SCAN_STOP = 11,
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
        FOCUS_SPEED = 39
    }

    internal enum PPPreset : byte {
        SCAN_BEGIN_AUTO = 99,
        SCAN_BEGIN_FRAME = 98,
        SCAN_BEGIN_RANDOM = 97,
        SCAN_STOP = 96,
        ENTER_MENU = 95,
        REMOTE_RESET = 94,
        LIMIT_STOP_RIGHT = 93,
        LIMIT_STOP_LEFT = 92,
        HOME = 34,
        FLIP = 33
    }
}
