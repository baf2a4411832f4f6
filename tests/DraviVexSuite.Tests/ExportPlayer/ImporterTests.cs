using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.ExportPlayer
{
	/// <summary>
	/// The player's licence path: both libraries refuse its licence file, and the importer's
	/// in-process server refuses to start behind them.
	/// </summary>
	public class ImporterTests
	{
		[Fact]
		public void Importer_StopsAtTheLicence()
		{
			Assembly player = Assembly.Load("JALRINEX.DraviVexSuite.ExportPlayer");
			string ral = Path.Combine(Path.GetDirectoryName(player.Location), "JALRINEX.DraviVexSuite.ExportPlayer.ral");
			string info;
			Assert.False(RCUILib.Initialise("REPLACE_WITH_CUSTOMER_ID", ral, out info));
			Assert.False(RCServerLib.Initialise("REPLACE_WITH_CUSTOMER_ID", ral, out info));

			string dir = Path.Combine(Path.GetTempPath(), "exportplayer-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				Type importer = player.GetType("JALRINEX.DraviVexSuite.ExportPlayer.Importer", true);
				TargetInvocationException ex = Assert.Throws<TargetInvocationException>(
					() => Activator.CreateInstance(importer, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { dir }, null));
				// The recorder the importer hosts is the first service to refuse.
				LicenseException refusal = Assert.IsType<LicenseException>(ex.InnerException);
				Assert.Equal(typeof(RCRecorder), refusal.LicensedType);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
