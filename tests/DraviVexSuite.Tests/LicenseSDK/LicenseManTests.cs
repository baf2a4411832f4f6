using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Galvoza.SDKs.LicenseSDK;
using Xunit;

namespace DraviVexSuite.Tests.LicenseSDK
{
	/// <summary>
	/// LicenseMan is a singleton: all its tests sit in this one class so they run one after another.
	/// No key is made here and no check is let pass: the signature checks run against an existing foreign
	/// public key (the strong-name key xunit is signed with), and the licences are hand-made and unsigned.
	/// </summary>
	public class LicenseManTests
	{
		private const string Ns = "http://tempuri.org/LicenseInfo.xsd";

		private static readonly string SignatureXml =
			"<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>" +
			"<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />" +
			"<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" />" +
			"<Reference URI=\"\"><Transforms><Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>" +
			"<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>" + Convert.ToBase64String(new byte[20]) + "</DigestValue></Reference>" +
			"</SignedInfo><SignatureValue>" + Convert.ToBase64String(new byte[128]) + "</SignatureValue></Signature>";

		// A licence for product NVR locked to another machine's MAC, with the given extra content
		private static string Licence(string extra)
		{
			return "<LicenseInfo xmlns=\"" + Ns + "\"><ProductInfo><ProductID>NVR</ProductID><CompanyID>1</CompanyID><Name>Recorder</Name><Details /><Params /><Company>Galvoza</Company><Validate>mac</Validate></ProductInfo>" +
				"<LicenseEntry><Name>mac</Name><Value>00:00:5E:00:53:01</Value><Type>LICENSE</Type><ProductID>NVR</ProductID></LicenseEntry>" +
				extra + "</LicenseInfo>";
		}

		private static MemoryStream Stream(string xml)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(xml));
		}

		// The RSA public key from xunit's strong-name public key blob (12 byte header, BLOBHEADER, RSAPUBKEY, modulus LE)
		private static string ForeignPublicKey()
		{
			byte[] blob = typeof(Assert).Assembly.GetName().GetPublicKey();
			int bits = BitConverter.ToInt32(blob, 24);
			byte[] modulus = new byte[bits / 8];
			Array.Copy(blob, 32, modulus, 0, modulus.Length);
			Array.Reverse(modulus);
			return "<RSAKeyValue><Modulus>" + Convert.ToBase64String(modulus) + "</Modulus><Exponent>" +
				Convert.ToBase64String(BitConverter.GetBytes(BitConverter.ToInt32(blob, 28)), 0, 3) + "</Exponent></RSAKeyValue>";
		}

		[Fact]
		public void GatherSystemInfo_CollectsMachineInfoAndReportsProgress()
		{
			LicenseMan man = LicenseMan.GetInstance();
			List<int> progress = new List<int>();
			ProgressEventHandler handler = delegate(object sender, ProgressEventArgs e) { progress.Add(e.Progress); };
			man.ProgressEvent += handler;
			try
			{
				Assert.True(man.GatherSystemInfo(true));
			}
			finally
			{
				man.ProgressEvent -= handler;
			}

			Assert.Equal(new[] { 0, 10, 30, 40, 60, 80, 100 }, progress);
			List<string> names = new List<string>();
			foreach (LicenseInfo.GatherInfoRow row in man.GetMasterLicenseInfo().GatherInfo)
			{
				names.Add(row.Name);
				Assert.Equal("LICENSE", row.Type);
				if (row.Name == "mac")
					Assert.Matches("^([0-9A-F]{2}:)+[0-9A-F]{2}$", row.Value);
			}
			Assert.Contains("mac", names);
			if (File.Exists("/proc/cpuinfo") && File.ReadAllText("/proc/cpuinfo").Contains("model name"))
				Assert.Contains("cpuid", names);
			Assert.Equal(names.Count, man.GetLicenseInfo().GatherInfo.Count);
		}

		[Fact]
		public void LicenceFile_ProductSelectedParamsAddedSavedAndReadBack()
		{
			LicenseMan man = LicenseMan.GetInstance();
			Assert.True(man.LoadLicenseFile(Stream("<LicenseInfo xmlns=\"" + Ns + "\" />")));
			Assert.True(man.LoadMasterLicense(Stream(Licence(""))));
			Assert.True(man.SelectProduct("NVR"));
			Assert.False(man.SelectProduct("NONE"));
			Assert.True(man.AddUserParam("customer", "Galvoza", "NVR"));
			Assert.True(man.AddRemark("site", "north gate", "NVR"));
			Assert.False(man.AddUserParam("customer", "Galvoza", "NONE"));
			man.GatherSystemInfo();

			StringWriter saved = new StringWriter();
			Assert.True(man.SaveLicenseFile(saved));
			Assert.True(man.LoadLicenseFile(Stream(saved.ToString())));
			LicenseInfo info = man.GetLicenseInfo();
			Assert.Equal("Recorder", info.ProductInfo.FindByProductID("NVR").Name);
			Assert.Equal(2, info.ProductInfo.FindByProductID("NVR").GetLicenseEntryRows().Length);
			foreach (LicenseInfo.LicenseEntryRow entry in info.LicenseEntry)
				Assert.Equal("NVR", entry.ProductInfoRow.ProductID);

			Assert.False(man.LoadLicenseFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic")));
			Assert.False(man.LoadMasterLicense(Stream("<LicenseInfo><ProductInfo>")));
		}

		[Fact]
		public void ValidateProduct_RefusesLicenceOfAnotherMachineOrExpired()
		{
			LicenseMan man = LicenseMan.GetInstance();
			Assert.True(man.LoadLicenseFile(Stream(Licence(""))));
			Assert.False(man.ValidateProduct("NVR"));

			// The MAC entry dropped, an expired date in its place
			string expired = Licence("").Replace("<Name>mac</Name><Value>00:00:5E:00:53:01</Value>", "<Name>date</Name><Value>2009-08-26</Value>");
			Assert.True(man.LoadLicenseFile(Stream(expired)));
			Assert.False(man.ValidateProduct("NVR"));
		}

		[Fact]
		public void VerifySignature_RefusesUnsignedLicence()
		{
			LicenseMan man = LicenseMan.GetInstance();
			string unsigned = Licence("");
			Assert.False(man.VerifySignature(ForeignPublicKey(), new StringReader(unsigned)));
			Assert.False(man.VerifySignature(ForeignPublicKey(), Stream(unsigned)));
			Assert.False(man.VerifySignature("LICENSE_VALIDATION_KEY_PLACEHOLDER", new StringReader(unsigned)));
		}

		[Fact]
		public void VerifySignature_RefusesForgedOrDoublySignedLicence()
		{
			LicenseMan man = LicenseMan.GetInstance();
			string forged = Licence(SignatureXml);
			Assert.False(man.VerifySignature(ForeignPublicKey(), new StringReader(forged)));
			Assert.False(man.VerifySignature(ForeignPublicKey(), XmlReader.Create(new StringReader(Licence(SignatureXml + SignatureXml)))));
		}
	}
}
