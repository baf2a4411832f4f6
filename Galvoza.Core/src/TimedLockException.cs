using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvoza.Core
{
    /// <summary>
    /// Thrown when a lock times out.
    /// </summary>
    public class TimedLockException : Exception
    {
        /// <summary>
        /// Set only by the public constructors and never changed afterwards, so Timeout always
        /// reports the limit that was exceeded.
        /// </summary>
        private TimeSpan m_timeout;

        /// <summary>
        /// Construct using the timeout.
        /// </summary>
        public TimedLockException(TimeSpan timeout) : base("Timeout waiting for TimedLock")
        {
            // The fixed default message does not include the limit, so callers read Timeout to
            // report how long the wait lasted.
            m_timeout = timeout;
        }

        /// <summary>
        /// Construct using a message
        /// </summary>
        public TimedLockException(string message, TimeSpan timeout) : base(message)
        {
            m_timeout = timeout;
        }

        /// <summary>
        /// Construct using a message and an inner exception.
        /// </summary>
        public TimedLockException(string message, TimeSpan timeout, Exception innerException) : base(message, innerException)
        {
            m_timeout = timeout;
        }

        /// <summary>
        /// Access the timeout which caused this exception
        /// </summary>
        public TimeSpan Timeout => m_timeout;

        /// <summary>
        /// Construct from serialized data.
        /// </summary>
        protected TimedLockException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
