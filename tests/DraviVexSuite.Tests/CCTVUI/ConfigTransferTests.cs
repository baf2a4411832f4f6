using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using DraviVexSuite.Tests.Client;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.CCTVUI
{
	/// <summary>
	/// The configuration export and import (RCExportCtrl, RCImportCtrl): the device and user lists they
	/// build, written to devices.xml and users.xml as the export writes them and read back as the import
	/// reads them. Both controls are licensed and refuse to construct (ControlsTests).
	/// </summary>
	public class ConfigTransferTests
	{
		/// <summary>A user manager holding groups and each user's membership; only group queries answer.</summary>
		private sealed class GroupDirectory : TestService, IRCUserManager
		{
			private readonly RCGroup[] m_groups;
			private readonly Dictionary<string, string[]> m_members;

			public GroupDirectory(TestCctvServer server, RCGroup[] groups, Dictionary<string, string[]> members)
				: base(server)
			{
				m_groups = groups;
				m_members = members;
			}

			public RCGroup[] QueryGroups(string token, RCGroupQuery query)
			{
				m_server.Check(token);
				if (query.GroupIDs != null)
					return m_groups.Where(g => query.GroupIDs.Contains(g.GroupID)).ToArray();
				if (query.UserID != null)
					return m_groups.Where(g => m_members[query.UserID].Contains(g.GroupID)).ToArray();
				return m_groups;
			}

			public RCUser[] QueryUsers(string token, RCUserQuery query) { throw new NotImplementedException(); }
			public void DeleteUser(string token, string userID) { throw new NotImplementedException(); }
			public void DeleteGroup(string token, string groupID) { throw new NotImplementedException(); }
			public void SetPassword(string token, string userID, string oldPassCrypt, string newPassCrypt) { throw new NotImplementedException(); }
			public RCUser AddUser(string token, RCUser user, string groupID) { throw new NotImplementedException(); }
			public void AddUsersToGroup(string token, string[] userIDs, string groupID, bool makePrimary) { throw new NotImplementedException(); }
			public void RemoveUsersFromGroup(string token, string[] userIDs, string groupID) { throw new NotImplementedException(); }
			public void AddResourcesToGroup(string token, string[] resourceIDs, string groupID) { throw new NotImplementedException(); }
			public void RemoveResourcesFromGroup(string token, string[] resourceIDs, string groupID) { throw new NotImplementedException(); }
			public void SetGroupPermissions(string token, string[] permissions, string groupID) { throw new NotImplementedException(); }
			public RCGroup AddGroup(string token, RCGroup group) { throw new NotImplementedException(); }
			public RCUser UpdateUser(string token, RCUser updatedUser) { throw new NotImplementedException(); }
			public RCGroup UpdateGroup(string token, RCGroup updatedGroup) { throw new NotImplementedException(); }
			public RCGroup GetGroup(string token, string groupID) { throw new NotImplementedException(); }
			public RCUserInfo AuthenticateUser(string username, string password) { throw new NotImplementedException(); }
		}

		/// <summary>
		/// A client session as the program makes one, up to the licence check of the media router at the end
		/// of its constructor, which refuses; the test goes on behind it.
		/// </summary>
		internal static RCServerClient NewClient()
		{
			RCServerClient client = (RCServerClient)FormatterServices.GetUninitializedObject(typeof(RCServerClient));
			ConstructorInfo ctor = typeof(RCServerClient).GetConstructor(new Type[] { typeof(string) });
			TargetInvocationException refused = Assert.Throws<TargetInvocationException>(
				() => ctor.Invoke(client, new object[] { Guid.NewGuid().ToString("N") }));
			Assert.IsType<LicenseException>(refused.InnerException);
			return client;
		}

		/// <summary>Writes the list to the named file as the export does and reads it back as the import does.</summary>
		private static T ExportAndImport<T>(T list, string file)
		{
			StringWriter writer = new StringWriter();
			new XmlSerializer(typeof(T)).Serialize(writer, list);
			File.WriteAllText(file, writer.ToString());

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			using (StreamReader reader = new StreamReader(file))
				return (T)new XmlSerializer(typeof(T)).Deserialize(XmlReader.Create(reader, settings));
		}

		private static RCDevice[] Devices()
		{
			RCDevice nvr = new RCDevice("PelviVel.Devices.Type.Complex", "nvr1", "Site/Gate NVR", "NVR", null);
			nvr.SetParam("PelviVel.Devices.Param.ComplexType.String", "ZenviTix");
			nvr.SetParam("PelviVel.Devices.Param.ComplexFriendlyType.String", "ZenviTix NVR");
			nvr.SetParam("PelviVel.Devices.Param.NetworkAddress.String", "127.0.0.1:8000");
			nvr.SetParam("PelviVel.Devices.Param.Username.String", "admin");
			nvr.SetParam("PelviVel.Devices.Param.Password.String", "pw");
			nvr.SetParam("PelviVel.Devices.Param.PtzEnabledIndexes.StringArray", new string[] { "0", "2" });
			RCDevice ptz = new RCDevice("ptz1", "PelviVel.Devices.Type.PtzUnit", "ptz://127.0.0.1/0", "Site/Gate PTZ", "PTZ", "nvr1", null);
			ptz.SetParam("PelviVel.Devices.Param.PtzProtocol.String", "Pelco-D");
			ptz.SetParam("PelviVel.Devices.Param.PtzAddress.Integer", 3);
			RCDevice camera = new RCDevice("nvr1/RCLiveService0Service", "PelviVel.Devices.Type.Camera", null, "Site/Gate Camera", "Gate", "nvr1", null);
			camera.SetParam("PelviVel.Devices.Param.AssociatedPtzUnit.String", "ptz1");
			RCDevice trigger = new RCDevice("nvr1/RCTriggerService0Service", "PelviVel.Devices.Type.Trigger", null, "Site/Gate Input", "Door", "nvr1", null);
			trigger.SetParam("PelviVel.Devices.Param.AssociatedCamera.String", camera.DeviceID);
			RCDevice output = new RCDevice("nvr1/RCOutputService0Service", "PelviVel.Devices.Type.Output", null, "Site/Gate Relay", "Relay", "nvr1", null);
			return new RCDevice[] { nvr, ptz, camera, trigger, output };
		}

		[Fact]
		public void Devices_ExportToDevicesXml_AndImportBack()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-devices.xml");
			try
			{
				RCImportExportBase.DeviceList imported = ExportAndImport(new RCImportExportBase.DeviceList(Devices()), file);

				Assert.Contains("<DeviceList", File.ReadAllText(file));
				RCImportExportBase.DeviceListItem nvr = Assert.Single(imported.Devices);
				Assert.Equal("1.0", imported.Version);
				Assert.Equal(new[] { "nvr1", "Gate NVR", "Site", "ZenviTix", "ZenviTix NVR", "127.0.0.1:8000", "admin", "pw" },
					new[] { nvr.ID, nvr.Name, nvr.Location, nvr.ProtocolType, nvr.ProtocolFriendlyName, nvr.NetworkAddress, nvr.UserName, nvr.Password });
				Assert.Equal(1, nvr.PtzAddress);
				Assert.Equal(new[] { "0", "2" }, nvr.PtzEnabledIndexes);
				RCImportExportBase.CameraItem camera = Assert.Single(nvr.Cameras);
				Assert.Equal(new[] { "Pelco-D", "3", "ptz://127.0.0.1/0" }, new[] { camera.PTZProtocol, camera.PTZAddress, camera.PTZTarget });
				Assert.Equal("Site/Gate Camera", Assert.Single(nvr.Triggers).Camera);
				Assert.Equal("Site/Gate Relay", Assert.Single(nvr.Outputs).FullName);
				Assert.Equal("Site/Gate Input", imported.GetFullNameFromID("nvr1/RCTriggerService0Service"));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void Users_ExportToUsersXml_WithTheirGroups_AndImportBack()
		{
			RCDevice[] devices = Devices();
			RCGroup operators = new RCGroup("g1", "Operators", 100,
				new Dictionary<string, string[]> { { "nvr1/RCLiveService0Service", new[] { "View" } }, { "gone", new[] { "View" } } },
				new[] { "PelviVel.Permission.Playback" });
			RCGroup admins = new RCGroup("g2", "Admins", 10, new string[0], new[] { "PelviVel.Permission.Administration" });
			RCUser user = new RCUser("u1", "jo", "Jo Bloggs", true, "g1");
			user.SetParam("PelviVel.Users.Param.PasswordExpiry.TimeSpan", TimeSpan.FromDays(30));

			RCClientLib.Initialise();
			TestCctvServer server = new TestCctvServer();
			RCServerClient client = NewClient();
			client.SetServer(new RCServer(server, "127.0.0.1"));
			client.Login(TestCctvServer.UserName, TestCctvServer.Password);
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-users.xml");
			try
			{
				RCUserClient users = new RCUserClient(client, new GroupDirectory(server, new[] { operators, admins },
					new Dictionary<string, string[]> { { "u1", new[] { "g1", "g2" } } }));
				RCImportExportBase.UserList imported = ExportAndImport(
					new RCImportExportBase.UserList(new[] { user }, users, devices), file);

				RCImportExportBase.UserListItem jo = Assert.Single(imported.Users);
				Assert.Equal(new[] { "jo", "Jo Bloggs", "Operators", "30" }, new[] { jo.Name, jo.FullName, jo.PrimaryGroupName, jo.PasswordExpiryPeriod });
				Assert.Equal(new[] { "Operators", "Admins" }, jo.Groups);
				Assert.Equal(new[] { "Operators", "Admins" }, imported.Groups.Select(g => g.Name).ToArray());
				// Resources are kept by device; one that no longer exists is dropped.
				RCImportExportBase.ResourceItem resource = Assert.Single(imported.Groups[0].Resources);
				Assert.Equal(new[] { "Site/Gate Camera", "View" }, new[] { resource.Fullname, Assert.Single(resource.ResourcePermissions) });
				Assert.Equal(new[] { "PelviVel.Permission.Playback" }, imported.Groups[0].Permissions);
				Assert.Equal(10, imported.Groups[1].Privilege);
			}
			finally
			{
				client.Logout();
				File.Delete(file);
			}
		}
	}
}
