using System;
using System.ComponentModel;
using System.IO;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.UIControls
{
	/// <summary>
	/// The library's two licence gates refuse with the placeholder key, and the library stays locked.
	/// </summary>
	public class LicenceTests
	{
		[Fact]
		public void Initialise_WithALicenceFile_RefusesAndKeepsTheLibraryLocked()
		{
			string path = Path.Combine(Path.GetTempPath(), "uicontrols-" + Guid.NewGuid().ToString("N") + ".ral");
			File.WriteAllText(path, "<License>not signed</License>");
			try
			{
				string info;
				Assert.False(RCUILib.Initialise("TestCustomer", path, out info));
			}
			finally
			{
				File.Delete(path);
			}

			Assert.Throws<InvalidOperationException>(() => RCUILib.GetLicenseParam("Test.Product.Param"));
			Assert.Throws<InvalidOperationException>(() => RCUILib.LicenseExpiry);
		}

		[Fact]
		public void Initialise_ThroughActivation_Refuses()
		{
			Assert.False(RCUILib.Initialise("TestCustomer"));
			Assert.Throws<InvalidOperationException>(() => RCUILib.GetLicenseParam("Test.Product.Param"));
		}

		[Fact]
		public void BaseControl_WithoutALicence_RefusesToConstruct()
		{
			Assert.Throws<LicenseException>(() => new RCBaseControl());
		}
	}
}
