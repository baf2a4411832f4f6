using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.CCTVUI
{
	/// <summary>
	/// RCConfigCtrlFactory: a device's ConfigUrl chooses a command, an embedded browser or a local control.
	/// </summary>
	public class ConfigCtrlFactoryTests
	{
		/// <summary>A device configuration control as a "local://" URL names it.</summary>
		public class TestConfigCtrl : UserControl, IRCConfigCtrl
		{
			public string DeviceID { get; set; }
			public bool ClientSet { get; private set; }
			public void SetClient(RCServerClient client) { ClientSet = true; }
			public Color BorderColor { get; set; }
			public int BorderSize { get; set; }
			public FlatStyle FlatStyle { get; set; }
			public Color MouseDownBackColor { get; set; }
			public Color MouseOverBackColor { get; set; }
		}

		private static RCDevice Device(string configUrl)
		{
			RCDevice device = new RCDevice("PelviVel.Devices.Type.Complex", "nvr1", "Site/NVR", "NVR", null);
			if (configUrl != null)
				device.SetParam("PelviVel.Devices.Param.ConfigUrl.String", configUrl);
			return device;
		}

		/// <summary>Shows the device's configuration in a form; returns the form's controls and title as shown.</summary>
		private static Form Show(RCDevice device, out Control[] shown, out string title)
		{
			Form form = new Form();
			Control[] controls = null;
			string text = null;
			form.Shown += delegate
			{
				controls = form.Controls.Cast<Control>().ToArray();
				text = form.Text;
				form.Close();
			};
			RCConfigCtrlFactory.PopulateFormAndShow(ref form, device, null, false, FlatStyle.Flat, Color.Red, 2, Color.Blue, Color.Green);
			shown = controls;
			title = text;
			return form;
		}

		[Fact]
		public void ConfigUrl_ChoosesCommand_EmbeddedBrowser_OrLocalControl()
		{
			Assert.False(RCConfigCtrlFactory.IsConfigurable(Device(null)));
			Control[] shown;
			string title;

			// Anything that is not a URL is a command line: program, then its arguments.
			string marker = Path.Combine(Path.GetTempPath(), "configctrl-" + Guid.NewGuid().ToString("N"));
			RCDevice command = Device("touch " + marker);
			Assert.True(RCConfigCtrlFactory.IsConfigurable(command));
			using (Show(command, out shown, out title))
				Assert.Null(shown);
			for (int i = 0; i < 100 && !File.Exists(marker); i++)
				Thread.Sleep(50);
			Assert.True(File.Exists(marker));
			File.Delete(marker);

			using (Show(Device("http://127.0.0.1:1/config"), out shown, out title))
			{
				// Mono's browser has no engine, so it keeps no Url.
				Assert.Equal("browser", Assert.IsType<WebBrowser>(Assert.Single(shown)).Name);
				Assert.Equal("Site/NVR Server Configuration", title);
			}

			using (Show(Device("local://" + typeof(TestConfigCtrl).AssemblyQualifiedName), out shown, out title))
			{
				TestConfigCtrl ctrl = Assert.IsType<TestConfigCtrl>(Assert.Single(shown));
				Assert.Equal("nvr1", ctrl.DeviceID);
				Assert.True(ctrl.ClientSet);
				Assert.Equal(Color.Red, ctrl.BorderColor);
				Assert.Equal(FlatStyle.Flat, ctrl.FlatStyle);
				Assert.Equal(DockStyle.Fill, ctrl.Dock);
			}
		}
	}
}
