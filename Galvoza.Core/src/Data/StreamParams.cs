/*
 * Holds the target and stream identifier of a media stream together with a set of named source
 * properties, each stored as a NamedValue under its own name in a Hashlist.
 */
using System;
using System.Collections;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Data
{
	public sealed class StreamParams : IEnumerable
	{
		#region Members
		private string m_strTarget;
		private string m_strStreamID;
		private Hashlist m_srcProps = new Hashlist();
		#endregion

		#region Props
		public NamedValue[] Params
		{
            get 
            {
                // Builds a new array sized to the property count, so callers can change the array
                // without altering the stored set.
                NamedValue[] values = new NamedValue[m_srcProps.Values.Count];
                m_srcProps.CopyTo(values, 0);
                return values;
            }
		}
		
		#endregion

		#region Accessors
		public string MediaTarget
		{
			get{ return m_strTarget; }
			set{ m_strTarget = value; }
		}

		public string StreamID
		{
			get{ return m_strStreamID; }
			set{ m_strStreamID = value; }
		}
		#endregion
		
		#region Methods
		public StreamParams(string strTarget, string strStreamID)
		{
			m_strTarget = strTarget;
			m_strStreamID = strStreamID;			
		}

		public void AddSrcProperty(string strPropName, object objVal)
		{
            // The property name is both the Hashlist key and the NamedValue name, so
            // RemoveSrcProperty can remove the property by that name.
            m_srcProps.Add(strPropName, new NamedValue(strPropName, objVal));
		}

		public void AddSrcProperty(string strPropName, string strType, string strjVal)
		{
            m_srcProps.Add(strPropName, new NamedValue(strPropName, strType, strjVal));			
		}

		public void RemoveSrcProperty(string strPropName)
		{
			m_srcProps.Remove(strPropName);
		}

        public override string ToString()
        {
            // Formats as stream ID, then a colon, then target.
            return m_strStreamID + ":" + m_strTarget;
        }
		#endregion

        #region iEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return m_srcProps.GetEnumerator();
        }

        #endregion
    }
}
