using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography.Xml;

using JaldeMex.Activate.Xsd;

namespace JaldeMex.Activate
{
	/// <summary>
	/// Summary description for License.
	/// </summary>
	internal sealed class LicenseReader : LicenseBase
	{
		private TimeSpan m_maxTrial;
		private string m_filepath;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="key">RSA encryption key</param>
		/// <param name="filepath">licence file path</param>
		/// <param name="entry">entry assembly</param>
		/// <param name="customerID">customer ID we must be checking this against (can be NULL for designtime)</param>
		/// <param name="designTime">are we running in design time?</param>
		public LicenseReader(RSA key,
			string filepath,
			TimeSpan maxTrial,
			Assembly entry,
			string customerID,
			bool designTime) : base(true)
		{
			m_maxTrial = maxTrial;
			// The full path is stored so that ClaimProductLicense can match objects that name the
			// same file by another relative path.
			m_filepath = Path.GetFullPath(filepath);

			// open up the file and send it to be processed
			using(FileStream fs = File.OpenRead(m_filepath)) 
			{
				LOG.INFO("Reading in license file from '{0}'", filepath);
				this.ProcessStream(key, fs, entry, customerID, designTime);
			}
		}

		/// <summary>
		/// Process a license stream
		/// </summary>
		/// <param name="key">encryption key</param>
		/// <param name="stream">stream containing base64 encrypted license</param>
		/// <remarks>This function also check if the license if still valid</remarks>
		private void ProcessStream(RSA key, Stream stream, Assembly entry, string customerID, bool design)
		{
			LOG.INFO("Reading license stream");

			// base64 license is just the contents of the file
			StreamReader sr = new StreamReader(stream);
	
			string encryptedbase64;

			// get rid of all the comments
			while (true) 
			{
				// Leading blank and "#" lines are skipped; the first other line starts the payload
				// and the rest is appended unchanged. A file with only comments gives null here
				// and the next test throws.
				encryptedbase64 = sr.ReadLine();

				if (! (
					encryptedbase64 == string.Empty || 
					encryptedbase64.StartsWith(CommentMarker))) 
				{
					break;
				} 
				else 
				{
					LOG.INFO("Skipping line: {0}", encryptedbase64);
				}
			}

			encryptedbase64 += sr.ReadToEnd();

			// process and decrypt this data
			encryptedbase64 = Utility.Decrypt(RAValidator.Password, encryptedbase64);

			XmlDocument doc = new XmlDocument();
			// No resolver, so external entities and DTDs in the decrypted XML are never fetched.
			doc.XmlResolver = null;
			// Whitespace must be kept exactly, or the signature digest will not match what the
			// writer signed.
			doc.PreserveWhitespace = true;
			doc.Load(new StringReader(encryptedbase64));

			XmlNodeList nodes = doc.GetElementsByTagName("Signature");

			// Exactly one signature element is required; none or several are rejected before any
			// checking.
			if (nodes.Count != 1) 
			{
				LOG.ERROR("Invalid license file signature");
				throw new ArgumentException("Invalid license file signature");
			}

			SignedXml signed = new SignedXml(doc);
			signed.LoadXml((XmlElement)nodes[0]);

			// validate the signature
			if (signed.CheckSignature(key) == false) 
			{
				throw new ArgumentException("License signature is incorrect");
			}

			// Data is read only after the signature passes, so unsigned content never reaches the
			// tables.
			Data.ReadXml(new XmlNodeReader(doc));

			if (Data.LicenseInfo.Count != 1) 
			{
				throw new ArgumentException("Invalid license file");
			}

			if (LicInfo.Version != Version) 
			{
				throw new ArgumentException("License version mismatch");
			}

			if (LicInfo.LicenseID == null || 
				LicInfo.LicenseID == String.Empty || 
				LicInfo.LicenseID == PartialLicenseID) 
			{
				throw new ArgumentException("Invalid license ID");
			}

			if (LicInfo.CustomerID == null || 
				LicInfo.CustomerID == String.Empty) 
			{
				throw new ArgumentException("Invalid customer ID");
			}

			// Each check returns true only when its lock is present and matches; a mismatch
			// throws, and a license with no lock at all is rejected at the end.
			bool locked = false;

			locked |= CheckExpiry();

			// check VM
			this.CheckVirtualMachine();

			locked |= CheckMachineID();

			// only do these checks in runtime
			if (!design)
			{
				locked |= CheckCertificate(entry);
				locked |= CheckAssemblyName(entry);
				locked |= CheckStrongName(entry);

				// have to have a matching customer ID
				// (even if the license is not locked)
				if (customerID != LicInfo.CustomerID)
				{
					throw new ArgumentException("Customer ID supplied does not match license");
				}
			}
		
			if (!locked)
			{
				throw new ArgumentException("Not a valid license");
			}
		}

