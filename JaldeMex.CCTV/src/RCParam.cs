using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A named, typed value exchanged across the RapidCCTV interface. The name has the form
    /// Root.[...].FriendlyName.Type, and its last token (String, StringPath, Integer, Bool,
    /// Double, TimeSpan, DateTime, StringArray, ByteArray, Image, Days or Xml) decides how the
    /// value is held and how it is written as text.
    /// </summary>
    [Serializable]
    public sealed class RCParam : RCObject
    {
        /// <summary>
        /// Separates the name of an Xml param from the full name of the type its value is
        /// read into; a type name never holds this character.
        /// </summary>
        const char XmlTypeDelimiter = ':';

        /// <summary>
        /// The types a param name may end in.
        /// </summary>
        static readonly string[] sm_types = { "String", "StringPath", "Integer", "Bool", "Double",
            "TimeSpan", "DateTime", "StringArray", "ByteArray", "Image", "Days", "Xml" };

        string m_fullName;
        string m_type;
        /// <summary>
        /// The value in its normalised form (long, bool, double, TimeSpan, UTC DateTime,
        /// string, string[], byte[], RCDays or the Xml object); null when the param has no value.
        /// </summary>
        object m_value;

        #region Static name helpers

        /// <summary>
        /// Builds the name of an Xml param whose value is an object of the given type, so that
        /// the value can be read back from its text. Callers treat the result as opaque.
        /// </summary>
        /// <param name="xmlName">Param name ending in ".Xml"</param>
        /// <param name="t">Type of the value</param>
        public static string CreateXmlParamName(string xmlName, Type t)
        {
            ParamNotNullOrEmpty(xmlName);
            ParamNotNull(t);
            int typeStart = xmlName.LastIndexOf(RCConst.ConstNameDelimiter);
            return xmlName.Substring(0, typeStart) + XmlTypeDelimiter + t.FullName + xmlName.Substring(typeStart);
        }

        /// <summary>
        /// Builds root.name.type, for example ("a.b.", "Id", "String") gives "a.b.Id.String".
        /// </summary>
        public static string NamespacedParamName(string root, string name, string type)
        {
            return NamespacedParamName(root, name) + RCConst.ConstNameDelimiter + type;
        }

        /// <summary>
        /// Builds root.name, trimming the dots around the root.
        /// </summary>
        public static string NamespacedParamName(string root, string name)
        {
            return root.Trim(RCConst.ConstNameDelimiter) + RCConst.ConstNameDelimiter + name;
        }

        /// <summary>
        /// Creates a user defined param under RCConst.CoreParams.CustomParamRoot, typed by the
        /// value given.
        /// </summary>
        public static RCParam CustomParam(string name, object value)
        {
            ParamNotNullOrEmpty(name);
            string type;
            if (value is string) type = "String";
            else if (value is long || value is int || value is short) type = "Integer";
            else if (value is bool) type = "Bool";
            else if (value is double) type = "Double";
            else if (value is TimeSpan) type = "TimeSpan";
            else if (value is DateTime) type = "DateTime";
            else if (value is RCDays) type = "Days";
            else if (value is byte[]) type = "ByteArray";
            else if (value is IEnumerable<string>) type = "StringArray";
            else
            {
                LOG.ERROR(true, "No parameter type for value '{0}'", value);
                throw new ArgumentException("No parameter type for this value");
            }
            return new RCParam(NamespacedParamName(RCConst.CoreParams.CustomParamRoot, name, type), value);
        }

        /// <summary>
        /// Rebuilds a param from its name and the text SerializeValue gave for it. For any
        /// type but String and StringPath an empty text gives a param without value.
        /// </summary>
        public static RCParam FromStringPair(string fullName, string value)
        {
            return new RCParam(fullName, value);
        }

        #endregion

        /// <summary>
        /// Creates a param, converting the value to the form its type holds. A string given
        /// for a type other than String or StringPath is read as the text SerializeValue
        /// writes; null gives a param without value.
        /// </summary>
        /// <param name="fullName">Full param name, ending in its type</param>
        /// <param name="value">Value, or null</param>
        public RCParam(string fullName, object value)
        {
            ParamNotNullOrEmpty(fullName);
            m_fullName = fullName;
            m_type = fullName.Substring(fullName.LastIndexOf(RCConst.ConstNameDelimiter) + 1);
            if (Array.IndexOf(sm_types, m_type) < 0)
            {
                LOG.ERROR(true, "Parameter '{0}' has unknown type '{1}'", fullName, m_type);
                throw new ArgumentException("Unknown parameter type");
            }
            m_value = Normalise(value);
        }

        #region Name

        /// <summary>
        /// Gets the complete name of this param
        /// </summary>
        public string FullName
        {
            get { return m_fullName; }
        }

        /// <summary>
        /// Gets the type of this param, the last token of its name
        /// </summary>
        public string Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Gets the token before the type, for example "NetworkPort" for
        /// "PelviVel.Devices.Param.NetworkPort.Integer".
        /// </summary>
        public string FriendlyName
        {
            get
            {
                string name = m_fullName.Substring(0, m_fullName.Length - m_type.Length - 1);
                int xmlType = name.IndexOf(XmlTypeDelimiter);
                if (xmlType >= 0)
                {
                    name = name.Substring(0, xmlType);
                }
                return name.Substring(name.LastIndexOf(RCConst.ConstNameDelimiter) + 1);
            }
        }

        #endregion

        #region Value

        /// <summary>
        /// Gets if this param has no value
        /// </summary>
        public bool IsNull
        {
            get { return m_value == null; }
        }

        /// <summary>
        /// Gets if this is an Integer param
        /// </summary>
        public bool IsInteger
        {
            get { return m_type == "Integer"; }
        }

        /// <summary>
        /// Gets if this is a String or StringPath param
        /// </summary>
        public bool IsString
        {
            get { return m_type == "String" || m_type == "StringPath"; }
        }

        /// <summary>
        /// Gets the value as held: long, bool, double, TimeSpan, DateTime (UTC), string,
        /// string[], byte[], RCDays or the Xml object; null when there is none.
        /// </summary>
        public object AsObject
        {
            get { return m_value; }
        }

        /// <summary>
        /// Gets the string value; for other types, the text SerializeValue writes.
        /// Null when the param has no value.
        /// </summary>
        public string AsString
        {
            get
            {
                if (m_value == null)
                {
                    return null;
                }
                return IsString ? (string)m_value : SerializeValue();
            }
        }

        public short AsInt16
        {
            get { return Convert.ToInt16(Value, CultureInfo.InvariantCulture); }
        }

        public int AsInt32
        {
            get { return Convert.ToInt32(Value, CultureInfo.InvariantCulture); }
        }

        public long AsInt64
        {
            get { return Convert.ToInt64(Value, CultureInfo.InvariantCulture); }
        }

        public bool AsBoolean
        {
            get { return Convert.ToBoolean(Value, CultureInfo.InvariantCulture); }
        }

        public double AsDouble
        {
            get { return Convert.ToDouble(Value, CultureInfo.InvariantCulture); }
        }

        public TimeSpan AsTimeSpan
        {
            get { return (TimeSpan)Value; }
        }

        /// <summary>
        /// Gets the DateTime value, in UTC
        /// </summary>
        public DateTime AsDateTime
        {
            get { return (DateTime)Value; }
        }

        /// <summary>
        /// Gets a copy of the StringArray value
        /// </summary>
        public IList<string> AsStringArray
        {
            get { return (string[])((string[])Value).Clone(); }
        }

        /// <summary>
        /// The value for the typed accessors, which have nothing to return for a param
        /// without value.
        /// </summary>
        object Value
        {
            get
            {
                if (m_value == null)
                {
                    LOG.ERROR(true, "Parameter '{0}' has no value", m_fullName);
                    throw new InvalidOperationException("Parameter has no value");
                }
                return m_value;
            }
        }

        #endregion

        #region Text form

        /// <summary>
        /// Writes the value as text that FromStringPair reads back to the same value; the same
        /// value always gives the same text. A param without value gives an empty string.
        /// </summary>
        public string SerializeValue()
        {
            if (m_value == null)
            {
                return String.Empty;
            }
            switch (m_type)
            {
                case "String":
                case "StringPath":
                    return (string)m_value;
                case "Integer":
                    return ((long)m_value).ToString(CultureInfo.InvariantCulture);
                case "Bool":
                    return (bool)m_value ? "true" : "false";
                case "Double":
                    return ((double)m_value).ToString("R", CultureInfo.InvariantCulture);
                case "TimeSpan":
                    return ((TimeSpan)m_value).ToString("c", CultureInfo.InvariantCulture);
                case "DateTime":
                    return ((DateTime)m_value).ToString("o", CultureInfo.InvariantCulture);
                case "StringArray":
                    return ToXml(m_value, typeof(string[]));
                case "ByteArray":
                case "Image":
                    return Convert.ToBase64String((byte[])m_value);
                case "Days":
                    return ((RCDays)m_value).ToString("D");
                default: // Xml
                    Type xmlType = GetXmlType();
                    if (xmlType == null && m_value is string)
                    {
                        return (string)m_value;
                    }
                    return ToXml(m_value, xmlType != null ? xmlType : m_value.GetType());
            }
        }

        /// <summary>
        /// Converts a value given to the constructor into the form the type holds.
        /// </summary>
        object Normalise(object value)
        {
            if (value == null)
            {
                return null;
            }
            string text = value as string;
            if (m_type == "String" || m_type == "StringPath")
            {
                return text != null ? text : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (text != null)
            {
                return Parse(text);
            }
            switch (m_type)
            {
                case "Integer":
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case "Bool":
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case "Double":
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "TimeSpan":
                    return (TimeSpan)value;
                case "DateTime":
                    return ToUtc((DateTime)value);
                case "StringArray":
                    return new List<string>((IEnumerable<string>)value).ToArray();
                case "ByteArray":
                case "Image":
                    return new List<byte>((IEnumerable<byte>)value).ToArray();
                case "Days":
                    return (RCDays)Enum.ToObject(typeof(RCDays), value);
                default: // Xml
                    return value;
            }
        }

        /// <summary>
        /// Reads the text SerializeValue writes for a type other than String and StringPath.
        /// </summary>
        object Parse(string text)
        {
            if (text.Length == 0)
            {
                return null;
            }
            switch (m_type)
            {
                case "Integer":
                    return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case "Bool":
                    return bool.Parse(text);
                case "Double":
                    return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case "TimeSpan":
                    return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                case "DateTime":
                    return ToUtc(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                case "StringArray":
                    return FromXml(text, typeof(string[]));
                case "ByteArray":
                case "Image":
                    return Convert.FromBase64String(text);
                case "Days":
                    return (RCDays)Enum.Parse(typeof(RCDays), text);
                default: // Xml
                    Type xmlType = GetXmlType();
                    return xmlType == null ? text : FromXml(text, xmlType);
            }
        }

        /// <summary>
        /// Times without a kind are taken as UTC already.
        /// </summary>
        static DateTime ToUtc(DateTime value)
        {
            if (value.Kind == DateTimeKind.Local)
            {
                return value.ToUniversalTime();
            }
            return DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        /// <summary>
        /// Gets the type an Xml param name carries (see CreateXmlParamName), or null.
        /// </summary>
        Type GetXmlType()
        {
            int start = m_fullName.IndexOf(XmlTypeDelimiter);
            if (start < 0)
            {
                return null;
            }
            string typeName = m_fullName.Substring(start + 1, m_fullName.Length - start - m_type.Length - 2);
            Type t = System.Type.GetType(typeName);
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (t != null)
                {
                    break;
                }
                t = a.GetType(typeName);
            }
            return t;
        }

        static string ToXml(object value, Type t)
        {
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                new XmlSerializer(t).Serialize(writer, value);
            }
            return text.ToString();
        }

        static object FromXml(string text, Type t)
        {
            using (StringReader reader = new StringReader(text))
            {
                return new XmlSerializer(t).Deserialize(reader);
            }
        }

        #endregion
    }
}
