using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using JaldeMex.CCTV.Activation;
using Xunit;

namespace DraviVexSuite.Tests.Activation
{
	/// <summary>
	/// Runs the activation-server stand-in (out/ActivationServer.exe) on a port picked here, and an AppDomain
	/// whose program's config points JaldeMex.CCTV.Activation's activation URL setting at it.
	/// </summary>
	public sealed class RefusingServerFixture : IDisposable
	{
		private readonly Process m_server;
		private readonly string m_hostDir;
		private readonly AppDomain m_domain;

		public RefusingServerFixture()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(OutDir(), "ActivationServer.exe") + "\" " + port);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			m_server = Process.Start(start);
			m_server.OutputDataReceived += delegate { };
			m_server.BeginOutputReadLine();
			bool up = false;
			for (int i = 0; i < 100 && !up && !m_server.HasExited; i++)
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", port))
						up = true;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			if (!up)
			{
				if (!m_server.HasExited)
					m_server.Kill();
				Assert.True(up, "the activation server stand-in did not start");
			}

			// The program the domain runs: an empty Main beside its config, as JALRINEX.DraviVexSuite.ServerLicenseChecker, VideoWall.Server, JALRINEX.DraviVexSuite.Manager ship theirs. Mono's
			// settings provider reads the entry program's config.
			m_hostDir = Path.Combine(Path.GetTempPath(), "activation-host-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_hostDir);
			AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(
				new AssemblyName("ActivationHost"), AssemblyBuilderAccess.Save, m_hostDir);
			TypeBuilder tb = ab.DefineDynamicModule("ActivationHost", "ActivationHost.exe").DefineType("Program");
			MethodBuilder main = tb.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static);
			main.GetILGenerator().Emit(OpCodes.Ret);
			tb.CreateType();
			ab.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
			ab.Save("ActivationHost.exe");
			string config = Path.Combine(m_hostDir, "ActivationHost.exe.config");
			File.WriteAllText(config,
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""applicationSettings"" type=""System.Configuration.ApplicationSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"">
      <section name=""JaldeMex.CCTV.Activation.Properties.Settings"" type=""System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" requirePermission=""false"" />
    </sectionGroup>
  </configSections>
  <applicationSettings>
    <JaldeMex.CCTV.Activation.Properties.Settings>
      <setting name=""PelviVel_Activation_RCActivation_RCActivation"" serializeAs=""String"">
        <value>http://127.0.0.1:" + port + @"/rcactivate/activationservice/rcactivationservice.asmx</value>
      </setting>
    </JaldeMex.CCTV.Activation.Properties.Settings>
  </applicationSettings>
</configuration>
");
			m_domain = AppDomain.CreateDomain("activation-" + port, null, new AppDomainSetup {
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
				ConfigurationFile = config });
			m_domain.ExecuteAssembly(Path.Combine(m_hostDir, "ActivationHost.exe"));
		}