		private bool CheckMachineID()
		{
			// not machine locked
			if (String.IsNullOrEmpty(this.LicInfo.MachineID)) return false;

			// check machine id
			if (Utility.CheckMachineID(this.LicInfo.MachineID))
			{
				return true;
			} 
			else 
			{
				throw new ArgumentException ("Invalid machine ID.");
			}
		}

		/// <summary>
		/// Check assembly name
		/// </summary>
		private bool CheckAssemblyName(Assembly entry)
		{
			if (LicInfo.AssemblyName == null || LicInfo.AssemblyName == String.Empty) return false;

			if (entry == null) 
				throw new ArgumentNullException("entry");

			// check assembly name
			if (Utility.GetAssemblyName(entry) == LicInfo.AssemblyName) 
			{
				return true;
			} 
			else 
			{
				throw new ArgumentException ("Invalid assembly name.");
			}
		}

		/// <summary>
		/// Check strong name
		/// </summary>
		private bool CheckStrongName(Assembly entry)
		{
			if (LicInfo.StrongName == null || 
				LicInfo.StrongName == String.Empty) 
			{
				return false;
			}

			if (entry == null)
				throw new ArgumentNullException("entry");

			// check strong name
			if (Utility.GetStrongName(entry) == LicInfo.StrongName) 
			{
				return true;
			} 
			else 
			{
				throw new ArgumentException ("Invalid strong name.");
			}
		}

		/// <summary>
		/// Check certificate
		/// </summary>
		private bool CheckCertificate(Assembly entry)
		{
			if (LicInfo.Certificate == null || 
				LicInfo.Certificate == String.Empty) 
			{
				return false;
			}

			if (entry == null) 
				throw new ArgumentNullException("entry");

			// check certificate
			if (Utility.GetCertificate(entry) == LicInfo.Certificate) 
			{
				return true;
			} 
			else 
			{
				throw new ArgumentException ("Invalid certificate.");
			}
		}

		private DateTime GetExpiryUTC()
		{
			// No expiry string means no end date, giving the largest DateTime so comparisons treat
			// it as never expiring.
			return LicInfo.ExpiryUTC == null || LicInfo.ExpiryUTC == string.Empty ? 
				DateTime.MaxValue.ToUniversalTime() : 
				DateTime.Parse(LicInfo.ExpiryUTC);
		}

		/// <summary>
		/// Check expiry
		/// </summary>
		private bool CheckExpiry()
		{
			// only check the license if it's an evaluation or a trial
			if(LicInfo.ExpiryUTC == null || LicInfo.ExpiryUTC == String.Empty) 
			{
				// it's not an evaluation - so no datetime (effectively hopefully
				// enough for the life of this library)
				return false;
			} 
			else 
			{
				// see if it has expired
				DateTime expireTime = GetExpiryUTC();

				if (expireTime < DateTime.UtcNow) 
				{
					throw new ArgumentException("License has expired");
				}

				// do a maxtrial check f we're allowed to do it
				if (!Utility.IsMaxDateTime(expireTime))
				{					
					// Get the difference in time between now and the
					// ExpiryUTC date
					if (expireTime - DateTime.UtcNow >= m_maxTrial)
					{
						LOG.INFO("Expiry time is beyond the maximum trial period");
						return false;
					}
				}

				return true;
			}
		}

		public bool IsDesignTime
		{
			get { return LicInfo.DesignTime; }
		}

		public void ClaimProductLicense(IRapidLicensedObject item)
		{
			if (item == null)
				throw new ArgumentNullException("Attribute is null");

			// Both sides are full paths, so "a\\lic.txt" and "C:\\x\\a\\lic.txt" match when the
			// current folder is C:\\x.
			if (Path.GetFullPath(item.LicensePath) != m_filepath)
				throw new ArgumentException("File paths don't match");

			LicenseData.ProductRow row = this.GetProduct(item.ProductName);
			
			if (row == null)
			{
				LOG.WARN("License '{0}' doesn't have product '{1}'", 
					LicInfo.LicenseID, item.ProductName);
				throw new ArgumentException("Product not found in license");
			}

			LOG.INFO("Found product '{0}' in license '{1}'", 
				item.ProductName, LicInfo.LicenseID);

			switch ((RAInstanceType)row.InstanceType) 
			{
				case RAInstanceType.SinglePerLicense:
					if (InstanceWatcher.ClaimInstance(item.ProductName, this.LicenseID) == false) 
					{
						LOG.WARN("Cannot claim product license for this license");
						throw new ArgumentException("Unable to claim product license");
					} 
					else 
					{
						return;
					}
				case RAInstanceType.SinglePerMachine: 
					if (InstanceWatcher.ClaimInstance(item.ProductName) == false) 
					{
						LOG.WARN("Cannot claim product license for this machine");
						throw new ArgumentException("Unable to claim product license");
					} 
					else 
					{
						return;
					}
				case RAInstanceType.Multiple:
					return;
				default:
					throw new ArgumentException("Unknown instance model type");
			}
		}

		public bool HasExpired
		{
			get 
			{ 
				return DateTime.UtcNow > GetExpiryUTC();
			}
		}

	}
}
