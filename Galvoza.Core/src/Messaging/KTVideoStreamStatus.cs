/*
 * Byte result of opening a stream; SUCCESS is one, while zero means camera video loss.
 */
namespace Galvoza.Core.Messaging {
    public enum KTVideoStreamStatus : byte {
        CAM_VID_LOSS = 0,
        SUCCESS = 1,
        MAX_STREAMS_EXCEEDED = 2,
        NO_RECORDED_DATA = 3,
        SOCKET_FAILURE = 4,
    }
}
