using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Galvoza.Core.Data
{
    /// <summary>
    /// A single value of a Data Compatible type, carried in XML as its "type:value" text.
    /// A value made from a System.Type is a typed empty value: it holds the null value of that type.
    /// </summary>
    [ XmlRoot( Namespace="http://www.galvoza.net/namespaces/namedvalue", IsNullable=false ), 
      XmlType( Namespace="http://www.galvoza.net/namespaces/namedvalue" ) ]
    public class DataValue
    {
        /// <summary>
        /// Creates an empty value with no type, for XmlSerializer and derived classes.
        /// </summary>
        public DataValue()
        {
            m_type = EMPTY;
            m_value = null;
        }
        /// <summary>
        /// Creates a value. A System.Type gives a typed empty value of that type.
        /// </summary>
        /// <param name="value">The value to hold, or the type of an empty value.</param>
        public DataValue(object value)
        {
            Type type = value as Type;
            if (type != null)
            {
                m_type = DC.GetType(type);
                m_value = DC.GetNullValue(type);
            }
            else
            {
                DC.CheckValueIsAllowed(value);
                m_type = DC.GetType(value);
                m_value = value;
            }
        }

        #region Properties

        /// <summary>
        /// The value held.
        /// </summary>
        [XmlIgnore]
        public object Value
        {
            get { return m_value; }
        }
        /// <summary>
        /// The value as an integer.
        /// </summary>
        [XmlIgnore]
        public long AsInteger
        {
            get { return Convert.ToInt64(m_value, CultureInfo.InvariantCulture); }
        }
        /// <summary>
        /// The value as "type:value" text, as NamedValue writes it. An empty value without a type has none.
        /// </summary>
        [XmlAttribute("Value")]
        public string Serialized
        {
            get
            {
                if (m_type == EMPTY)
                {
                    return null;
                }
                return m_type + ":" + DC.ToString(m_value);
            }
            set
            {
                m_value = Deserialise(value);
                m_type = GetTypeName(m_value);
            }
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Converts a value into "type:value" text. Null gives null.
        /// </summary>
        /// <param name="value">The value to serialise.</param>
        /// <returns>The serialised form.</returns>
        public static string Serialise(object value)
        {
            if (value == null)
            {
                return null;
            }
            return DC.GetType(value) + ":" + DC.ToString(value);
        }
        /// <summary>
        /// Converts "type:value" text back into its value. Null gives null.
        /// </summary>
        /// <param name="value">The serialised form.</param>
        /// <returns>The value.</returns>
        public static object Deserialise(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Only the first colon splits type from value, so the value text may itself contain colons.
            int i = value.IndexOf(':');
            if (i < 0)
            {
                throw new ArgumentException("Invalid string format");
            }
            return DC.FromString(value.Substring(i + 1), value.Substring(0, i));
        }
        /// <summary>
        /// Gets the type string of a value; null gives "empty".
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The type string.</returns>
        public static string GetTypeName(object value)
        {
            if (value == null)
            {
                return EMPTY;
            }
            return DC.GetType(value);
        }
        /// <summary>
        /// Gets the type string of a System.Type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The type string.</returns>
        public static string GetTypeName(Type type)
        {
            return DC.GetType(type);
        }
        /// <summary>
        /// Tests whether a value may be stored where values of the named type are held. "empty" takes any allowed value.
        /// </summary>
        /// <param name="typeName">The type string of the holder.</param>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the value is compatible.</returns>
        public static bool TypesAreCompatible(string typeName, object value)
        {
            if (!DC.ValueIsAllowed(value))
            {
                return false;
            }
            return typeName == EMPTY || typeName == DC.GetType(value);
        }

        #endregion

        #region Private Members

        private const string EMPTY = "empty";
        private string m_type;
        private object m_value;

        #endregion
    }
}
