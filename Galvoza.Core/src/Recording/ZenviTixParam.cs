using System;
using System.Xml.Serialization;

namespace Galvoza.Core.Recording
{
    /// <summary>
    /// A named text pair attached to an event tag; both parts are kept as strings so that
    /// XmlSerializer can write them as plain text.
    /// </summary>
    public class ZenviTixParam
    {
        /// <summary>
        /// Name of the new event parameter
        /// </summary>
        private string m_name;

        /// <summary>
        /// Value of the new event parameter
        /// </summary>
        private string m_value;

        /// <summary>
        /// Creates a new event param with a given name and value
        /// </summary>
        public ZenviTixParam(string name, object value) :
            this(name, value.ToString())
        {
        }

        /// <summary>
        /// Creates a new event param with a given name and value
        /// </summary>
        public ZenviTixParam(string name, string value)
        {
            // Nothing is checked here, so a null or empty name is accepted and only rejected later
            // by CheckIsValid.
            m_name = name;
            m_value = value;
        }

        /// <summary>
        /// Creates a new, blank event param
        /// </summary>
        public ZenviTixParam()
        {
            // The parameterless constructor is required by XmlSerializer, which then fills Name
            // and Value through the public setters.
            m_name = null;
            m_value = null;
        }

        /// <summary>
        /// Name of the event parameter
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Value of the event parameter
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Checks that this data is valid
        /// </summary>
        public void CheckIsValid()
        {
            // An empty name is rejected as well as a null one; the value may stay null or empty.
            if (string.IsNullOrEmpty(m_name))
            {
                // The message carries the offending name, so it is either null or an empty string.
                throw new ArgumentException(m_name);
            }
        }
    }
}
