using System;

namespace Galvoza.Shared
{
    /// <summary>
    /// Provides a default implementation of <see cref="EventArgs"/> incorporating a source name.
    /// </summary>
    public sealed class SourceEventArgs : EventArgs
    {
        private string m_sourceName;
        private object m_objUserData;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceEventArgs"/> class.
        /// </summary>
        /// <param name="sourceName">The name of the event source.</param>
        public SourceEventArgs(string sourceName)
        {
            // A null name is rejected, while an empty string is accepted; only the user data may
            // be null.
            if (sourceName == null)
                throw new ArgumentNullException("sourceName");

            m_sourceName = sourceName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceEventArgs"/> class.
        /// </summary>
        /// <param name="sourceName">The name of the event source.</param>
        /// <param name="objUserData">A user-defined value that will be provided as part of this event argument.</param>
        public SourceEventArgs(string sourceName, object objUserData)
        {
            if (sourceName == null)
                throw new ArgumentNullException("sourceName");
            
            m_sourceName = sourceName;
            // User data is stored as given and may be null; it is exposed unchanged through
            // UserData.
            m_objUserData = objUserData;
        }

        /// <summary>
        /// Returns the name of the event source.
        /// </summary>
        public string SourceName
        {
            get { return m_sourceName; }
        }

        /// <summary>
        /// Returns the user-specified value.
        /// </summary>
        public object UserData
        {
            get { return m_objUserData; }
        }
    }
}
