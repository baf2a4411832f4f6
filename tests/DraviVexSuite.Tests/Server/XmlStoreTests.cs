using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// The XML stores the server keeps its users, devices, settings and audit trail in: written,
    /// closed, read back from the file, and queried as the services query them.
    /// </summary>
    public class XmlStoreTests : IDisposable
    {
        private readonly string m_dir = StoreFiles.NewDir();

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void UserStore_SavedAndReloaded()
        {
            string path = Path.Combine(m_dir, "users.xml");
            RCXmlUserStore store = new RCXmlUserStore(path);
            IRCUserStore users = store;
            Dictionary<string, string[]> resources = new Dictionary<string, string[]>();
            resources.Add("cam1", new string[] { "Test.Permission.Ptz" });
            users.AddGroup(new RCGroup("g1", "Operators", 4000, resources, new string[] { "Test.Permission.View" }));
            RCUser user = new RCUser("u1", "op", "Operator One", true, null);
            user.SetParam("Test.Param.Layout.String", "2x2");
            users.AddUser(user);
            users.AddUsersToGroup(new string[] { "u1" }, "g1", true);
            users.SetPassword("u1", "hash-1");
            StoreFiles.WaitSaved(path, xml => xml.Contains("hash-1"));
            store.Close();

            store = new RCXmlUserStore(path);
            users = store;
            try
            {
                RCUser read = users.GetUserFromUsername("op");
                Assert.Equal("u1", read.UserID);
                Assert.Equal("g1", read.PrimaryGroupID);
                Assert.Equal("2x2", read["Test.Param.Layout.String"].AsString);
                Assert.Equal("hash-1", users.GetPassword("u1"));
                Assert.Equal(new string[] { "Test.Permission.View" }, users.GetUserPerms("u1"));
                Assert.True(users.UserCanAccess("u1", "cam1"));
                Assert.False(users.UserCanAccess("u1", "cam2"));
                Assert.Equal(new string[] { "Test.Permission.Ptz" }, users.GetGroup("g1").GetResourcePermissions("cam1"));
                Assert.Equal(4000, users.GetUserPrivilege("u1"));
                Assert.Single(users.QueryUsers(new RCUserQuery("g1", true)));

                // An update stores the user as sent: a parameter it no longer carries goes.
                read.RemoveParam("Test.Param.Layout.String");
                users.UpdateUser(read);
                Assert.Null(users.GetUser("u1")["Test.Param.Layout.String"]);

                // A primary group cannot go; deleting the user takes its password and membership along.
                Assert.Throws<InvalidOperationException>(() => users.DeleteGroup("g1"));
                users.DeleteUser("u1");
                Assert.Null(users.GetPassword("u1"));
                users.DeleteGroup("g1");
                Assert.Equal(0, users.GetGroupCount());
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void DeviceStore_SavedReloadedAndQueried()
        {
            string path = Path.Combine(m_dir, "devices.xml");
            RCXmlDeviceStore store = new RCXmlDeviceStore(path);
            IRCDeviceStore devices = store;
            RCDevice cam = new RCDevice("d1", "Test.Type.Camera", "10.0.0.1:80", "site1/cam", "front door", null,
                new string[] { "Test.Event.Motion", "Test.Event.VideoLost" });
            cam.EventsToRaise = new string[] { "Test.Event.Motion" };
            cam.SetParam("Test.Param.Port.Integer", 80);
            devices.AddDevice(cam);
            devices.AddDevice(new RCDevice("d2", "Test.Type.Camera", "10.0.0.2:80", "site10/cam", null, "d1", null));

            // Two devices cannot share a target; the refused one is not kept.
            Assert.Throws<ConstraintException>(() =>
                devices.AddDevice(new RCDevice("d3", "Test.Type.Camera", "10.0.0.1:80", "site1/other", null, null, null)));
            Assert.False(devices.DeviceExists("d3"));
            StoreFiles.WaitSaved(path, xml => xml.Contains("site10/cam"));
            store.Close();

            store = new RCXmlDeviceStore(path);
            devices = store;
            try
            {
                RCDevice read = devices.GetDevice("d1");
                Assert.Equal("10.0.0.1:80", read.Target);
                Assert.Equal("front door", read.Description);
                Assert.Equal(new string[] { "Test.Event.Motion", "Test.Event.VideoLost" }, read.RaisableEvents);
                Assert.Equal(new string[] { "Test.Event.Motion" }, read.EventsToRaise);
                Assert.Equal(80, read["Test.Param.Port.Integer"].AsInt32);

                // A location holds the levels below it, not names that merely start alike.
                RCDeviceQuery byLocation = new RCDeviceQuery();
                byLocation.Locations = new string[] { "site1" };
                Assert.Equal("d1", Assert.Single(devices.QueryDevices(byLocation)).DeviceID);
                RCDeviceQuery byContainer = new RCDeviceQuery();
                byContainer.ContainerIDs = new string[] { "d1" };
                Assert.Equal("d2", Assert.Single(devices.QueryDevices(byContainer)).DeviceID);
                RCDeviceQuery byParam = new RCDeviceQuery();
                byParam.QueryParams = new RCParam[] { new RCParam("Test.Param.Port.Integer", 80) };
                Assert.Equal("d1", Assert.Single(devices.QueryDevices(byParam)).DeviceID);

                // Removing a device frees its target.
                devices.RemoveDevice("d1");
                devices.AddDevice(new RCDevice("d3", "Test.Type.Camera", "10.0.0.1:80", "site1/other", null, null, null));
                Assert.Equal("site1/other", devices.GetDevice("d3").FullName);
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void ConfigStore_SavedAndReloaded()
        {
            string path = Path.Combine(m_dir, "config.xml");
            RCXmlConfigStore store = new RCXmlConfigStore(path);
            IRCConfigStore config = store;
            config.SetParam("Test.Section.Name.String", "one");
            config.SetDefault("Test.Section.Name.String", "two");
            config.SetDefault("Test.Section.Port.Integer", 8080);
            config.SetParam("Test.Other.Flag.Bool", true);
            config.RemoveParam("Test.Other.Flag.Bool");
            StoreFiles.WaitSaved(path, xml => xml.Contains("8080") && !xml.Contains("Flag"));
            store.Close();

            store = new RCXmlConfigStore(path);
            config = store;
            try
            {
                // A default never replaces a value already set.
                Assert.Equal("one", config.GetParam("Test.Section.Name.String").AsString);
                Assert.Equal(8080, config.GetParam("Test.Section.Port.Integer").AsInt32);
                Assert.Equal(2, config.ListParams("Test.Section").Length);
                Assert.Null(config.GetParam("Test.Other.Flag.Bool"));
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void AuditStore_SavedReloadedAndPagedByCookie()
        {
            string path = Path.Combine(m_dir, "audit.xml");
            RCXmlAuditStore store = new RCXmlAuditStore(path);
            IRCAuditStore audit = store;
            DateTime t0 = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            for (int i = 0; i < 5; i++)
            {
                audit.AddEntry(new RCEvent("e" + i, new RCTimestamp(t0.AddMinutes(i), TimeSpan.Zero),
                    i % 2 == 0 ? "Test.Event.Login" : "Test.Event.Motion", "Test.Source", "Test.Location",
                    "user" + (i % 2), i == 4 ? "cam2" : "cam1", new RCParam("Test.Param.Index.Integer", i)));
            }
            StoreFiles.WaitSaved(path, xml => xml.Contains("e4"));
            store.Close();

            store = new RCXmlAuditStore(path);
            audit = store;
            try
            {
                RCAuditQuery all = new RCAuditQuery();
                all.SetPeriod(DateTime.MinValue, DateTime.MaxValue);
                string cookie = null;
                RCEvent[] page = audit.QueryEntries(all, ref cookie, 2);
                Assert.Equal(new string[] { "e0", "e1" }, Array.ConvertAll(page, e => e.EventID));
                Assert.Equal("e1", cookie);
                Assert.Equal(t0.AddMinutes(1), page[1].Timestamp.UniversalTime);
                Assert.Equal("user1", page[1].Username);
                Assert.Equal(1, page[1]["Test.Param.Index.Integer"].AsInt32);
                page = audit.QueryEntries(all, ref cookie, 2);
                Assert.Equal(new string[] { "e2", "e3" }, Array.ConvertAll(page, e => e.EventID));
                page = audit.QueryEntries(all, ref cookie, 0);
                Assert.Equal("e4", Assert.Single(page).EventID);
                Assert.Empty(audit.QueryEntries(all, ref cookie, 2));
                Assert.Equal("e4", cookie);

                // Time bounds are inclusive; type, user and resource narrow the match.
                RCAuditQuery logins = new RCAuditQuery();
                logins.SetPeriod(t0.AddMinutes(1), t0.AddMinutes(4));
                logins.EventType = "Test.Event.Login";
                Assert.Equal(2, audit.GetQueryCount(logins));
                logins.ResourceID = "cam2";
                Assert.Equal(1, audit.GetQueryCount(logins));
                logins.Username = "user1";
                Assert.Equal(0, audit.GetQueryCount(logins));

                Assert.Equal(5, audit.ClearTable());
                Assert.Equal(0, audit.GetQueryCount(all));
            }
            finally
            {
                store.Close();
            }
        }
    }
}
