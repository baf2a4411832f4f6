/*
 * A named command whose target string can later be split into an access-layer part and a target
 * part, as long as the two parts still join to the same CommandTarget.
 */
using System;

namespace Galvoza.Core.Access
{
	public sealed class AccCmd : AccBase
	{
        private string m_accName;
        private string m_accTarget;

        public AccCmd(string name, string target) : base(name) 
        {
            m_accTarget = target;
        }

        internal void SetAccessTarget(string accName, string accTarget)
        {
            lock ( SyncRoot )
            {
                // Example: built with target "camera1", CommandTarget is "camera1". ("cam",
                // "era1") is accepted and ("cam", "era2") throws. Before the first call the layer
                // is null and concatenates as empty.
                if ( accName + accTarget != CommandTarget )
                    throw new ArgumentException("Invalid access layer name or target");

                m_accName = accName;
                m_accTarget = accTarget;
            }
        }

        public string AccessLayer
        {
            get { return m_accName; }
        }

        public string AccessTarget
        {
            get { return m_accTarget; }
        }

        public string CommandTarget
        {
            get 
            {
                lock ( SyncRoot )
                    return m_accName + m_accTarget; 
            }
        }
	}
}
