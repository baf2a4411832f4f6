/*
 * Pairs a received byte buffer with its source name for event handlers; both are set once at
 * construction.
 */
using System;

namespace Galvoza.Core.Data
{
	/// <summary>
	/// Summary description for DataEventArgs.
	/// </summary>
	public sealed class DataEventArgs : EventArgs
	{
        #region Private Members
		byte[]  m_buffer = null;
		string  m_source = null;
        #endregion

        #region internal constructor
		internal DataEventArgs( byte[] buffer, string source )
		{
			// Neither value may be null, so Data and Source never return null.
			if (buffer == null || source == null ) throw new ArgumentNullException();

			m_buffer = buffer;
			m_source = source;
		}
        #endregion

        #region To Get Property
		public byte[] Data
		{
			get
			{
				return m_buffer;
			}
		}

		public string Source
		{
			get
			{
				return m_source;
			}
		}
        #endregion
	}
}
