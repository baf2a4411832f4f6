using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DraviVexSuite.Tests.Client;
using DraviVexSuite.Tests.NetDevice;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.CCTVUI
{
	/// <summary>
	/// ZenviTixConfigCtrl, the control a ZenviTix NVR's config URL names: the recorder's partitions
	/// through the device services the server lists for the NVR.
	/// </summary>
	public class ZenviTixConfigCtrlTests
	{
		private const string NvrGuid = "778824AB3A304DE69F46A7F551C1F5B3";

		/// <summary>A record config service holding partitions, called through its proxy as a driver's is.</summary>
		private sealed class PartitionStore : RCNetServiceBase, IRCRecordConfigService
		{
			public readonly List<RCRecPartition> Parts = new List<RCRecPartition>();

			public PartitionStore() : base(typeof(IRCRecordConfigService)) { }

			public RCRecPartition[] GetPartitions() { return Parts.ToArray(); }
			public void AddPartition(RCRecPartition partition) { Parts.Add(partition); }
			public void RemovePartition(string partitionID) { Parts.RemoveAll(p => p.PartitionID == partitionID); }
		}

		/// <summary>The server's device services: the service proxies of one device.</summary>
		private sealed class DeviceServices : TestService, IRCDeviceServiceManager
		{
			private readonly string m_deviceID;
			private readonly IRCNetServiceProxy[] m_proxies;

			public DeviceServices(TestCctvServer server, string deviceID, params IRCNetServiceProxy[] proxies) : base(server)
			{
				m_deviceID = deviceID;
				m_proxies = proxies;
			}

			public IRCNetServiceProxy[] ListDeviceServices(string token, string deviceID)
			{
				m_server.Check(token);
				return deviceID == m_deviceID ? m_proxies : null;
			}

			public IRCNetServiceProxy GetDeviceService(string token, string deviceID, Type service) { throw new NotImplementedException(); }
		}

		private static string[] Listed(Control ctrl)
		{
			return ((ListView)ctrl.Controls.Find("m_listParts", true).Single()).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		[Fact]
		public void ConfigUrl_OpensTheNvrsPartitions_AddRemoveReachItsService_AndBackupOpensTheDialog()
		{
			RCDevice nvr;
			using (DriverBed bed = DriverBed.Create(NvrGuid, "127.0.0.1"))
				nvr = bed.Device.DeviceInfo;
			PartitionStore store = new PartitionStore();
			store.Parts.Add(new RCRecPartition("p1", "Disk 1", RCRecMode.Overwrite, "/data/1", 1000m, "Live"));
			store.Parts.Add(new RCRecPartition("p2", "Disk 2", RCRecMode.Archive, "/data/2", 2000m, "Archive"));
			BackupDialogTests.RecordingProxy backup = new BackupDialogTests.RecordingProxy();
			backup.ServiceType = typeof(IRCRecordBackupService);

			RCClientLib.Initialise();
			TestCctvServer server = new TestCctvServer();
			server.DeviceServices = new DeviceServices(server, nvr.DeviceID, ((IRCNetDevService)store).Proxy, backup);
			RCServerClient client = ConfigTransferTests.NewClient();
			client.SetServer(new RCServer(server, "127.0.0.1"));
			client.Login(TestCctvServer.UserName, TestCctvServer.Password);

			List<string[]> listed = new List<string[]>();
			List<string> answered = new List<string>();
			Exception failure = null;
			Form form = new Form();
			using (Timer user = new Timer())
			{
				// The user answers Yes to each box (and to the factory's error box, were there one) and closes the backup dialog.
				user.Interval = 50;
				user.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToArray())
					{
						answered.Add(f.Text);
						f.DialogResult = DialogResult.Yes;
					}
				};
				form.Shown += delegate
				{
					try
					{
						Control ctrl = form.Controls.Cast<Control>().Single();
						listed.Add(Listed(ctrl));
						((ListView)ctrl.Controls.Find("m_listParts", true).Single()).Items[0].Selected = true;
						((Button)ctrl.Controls.Find("m_btnRemove", true).Single()).PerformClick();
						listed.Add(Listed(ctrl));
						ctrl.Controls.Find("m_txtName", true).Single().Text = "Disk 3";
						ctrl.Controls.Find("m_txtGroup", true).Single().Text = "Archive";
						ctrl.Controls.Find("m_txtLocation", true).Single().Text = "/data/3";
						ctrl.Controls.Find("m_txtSize", true).Single().Text = "3000";
						((ComboBox)ctrl.Controls.Find("m_cbMode", true).Single()).SelectedItem = RCRecMode.Archive;
						((Button)ctrl.Controls.Find("m_btnAdd", true).Single()).PerformClick();
						listed.Add(Listed(ctrl));
						((Button)ctrl.Controls.Find("m_btnBackup", true).Single()).PerformClick();
					}
					catch (Exception ex)
					{
						failure = ex;
					}
					form.Close();
				};
				user.Start();
				try
				{
					RCConfigCtrlFactory.PopulateFormAndShow(ref form, nvr, client);
				}
				finally
				{
					form.Dispose();
					client.Logout();
				}
			}

			Assert.Null(failure);
			Assert.Equal(new[] { new[] { "Disk 1", "Disk 2" }, new[] { "Disk 2" }, new[] { "Disk 2", "Disk 3" } }, listed);
			RCRecPartition added = store.Parts[1];
			Assert.Equal(new object[] { "Archive", "/data/3", 3000m, RCRecMode.Archive },
				new object[] { added.Group, added.Location, added.Size, added.OperationMode });
			Assert.Equal(new[] { "Confirm Partition Delete", "NVR Backup" }, answered);
			Assert.Equal(new[] { "ListBackupJobs" }, backup.Calls.Select(c => c.Key).ToArray());
		}
	}
}
