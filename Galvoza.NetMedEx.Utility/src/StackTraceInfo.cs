namespace Galvoza.NetMedEx.Utility
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The stack trace of the thread that created it, kept for reporting.
    /// </summary>
    public sealed class StackTraceInfo
    {
        private StackTrace m_trace;

        /// <summary>
        /// Records the caller's stack trace.
        /// </summary>
        public StackTraceInfo()
        {
            m_trace = new StackTrace(1, true);
        }

        public override string ToString()
        {
            return m_trace.ToString();
        }
    }
}
