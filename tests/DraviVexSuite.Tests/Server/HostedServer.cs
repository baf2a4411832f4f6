using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.Server
{
    /// <summary>
    /// A server as DraviVexServer joins it, behind the licence checks that refuse here: the
    /// RCServerBase and each service are built by their own constructors up to the check that
    /// throws (asserted), and the test then does what the rest of RCServerBase's constructor does:
    /// it sets the fields that constructor sets and hosts the services. Users come from an XML user
    /// store: "boss" in a group holding Administration, "op" in a group with the permissions given.
    /// </summary>
    internal sealed class HostedServer : IDisposable
    {
        public const string BossPassword = "pw-boss";
        public const string OpPassword = "pw-op";

        public readonly string Dir = StoreFiles.NewDir();
        public readonly RCXmlConfigStore Config;
        public readonly RCServerBase Server;
        public readonly IRCServerEventManager Events = RCEventManager.EventManager;
        private readonly RCXmlUserStore m_users;
        private readonly RCClientServiceBase[] m_services;

        public HostedServer(string[] opPermissions, params RCClientServiceBase[] services)
        {
            m_users = new RCXmlUserStore(Path.Combine(Dir, "users.xml"));
            IRCUserStore users = m_users;
            users.AddGroup(new RCGroup("admins", "Administrators", 10000, new string[0], new string[] { RCConst.CorePerms.Admin }));
            users.AddGroup(new RCGroup("ops", "Operators", 5000, new string[] { "cam1" }, opPermissions));
            users.AddUser(new RCUser("u-boss", "boss", "Boss", true, null));
            users.AddUser(new RCUser("u-op", "op", "Operator", true, null));
            users.AddUsersToGroup(new string[] { "u-boss" }, "admins", true);
            users.AddUsersToGroup(new string[] { "u-op" }, "ops", true);
            users.SetPassword("u-boss", RCPassHasher.HashPassword(RCPassHasher.SecureHash, BossPassword));
            users.SetPassword("u-op", RCPassHasher.HashPassword(RCPassHasher.SecureHash, OpPassword));
            Config = new RCXmlConfigStore(Path.Combine(Dir, "config.xml"));

            RCServerInfo info = new RCServerInfo();
            IRCAuthentication auth = new RCUserAuth(m_users, new RCMemLoginStore(),
                (eventType, resourceID, eventParams) => Server.RaiseEvent(eventType, "PelviVel.Users", resourceID, eventParams));
            m_services = services;
            // Refused at RCServerLib.CheckInitialised, the library's licence gate.
            Server = UpTo<RCServerBase, InvalidOperationException>(
                new Type[] { typeof(RCServerInfo), typeof(IRCAuthentication), typeof(IRCConfigStore), typeof(IRCServerEventManager), typeof(IRCServerDevices), typeof(RCClientServiceBase[]) },
                info, auth, Config, Events, null, services);
            Set(Server, "m_serverInfo", info);
            Set(Server, "m_auth", auth);
            Set(Server, "m_config", Config);
            Set(Server, "m_eventMgr", Events);
        }

        /// <summary>
        /// A service built by its constructor up to the licence check of RCServerService.
        /// </summary>
        public static T Service<T>(params object[] args) where T : RCClientServiceBase
        {
            T svc = UpTo<T, LicenseException>(Type.GetTypeArray(args), args);
            // What RCClientServiceBase's constructor would have kept: the service's own info.
            Set(svc, "m_info", typeof(T).GetField("sm_info", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            return svc;
        }

        /// <summary>
        /// Hosts the services as RCServerBase's constructor does; returns what a service's
        /// OnHosted threw, or null.
        /// </summary>
        public Exception Host()
        {
            Type contextType = typeof(RCServerBase).GetNestedType("ServiceContext", BindingFlags.NonPublic);
            foreach (RCClientServiceBase svc in m_services)
            {
                object context = Activator.CreateInstance(contextType, new object[] { Server, svc.ServiceInfo.FriendlyName });
                foreach (RCEventAttribute attr in svc.GetType().GetCustomAttributes(typeof(RCEventAttribute), true))
                    foreach (string eventType in attr.EventTypes)
                        Server.RegisterEvents(new RCEventSpec(eventType, attr.CanRaiseAlarm, attr.PropagateToClient));
                foreach (string svcType in svc.ServiceInfo.ServiceTypes)
                    ((Hashtable)Get(Server, "m_services")).Add(svcType, svc);
                ((ArrayList)Get(Server, "m_serviceList")).Add(svc);
                if (svc is IRCResContainer)
                    ((IList)Get(Server, "m_resContainers")).Add(svc);
                if (svc is IRCServerEventSink)
                    Events.AddSink((IRCServerEventSink)svc);
                try
                {
                    typeof(RCClientServiceBase).GetMethod("SetHost", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(svc, new object[] { context });
                }
                catch (TargetInvocationException ex)
                {
                    return ex.InnerException;
                }
            }
            return null;
        }

        /// <summary>Logs a user in as a client does: the password hashed with the server's cookie.</summary>
        public static RCUserInfo Login(IRCServer server, string username, string password)
        {
            string session = Guid.NewGuid().ToString("N");
            return server.Login(new RCLogin(server.GetAuthInfo(username, session), username, password, session));
        }

        public void Dispose()
        {
            // A service whose hosting was refused may fail its shutdown too.
            foreach (RCClientServiceBase svc in m_services)
            {
                try
                {
                    svc.Shutdown();
                }
                catch (NullReferenceException)
                {
                }
            }
            m_users.Close();
            Config.Close();
            Directory.Delete(Dir, true);
        }

        private static T UpTo<T, TRefusal>(Type[] signature, params object[] args) where TRefusal : Exception
        {
            T obj = (T)FormatterServices.GetUninitializedObject(typeof(T));
            ConstructorInfo ctor = typeof(T).GetConstructor(signature);
            TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => ctor.Invoke(obj, args));
            Assert.IsType<TRefusal>(refused.InnerException);
            return obj;
        }

        private static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(name);
        }

        public static void Set(object obj, string name, object value)
        {
            Field(obj.GetType(), name).SetValue(obj, value);
        }

        public static object Get(object obj, string name)
        {
            return Field(obj.GetType(), name).GetValue(obj);
        }
    }
}
