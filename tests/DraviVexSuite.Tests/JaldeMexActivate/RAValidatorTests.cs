using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using JaldeMex.Activate;
using Xunit;

namespace DraviVexSuite.Tests.JaldeMexActivate
{
	public class RAValidatorTests
	{
		[Fact]
		public void PlaceholderKeyRefusesEveryLicence()
		{
			// the start of JaldeMex.CCTV.Server RCServerLib.PerformLicenseCheck and RCServerBase, with the caller's placeholder key
			string dir = ActivateTestUtil.TempDir();
			string path = Path.Combine(dir, "PelviVelLicense.ral");
			RAValidator.Initialise("PUBLIC_LICENSE_KEY_PLACEHOLDER", typeof(RAValidatorTests).Assembly, "CUST", false);
			RAValidator.AddLocation(path);

			Assert.Equal("CUST", RAValidator.CustomerID);
			Assert.Throws<LicenseException>(() => RAValidator.ReadLicense(path));
			Assert.Null(RAValidator.GetPartialLicense(true));
			Assert.Null(RAValidator.CheckLicense(new TestLicObj(path)));
			Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(TestLicObj), new TestLicObj(path)));
			Assert.Contains(RAValidator.LicenseMessages, m => m.StartsWith("Invalid public key"));
		}

		[Theory]
		[InlineData(false, "Could not find")]
		[InlineData(true, "signature")]
		public void LicenceNotSignedWithTheKeyIsRefused(bool fileExists, string reason)
		{
			string dir = ActivateTestUtil.TempDir();
			string path = fileExists
				? ActivateTestUtil.WriteUnsignedLicense(dir, "CUST", DateTime.UtcNow.AddYears(1), false)
				: Path.Combine(dir, "PelviVelLicense.ral");
			RAValidator.Initialise(ActivateTestUtil.ForeignPublicKey().ToXmlString(false), typeof(RAValidatorTests).Assembly, "CUST", false);

			Assert.Null(RAValidator.CheckLicense(new TestLicObj(path)));
			LicenseException ex = Assert.Throws<LicenseException>(() => RAValidator.ReadLicense(path));
			Assert.Contains(reason, ex.Message);
			Assert.DoesNotContain(RAValidator.LicenseMessages, m => m.StartsWith("Invalid public key"));
		}
	}
}
