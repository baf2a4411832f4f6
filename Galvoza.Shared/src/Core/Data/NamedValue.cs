/*
 * Pairs a name with a value. Constructors and the Name and Value setters pass them to
 * DC.CheckNameIsAllowed and DC.CheckValueIsAllowed. For XML, only the Name attribute and a
 * combined Value attribute are written, and the other value views are ignored. The parameterless
 * constructor leaves both fields null so the serializer can create the object. The three-argument
 * constructor first converts its string with DC.FromString, then chains to the checking
 * constructor.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Galvoza.Core.Data
{
	[ XmlRoot( Namespace="http://www.galvoza.net/namespaces/namedvalue", IsNullable=false ), 
	  XmlType( Namespace="http://www.galvoza.net/namespaces/namedvalue" ) ]
	public class NamedValue
	{
		private string m_name;
		private object m_value;

		public NamedValue( )
		{
			m_name = null;
			m_value = null;
		}

		public NamedValue( string name, object value )
		{
			DC.CheckNameIsAllowed( name );
			DC.CheckValueIsAllowed( value );
			
			m_name = name;
			m_value = value;
		}

		public NamedValue( string name, string type, string value ) : this( name, DC.FromString( value, type ) )
		{
		}

		[XmlAttribute( "Name" )]
		public string Name
		{
			get { return m_name; }
			set 
			{ 
				DC.CheckNameIsAllowed( value );
				m_name = value;
			}
		}

		[XmlIgnore]
		public object Value
		{
			get { return m_value; }
			set 
			{ 
				DC.CheckValueIsAllowed( value );
				m_value = value;
			}
		}

		[XmlIgnore]
		public string TypeString
		{
			get
			{
				return DC.GetType( m_value );
			}
		}
		
		[XmlIgnore]
		public string ValueString
		{
			get
			{
				return DC.ToString( m_value );
			}
		}

        [XmlAttribute("Value")]
        public string Serialized
		{
			get
			{
                // Written as the type text, a colon, then the value text, which is the form the
                // setter below parses back.
                StringBuilder sb = new StringBuilder();
                sb.Append(DC.GetType(m_value));
                sb.Append(':');
                sb.Append(DC.ToString(m_value));
                
                return sb.ToString();
            }
            set
            {
                // Splits at the first colon only, so "t:a:b" gives type "t" and value text "a:b";
                // the name is left unchanged.
                int i = value.IndexOf(':');
                if (i < 0)
                    throw new ArgumentException("Invalid string format");

                string type = value.Substring(0, i);
                string vstr = value.Substring(i + 1);

                m_value = DC.FromString(vstr, type);
            }
		}
	}
}
