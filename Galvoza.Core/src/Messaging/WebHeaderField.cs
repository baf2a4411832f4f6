/*
 * Immutable pairing of a FieldType with a string value; Index is the enum's underlying number cast
 * to uint, so it follows FieldType's declared numbering.
 */
using System;

namespace Galvoza.Core.Messaging
{
    public class WebHeaderField
    {
        private FieldType m_type;
        private string m_value;

        public FieldType FieldType
        {
            get { return m_type; }
        }

        public uint Index
        {
            get { return (uint)m_type; }
        }

        public string Value
        {
            get { return m_value; }
        }

        public WebHeaderField(FieldType type, string value)
        {
            m_type = type;
            m_value = value;
        }
    }
}
