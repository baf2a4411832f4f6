/*
 * URL scheme kind, with HTTP as zero and RTSP as one.
 */
namespace Galvoza.Core.Messaging
{
    public enum WebMsgUrlType : uint
    {
        HTTP = 0,
        RTSP = 1
    }
}
