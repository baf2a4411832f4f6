/*
 * Holds a string name and an optional string value as a serializable pair, with a check that the
 * name is set.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Identifies a parameter. string name, string value
	/// </summary>
	[DataContract]
	public class ZenviTixParam
	{
		/// <summary>
		/// Non-string values are stored through ToString, so a null value throws before the pair is
		/// built.
		/// </summary>
		public ZenviTixParam(string name,object value):this(name,value.ToString())
		{
		}
		public ZenviTixParam(string name,string value)
		{
			m_name=name;
			m_value=value;
		}
		public ZenviTixParam()
		{
			m_name=null;
			m_value=null;
		}

		[DataMember(IsRequired=true)]
		public string	Name
		{
			get { return m_name;	}
			set { m_name=value;		}
		}
		[DataMember(IsRequired=false)]
		public string	Value
		{
			get { return m_value;	}
			set { m_value=value;	}
		}

		public void CheckIsValid()
		{
			if(string.IsNullOrEmpty(m_name))		throw new ArgumentException(Resources.ERR_Param_InvalidName);
		}

		string			m_name;
		string			m_value;
	}
}
