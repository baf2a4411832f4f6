/*
 * Carries one disk-space notification: the free byte count, an event level and a directory, all
 * fixed when the object is built. The internal constructor passes each value through ParamCheck
 * before storing it, requiring the two counts to be non-negative and the directory to be non-null
 * and non-empty. Only code in this assembly can create these arguments, while handlers read them
 * through get-only properties.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Client
{
    //==================================================================================================================
    public sealed class RCDiskSpaceEventArgs : EventArgs
    {
        #region Data
        private long    m_freeBytes;
        private long    m_eventLevel;
        private string  m_directory;
        #endregion

        //==============================================================================================================
        #region Constructors

        internal RCDiskSpaceEventArgs(long freeBytes, long eventLevel, string directory)
        {
            ParamCheck.NotNegative(freeBytes);
            ParamCheck.NotNegative(eventLevel);
            ParamCheck.NotNullOrEmpty(directory);

            m_freeBytes  = freeBytes;
            m_eventLevel = eventLevel;
            m_directory  = directory;
        }
        #endregion

        //==============================================================================================================
        #region Properties

        public long FreeBytes
        {
            get { return m_freeBytes; }
        }

        public long EventLevel
        {
            get { return m_eventLevel; }
        }

        public string Directory
        {
            get { return m_directory; }
        }

        #endregion
    }
}
