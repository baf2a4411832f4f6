using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// The authentication RCUserManager hands the server: a login with the password hashed with a
    /// one-time cookie, and tokens checked for the permissions a call's [RCPermission] list names.
    /// </summary>
    public class UserAuthTests : IDisposable
    {
        private readonly string m_dir = StoreFiles.NewDir();
        private readonly RCXmlUserStore m_store;
        private readonly RCUserAuth m_auth;
        private readonly List<string> m_events = new List<string>();

        public UserAuthTests()
        {
            m_store = new RCXmlUserStore(Path.Combine(m_dir, "users.xml"));
            IRCUserStore users = m_store;
            users.AddGroup(new RCGroup("ops", "Operators", 4000, new string[] { "cam1" }, new string[] { "Test.Permission.View" }));
            users.AddGroup(new RCGroup("admins", "Administrators", 9000, new string[0], new string[] { RCConst.CorePerms.Admin }));
            users.AddUser(new RCUser("u-op", "op", "Operator", true, null));
            users.AddUser(new RCUser("u-boss", "boss", "Boss", true, null));
            users.AddUsersToGroup(new string[] { "u-op" }, "ops", true);
            users.AddUsersToGroup(new string[] { "u-boss" }, "admins", true);
            users.SetPassword("u-op", RCPassHasher.HashPassword(RCPassHasher.SecureHash, "pw-op"));
            users.SetPassword("u-boss", RCPassHasher.HashPassword(RCPassHasher.SecureHash, "pw-boss"));

            m_auth = new RCUserAuth(m_store, new RCMemLoginStore(),
                delegate(string eventType, string resourceID, RCParam[] eventParams) { m_events.Add(eventType); });
        }

        public void Dispose()
        {
            m_store.Close();
            Directory.Delete(m_dir, true);
        }

        private RCUserInfo LogIn(string username, string password, string sessionID)
        {
            RCAuthInfo info = m_auth.GetAuthInfo(username, sessionID);
            return m_auth.Login(new RCLogin(info, username, password, sessionID));
        }

        [Fact]
        public void Login_WithCookieHashedPassword_GivesToken()
        {
            RCAuthInfo info = m_auth.GetAuthInfo("op", "s1");
            Assert.Equal(RCPassHasher.SecureHash, info.HashAlgorithm);
            RCUserInfo op = m_auth.Login(new RCLogin(info, "op", "pw-op", "s1"));

            Assert.Equal("u-op", op.UserID);
            Assert.Equal("s1", op.SessionID);
            Assert.True(op.HasPermissions("Test.Permission.View"));
            Assert.Contains(RCUserConst.Events.UserLogin, m_events);
            using (m_auth.Authenticate(op.Token, new string[0]))
            {
                Assert.Equal("op", m_auth.AuthUser.User.Username);
            }
        }

        [Fact]
        public void Login_Refused_RaisesSecurityFailure()
        {
            Assert.Throws<SecurityException>(() => LogIn("op", "wrong", "s1"));
            Assert.Equal(new string[] { RCUserConst.Events.SecurityFailure }, m_events.ToArray());
            Assert.Throws<SecurityException>(() => LogIn("nobody", "pw-op", "s1"));

            // A cookie serves one attempt, and only the session it was given to.
            RCAuthInfo info = m_auth.GetAuthInfo("op", "s1");
            m_auth.Login(new RCLogin(info, "op", "pw-op", "s1"));
            Assert.Throws<SecurityException>(() => m_auth.Login(new RCLogin(info, "op", "pw-op", "s1")));
            info = m_auth.GetAuthInfo("op", "s1");
            Assert.Throws<SecurityException>(() => m_auth.Login(new RCLogin(info, "op", "pw-op", "s2")));
        }

        [Fact]
        public void Authenticate_ChecksTokenAgainstPermissions()
        {
            string op = LogIn("op", "pw-op", "s1").Token;
            string boss = LogIn("boss", "pw-boss", "s2").Token;

            // NoneRequired hands an empty list: any valid token passes.
            using (m_auth.Authenticate(op, new string[0]))
            {
                Assert.True(m_auth.AuthUser.CanAccess("cam1"));
                Assert.False(m_auth.AuthUser.CanAccess("cam2"));
                Assert.True(m_auth.AuthUser.CanAccess(RCEvent.UniversalResource));
            }
            Assert.Null(m_auth.AuthUser);
            m_auth.Authenticate(op, new string[] { "Test.Permission.View" }).Dispose();
            Assert.Throws<SecurityException>(() => m_auth.Authenticate(op, new string[] { "Test.Permission.View", "Test.Permission.Delete" }));

            // Administration passes every permission and every resource.
            using (m_auth.Authenticate(boss, new string[] { "Test.Permission.Delete" }))
            {
                Assert.True(m_auth.AuthUser.CanAccess("cam2"));
                Assert.Equal(9000, m_auth.AuthUser.UserPrivilege);
            }

            Assert.Throws<SecurityException>(() => m_auth.Authenticate("no-such-token", new string[0]));
            m_auth.Logout(op);
            Assert.Throws<SecurityException>(() => m_auth.Authenticate(op, new string[0]));
        }

        [Fact]
        public void AuditTrail_FilesLoginsUnderTheUserWhoTried()
        {
            // RCUserManager as DraviVexServer hosts it, the server's authentication, beside an audit trailer.
            RCMemLoginStore logins = new RCMemLoginStore();
            RCUserManager users = HostedServer.Service<RCUserManager>(new RCMemUserStore(), logins);
            RCXmlAuditStore auditStore = new RCXmlAuditStore(Path.Combine(m_dir, "audit.xml"));
            RCAuditTrailer trailer = HostedServer.Service<RCAuditTrailer>(auditStore);
            HostedServer.Set(trailer, "m_store", auditStore);
            using (HostedServer s = new HostedServer(new string[0], users, trailer))
            {
                // What the rest of RCUserManager's constructor does, over the server's user store.
                RCXmlUserStore store = (RCXmlUserStore)HostedServer.Get(s, "m_users");
                HostedServer.Set(users, "m_users", store);
                HostedServer.Set(users, "m_auth", new RCUserAuth(store, logins,
                    (RCAuthEventHandler)Delegate.CreateDelegate(typeof(RCAuthEventHandler), users, "RaiseEvent")));
                HostedServer.Set(s.Server, "m_auth", users);
                Assert.Null(s.Host());

                HostedServer.Login(s.Server, "op", HostedServer.OpPassword);
                Assert.Throws<SecurityException>(() => HostedServer.Login(s.Server, "op", "wrong"));
                string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;

                RCAuditQuery byOp = new RCAuditQuery();
                byOp.Username = "op";
                IRCAuditTrail audit = trailer;
                List<string> filed = new List<string>();
                for (int i = 0; i < 100 && filed.Count < 2; i++, Thread.Sleep(50))
                    filed = new List<RCEvent>(audit.QueryEntries(boss, byOp)).ConvertAll(e => e.EventType);
                Assert.Contains(RCUserConst.Events.UserLogin, filed);
                Assert.Contains(RCUserConst.Events.SecurityFailure, filed);
            }
        }

        [Fact]
        public void UserManager_NeverHosted_ShutsDown()
        {
            // As when the server's start fails before hosting its services.
            RCUserManager users = HostedServer.Service<RCUserManager>(new RCMemUserStore(), new RCMemLoginStore());
            users.Shutdown();
            Assert.True(users.IsDisposed);
        }

        private sealed class OneResource : IRCResContainer
        {
            private readonly IRCResource m_res;
            public OneResource(IRCResource res) { m_res = res; }
            public IRCResource GetResourceInfo(string resourceID) { return resourceID == m_res.ResourceID ? m_res : null; }
        }

        [Fact]
        public void Lease_HigherPrivilegeBumpsOneLowerHolder()
        {
            using (HostedServer s = new HostedServer(new string[] { "PelviVel.Permission.CanLeaseResources" }, HostedServer.Service<RCAlarmManager>()))
            {
                RCDevice cam = new RCDevice("cam1", "Test.Type.Camera", null, "site1/cam", null, null, null);
                cam.SetParam(RCConst.CoreParams.MaxLeaseCount, 2);
                ((IList<IRCResContainer>)HostedServer.Get(s.Server, "m_resContainers")).Add(new OneResource(cam));
                IRCServer server = s.Server;
                string op = HostedServer.Login(s.Server, "op", HostedServer.OpPassword).Token;
                string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;
                RCLease first = server.GetResourceLease(op, "cam1"), second = server.GetResourceLease(op, "cam1");

                // The holder does not drop within the wait; only the one lease awaited is reserved.
                Assert.Null(server.GetResourceLease(boss, "cam1"));
                Assert.Null(server.RenewLease(op, first.LeaseID));
                Assert.NotNull(server.RenewLease(op, second.LeaseID));
            }
        }

        [Fact]
        public void AuditTrail_OnRestart_KeepsTheChosenProfilesEvents()
        {
            RCXmlAuditStore auditStore = new RCXmlAuditStore(Path.Combine(m_dir, "audit.xml"));
            RCAuditTrailer first = HostedServer.Service<RCAuditTrailer>(auditStore);
            RCAuditTrailer second = HostedServer.Service<RCAuditTrailer>(auditStore);
            HostedServer.Set(first, "m_store", auditStore);
            HostedServer.Set(second, "m_store", auditStore);
            using (HostedServer s = new HostedServer(new string[0], first))
            using (HostedServer restarted = new HostedServer(new string[0], second))
            {
                Assert.Null(s.Host());
                string boss = HostedServer.Login(s.Server, "boss", HostedServer.BossPassword).Token;
                IRCAuditTrail2 audit = first;
                string low = RCConstLookup.GetLocalized("PelviVel.Audit.Profiles.Low");
                audit.SetCurrentProfile(boss, Array.Find(audit.ListProfiles(boss), p => p.ParamGroupName == low).ParamGroupID);
                string[] chosen = ((IRCServerEventSink)first).HandledEvents;
                Assert.NotEmpty(chosen);

                // The next start, over the profiles the first one stored.
                HostedServer.Set(restarted.Server, "m_config", s.Config);
                Assert.Null(restarted.Host());
                Assert.Equal(chosen, ((IRCServerEventSink)second).HandledEvents);
            }
        }
    }
}
