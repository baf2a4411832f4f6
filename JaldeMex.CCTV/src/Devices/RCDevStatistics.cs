using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV.Devices
{
    /// <summary>
    /// Device Statistics Class for ActiveX and RMCUI
    /// </summary>
    [Serializable]
    public abstract class RCDevStatistics : RCObject
    {
        /// <summary>
        /// Protected abstract base class for something that would like to pull and maintain current
        /// statistics from device
        /// </summary>
        protected RCDevStatistics() { }

        /// <summary>
        /// Return a string array of the available/supported statistics
        /// </summary>
        /// <returns></returns>
        public abstract string[] GetStatisticNames();        

        /// <summary>
        /// Return a Dictionary pair of the available/supported statistics
        /// </summary>
        /// <returns></returns>
        public abstract Dictionary<String, String> GetStatisticPairs();

        /// <summary>
        /// Retrieve a specificf statistic
        /// </summary>
        /// <param name="name">The statistic name</param>
        /// <returns>The statistic value as a string</returns>
        public abstract string GetStatistic(string name);

    }
}
