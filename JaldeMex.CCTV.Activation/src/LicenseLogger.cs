namespace JaldeMex.CCTV
{
    /// <summary>
    /// Writes warnings, errors and fatal messages from the licensing library to the log
    /// </summary>
    internal class LicenseLogger : Activate.IRapidLogger
    {
        #region IRapidLogger Members

        /// <summary>
        /// Info and debug messages from the licensing library are dropped on purpose.
        /// </summary>
        public void Info(string fmt, params object[] args)
        {
        }

        public void Debug(string fmt, params object[] args)
        {
        }

        public void Warn(string fmt, params object[] args)
        {
            // Messages go through without a prefix, unlike InterfaceLogger, so these lines carry
            // no product tag.
            LOG.WARN(true, fmt, args);
        }

        public void Fatal(string fmt, params object[] args)
        {
            LOG.FATAL(true, fmt, args);
        }

        public void Error(string fmt, params object[] args)
        {
            LOG.ERROR(true, fmt, args);
        }

        #endregion
    }
}
