using System;
using Xunit;

namespace DraviVexSuite.Tests.JaldeMexActivate
{
	public class LicenseReaderTests
	{
		[Theory]
		// expired, with a forged signature element: the signature check refuses it before the expiry is read
		[InlineData("CUST", -1, true, "License signature is incorrect")]
		// issued to another customer, not signed at all
		[InlineData("OTHER", 1, false, "Invalid license file signature")]
		public void HandMadeLicenceIsRefused(string customerID, int years, bool forgedSignature, string reason)
		{
			string path = ActivateTestUtil.WriteUnsignedLicense(ActivateTestUtil.TempDir(), customerID,
				DateTime.UtcNow.AddYears(years), forgedSignature);

			ArgumentException ex = Assert.Throws<ArgumentException>(
				() => ActivateTestUtil.NewLicenseReader(ActivateTestUtil.ForeignPublicKey(), path, "CUST"));
			Assert.Equal(reason, ex.Message);
		}
	}
}
