/*
 * Uint codes for HTTP request methods and for the RTSP methods ANNOUNCE to TEARDOWN, numbered 1 to
 * 18 with no gaps.
 */
namespace Galvoza.Core.Messaging
{
    //HyperText Transfer Protocol (HTTP) methods buffers
    public enum MethodType : uint
    {
        /// <summary>
        /// Numbering starts at one, so a zero or default MethodType matches no method.
        /// </summary>
        MT_OPTIONS = 1,
        MT_GET = 2,
        MT_HEAD = 3,
        MT_POST = 4,
        MT_PUT = 5,
        MT_DELETE = 6,
        MT_TRACE = 7,
        MT_CONNECT = 8,
        MT_ANNOUNCE = 9,
        MT_DESCRIBE = 10,
        MT_REDIRECT = 11,
        MT_GET_PARAMETER = 12,
        MT_SET_PARAMETER = 13,
        MT_PLAY = 14,
        MT_RECORD = 15,
        MT_PAUSE = 16,
        MT_SETUP = 17,
        MT_TEARDOWN = 18,
    }
}
