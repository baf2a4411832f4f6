using System;

namespace Galvoza.SDKs.LicenseSDK
{
	internal enum SysInfoType
	{
		LICENSE,
		USER,
		REMARK
	}

	/// <summary>
	/// This class is used in lists to mark type of system information.
	/// </summary>
	internal class SysInfo
	{
		internal string Name
		{
			get { return( m_name );}
			set { m_name = value; }
		}

		internal string Value
		{
			get { return( m_value ); }
			set { m_value = value; }
		}

		internal SysInfoType Type
		{
			get { return( m_type ); }
			set { m_type = value; }
		}

		internal SysInfo()
		{
		}

		internal SysInfo(string name, string val, SysInfoType type)
		{
			m_name = name;
			m_value = val;
			m_type = type;
		}

		private string m_name;
		private string m_value;
		private SysInfoType m_type;
	}
}
