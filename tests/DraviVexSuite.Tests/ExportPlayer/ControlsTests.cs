using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using Xunit;

namespace DraviVexSuite.Tests.ExportPlayer
{
	/// <summary>
	/// The player's one form holds the licensed viewer, so it refuses to open; the resources it and
	/// the licence box read are there under the names the code asks for.
	/// </summary>
	public class ControlsTests
	{
		[Fact]
		public void MainForm_Refuses_AndItsResourcesAreThere()
		{
			Assembly player = Assembly.Load("JALRINEX.DraviVexSuite.ExportPlayer");
			Type mainForm = player.GetType("JALRINEX.DraviVexSuite.ExportPlayer.MainForm", true);
			string dir = Path.Combine(Path.GetTempPath(), "exportplayer-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				TargetInvocationException ex = Assert.Throws<TargetInvocationException>(
					() => Activator.CreateInstance(mainForm, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { dir }, null));
				Assert.IsType<LicenseException>(ex.InnerException);
			}
			finally
			{
				Directory.Delete(dir, true);
			}

			ResourceManager strings = new ResourceManager("JALRINEX.DraviVexSuite.ExportPlayer.Properties.Resources", player);
			foreach (string name in new[] { "LicenseMsgNotValid", "LicenseCaptionNotValid", "AppCaptionUnhandledError",
				"ExportDlgOpenRecording", "ExportCaptionImportFail", "ExportMsgPlaybackFail", "ExportCaptionPlaybackFail" })
				Assert.False(string.IsNullOrEmpty(strings.GetString(name)), name);
			Assert.Contains("clip.avi", string.Format(strings.GetString("ExportMsgImportFailPattern"), "clip.avi"));
			Assert.Contains("boom", string.Format(strings.GetString("AppMsgUnhandledErrorPattern"), new Exception("boom")));
			Assert.IsType<Icon>(strings.GetObject("icon_player"));

			ComponentResourceManager form = new ComponentResourceManager(mainForm);
			Assert.Equal("&Open...", form.GetString("m_openMenu.Text"));
			foreach (string button in new[] { "m_btnEnd", "m_btnStepForward", "m_btnPlayForward", "m_btnStop", "m_btnPlayReverse", "m_btnStepBack", "m_btnStart" })
				foreach (string state in new[] { "Disable", "Hover", "Normal", "Selected" })
					Assert.IsAssignableFrom<Image>(form.GetObject(button + ".Image" + state));
		}
	}
}
