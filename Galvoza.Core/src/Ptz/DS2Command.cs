/*
 * Byte PTZ command codes numbered 0 to 23 with no gaps. They cover pan, tilt, zoom, iris and focus
 * moves, their stops and speeds, camera select, aux relay, presets, patrol and auto pan.
 */
namespace Galvoza.Core.Ptz {
    internal enum DS2Command : byte {
        IRIS_OPEN = 0,
        ZOOM_IN = 1,
        TILT_UP_ONE = 2,
        ZOOM_OUT = 3,
        PAN_LEFT_ONE = 4,
        IRIS_CLOSE = 5,
        PAN_RIGHT_ONE = 6,
        FOCUS_NEAR = 7,
        TILT_DOWN_ONE = 8,
        FOCUS_FAR = 9,
        STOP_TILT = 10,
        STOP_PAN = 11,
        STOP_ZOOM = 12,
        STOP_IRIS_AND_FOCUS = 13,
        STOP_ALL_MOTORS = 14,
        PAN_SPEED = 15,
        TILT_SPEED = 16,
        SELECT_CAMERA = 17,
        AUX_RELAY_CONTROL = 18,
        STORE_PRESET = 19,
        GOTO_PRESET_POSITION = 20,
        PATROL_MODE = 21,
        AUTO_PAN = 22,
        CLEAR_PRESET = 23
    }
}
