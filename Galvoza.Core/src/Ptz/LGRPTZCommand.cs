/*
 * Uint PTZ command codes grouped by hundreds: 2xx moves in eight directions plus a stop, 3xx zoom,
 * focus and iris, 4xx presets, autopan, patterns and aux, 7xx camera menu, and 801 status speed.
 */
namespace Galvoza.Core.Ptz {
    internal enum LGRPTZCommand : uint {
        PTZ_UP = 201,
        PTZ_DOWN = 202,
        PTZ_LEFT = 203,
        PTZ_RIGHT = 204,
        /// <summary>
        /// This is the only stop code in the 2xx move group, so no direction has its own stop.
        /// </summary>
        PTZ_STOP = 205,
        PTZ_LEFTUP = 206,
        PTZ_LEFTDOWN = 207,
        PTZ_RIGHTUP = 208,
        PTZ_RIGHTDOWN = 209,
        PTZ_ZOOM_IN = 301,
        PTZ_ZOOM_OUT = 302,
        PTZ_FOCUS_IN = 303,
        PTZ_FOCUS_OUT = 304,
        PTZ_IRIS_OPEN = 305,
        PTZ_IRIS_CLOSE = 306,
        /// <summary>
        /// Focus and iris each have a pair of auto and manual mode codes: 309/310 and 311/312.
        /// </summary>
        PTZ_FOCUS_AUTO = 309,
        PTZ_FOCUS_MANUAL = 310,
        PTZ_IRIS_AUTO = 311,
        PTZ_IRIS_MANUAL = 312,
        PTZ_PRESET = 401,
        PTZ_SET = 402,
        PTZ_AUTOPAN = 405,
        PTZ_AUTOPAN_STOP = 406,
        PTZ_AUTOPAN_START_POS = 407,
        PTZ_AUTOPAN_END_POS = 408,
        PTZ_PATTERN_RUN = 410,
        PTZ_PATTERN_START = 411,
        PTZ_PATTERN_STOP = 412,
        PTZ_AUX_ON = 413,
        PTZ_AUX_OFF = 414,
        PTZ_CAMERA_MENU = 701,
        PTZ_CAMERA_ENTER = 702,
        PTZ_CAMERA_MENU_CLEAR = 705,
        PTZ_STATUS_SPEED = 801
    }
}
