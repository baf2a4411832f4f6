/*
 * Ushort codes zero to four naming kinds of asynchronous message.
 */
namespace Galvoza.Core.Messaging {
    public enum KTAsycMsgID : ushort {
        VIDEO_LOSS = 0,
        ALARM = 1,
        RECORD_STATUS = 2,
        MOTION_STATUS = 3,
        BANDWIDTH = 4
    }
}
