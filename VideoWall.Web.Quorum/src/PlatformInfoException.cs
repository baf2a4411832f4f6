/*
 * Exception for platform information errors whose ToString returns only the message, without the
 * type name or stack trace.
 */
using System;

namespace VideoWall.Web.Quorum
{
    public class PlatformInfoException : Exception
    {
        public PlatformInfoException()
        {
        }

        public PlatformInfoException(string message)
            : base(message)
        {
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
