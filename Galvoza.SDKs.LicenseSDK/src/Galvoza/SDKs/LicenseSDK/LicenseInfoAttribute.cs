using System;

namespace Galvoza.SDKs.LicenseSDK
{
	/// <summary>
	/// Summary description for LicenseAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class LicenseInfoAttribute : System.Attribute
	{
		/// <summary>
		/// Constructs and default LicneseInfo attribute object.
		/// </summary>
		public LicenseInfoAttribute()
		{
		}
	}
}
