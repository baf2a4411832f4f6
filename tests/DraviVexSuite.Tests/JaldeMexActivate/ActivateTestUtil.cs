using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using JaldeMex.Activate;
using JaldeMex.Activate.Xsd;

namespace DraviVexSuite.Tests.JaldeMexActivate
{
	/// <summary>Reaches JaldeMex.Activate's internal classes and builds hand-made, unsigned licence files.</summary>
	internal static class ActivateTestUtil
	{
		const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static Type Internal(string name)
		{
			return typeof(RAValidator).Assembly.GetType("JaldeMex.Activate." + name, true);
		}

		/// <summary>Calls a static member of an internal class, unwrapping its exception.</summary>
		public static object Call(string type, string method, Type[] sig, params object[] args)
		{
			try
			{
				return Internal(type).GetMethod(method, Any, null, sig, null).Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>new LicenseReader(key, path, maxTrial, entry, customerID, design)</summary>
		public static object NewLicenseReader(RSA key, string path, string customerID)
		{
			try
			{
				return Activator.CreateInstance(Internal("LicenseReader"), Any, null,
					new object[] { key, path, TimeSpan.FromDays(30), typeof(ActivateTestUtil).Assembly, customerID, false }, null);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>
		/// A public key nobody here holds the private key of: the first RSA certificate authority of this
		/// machine. Nothing can be signed with it, so every check against it refuses.
		/// </summary>
		public static RSA ForeignPublicKey()
		{
			foreach (string file in Directory.GetFiles("/etc/ssl/certs", "*.pem"))
			{
				Match m = Regex.Match(File.ReadAllText(file), "-----BEGIN CERTIFICATE-----(.*?)-----END CERTIFICATE-----", RegexOptions.Singleline);
				if (!m.Success) continue;
				X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(m.Groups[1].Value.Trim()));
				RSA rsa = cert.PublicKey.Key as RSA;
				if (rsa != null) return rsa;
			}
			throw new InvalidOperationException("No RSA certificate authority in /etc/ssl/certs");
		}

		/// <summary>
		/// Writes a hand-made licence: LicenseData XML with the given expiry and customer, an optional forged
		/// (not signed) Signature element, encrypted with the validator's password, after comment lines.
		/// </summary>
		public static string WriteUnsignedLicense(string dir, string customerID, DateTime expiryUTC, bool forgedSignature)
		{
			LicenseData data = new LicenseData();
			LicenseData.LicenseInfoRow info = data.LicenseInfo.AddLicenseInfoRow("1.0", Guid.NewGuid().ToString("D"),
				customerID, false, DateTime.UtcNow.ToString("U"), expiryUTC.ToString("U"),
				string.Empty, string.Empty, true, string.Empty, string.Empty, string.Empty);
			data.Product.AddProductRow("Test.Server", (int)RAInstanceType.Multiple, info);
			string xml = data.GetXml();
			if (forgedSignature)
			{
				string signature =
					"<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>" +
					"<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />" +
					"<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" />" +
					"<Reference URI=\"\"><Transforms><Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>" +
					"<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>" + Convert.ToBase64String(new byte[20]) + "</DigestValue></Reference>" +
					"</SignedInfo><SignatureValue>" + Convert.ToBase64String(new byte[256]) + "</SignatureValue></Signature>";
				int end = xml.LastIndexOf("</");
				xml = xml.Substring(0, end) + signature + xml.Substring(end);
			}

			string password = (string)typeof(RAValidator).GetField("Password", Any).GetValue(null);
			string text = (string)Call("Utility", "Encrypt", new Type[] { typeof(string), typeof(string) }, password, xml);

			string path = Path.Combine(dir, "PelviVelLicense.ral");
			File.WriteAllText(path, "# licence of " + customerID + "\n\n" + text);
			return path;
		}

		public static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ra-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}

	[System.ComponentModel.LicenseProvider(typeof(RAValidator))]
	internal sealed class TestLicObj : IRapidLicensedObject
	{
		private readonly string m_path;

		public TestLicObj(string path)
		{
			m_path = path;
		}

		public string LicensePath
		{
			get { return m_path; }
		}

		public string ProductName
		{
			get { return "Test.Server"; }
		}
	}
}
