/*
 * Byte codes zero to seven for nudge, slew and zoom tracking moves.
 */
namespace Galvoza.Core.Messaging {
    public enum KTPTZTrak : byte {
        NUDGE_LEFT = 0,
        NUDGE_RIGHT = 1,
        NUDGE_UP = 2,
        NUDGE_DOWN = 3,
        NUDGE_PREV_POS = 4,
        ZOOM_ALL = 5,
        AUTO_SLEW = 6,
        AUTO_ZOOM_IN = 7
    }
}
