namespace Galvoza.NetMedEx.Utility
{
    using System;

    /// <summary>
    /// Carries an exception raised by an asynchronous operation to the Error event.
    /// </summary>
    public class BaseAsyncErrorEventArgs : EventArgs
    {
        private Exception m_exception;
        private bool m_fatal;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ex">The exception that was raised.</param>
        /// <param name="fatal">True when the error is unrecoverable.</param>
        public BaseAsyncErrorEventArgs(Exception ex, bool fatal)
        {
            m_exception = ex;
            m_fatal = fatal;
        }

        /// <summary>
        /// The exception that was raised.
        /// </summary>
        public Exception Exception {
            get { return m_exception; }
        }

        /// <summary>
        /// True when the error is unrecoverable.
        /// </summary>
        public bool Fatal {
            get { return m_fatal; }
        }
    }
}
