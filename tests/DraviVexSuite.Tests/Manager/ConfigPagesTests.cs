using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JALRINEX.DraviVexSuite.Manager;
using JALRINEX.DraviVexSuite.Manager.Controls;
using Xunit;

namespace DraviVexSuite.Tests.Manager
{
	/// <summary>
	/// The settings pages list what the server returns: the devices page its devices (not the
	/// system's server and client entries, nor sub-devices), the groups page its groups. The pages
	/// hang off the main window, which holds the licensed
	/// device tree, so they are made as the designer makes them (no main window) and then run.
	/// </summary>
	public class ConfigPagesTests
	{
		private static T Create<T>() where T : BasePage, new()
		{
			LicenseContext saved = LicenseManager.CurrentContext;
			LicenseManager.CurrentContext = new DesigntimeLicenseContext();
			try { return new T(); }
			finally { LicenseManager.CurrentContext = saved; }
		}

		private static string[] Show(BasePage page, string listName, int expected)
		{
			using (Form host = new Form())
			{
				page.Dock = DockStyle.Fill;
				host.Controls.Add(page);
				host.Show();
				Control list = ManagerSession.Find<Control>(host, listName);
				Func<string[]> items = () => list is ListView
					? ((ListView)list).Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray()
					: ((CheckedListBox)list).Items.Cast<object>().Select(i => i.ToString()).OrderBy(t => t).ToArray();
				DateTime end = DateTime.Now.AddSeconds(10);
				while (items().Length < expected && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				host.Close();
				return items();
			}
		}

		private static ManagerSession Session()
		{
			ManagerSession session = new ManagerSession();
			session.Server.DeviceManager.Put(new RCDevice("PelviVel.Devices.Type.Camera", "cam1", "Site/Gate", "", null));
			session.Server.DeviceManager.Put(new RCDevice("PelviVel.Devices.Type.Trigger", "in1", "Site/Door", "", null));
			session.Server.DeviceManager.Put(new RCDevice("PelviVel.Devices.Type.Camera", "cam2", "Site/Gate 2", "", "in1"));
			session.Server.DeviceManager.Put(new RCDevice("PelviVel.Devices.Type.Server", "srv1", "Server", "", null));
			session.Login();
			return session;
		}

		[Fact]
		public void DevicesPage_ListsTheServersDevices()
		{
			using (ManagerSession session = Session())
				Assert.Equal(new[] { "Door", "Gate" }, Show(Create<DeviceConfig>(), "m_deviceList", 2));
		}

		[Fact]
		public void GroupsPage_ListsTheServersGroups()
		{
			using (ManagerSession session = Session())
			{
				session.Server.UserManager.Put(new RCGroup("grp1", "Operators", 0, new string[0], new string[0]));
				session.Server.UserManager.Put(new RCGroup("grp2", "Administrators", 0, new string[0], new string[0]));
				GroupConfig page = Create<GroupConfig>();
				Assert.Equal(new[] { "Administrators", "Operators" }, Show(page, "m_groupList", 2));
			}
		}
	}
}
