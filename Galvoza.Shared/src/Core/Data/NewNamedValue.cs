/*
 * Holds a named value whose value goes to the DataValue base and whose name is checked and can be
 * set only once. A name is allowed only when it is non-null, non-empty and made solely of ASCII
 * letters, digits and underscores. The parameterless constructor leaves the name null so the XML
 * serializer can assign it through Name.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Galvoza.Core.Data
{
    [ XmlRoot( Namespace="http://www.galvoza.net/namespaces/namedvalue", IsNullable=false ), 
      XmlType( Namespace="http://www.galvoza.net/namespaces/namedvalue" ) ]
    public class NewNamedValue : DataValue
    {
        /// <summary>
        /// Matches any character outside the allowed set, so "cam-1" matches on '-' and is
        /// rejected, while "cam_1" passes.
        /// </summary>
        private static readonly Regex sm_nameCheck = new Regex("[^a-z_A-Z0-9]");

        public static bool NameIsAllowed(string name)
        {
            return name != null && name != String.Empty && !sm_nameCheck.IsMatch(name);
        }

        private string m_name;

        public NewNamedValue()
        {
            m_name = null;
        }

		public NewNamedValue( string name, object value ) : base( value )
		{
            if (!NameIsAllowed(name))
                throw new ArgumentException("Invalid name specified", "name");

            m_name = name;
		}

        public NewNamedValue(string name)
        {
            if (!NameIsAllowed(name))
                throw new ArgumentException("Invalid name specified");

            m_name = name;
        }

        [XmlIgnore]
        public bool NameIsInitialised
        {
            get { return m_name != null; }
        }

		[XmlAttribute( "Name" )]
		public string Name
		{
			get { return m_name; }
			set 
			{
			    // Once the name is non-null it is fixed: a second assignment throws, even with the
			    // same value.
			    if (NameIsInitialised)
			    {
                    throw new InvalidOperationException("Cannot change the name of this object");
			    }
			    else 
                {
                    if (!NameIsAllowed(value))
                        throw new ArgumentException("Invalid name specified");

                    m_name = value;
                }
			}
		}
    }
}
