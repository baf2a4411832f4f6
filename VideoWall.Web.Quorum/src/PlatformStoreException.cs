/*
 * Exception carrying only a message; ToString returns just that message, so pages can display it
 * without a stack trace.
 */
using System;
using System.Web;
using System.Xml.Serialization;


namespace VideoWall.Web.Quorum
{
    public class PlatformStoreException : Exception
    {
        public PlatformStoreException() { }
        public PlatformStoreException(string message) : base(message) { }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
