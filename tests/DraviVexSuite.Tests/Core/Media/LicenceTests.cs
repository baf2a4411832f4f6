using System;
using System.ComponentModel;
using System.IO;
using Galvoza.Core.Access;
using Galvoza.Core.Validate;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// The router and the SDKs are licence-gated by GalvozaLicenseProvider; with the placeholder key
	/// every licence is refused.
	/// </summary>
	public class LicenceTests
	{
		private sealed class Module : ICsLicInfo
		{
			public string LicenseString { get { return "root"; } }
		}

		private const string Unsigned =
			"<LicenseInfo xmlns=\"http://tempuri.org/LicenseInfo.xsd\">" +
			"<ProductInfo><ProductID>root</ProductID><Name>Galvoza</Name></ProductInfo>" +
			"</LicenseInfo>";

		private const string ForeignSigned =
			"<LicenseInfo xmlns=\"http://tempuri.org/LicenseInfo.xsd\">" +
			"<ProductInfo><ProductID>root</ProductID><Name>Galvoza</Name></ProductInfo>" +
			"<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>" +
			"<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />" +
			"<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" />" +
			"<Reference URI=\"\"><Transforms><Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>" +
			"<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>AAAAAAAAAAAAAAAAAAAAAAAAAAA=</DigestValue></Reference>" +
			"</SignedInfo><SignatureValue>AAAA</SignatureValue></Signature>" +
			"</LicenseInfo>";

		[Fact]
		public void RouterRefusesWithoutLicence()
		{
			// A host init only picks modules and file; it grants nothing.
			GalvozaLicenseProvider.RapidServerInit();
			Assert.Throws<LicenseException>(() => AccRouter.GetInstance());
		}

		[Theory]
		[InlineData(Unsigned, "signature")]
		[InlineData(ForeignSigned, "key")]
		public void ProviderRefusesUnsignedOrForeignLicenceFile(string content, string reason)
		{
			GalvozaLicenseProvider.RapidServerInit();
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GalvozaLicenseProvider.SERVER_LICENSE_FILE);
			File.WriteAllText(path, content);
			try
			{
				GalvozaLicenseProvider provider = new GalvozaLicenseProvider();
				LicenseException ex = Assert.Throws<LicenseException>(
					() => provider.GetLicense(LicenseManager.CurrentContext, typeof(AccRouter), new Module(), true));
				Assert.Contains(reason, ex.InnerException.Message);
				Assert.Null(provider.GetLicense(LicenseManager.CurrentContext, typeof(AccRouter), new Module(), false));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
