using System;
using System.IO;
using System.Security.Cryptography;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Summary description for LicensePartial.
	/// </summary>
	internal sealed class LicensePartial : LicenseBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parameters">Parameters</param>
		public LicensePartial(
			bool allowVM,
			string customerID,
			RAParam[] parameters) : base(false)
		{
			// Checked before the info row is added, because LicInfo would otherwise throw later
			// with a less useful message.
			if (customerID == null || customerID == string.Empty) 
			{
				LOG.ERROR("Must supply a valid customer ID");
				throw new ArgumentException("Must supply a valid customer ID", "customerID");
			}

			// insert the parameters
			this.Data.LicenseInfo.AddLicenseInfoRow(
				Version, 
				PartialLicenseID, 
				customerID, 
				true,
				DateTime.UtcNow.ToString("U"),
				DateTime.UtcNow.ToString("U"),
				Utility.GetMachineID(),
				Utility.GetMachineIDHash(),
				allowVM,
				string.Empty,
				string.Empty,
				string.Empty);
		
			// Runs after the info row exists, since the VM check reads AllowVM through LicInfo.
			base.CheckVirtualMachine();

			// write out the params
			if (parameters != null) 
			{
				foreach (RAParam param in parameters) 
				{
					SetParam(param.Name, param.Value);
				}
			}
		}

		/// <summary>
		/// gets the xml for the current certificate
		/// </summary>
		private string GetXmlString() 
		{
			StringWriter sw = new StringWriter();
			this.Data.WriteXml(sw);
			return sw.ToString();
		}

		public string GetPartialLicense(RSA key)
		{
			// Encrypted with the supplied RSA key; the writer decrypts it with its own key when a
			// full license is issued.
			return Utility.Encrypt(key, GetXmlString());
		}
	}
}
