/*
 * Records a serializable access event stamped with its creation time in UTC ticks and a source
 * string that defaults to NetNode.HostName; UpdateSource can put an access-layer name in front of
 * that source.
 */
using System;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Access
{
    [Serializable]
	public sealed class AccEvent : AccBase
	{
        public AccEvent(string name, string source) : base(name)
        {
            m_timeStamp = DateTime.UtcNow.Ticks;
            m_source = source;
        }

        public AccEvent(string name) : this(name, NetNode.HostName)
        {            
        }
        internal void UpdateSource(string accname)
        {
            // Prefixing happens at most once: if the source already begins with accname it is left
            // unchanged.
            if (m_source.StartsWith(accname))
                return;

            m_source = m_source.Insert(0, accname);
        }
        public DateTime TimeStamp
        {
            get
            {
                return new DateTime(m_timeStamp).ToLocalTime();
            }
        }
        public string Source
        {
            get
            {
                return m_source;
            }
        }
        private long m_timeStamp;
        private string m_source;
	}
}
