using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Galvoza.Core.Data
{
    /// <summary>
    /// Contains static functions and constants for dealing with Data Compatible objects.
    /// </summary>
	public sealed class DC
    {
        /// <summary>
        /// The class only holds static members; the constructor throws so that even reflection
        /// cannot create an instance.
        /// </summary>
        private DC()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// One table serves both directions: System.Type keys map to type strings, and string keys
        /// map back to System.Type. Because types and strings never collide as keys, both sets can
        /// share the table.
        /// </summary>
        static DC()
        {
            sm_allowedTypes = new Hashtable();
            // These are the only CLR types accepted; there is no entry for decimal, char or any
            // nullable type, so such values fail ValueIsAllowed.
            sm_allowedTypes.Add(typeof(sbyte),      "int08");
            sm_allowedTypes.Add(typeof(short),      "int16");
            sm_allowedTypes.Add(typeof(int),        "int32");
            sm_allowedTypes.Add(typeof(long),       "int64");
            sm_allowedTypes.Add(typeof(byte),       "uint08");
            sm_allowedTypes.Add(typeof(ushort),     "uint16");
            sm_allowedTypes.Add(typeof(uint),       "uint32");
            sm_allowedTypes.Add(typeof(ulong),      "uint64");
            sm_allowedTypes.Add(typeof(Byte[]),     "binary");
            sm_allowedTypes.Add(typeof(DateTime),   "datetime");
            sm_allowedTypes.Add(typeof(TimeSpan),   "timespan");
            sm_allowedTypes.Add(typeof(Guid),       "guid");
            sm_allowedTypes.Add(typeof(String),     "string");
            sm_allowedTypes.Add(typeof(Boolean),    "boolean");
            sm_allowedTypes.Add(typeof(Single),     "float32");
            // Adding a type here without its reverse entry below would let values serialise but
            // fail in FromString.
            sm_allowedTypes.Add(typeof(Double),     "float64");

            // Also support reverse lookups using types and type names
            sm_allowedTypes.Add("int8",            typeof(sbyte));
            // "int8" and "uint8" are accepted as input aliases, but GetType always returns the
            // two-digit forms "int08" and "uint08".
            sm_allowedTypes.Add("int08",           typeof(sbyte));
            sm_allowedTypes.Add("int16",           typeof(short));
            sm_allowedTypes.Add("int32",           typeof(int));
            sm_allowedTypes.Add("int64",           typeof(long));
            sm_allowedTypes.Add("uint8",           typeof(byte));
            sm_allowedTypes.Add("uint08",          typeof(byte));
            sm_allowedTypes.Add("uint16",          typeof(ushort));
            sm_allowedTypes.Add("uint32",          typeof(uint));
            sm_allowedTypes.Add("uint64",          typeof(ulong));
            sm_allowedTypes.Add("binary",          typeof(Byte[]));
            sm_allowedTypes.Add("datetime",        typeof(DateTime));
            sm_allowedTypes.Add("timespan",        typeof(TimeSpan));
            sm_allowedTypes.Add("guid",            typeof(Guid));
            sm_allowedTypes.Add("string",          typeof(String));
            sm_allowedTypes.Add("boolean",         typeof(Boolean));
            sm_allowedTypes.Add("float32",         typeof(Single));
            sm_allowedTypes.Add("float64",         typeof(Double));
        }

        #region Names

        /// <summary>
        /// Tests whether a name is allowed to be used in a DataCompatible object. A name must not be null or empty. It must also only contain letters, numbers and underscores.
        /// </summary>
        /// <param name="name">The name to test.</param>
        /// <returns>True if the name is allowed.</returns>
        public static bool NameIsAllowed(string name)
        {
            // The pattern matches any character outside ASCII letters, digits and underscore, so a
            // name is allowed only when no such character is found, e.g. "cam_1" passes and
            // "cam-1" or "café" fails.
            return name != null && name != String.Empty && !sm_nameCheck.IsMatch(name);
        }
        /// <summary>
        /// Tests whethr a name is allowed to be used in a DataCompatible object and throws an ArgumentException if it is not allowed.
        /// See NameIsAllowed for full rules.
        /// </summary>
        /// <param name="name">The name to test.</param>
        public static void CheckNameIsAllowed(string name)
        {
            if (!NameIsAllowed(name))
            {
                throw new ArgumentException("Invalid name");
            }
        }

        #endregion

        #region Types

        /// <summary>
        /// Gets the type string of an object in a form compatible with DataCompatible objects. Null inputs return null;
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>The type string of the value.</returns>
        public static string GetType(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (!ValueIsAllowed(value))
            {
                throw new ArgumentException("Not a supported type");
            }
            // The value has been checked first, so this lookup always finds a string for its exact
            // runtime type; a subclass or boxed enum does not match its base type.
            return (string)sm_allowedTypes[value.GetType()];
        }
        /// <summary>
        /// Gets the Type object, for use within DataCompatible objects, that corresponds to the input type string.
        /// If the input = null, the output is null.
        /// </summary>
        /// <param name="type">The type string to convert into a System.Type.</param>
        /// <returns>The corresponding System.Type </returns>
        public static Type GetType(string type)
        {
            if (type == null)
            {
                return null;
            }
            if (!TypeIsAllowed(type))
            {
                throw new ArgumentException("Not a supported type");
            } 
            // The string form also accepts the "int8"/"uint8" aliases.
            return (System.Type)sm_allowedTypes[type];
        }
        /// <summary>
        /// Converts a System.Type into the type string equivelent used for data compatible objects.
        /// </summary>
        /// <param name="type">The type to convert to a type string.</param>
        /// <returns>The output type string.</returns>
        public static string GetType(Type type)
        {
            if (type == null)
            {
                return null;
            }
            if (!TypeIsAllowed(type))
            {
                throw new ArgumentException("Not a supported type");
            }
            return (string)sm_allowedTypes[type];
        }
        /// <summary>
        /// Gets a null value for a type storeable in a data compatible object.
        /// </summary>
        /// <param name="type">The type for which to get a null value.</param>
        /// <returns>The null value.</returns>
        public static object GetNullValue(System.Type type)
        {
            if (!TypeIsAllowed(type))
            {
                throw new ArgumentException("Not a supported type");
            }
            // Value types get their default, e.g. 0, false, Guid.Empty or DateTime.MinValue;
            // string and byte[] get null.
            if (type.IsValueType)
            {
                return System.Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Gets a null value of the same type as the input object. Nulls inputs return null values
        /// </summary>
        /// <param name="obj">the object for whose type you want a null value</param>
        /// <returns>The null value.</returns>
        public static object GetNullValue(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            return GetNullValue(obj.GetType());
        }

        #endregion

        #region Values

        /// <summary>
        /// Returns true if a value is allowed to be used with DataCompatible objects. Null values are never allowed.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the value is allowed to be used as the value in a DataCompatible object.</returns>
        public static bool ValueIsAllowed(object value)
        {
            // Only exact runtime types in the table pass; an enum value fails even when its
            // underlying type is int.
            return value != null && TypeIsAllowed(value.GetType());
        }
        /// <summary>
        /// Checks whether a value is allowed to be used with DataCompatible objects. It throws an ArgumentException if the value is not allowed.
        /// See ValueIsAllowed for detailed rules.
        /// </summary>
        /// <param name="value">The value to test.</param>
        public static void CheckValueIsAllowed(object value)
        {
            if (!ValueIsAllowed(value))
            {
                throw new ArgumentException("Not a supported type");
            }
        }

        #endregion

        #region Type Strings

        /// <summary>
        /// Tests whether a type is allowed to be used inside a DataCompatible object..
        /// </summary>
        /// <param name="type">The type to test.</param>
        /// <returns>True if the type is allowed.</returns>
        public static bool TypeIsAllowed(Type type)
        {
            return type != null && sm_allowedTypes.Contains(type);
        }
        /// <summary>
        /// Checks if a type is allowed to be used inside a DataCompatible object. It throws an ArgumentException if the type is not allowed. See TypeIsAllowed for a full description of allowed types.
        /// </summary>
        /// <param name="type">Thte type to check.</param>
        public static void CheckTypeIsAllowed(Type type)
        {
            if (!TypeIsAllowed(type))
            {
                throw new ArgumentException("Not a supported type");
            }
        }
        /// <summary>
        /// Tests whether a type string is correct and is allowed to represent a value in a DataCompatible object.
        /// </summary>
        /// <param name="type">The type string to test.</param>
        /// <returns>True if the type string is allowed.</returns>
        public static bool TypeIsAllowed(string type)
        {
            return type != null && sm_allowedTypes.Contains(type);
        }
        /// <summary>
        /// Tests if a type string is allowed and throws an ArgumentException if it is not. See TypeIsAllowed for more information.
        /// </summary>
        /// <param name="type">The type string to test.</param>
        public static void CheckTypeIsAllowed(string type)
        {
            if (!TypeIsAllowed(type))
            {
                throw new ArgumentException("Not a supported type");
            }
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Converts an object into its serialised form suitable for embedding inside DataCompatible objects.
        /// </summary>
        /// <param name="value">The value to serialise</param>
        /// <returns>The serialised form</returns>
        public static string ToString(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (!ValueIsAllowed(value))
            {
                throw new ArgumentException("Not a supported type");
            }
            if (value.GetType() == typeof(Byte[]))
            {
                // Binary data is written as Base64 so it can sit inside text.
                return Convert.ToBase64String((byte[])value);
            }
            if (value.GetType() == typeof(DateTime))
            {
                // Times are always written in UTC; a DateTime of Unspecified kind is treated as
                // local by ToUniversalTime.
                DateTime tUTC = ((DateTime)value).ToUniversalTime();
                string sUTC = tUTC.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The date is formatted without culture and the time of day uses TimeSpan's own
                // format, e.g. "2020-01-02 13:04:05.5000000"; FromString splits on that single
                // space.
                return sUTC += " " + tUTC.TimeOfDay.ToString();
             }
            if (value.GetType() == typeof(TimeSpan))
            {
                return ((TimeSpan)value).ToString();
            }
            if (value.GetType() == typeof(double))
            {
                // "R" (round-trip) keeps enough digits for the text to parse back to the same
                // double, e.g. 0.1 gives "0.1" and 1.0/3 gives "0.3333333333333333".
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value.GetType() == typeof(float))
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            // The other allowed types use invariant culture, so "true"/"True", numbers with "."
            // decimals and Guids in "D" form are written the same on every machine.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Converts value strings in seriailized form back into their real types.
        /// </summary>
        /// <param name="value">The serialised value to convert.</param>
        /// <param name="type">The type of the serialised value string.</param>
        /// <returns>The actual object.</returns>
        public static object FromString(string value, string type)
        {
            // Unlike the other entry points this does no null check on the type string; the
            // Hashtable indexer throws ArgumentNullException for a null key.
            Type realType = (Type)sm_allowedTypes[type];

            if (realType == null)
            {
                throw new ArgumentException("Not a supported type");
            }
            if (realType == typeof(Byte[]))
            {
                return Convert.FromBase64String(value);
            }
            if (realType == typeof(DateTime))
            {
                value = value.Trim();
                // Split(null) splits on any whitespace, so the date and time may be separated by a
                // space or a tab.
                string[] compoments = value.Split(null);
                // The date is read without culture, then the time of day is added, and the result
                // is taken as UTC before being changed to local time.
                DateTime t = DateTime.Parse(compoments[0], CultureInfo.InvariantCulture);
                if (compoments.Length > 1)
                {
                    t = t.Add(TimeSpan.Parse(compoments[1]));
                }
                // The result is in local time; a value written and read on machines in different
                // time zones shows the same instant but different clock values.
                return t.ToLocalTime();
             }
            if (realType == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value);
            }
            if (realType == typeof(double))
            {
                // Floats fall through to ChangeType below with invariant culture, so they parse
                // the "R" output the same way.
                return double.Parse(value, CultureInfo.InvariantCulture);
            }
            if (realType == typeof(System.Guid))
            {
                // Guid is handled on its own because Convert.ChangeType cannot convert a string to
                // Guid.
                return new System.Guid(value);
            }
            // Integers, booleans, strings and floats are converted here, and a value out of range
            // for the target type throws an OverflowException, e.g. "300" as "uint08".
            return System.Convert.ChangeType(value, realType, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Private Members

        // Mapping from System.Type to type string and back
        private readonly static IDictionary sm_allowedTypes;
        private const string NULL = "null";
        /// <summary>
        /// The pattern looks for a forbidden character rather than matching the whole name, so the
        /// result is negated in NameIsAllowed.
        /// </summary>
        private static readonly Regex sm_nameCheck = new Regex("[^a-z_A-Z0-9]");

        #endregion
    }
}
