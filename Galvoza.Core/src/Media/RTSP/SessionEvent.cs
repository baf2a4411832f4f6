using System;

namespace Galvoza.Core.Media.RTSP
{
    /// <summary>
    /// RTSP session event flags
    /// </summary>
    [Flags]
    public enum SessionEvent : byte
    {
        /// <summary>
        /// Members take implicit sequential values 0 to 3.
        /// </summary>
        SE_CREATE,
        SE_START,
        SE_STOP,
        SE_TEARDOWN,
        /// <summary>
        /// Posted on network errors; the server drops the session as on a teardown.
        /// </summary>
        SE_ABORT = SE_TEARDOWN
    };
}