		static string OutDir([CallerFilePath] string source = "")
		{
			// tests/DraviVexSuite.Tests/bin -> ../../../out; a scratch build elsewhere goes by the source path.
			string dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../out"));
			if (!File.Exists(Path.Combine(dir, "ActivationServer.exe")))
				dir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "../../../out"));
			return dir;
		}

		/// <summary>Runs call in the domain on a thread of its own, bounded.</summary>
		public T Run<T>(Func<ActivationProbe, T> call)
		{
			ActivationProbe probe = (ActivationProbe)m_domain.CreateInstanceAndUnwrap(
				typeof(ActivationProbe).Assembly.FullName, typeof(ActivationProbe).FullName);
			T result = default(T);
			Exception error = null;
			Thread t = new Thread(() => { try { result = call(probe); } catch (Exception ex) { error = ex; } });
			t.Start();
			Assert.True(t.Join(TimeSpan.FromSeconds(60)), "the activation did not return");
			if (error != null)
				throw new Exception("in the activation domain", error);
			return result;
		}

		public void Dispose()
		{
			try
			{
				AppDomain.Unload(m_domain);
			}
			finally
			{
				m_server.Kill();
				m_server.WaitForExit(5000);
				Directory.Delete(m_hostDir, true);
			}
		}
	}

	/// <summary>
	/// The jobs of JaldeMex.CCTV.Activation, run inside the domain whose activation URL is the refusing stand-in.
	/// </summary>
	public sealed class ActivationProbe : MarshalByRefObject
	{
		public string ActivateOnline(string customerID, string key)
		{
			try
			{
				return "returned " + RCActivationLib.Activate(customerID, key, true) + ", license exists " + RCActivationLib.DoesLicenseExist(customerID);
			}
			catch (Exception ex)
			{
				return ex.GetType().FullName + ": " + ex.Message + ", license exists " + RCActivationLib.DoesLicenseExist(customerID);
			}
		}

		/// <summary>Activates each key through the form's control; returns what its error callback got.</summary>
		public string[] BrandableForm(string customerID, string[] keys)
		{
			List<string> errors = new List<string>();
			using (RCBrandableLicenseForm form = new RCBrandableLicenseForm(customerID))
			{
				form.ShowErrorMessages = false;
				form.ErrorLogCallback = (type, message) => errors.Add(type + ": " + message);
				form.Show();
				Application.DoEvents();
				foreach (string key in keys)
				{
					Find<TextBox>(form, "m_textActivation").Text = key;
					Find<Button>(form, "m_buttonActivate").PerformClick();
				}
				form.Close();
			}
			return errors.ToArray();
		}

		/// <summary>Activates each key through the licence form's and the upgrade form's controls, their error
		/// boxes shown; returns the texts of the boxes.</summary>
		public string[] ErrorBoxes(string customerID, string[] keys)
		{
			List<string> shown = new List<string>();
			foreach (Form form in new Form[] { new RCBrandableLicenseForm(customerID), new RCBrandableLicenseUpgradeForm(customerID) })
			using (form)
			using (System.Windows.Forms.Timer closer = CloseDialogsOf(form, shown, true))
			{
				form.Show();
				Application.DoEvents();
				foreach (string key in keys)
				{
					Find<TextBox>(form, "m_textActivation").Text = key;
					Find<Button>(form, "m_buttonActivate").PerformClick();
				}
				form.Close();
			}
			return shown.ToArray();
		}

		/// <summary>Activates through RCLicenseForm; returns the captions (or texts) of the message boxes it
		/// showed, whether Activate is enabled again and whether the licence file was written.</summary>
		public string[] LicenseForm(string key, string licensePath, bool messages = false)
		{
			List<string> shown = new List<string>();
			using (RCLicenseForm form = new RCLicenseForm(null, licensePath))
			using (System.Windows.Forms.Timer closer = CloseDialogsOf(form, shown, messages))
			{
				form.Show();
				Application.DoEvents();
				Find<TextBox>(form, "m_textActivation").Text = key;
				Button activate = Find<Button>(form, "m_buttonActivate");
				activate.PerformClick();
				for (int i = 0; i < 400 && shown.Count == 0; i++)
				{
					Application.DoEvents();
					Thread.Sleep(25);
				}
				shown.Add("enabled " + activate.Enabled);
				shown.Add("written " + File.Exists(licensePath));
				form.Close();
			}
			return shown.ToArray();
		}

		/// <summary>Saves the activation request, then copies a licence in without a key, through the offline form;
		/// returns the captions of the message boxes the save showed, whether the request file was written, and
		/// the text of the copy's box.</summary>
		public string[] OfflineRequest(string customerID, string dataPath)
		{
			List<string> shown = new List<string>();
			using (RCBrandableOfflineLicenseForm form = new RCBrandableOfflineLicenseForm(customerID))
			using (System.Windows.Forms.Timer closer = CloseDialogsOf(form, shown))
			{
				form.DefaultLicenseDataPath = dataPath;
				form.Show();
				Application.DoEvents();
				Find<Button>(form, "m_buttonSaveData").PerformClick();
				shown.Add("written " + File.Exists(dataPath));
				closer.Tag = true; // texts from here on
				Find<Button>(form, "m_buttonCopyLicense").PerformClick();
				form.Close();
			}
			return shown.ToArray();
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		/// <summary>Closes every other form (the message boxes) as soon as it opens, noting its caption, or its
		/// text (Mono's message box form keeps it in msgbox_text).</summary>
		private static System.Windows.Forms.Timer CloseDialogsOf(Form owner, List<string> shown, bool messages = false)
		{
			FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
				.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (f != owner && f.Visible)
					{
						shown.Add(messages || timer.Tag != null ? (string)text.GetValue(f) : f.Text);
						f.Close();
					}
				}
			};
			timer.Start();
			return timer;
		}
	}

	public class ActivationTests : IClassFixture<RefusingServerFixture>
	{
		private readonly RefusingServerFixture m_server;

		public ActivationTests(RefusingServerFixture server)
		{
			m_server = server;
		}

		private static string NewCustomer()
		{
			return "test-" + Guid.NewGuid().ToString("D");
		}

		/// <summary>RCActivationLib's licence folder of a customer.</summary>
		private static string LicenseDir(string customerID)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), customerID);
		}

		[Fact]
		public void OnlineActivation_IsRefusedByTheActivationServer_AndSavesNothing()
		{
			string customer = NewCustomer();

			string result = m_server.Run(p => p.ActivateOnline(customer, "ABCD-1234"));

			Assert.Equal("System.Web.Services.Protocols.SoapException: Activation refused, license exists False", result);
		}

		[Fact]
		public void LicenseCheck_AnswersNotLicensed_ForMissingAndUnsignedLicence()
		{
			string customer = NewCustomer();
			Assert.False(RCActivationLib.PerformLicenseCheck(customer));
			Assert.Null(RCActivationLib.LicensePath);
			Assert.Null(RCActivationLib.License);
			Assert.Equal(customer, RCActivationLib.CustomerID);

			string dir = LicenseDir(customer);
			Directory.CreateDirectory(dir);
			try
			{
				File.WriteAllText(Path.Combine(dir, "master.TEST-KEY.ral"), "# not signed\nAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA\n");
				File.WriteAllText(Path.Combine(dir, "upgrade.UP-1.ral"), "# not signed\nAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA\n");

				Assert.True(RCActivationLib.DoesLicenseExist(customer));
				Assert.False(RCActivationLib.PerformLicenseCheck(customer));
				Assert.Null(RCActivationLib.License);
				Assert.Empty(RCActivationLib.GetLicenseParamWithUpgrades("JALRINEX.DraviVexSuite.ChannelLimit.Integer"));

				// The keys are listed, but an unsigned licence gives no dates.
				RCActivationInfo info = RCActivationLib.GetActivationInfo(customer);
				Assert.Equal("TEST-KEY", info.ActivationKey);
				Assert.Equal(new[] { "UP-1" }, info.UpgradeKeys);
				Assert.Equal(DateTime.MinValue, info.ExpiryUTC);

				Assert.True(RCActivationLib.RemoveLicense(customer, "UP-1"));
				Assert.False(RCActivationLib.RemoveLicense(customer, "../UP-1"));
				Assert.Null(RCActivationLib.GetActivationInfo(customer).UpgradeKeys);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void OfflineActivatedFile_IsRefusedUnlessValid_AndNotCopiedIn()
		{
			string customer = NewCustomer();
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "# not signed\nAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA\n");

				Assert.False(RCActivationLib.SaveOfflineActivatedMaster(customer, "ABCD-1234", file));
				Assert.False(RCActivationLib.SaveOfflineActivatedUpgrade(customer, "ABCD-1234", file));
				Assert.False(RCActivationLib.DoesLicenseExist(customer));
				Assert.False(Directory.Exists(LicenseDir(customer)));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void BrandableLicenseForm_ReportsTheRefusal_AndRejectsBadKeys()
		{
			string[] errors = m_server.Run(p => p.BrandableForm(NewCustomer(), new[] { "ABCD-1234", "not a key" }));

			Assert.Equal(2, errors.Length);
			Assert.StartsWith("Activation: Activation Failed due to exception while calling RCActivator: System.Web.Services.Protocols.SoapException: Activation refused", errors[0]);
			Assert.Equal("Format: Activation Failed: Wrong format or no key entered", errors[1]);
		}

		[Fact]
		public void LicenseForm_ShowsTheRefusal_AndLetsTheUserRetry()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "PelviVelLicense.ral");

			string[] shown = m_server.Run(p => p.LicenseForm("ABCD-1234", path));

			Assert.Equal(new[] { "Activation Failed", "enabled True", "written False" }, shown);
		}

		[Fact]
		public void LicenseErrorBoxes_ShowTheReportedError()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "PelviVelLicense.ral");

			// The licence form's and the upgrade form's controls, each with a badly formed key and a refused one.
			string[] shown = m_server.Run(p => p.ErrorBoxes(NewCustomer(), new[] { "not a key!", "ABCD-1234" }))
				.Concat(m_server.Run(p => p.LicenseForm("ABCD-1234", path, true)).Take(1)).ToArray();

			Assert.Equal(5, shown.Length);
			Assert.All(shown, text => Assert.DoesNotContain("{", text));
			Assert.StartsWith("Activation response received, but there was a formatting error.", shown[0]);
			Assert.Contains("Activation Failed: Wrong format or no key entered", shown[0]);
			Assert.Contains("Activation Failed: Wrong format or no key entered", shown[2]);
			Assert.Contains("Activation refused", shown[1]);
			Assert.Contains("Activation refused", shown[3]);
			Assert.StartsWith("An error occurred when trying to activate your license", shown[4]);
			Assert.Contains("Activation refused", shown[4]);
		}

		[Fact]
		public void OfflineForm_CannotSaveAnActivationRequest_WithoutTheVendorKey()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-LicenseData.txt");

			string[] shown = m_server.Run(p => p.OfflineRequest(NewCustomer(), path));

			Assert.Equal(new[] { "License Data Save Failed", "written False" }, shown.Take(2));
			// Copying the licence in without a key: the failure pattern shows the key's instruction.
			Assert.StartsWith("An error occurred attempting to copy the license file.\nEnter this data", shown[2]);
		}
	}
}
