using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Discovery;
using JALRINEX.DraviVexSuite;
using JALRINEX.DraviVexSuite.Manager;
using JALRINEX.DraviVexSuite.Manager.Dialogs;
using Xunit;

namespace DraviVexSuite.Tests.Manager
{
	/// <summary>
	/// Every form and dialog of the manager that no licence gates opens with its resources on a
	/// session; those holding licensed controls refuse. The main window, which holds the licensed
	/// device tree, is left to the start (it is made only after the licence check).
	/// </summary>
	public class FormsTests
	{
		private static Form Create(Type type, ManagerSession session)
		{
			if (type == typeof(LoginDlg) || type == typeof(UserConfigDlg) || type == typeof(ViewerAuthenticationDlg))
				return (Form)Activator.CreateInstance(type, session.Client);
			if (type == typeof(ScreenSaverLoginDlg))
				return new ScreenSaverLoginDlg("operator");
			if (type == typeof(ExportDlg))
			{
				RCDevice camera = new RCDevice("PelviVel.Devices.Type.Camera", "cam1", "Site/Gate", "", null);
				return new ExportDlg(new RCDevRec(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, camera, "rec1", "rec", null, true, true, default(RCSchedType)));
			}
			if (type == typeof(DeviceDlg))
				return new DeviceDlg(session.Client);
			if (type == typeof(VideoForm))
				return new VideoForm(session.Client, new RCDevice("PelviVel.Devices.Type.Camera", "cam1", "Site/Gate", "", null));
			return (Form)Activator.CreateInstance(type);
		}

		[Fact]
		public void Forms_OpenWithTheirResources_AndLicensedOnesRefuse()
		{
			using (ManagerSession session = new ManagerSession())
			{
				RCDevice server = SystemSettings.SetSystemSettings(new RCDevice("PelviVel.Devices.Type.Server", "srv1", "Server", "", null), true);
				session.Server.DeviceManager.Put(server);
				session.Login();

				Type[] types = typeof(Program).Assembly.GetTypes()
					.Where(t => typeof(Form).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(MainForm)).ToArray();
				List<string> opened = new List<string>();
				foreach (Type type in types)
				{
					if (type == typeof(DeviceDlg) || type == typeof(VideoForm))
					{
						Assert.Throws<LicenseException>(() => Create(type, session));
						continue;
					}
					using (Form form = Create(type, session))
					{
						form.Show();
						Application.DoEvents();
						Assert.True(form.IsHandleCreated, type.Name);
						if (form.FormBorderStyle != FormBorderStyle.None || form is LoginDlg)
							Assert.False(string.IsNullOrEmpty(form.Text), type.Name + " has no title");
						// A user without password expiry can be edited: the blank periods read as zero.
						if (form is UserConfigDlg)
						{
							((UserConfigDlg)form).ShowUserDetails(new RCUser("jo", "Jo"), "g1");
							Assert.Equal(TimeSpan.Zero, ((UserConfigDlg)form).PasswordExpiryPeriod + ((UserConfigDlg)form).PasswordWarningPeriod);
						}
						form.Close();
					}
					opened.Add(type.Name);
				}
				Assert.Equal(new[] { "AboutDlg", "AlarmForm", "ChangeOwnPasswordDlg", "ChangePasswordDlg", "ClientSettingDlg", "ExportDlg",
					"GroupConfigDlg", "LayoutMenu", "LoginDlg", "ScheduleDlg", "ScreenSaverLoginDlg", "Splash", "UserConfigDlg",
					"UserMenu", "ViewerAuthenticationDlg" }, opened.OrderBy(n => n));

				// The images and icons the forms read are there, under the names the code asks for.
				Assert.IsType<Icon>(JALRINEX.DraviVexSuite.Manager.Properties.Resources.icon_main);
				Assert.IsType<Bitmap>(JALRINEX.DraviVexSuite.Manager.Properties.Resources.logo_splash);
				Assert.Equal("Version 1.2.3", string.Format(JALRINEX.DraviVexSuite.Manager.Properties.Resources.SplashAppVersionPattern, 1, 2, 3));
			}
		}

		private sealed class Announcer : IRCDiscoverable
		{
			private readonly Guid m_id = Guid.NewGuid();
			private readonly string m_data;
			public Announcer(string host)
			{
				RCDiscData data = new RCDiscData();
				data.HostName = host;
				data.ConnUrlPattern = "tcp://{0}:8085/Server";
				m_data = data.Serialise();
			}
			public Guid ServiceType { get { return Const.DraviVexServerDiscoveryServiceType; } }
			public Guid ServiceID { get { return m_id; } }
			public string ServiceData { get { return m_data; } }
			public void HandleCommand(RCDiscoveryCmd cmd) { }
		}

		[Fact]
		public void LoginDlg_FullEdition_ListsDiscoveredServers_UntilClosed()
		{
			int port;
			using (UdpClient c = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				port = ((IPEndPoint)c.Client.LocalEndPoint).Port;
			RCDiscovery.Initialise(RCDiscovery.DefaultMulticastAddress, port, 1);
			Program.IsDraviVexFull = true;
			try
			{
				RCDiscovery.Instance.RegisterDiscoverable(new Announcer("server1"));
				using (LoginDlg dlg = new LoginDlg(null))
				{
					dlg.Show();
					ComboBox servers = ManagerSession.Find<ComboBox>(dlg, "m_serverDropDown");
					for (int i = 0; i < 200 && servers.Items.Count == 0; i++) { Application.DoEvents(); Thread.Sleep(50); }
					Assert.Equal("server1", Assert.IsType<RCDiscData>(servers.Items.Cast<object>().Single()).HostName);
					dlg.Close();
					// Discovery calls no handler of the closed dialog any more.
					IDictionary<Guid, IList<RCDiscoveryHandler>> handlers = (IDictionary<Guid, IList<RCDiscoveryHandler>>)typeof(RCDiscoveryBase)
						.GetField("m_handlers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(RCDiscovery.Instance);
					Assert.DoesNotContain(handlers.Values.SelectMany(l => l), h => h.Target == dlg);
				}
			}
			finally
			{
				Program.IsDraviVexFull = false;
				RCDiscovery.Shutdown();
			}
		}
	}
}
