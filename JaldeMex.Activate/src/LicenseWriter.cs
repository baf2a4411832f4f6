/*
 * Builds a full license and emits it signed and encrypted. The constructor either decrypts
 * partial-license data with the RSA key and reuses its info row, params and products, or starts
 * from a blank info row. In both cases it then stamps a new license ID, the customer, the lock
 * fields, the dates and the VM permission. GetSignedLicense signs the dataset XML with an
 * enveloped signature and encrypts the saved text with a password.
 */
using System;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Summary description for License.
	/// </summary>
	internal sealed class LicenseWriter : LicenseBase, IRapidWriter
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="key">RSA encryption key</param>
		public LicenseWriter(
			RSA key,
			string partialData,
			string customerID,
			DateTime expiryUTC,
			bool machineLocked,
			string assemblyName,
			string certificate,
			string strongName,
			bool designtime,
			bool allowVM) : base(false)
		{
			Utility.CheckNotNullOrEmtpy(customerID);

			// apply nulls
			if (assemblyName == null) assemblyName = string.Empty;
			// Empty strings stand for "not locked" when a license is read, so nulls are
			// normalised.
			if (certificate == null) certificate = string.Empty;
			if (strongName == null) strongName = string.Empty;

			// create the license 
			if (partialData != null && partialData != string.Empty)
			{
				Utility.CheckNotNull(key);

				// read in the license data
				string xml = Utility.Decrypt(key, partialData);

				using (StringReader reader = new StringReader(xml)) 
				{
					Data.ReadXml(reader);
				}

				// Partial data from another format version is rejected, as is data generated for a
				// different customer.
				if (LicInfo.Version != Version) 
				{
					throw new ArgumentException("Incorrect version supplied");
				}

				if (customerID != LicInfo.CustomerID) 
				{
					throw new ArgumentException("Incorrect customer ID supplied");
				}
			}
			else 
			{
				// insert the parameters
				this.Data.LicenseInfo.AddLicenseInfoRow(
					Version, 
					string.Empty, 
					string.Empty, 
					false, 
					string.Empty, 
					string.Empty,
					string.Empty,
					string.Empty,
					false,
					string.Empty,
					string.Empty,
					string.Empty);
			}

			// A fresh GUID replaces the placeholder ID that a partial license carries and that the
			// reader rejects.
			LicInfo.LicenseID = Guid.NewGuid().ToString("D");
			LicInfo.CustomerID = customerID;
			LicInfo.Version = Version;
			LicInfo.DesignTime = designtime;
			LicInfo.AssemblyName = assemblyName;
			LicInfo.StrongName = strongName;
			LicInfo.Certificate = certificate;

			LicInfo.CreatedUTC = DateTime.UtcNow.ToString("U");				
			LicInfo.ExpiryUTC = expiryUTC.ToString("U");
			LicInfo.AllowVM = allowVM;

			// Unlocked clears both machine fields. When locked, a machine ID from partial data is
			// kept, binding the license to the machine that produced it. Only an empty ID, as in
			// the blank row, takes this machine's ID and hash.
			if (!machineLocked)
			{
				LicInfo.MachineID = string.Empty;
				LicInfo.MachineIDHash = string.Empty;
			}
			else if (LicInfo.MachineID == string.Empty)
			{
				LicInfo.MachineID = Utility.GetMachineID();
				LicInfo.MachineIDHash = Utility.GetMachineIDHash();
			}

			Data.AcceptChanges();
		}

		#region IRapidWriter Members

		void IRapidWriter.AddProduct(string name, RAInstanceType instanceModel)
		{
			this.AddProduct(name, instanceModel);
		}

		void IRapidWriter.SetParam(string name, string value)
		{
			this.SetParam(name, value);
		}

		/// <summary>
		/// Gets the signed license
		/// </summary>
		/// <param name="key">rsa key for signing</param>
		/// <param name="password">password to secure license with</param>
		string IRapidWriter.GetSignedLicense(RSA key, 
			string password)
		{
			// load the license as XML
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(this.Data.GetXml());

			// sign it
			SignedXml signed = new SignedXml(doc);
			signed.SigningKey = key;

			Reference reference = new Reference();
			// An empty URI references the whole document, and the enveloped transform leaves the
			// signature element out of the digest, so the check still passes after the signature
			// is appended below.
			reference.Uri = "";

			XmlDsigEnvelopedSignatureTransform env = 
				new XmlDsigEnvelopedSignatureTransform();

			reference.AddTransform(env);

			signed.AddReference(reference);
			signed.ComputeSignature();

			// append signature to document
			doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));

			// get the xml
			using (StringWriter sw = new StringWriterEx(System.Text.Encoding.UTF8))
			{
				XmlTextWriter xmlWriter = new XmlTextWriter(sw);
				try
				{
					doc.Save(xmlWriter);
					// The reader decrypts with RAValidator.Password, so the text only loads there
					// when the same password is used.
					return Utility.Encrypt(password, sw.ToString());
				}
				finally
				{
					xmlWriter.Close();
				}
			}
		}

		#endregion
	}
}
