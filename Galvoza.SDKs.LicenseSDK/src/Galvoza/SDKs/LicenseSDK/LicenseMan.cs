using System;
using System.Collections;
using System.Runtime.CompilerServices;

using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace Galvoza.SDKs.LicenseSDK
{
	/// <summary>
	/// Provides method to validate and enforce locical license control over 
	/// applications and computer resources.
	/// </summary>
	public class LicenseMan
	{
		/// <summary>
		/// Gets the singleton instance of the license manager.
		/// </summary>
		/// <remarks>The singleton instance of LicenseMan must top all calls.</remarks>
		public static LicenseMan GetInstance()
		{
			lock (sm_lock)
			{
				if (sm_instance == null)
				{
					sm_instance = new LicenseMan();
				}
				return( sm_instance );
			}
		}

		/// <summary>
		/// Gathers the product licensing for product from the master license file.
		/// </summary>
		/// <returns>Was the product license information gathered.</returns>
		public bool GatherSystemInfo()
		{
			return (this.GatherSystemInfo(false));
		}

		/// <summary>
		/// Gathers the product licensing information for product from the master license file.
		/// </summary>
		/// <param name="force">Should re-gathering of system information be forced.</param>
		/// <returns>Was the product license information gathered.</returns>
		public bool GatherSystemInfo(bool force)
		{
			lock (sm_lock)
			{
				// Fire progress event to clear progress bar
				SendProgressEvent(0);
				if(force || !m_gathered)
				{
					// Create temporary list that we will populate
					ArrayList tempList = new ArrayList();

					// Fire progress event
					SendProgressEvent(10);

					// Call each on strategy function to gather system information
					GetSysInfo.GetMacAddress(tempList);

					// Fire progress event
					SendProgressEvent(30);
					
					GetSysInfo.GetCpuId(tempList);
					
					// Fire progress event
					SendProgressEvent(40);
					
					GetSysInfo.GetHwId(tempList);
					
					// Fire progress event
					SendProgressEvent(60);
					
					GetSysInfo.GetCertificate(tempList);
					
					// Fire progress event
					SendProgressEvent(80);
					
					GetSysInfo.GetStrongNameKey(tempList);
					
					lock (m_lock)
					{
						// Clear the current table of the master license file
						m_licInfo.GatherInfo.Clear();
						m_masterInfo.GatherInfo.Clear();
						m_gathered = false;
						
						// Populate this license file with the returned information
						try
						{
							foreach (SysInfo info in tempList)
							{
								m_licInfo.GatherInfo.AddGatherInfoRow(info.Name, info.Value, info.Type.ToString());
								m_masterInfo.GatherInfo.AddGatherInfoRow(info.Name, info.Value, info.Type.ToString());
							}
							m_gathered = true;
						}
						catch{}				
					} // lock m_lock
				} // Re-gather
				// Fire progress event to mark job 100% done
				SendProgressEvent(100);
				return(m_gathered);
			} // lock sm_lock
		}

		/// <summary>
		/// Selects the type of product the user has, this selected product is planted into the 
		/// license file used to validate this product.
		/// </summary>
		/// <param name="productID">Product to validate against</param>
		/// <returns>Was the product selected.</returns>
		public bool SelectProduct(string productID)
		{
			try
			{
				lock (m_lock)
				{
					// Get the product
					LicenseInfo.ProductInfoRow product = FindProduct(productID);
				
					if(product != null)
					{
						// Add it to the current license information
						m_licInfo.ProductInfo.AddProductInfoRow(
							product.ProductID,
							product.CompanyID,
							product.Name,
							product.Details, 
							product.Params, 
							product.Company, 
							product.Validate);

						return(true);
					}
				} // lock m_lock
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e);
			}
			return(false);
		}

		/// <summary>
		/// Validates the product against the computer its running on. The system information must
		/// already be gathered before this method will return success. 
		/// Use <see cref="SelectProduct"/> before calling this method.
		/// </summary>
		/// <param name="productID">Which product should this check be against.</param>
		/// <returns>Is the product license valid.</returns>
		public bool ValidateProduct(string productID)
		{
			try
			{
				lock (m_lock)
				{
					// Gather system info if needed
					if(!m_gathered)
						this.GatherSystemInfo();

					// Get the product
					LicenseInfo.ProductInfoRow product = (LicenseInfo.ProductInfoRow)m_licInfo.ProductInfo.Rows.Find(productID);
					
					// Check all the "license" entries against the gathered system information
					foreach (LicenseInfo.LicenseEntryRow entry in m_licInfo.LicenseEntry)
					{
						// Must match the selected product
						if(entry.ProductInfoRow == product)
						{
							// Only validate "license" entries
							if(entry.Type == "LICENSE")
							{
								switch(entry.Name)
								{
									case "date":
										if(DateTime.UtcNow > DateTime.Parse(entry.Value))
											return(false);
										break;
									default:
										if(!ValidateLicenseEntry(entry.Name, entry.Value))
											return(false);
										break;
								} //switch
							} // if type
						} // if productid
					} // foreach outer
				} // lock m_lock
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e);
				return(false);
			}
			return(true);
		}

		/// <summary>
		/// Adds a user parameter to be locked to the supplied product license.
		/// </summary>
		/// <param name="name">Name or key of parameter.</param>
		/// <param name="val">Value of parameter.</param>
		/// <param name="productID">The product to lock this parameter to.</param>
		/// <returns>Is the parameter added.</returns>
		public bool AddUserParam(string name, string val, string productID)
		{
			return(this.AddParameter(name, val, productID, SysInfoType.USER));
		}

		/// <summary>
		/// Adds a remark parameter to be locked to the supplied product license.
		/// </summary>
		/// <param name="name">Name or key of remark.</param>
		/// <param name="remark">Remark attached to parameters.</param>
		/// <param name="productID">The product to lock this remark to.</param>
		/// <returns>Is the remark added.</returns>
		public bool AddRemark(string name, string remark, string productID)
		{
			return(this.AddParameter(name, remark, productID, SysInfoType.REMARK));
		}

		/// <summary>
		/// Adds a license parameter to be locked to the supplied product license.
		/// </summary>
		/// <remarks>
		/// Be carefull !! Adding more license parameters allows the user to license
		/// the machine with the parameter. Adding a license parameter sets extra license
		/// paramaters to be hard coded in.
		/// </remarks>
		/// <param name="name">Name or key of parameter.</param>
		/// <param name="val">Value of parameter.</param>
		/// <param name="productID">The product to lock this parameter to.</param>
		/// <returns>Is the parameter added.</returns>
		public bool AddLicenseParam(string name, string val, string productID)
		{
			return(this.AddParameter(name, val, productID, SysInfoType.LICENSE));
		}

		/// <summary>
		/// Return the master license file.
		/// </summary>
		/// <remarks>The Master license file contains all the original 
		/// product(s) license information.</remarks>
		public LicenseInfo GetMasterLicenseInfo()
		{
			lock (m_lock)
			{
				return (m_masterInfo);
			} // lock m_lock
		}

		/// <summary>
		/// Returns the current license file.
		/// </summary>
		/// <remarks>This license file contains the final gathered license file 
		/// after a product(s) validation has been done.</remarks>
		public LicenseInfo GetLicenseInfo()
		{
			lock (m_lock)
			{
				return(m_licInfo);
			} // lock m_lock
		}
		
		/// <summary>
		/// Loads the master license file by file name. <seealso cref="GetMasterLicenseInfo"/>
		/// </summary>
		/// <param name="name">Name of the file to master license file to load.</param>
		/// <returns>Was the master license file loaded.</returns>
		public bool LoadMasterLicense(string name)
		{
			lock (m_lock)
			{
				try
				{
					m_masterInfo.Clear();
					m_masterInfo.ReadXml(name);
					return(true);
				}
				catch {}
				return(false);
			} // lock m_lock
		}

		/// <summary>
		/// Loads the master license as a stream. <seealso cref="GetMasterLicenseInfo"/>.
		/// </summary>
		/// <param name="stream">The stream which contains master license file as xml.</param>
		/// <returns>Was the master license file loaded.</returns>
		public bool LoadMasterLicense(Stream stream)
		{
			lock (m_lock)
			{
				try
				{
					m_masterInfo.Clear();
					m_masterInfo.ReadXml(stream);
					return(true);
				}
				catch {}
				return(false);
			} // lock m_lock
		}

		/// <summary>
		/// Loads the local license file by file name. <seealso cref="GetLicenseInfo"/>
		/// </summary>
		/// <param name="name">Name of the license file to load.</param>
		/// <returns>Was the local license file loaded.</returns>
		public bool LoadLicenseFile(string name)
		{
			lock (m_lock)
			{
				try
				{
					m_licInfo.Clear();
					m_licInfo.ReadXml(name);
					return(true);
				}
				catch {}
				return(false);
			} // lock m_lock
		}

		/// <summary>
		/// Loads the local license file as a stream <seealso cref="GetLicenseInfo"/>.
		/// </summary>
		/// <param name="stream">The stream which contains the license file as xml.</param>
		/// <returns>Was the local license file loaded.</returns>
		public bool LoadLicenseFile(Stream stream)
		{
			lock (m_lock)
			{
				try
				{
					m_licInfo.Clear();
					m_licInfo.ReadXml(stream);
					return(true);
				}
				catch {}
				return(false);
			} // lock m_lock
		}

		/// <summary>
		/// Saves the current license file by file name. <seealso cref="GetLicenseInfo"/>
		/// </summary>
		/// <param name="name">The filename of the license file to save.</param>
		/// <returns>Was the local license file saved.</returns>
		public bool SaveLicenseFile(string name)
		{
			lock (m_lock)
			{
				if(m_gathered)
					try
					{
						m_licInfo.WriteXml(name);
						return(true);
					}
					catch {}
				return(false);
			} // lock m_lock
		}

		/// <summary>
		/// Saves the current license file as a stream. <seealso cref="GetLicenseInfo"/>
		/// </summary>
		/// <param name="stream">The stream which will contain the license file as xml.</param>
		/// <returns>Was the local license file saved.</returns>
		public bool SaveLicenseFile(Stream stream)
		{
			lock (m_lock)
			{
				if(m_gathered)
					try
					{
						m_licInfo.WriteXml(stream);
						return(true);
					}
					catch {}
				return(false);
			} // lock m_lock
		}


		/// <summary>
		/// Saves the current license file as a text writer. <seealso cref="GetLicenseInfo"/>
		/// </summary>
		/// <param name="writer">The textwriter which will write the license file as xml.</param>
		/// <returns>Was the local license file saved.</returns>
		public bool SaveLicenseFile(TextWriter writer)
		{
			lock (m_lock)
			{
				if(m_gathered)
					try
					{
						m_licInfo.WriteXml(writer);
						return(true);
					}
					catch {}
				return(false);
			} // lock m_lock
		}

		/// <summary>
		/// Saves the current local license file as a signed file to the file "name".
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="name">Filename to store the signed license file.</param>
		/// <returns>Was the license file saved and signed.</returns>
		public bool SaveSignedLicense(string key, string fileName)
		{
			try
			{
				m_licInfo.WriteXml(fileName);
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.Load(fileName);
				this.SignXml(xmldoc, key);
				xmldoc.Save(fileName);
				return(true);
			}
			catch {}
			return(false);
		}

		/// <summary>
		/// Saves the current local license file as a signed file to the xml writer.
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="writer">The XmlWritertype which will be saved as signed Xml version of the license file.</param>
		/// <returns>Was the license file saved and signed.</returns>
		public bool SaveSignedLicense(string key, XmlWriter writer)
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				m_licInfo.WriteXml(ms);

				// reset the stream position
				ms.Seek(0, SeekOrigin.Begin);

				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.Load(ms);
				this.SignXml(xmldoc, key);
				xmldoc.Save(writer);
				return(true);
			}
			catch {}
			return(false);
		}

		/// <summary>
		/// Saves the current local license file as a signed file to the text writer.
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="writer">The TextWritertype which will be saved as signed Xml version of the license file.</param>
		/// <returns>Was the license file saved and signed.</returns>
		public bool SaveSignedLicense(string key, TextWriter writer)
		{
			try
			{
				StringWriter sw = new StringWriter();
				m_licInfo.WriteXml(sw);

				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.Load(new StringReader(sw.ToString()));
				this.SignXml(xmldoc, key);
				xmldoc.Save(writer);
				return(true);
			}
			catch {}
			return(false);
		}
		/// <summary>
		/// Saves the current local license file as a signed file to the stream.
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="stream">The stream which will ge get the signed xml file.</param>
		/// <returns>Was the license file signed.</returns>
		public bool SaveSignedLicense(string key, Stream stream)
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				m_licInfo.WriteXml(ms);
				
				// reset the stream position
				ms.Seek(0, SeekOrigin.Begin);

				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.Load(ms);
				this.SignXml(xmldoc, key);
				xmldoc.Save(stream);
				return(true);
			}
			catch {}
			return(false);
		}

		/// <summary>
		/// Verifies the signature of a license file by its file name.
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="name">The name of the xml file to verify, this license file must 
		/// be signed since we look for the signed tags.</param>
		/// <returns>Was the license file verified</returns>
		public bool VerifySignature(string key, string fileName)
		{
			try
			{
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.XmlResolver = null;
				xmldoc.Load(fileName);
				return (this.VerifyXml(xmldoc, key));
			}
			catch {}
			return(false);
		}

		/// <summary>
		/// Verifies the signature of a license file from the content of a Xml reader.
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="name">The Xml stream which contine the license file as xml which 
		/// should be verified.</param>
		/// <returns>Was the license file verified</returns>
		public bool VerifySignature(string key, XmlReader reader)
		{
			try
			{
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.Load(reader);
				return (this.VerifyXml(xmldoc, key));
			}
			catch {}
			return(false);
		}

		/// <summary>
		/// Verifies the signature of a license file from the content of a Text reader.
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="name">The Text stream which contine the license file as xml which 
		/// should be verified.</param>
		/// <returns>Was the license file verified</returns>
		public bool VerifySignature(string key, TextReader reader)
		{
			try
			{
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.XmlResolver = null;
				xmldoc.Load(reader);
				return (this.VerifyXml(xmldoc, key));
			}
			catch {}
			return(false);
		}

		/// <summary>
		/// Verifies the signature of a license file from the content of a stream.
		/// </summary>
		/// <param name="key">The private key used to sign this license file.</param>
		/// <param name="name">The stream which contine the license file as xml which 
		/// should be verified.</param>
		/// <returns>Was the license file verified</returns>
		public bool VerifySignature(string key, Stream stream)
		{
			try
			{
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.PreserveWhitespace = true;
				xmldoc.XmlResolver = null;
				xmldoc.Load(stream);
				return (this.VerifyXml(xmldoc, key));
			}
			catch {}
			return(false);
		}

		/// <summary>
		/// Generates a public and private RSA key pair based on the Windows
		/// api.
		/// </summary>
		/// <remarks>
		/// The keys generated are given out as Xml strings that are compatiable
		/// with Microsoft .Net Cryptography.
		/// </remarks>
		/// <example>
		/// <c>
		/// LicenseMan.GenerateSigningKeys(public, private);
		/// 
		/// // Sign my document
		/// XmlDocument doc = new XmlDocument();
		/// doc.Load("myxml.xml");
		/// LicenseMan.SaveSignedLicense(private, doc);
		/// </c>
		/// </example>
		/// <param name="publicKey">The public key is an xml string in the RSA format.</param>
		/// <param name="privateKey">The private key is an xml string in the RSA format.</param>
		/// <returns>Does the keys validate on their own.</returns>
		public bool GenerateSigningKeys(out string publicKey, out string privateKey)
		{
			publicKey = null;
			privateKey = null;
			try
			{
				CspParameters cspParams = new CspParameters();
				cspParams.KeyContainerName = "LicenseManager";
				RSACryptoServiceProvider rsa = 
					new RSACryptoServiceProvider(cspParams);
				publicKey = rsa.ToXmlString(false);
				privateKey = rsa.ToXmlString(true);
				return(true);
			}
			catch (System.Exception e)
			{
				System.Console.WriteLine(e);
				return(false);
			}
		}

		/// <summary>
		/// Signs the Xml Document with an private key.
		/// </summary>
		/// <param name="doc">The xml document to sign.</param>
		/// <param name="keystring">The rsa private key.</param>
		private void SignXml(XmlDocument doc, string keystring)
		{
			try
			{
				// Check arguments
				if(doc == null)
					throw new ArgumentException("Doc");
				if(keystring == null)
					throw new ArgumentException("Key");

				// Create a new RSA signing key
				RSACryptoServiceProvider Key =
					new RSACryptoServiceProvider();

				// and import the key from the stream
				Key.FromXmlString(keystring);

				// Create SignedXml object.
				SignedXml signedXml = new SignedXml(doc);

				// Add the key to the SignedXml document.
				signedXml.SigningKey = Key;

				// Create a reference to be signed.
				Reference reference = new Reference();
				reference.Uri = "";

				// Add an enveloped transformation to the reference.
				XmlDsigEnvelopedSignatureTransform env =
					new XmlDsigEnvelopedSignatureTransform();
				reference.AddTransform(env);

				// Add the reference to the SignedXml object.
				signedXml.AddReference(reference);

				// Compute the signature.
				signedXml.ComputeSignature();

				// Get the XML representation of the signature and save
				// it to an XmlElement object.
				XmlElement xmlDigitalSignature = signedXml.GetXml();

				// Append the element to the XML document.
				doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
			}
			catch {}
		} 
		
		/// <summary>
		/// Verifies the Xml Document signature using an private key.
		/// </summary>
		/// <param name="doc">The xml document to sign.</param>
		/// <param name="keystring">The rsa private key.</param>
		/// <returns>Is the signature valid on the Xml file.</returns>
		private bool VerifyXml(XmlDocument doc, string keystring)
		{
			try
			{
				// Check arguments.
				if(doc == null)
					throw new ArgumentException("Doc");
				if(keystring == null)
					throw new ArgumentException("Key");

				// Create a new RSA signing key
				RSACryptoServiceProvider Key =
					new RSACryptoServiceProvider();

				// and import the key from the stream
				Key.FromXmlString(keystring);

				// Create a new SignedXml object.
				SignedXml signedXml = new SignedXml(doc);

				// Find the "Signature" node and create a new
				// XmlNodeList object.
				XmlNodeList nodeList = doc.GetElementsByTagName("Signature");

				// Check for the existance of a signature first
				if(nodeList.Count <= 0)
					throw new CryptographicException("Verification failed: No Signature was found in the document.");
				if(nodeList.Count >= 2)
					throw new CryptographicException("Verification failed: More that one signature was found for the document.");
		
				// Load the first <signature> node.  
				signedXml.LoadXml((XmlElement)nodeList[0]);

				// Check the signature and return the result.
				return (signedXml.CheckSignature(Key));
			}
			catch {}
			return(false);
		}


		private static Object sm_lock = new Object();
		private static LicenseMan sm_instance;

		private LicenseMan()
		{
			this.m_masterInfo = new LicenseInfo();
			this.m_licInfo = new LicenseInfo();
		}

		private object m_lock = new Object();

		private LicenseInfo m_masterInfo;
		private LicenseInfo m_licInfo;
		private bool m_gathered;

		private ProgressEventHandler m_progressHandler;

		/// <summary>
		/// Progress event is used to give continues feedback on the systeminformation gather
		/// </summary>
		public event ProgressEventHandler ProgressEvent
		{
			add { m_progressHandler += value; }
			remove { m_progressHandler -= value; }
		}

		private event ProgressEventHandler m_progressEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_progressHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_progressHandler -= value; }
		}
		
		/// <summary>
		/// Given the key of a license find its corresponding value(s).
		/// Keys can exists more than once in a license file.
		/// </summary>
		/// <remarks>
		/// An example of when a key might exist more than once in a license file
		/// is when a user license key has ben identified, but some of the modules they
		/// own have more restrictions than others. Each module might have a license entry with 
		/// different license keys.
		/// </remarks>
		/// <param name="key">The license key to search the license file for.</param>
		/// <returns>The license file value(s) that are associated with the license key.</returns>
		private string[] FindGatherEntries(string key)
		{
			ArrayList temp = new ArrayList();
			
			lock (m_lock)
			{
				foreach (LicenseInfo.GatherInfoRow row in m_masterInfo.GatherInfo.Rows)
				{
					if(row.Name == key)
					{
						temp.Add(row.Value);
					}
				}
				return((string[])temp.ToArray(typeof(string)));
			} // lock m_lock
		}

		private LicenseInfo.ProductInfoRow FindProduct(string prodID)
		{
			try
			{
				return((LicenseInfo.ProductInfoRow)m_masterInfo.ProductInfo.Rows.Find(prodID));
			}
			catch {}
			return(null);
		}

		// send a progress event
		private void SendProgressEvent (int percent)
		{
			if (m_progressHandler != null)
			{
				ProgressEventArgs progressEventArgs = new ProgressEventArgs (percent);
				m_progressHandler (this, progressEventArgs);
			}
		}

		// Validates one license entry against the master license file value(s)
		private bool ValidateLicenseEntry(string key, string val)
		{
			string[] gatheredVals	= FindGatherEntries(key);

			foreach(string gathered in gatheredVals)
			{					
				if(gathered == val)
					return(true);
			}
			return(false);
		}

		private bool AddParameter(string name, string val, string productID, SysInfoType type)
		{
			try
			{
				lock (m_lock)
				{
					// Get the product
					LicenseInfo.ProductInfoRow product = this.FindProduct(productID);
				
					if(product != null)
					{
						// Add it to the current license information
						m_licInfo.LicenseEntry.AddLicenseEntryRow(
							name, 
							val, 
							type.ToString(),
							product);

						return(true);
					}
				} // lock m_lock
			}
			catch {}
			return(false);
		}
	}
}
