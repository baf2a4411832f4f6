/*
 * Byte playback commands; PAUSE and UNPAUSE are separate codes, not one toggle.
 */
namespace Galvoza.Core.Messaging {
    public enum KTVideoControlCommand : byte{
        PLAY_FORWARD = 0,
        PLAY_BACKWARD = 1,
        STOP = 2,
        PAUSE = 3,
        SINGLE_STEP_FORWARD = 4,
        SINGLE_STEP_BACKWARDS = 5,
        UNPAUSE = 6,
    }
}
