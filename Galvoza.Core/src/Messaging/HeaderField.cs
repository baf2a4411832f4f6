/*
 * Mutable name/value pair; the default constructor starts both as empty strings, while the other
 * constructor stores whatever it is given, null included.
 */
namespace Galvoza.Core.Messaging
{
    public class HeaderField
    {
        string m_name;
        string m_value;

        public HeaderField()
        {
            m_name  = string.Empty;
            m_value = string.Empty;
        }

        public HeaderField(string name, string value)
        {
            m_name  = name;
            m_value = value;
        }

        public string Value
        {
            set { m_value = value; }
            get { return m_value; }
        }

        public string Name
        {
            set { m_name = value; }
            get { return m_name;  }
        }
    }
}
