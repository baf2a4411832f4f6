using System;

namespace Galvoza.Core.Media
{
    /// <summary>
    /// Each capability is one bit of a 64-bit mask; a source that can start and stop reports 0x4 |
    /// 0x8 = 0xC.
    /// </summary>
    [Flags]
    public enum MedSrcCaps : ulong
    {
        // No actions available
        NO_CAPS = 0,

        // Actions available for a remote source 
        CAN_SET_SPEED = 0x1,  // speed can be changed
        /// <summary>
        /// Values double each step, so each capability keeps a bit of its own.
        /// </summary>
        CAN_GET_SPEED = 0x2,  // speed of playback can be determined
        CAN_START = 0x4,  // playback can be started
        CAN_STOP = 0x8,  // playback can be stopped
        CAN_PAUSE = 0x10, // playback can be paused
        CAN_UNPAUSE = 0x20, // playback can be unpaused
        CAN_SET_POS_ABS = 0x40, // position can be set within a pre-defined timescale
        CAN_GET_POS_ABS = 0x80, // position within a pre-defined timescale can be queried
        CAN_SET_POS_REL = 0x100, // position can be set relative to the current position
        CAN_GET_LENGTH = 0x200, // length of the stream can be determined
        CAN_USE_PARAMETERS = 0x400, // can use mediasource PARAMETER control syntax
        CAN_USE_GENERIC_CONTROL = 0x800, // can use mediasource GENERIC control syntax
        CAN_GET_CURRENT_STATE = 0x1000, // can get current play state
        CAN_SET_IFRAME_OFFSET = 0x2000, // can set IFrame offset
        CAN_REQUEST_KEYFRAME = 0x4000, // can request a new key frame
        CAN_USE_PTZ_CONTROL = 0x8000, // can use source ptz controls

        // Caller spellings of flag pairs
        Pause = CAN_PAUSE | CAN_UNPAUSE,
        Speed = CAN_SET_SPEED | CAN_GET_SPEED,
        // Every CAN_* bit above
        All = 0xFFFF,
        // Access SDK spellings
        StartStop = CAN_START | CAN_STOP,
        PlayPause = CAN_PAUSE | CAN_UNPAUSE,
        SetPosition = CAN_SET_POS_ABS | CAN_GET_POS_ABS,
        // Rensavan record source spellings
        Position = CAN_SET_POS_ABS | CAN_GET_POS_ABS,
        Seeking = CAN_SET_POS_ABS | CAN_GET_POS_ABS,
    }
}
