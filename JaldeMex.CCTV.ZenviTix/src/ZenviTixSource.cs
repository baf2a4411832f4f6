/*
 * Identifies a target with optional parameters and user data, validating the target name and then
 * each parameter in turn.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Identifies a CameraSource, with associated Parameters, and an optional user data
	/// </summary>
	[DataContract]
	public class ZenviTixSource
	{
		[DataMember(IsRequired=true)]
		public string			Target
		{
			get { return m_target;	}
			set { m_target=value;	}
		}
		[DataMember(IsRequired=false)]
		public ZenviTixParam[]	Params
		{
			get { return m_params;	}
			set { m_params=value;	}
		}
		[DataMember(IsRequired=false)]
		public string			SourceUserData
		{
			// A null user data reads back, and so serializes, as an empty string.
			get { if(m_userData!=null) return m_userData;	return string.Empty;	}
			set { m_userData=value;	}
		}

		public void CheckIsValid()
		{
			if(string.IsNullOrEmpty(m_target))	throw new ArgumentException(Resources.ERR_Source_InvalidTarget);
			// A null Params array is allowed and skipped; otherwise the first parameter with an
			// empty name throws.
			if(m_params!=null)
			{
				foreach(var nvrParam in m_params)
				{
					nvrParam.CheckIsValid();
				}
			}
		}
		string			m_target;
		ZenviTixParam[]	m_params;
		string			m_userData;
	}
}
