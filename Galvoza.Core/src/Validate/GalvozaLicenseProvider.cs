using System;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

using Galvoza.Core.Logging;

namespace Galvoza.Core.Validate
{
	/// <summary>
	/// Licence provider of the Galvoza modules. The licensed object names its module through
	/// ICsLicInfo.LicenseString ("root", "NMClientSDK", "NMRecordSDK"); the licence file must carry
	/// a valid signature, a product entry for that module and LICENSE entries that still hold.
	/// Only then is a GalvozaLicense granted.
	/// </summary>
	public class GalvozaLicenseProvider : LicenseProvider
	{
		#region private members
		/// <summary>
		/// RSA public key (XML) the licence signature is checked with. The vendor's key is not
		/// known, so this stays a placeholder and every licence is refused.
		/// </summary>
		private const string PUBLIC_KEY = "GALVOZA_LICENSE_PUBLIC_KEY_PLACEHOLDER";

		/// <summary>
		/// Licence files, looked for in the application's base directory.
		/// </summary>
		public const string DEF_LICENSE_FILE = "Galvoza.lic";
		public const string CLIENT_LICENSE_FILE = "GalvozaClient.lic";
		public const string SERVER_LICENSE_FILE = "GalvozaServer.lic";
		public const string RECORD_LICENSE_FILE = "GalvozaRecord.lic";

		private static object sm_lock = new object();
		private static string sm_licenseFile = DEF_LICENSE_FILE;
		// null: every module may be asked for
		private static string[] sm_modules = null;
		#endregion

		#region host initialisation
		/// <summary>
		/// Client host (RCUILib): the router and the client SDK, from the client licence file.
		/// </summary>
		public static void RapidClientInit()
		{
			Select(CLIENT_LICENSE_FILE, new string[] { "root", "NMClientSDK" });
		}//END RapidClientInit

		/// <summary>
		/// Server host: the router, from the server licence file.
		/// </summary>
		public static void RapidServerInit()
		{
			Select(SERVER_LICENSE_FILE, new string[] { "root" });
		}//END RapidServerInit

		/// <summary>
		/// Recording host: the router and the record SDK, from the recording licence file.
		/// </summary>
		public static void RapidRecordInit()
		{
			Select(RECORD_LICENSE_FILE, new string[] { "root", "NMRecordSDK" });
		}//END RapidRecordInit

		private static void Select(string strFile, string[] aModules)
		{
			lock (sm_lock)
			{
				sm_licenseFile = strFile;
				sm_modules = aModules;
			}
			LOG.INFO_SDK("Licence file {0} for modules {1}", strFile, string.Join(",", aModules));
		}//END Select
		#endregion

		#region LicenseProvider
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			string strModule = null;
			try
			{
				ICsLicInfo info = instance as ICsLicInfo;
				if (info == null)
				{
					throw new ArgumentException("Licensed object does not name its module");
				}//END if
				strModule = info.LicenseString;

				string strFile;
				string[] aModules;
				lock (sm_lock)
				{
					strFile = sm_licenseFile;
					aModules = sm_modules;
				}

				if ((aModules != null) && (Array.IndexOf(aModules, strModule) < 0))
				{
					throw new ArgumentException("Module is not licensed by this host");
				}//END if

				string strProduct = ReadProduct(
					Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFile), strModule);

				LOG.INFO_SDK("Licence granted for module {0}", strModule);
				return new GalvozaLicense(strProduct, type.Assembly.GetName().Version.Major);
			}
			catch (Exception ex)
			{
				LOG.WARN_SDK("Licence refused for module {0}: {1}", strModule, ex.Message);
				if (allowExceptions)
				{
					throw new LicenseException(type, instance,
						string.Format("No valid licence for module {0}: {1}", strModule, ex.Message), ex);
				}//END if
				return null;
			}//END catch
		}//END GetLicense
		#endregion

		#region helpers
		/// <summary>
		/// Reads the licence file, checks its signature, then the module's product entry and its
		/// LICENSE entries; returns the product entry's XML. Any failure throws.
		/// </summary>
		private static string ReadProduct(string strPath, string strModule)
		{
			XmlDocument doc = new XmlDocument();
			// No resolver, so external entities and DTDs are never fetched.
			doc.XmlResolver = null;
			// Whitespace must be kept exactly, or the signature digest will not match.
			doc.PreserveWhitespace = true;
			doc.Load(strPath);

			XmlNodeList nodes = doc.GetElementsByTagName("Signature");
			if (nodes.Count != 1)
			{
				throw new ArgumentException("Invalid license file signature");
			}//END if

			RSA key = ImportKey();
			SignedXml signed = new SignedXml(doc);
			signed.LoadXml((XmlElement)nodes[0]);
			if (signed.CheckSignature(key) == false)
			{
				throw new ArgumentException("License signature is incorrect");
			}//END if

			// Only signed content is read from here on.
			XmlElement product = null;
			foreach (XmlElement element in doc.GetElementsByTagName("ProductInfo"))
			{
				if (ChildText(element, "ProductID") == strModule)
				{
					product = element;
					break;
				}//END if
			}//END foreach
			if (product == null)
			{
				throw new ArgumentException("Product not found in license");
			}//END if

			foreach (XmlElement entry in doc.GetElementsByTagName("LicenseEntry"))
			{
				if ((ChildText(entry, "ProductID") != strModule) || (ChildText(entry, "Type") != "LICENSE"))
				{
					continue;
				}//END if

				switch (ChildText(entry, "Name"))
				{
					case "date":
						if (DateTime.UtcNow > DateTime.Parse(ChildText(entry, "Value")))
						{
							throw new ArgumentException("License has expired");
						}//END if
						break;
					default:
						// Other LICENSE entries lock the licence to gathered machine information,
						// which this library does not gather, so they cannot be met.
						throw new ArgumentException("License entry " + ChildText(entry, "Name") + " cannot be validated");
				}//END switch
			}//END foreach

			return product.OuterXml;
		}//END ReadProduct

		private static RSA ImportKey()
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			try
			{
				rsa.FromXmlString(PUBLIC_KEY);
			}
			catch (Exception ex)
			{
				rsa.Clear();
				throw new ArgumentException("No license validation key", ex);
			}//END catch
			return rsa;
		}//END ImportKey

		private static string ChildText(XmlElement element, string strName)
		{
			foreach (XmlNode node in element.ChildNodes)
			{
				if ((node is XmlElement) && (node.LocalName == strName))
				{
					return node.InnerText;
				}//END if
			}//END foreach
			return null;
		}//END ChildText
		#endregion
	}//END class
}//END namespace
