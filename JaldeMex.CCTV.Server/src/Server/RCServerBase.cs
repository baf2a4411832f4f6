/*
 * Hosts a set of client services behind one remotable server object: the constructor checks the
 * license, registers event types declared by attributes on the server and on each service, wires
 * every service to a per-service ServiceContext, and starts a background status thread. Client
 * calls arrive through the IRCServer members, and most of them open an Authenticate scope whose
 * required permissions are read from RCPermission attributes found by walking the call stack.
 * Resource leases live in m_leases, guarded by SyncRoot, and expire through a scheduler callback.
 * A higher-privileged user can take a full resource by reserving a lower-privileged holder's
 * lease, raising LeaseLost and waiting for the holder to drop it. Shutdown raises a shutdown
 * event, stops the services in reverse order and closes the config store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.ComponentModel;

using Galvoza.NetMedEx.Utility;

using JaldeMex.Activate;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.Scheduler;
using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{
    /// <summary>
    /// These event types are registered with the event manager by the constructor through
    /// reflection; LeaseLost is flagged as unable to raise an alarm but as propagated to clients.
    /// </summary>
    [RCEvent("PelviVel.Event.ServerShutdown")]
    [RCEvent("PelviVel.Event.LeaseLost", CanRaiseAlarm=false, PropagateToClient=true)]
    [RCEvent("PelviVel.Event.ServerStarted")]
    public class RCServerBase : BaseAsyncMarshalByRef, IRCServer
    {
        //--------------------------------------------

        public const string SystemUserName = "SYSTEM";


        //--------------------------------------------

        private RCServerInfo m_serverInfo;
        /// <summary>
        /// Never null after construction: a null auth passed to the main constructor is replaced
        /// with NullAuth.
        /// </summary>
        private IRCAuthentication m_auth;
        /// <summary>
        /// Either the devices object passed in, or failing that the first service that implements
        /// IRCServerDevices; stays null if neither exists, and GetDevice then returns null.
        /// </summary>
        private IRCServerDevices m_devices;
        private IRCConfigStore    m_config;
        private IRCServerEventManager m_eventMgr;

        /// <summary>
        /// Set once in the constructor; construction throws before this can stay null.
        /// </summary>
        private IRapidLicense m_license;

        /// <summary>
        /// Maps each service type name listed in a service's ServiceInfo.ServiceTypes to that
        /// service, so one service can appear under several keys.
        /// </summary>
        private Hashtable m_services = new Hashtable();
        /// <summary>
        /// Keeps services in registration order, which Dispose walks backwards to shut them down.
        /// </summary>
        private ArrayList m_serviceList = new ArrayList();

        /// <summary>
        /// Searched in registration order by FindResource, so the first container that knows a
        /// resource ID wins.
        /// </summary>
        private List<IRCResContainer> m_resContainers = new List<IRCResContainer>();

        /// <summary>
        /// Captured once when the object is created, so later changes to the process current
        /// directory do not change what services see as RootDirectory.
        /// </summary>
        private string m_currentDir = Environment.CurrentDirectory;

        /// <summary>
        /// Background thread running StatusThreadEntry until the server is disposed.
        /// </summary>
        private Thread m_statusThread;

        //---------------------------------------

        public RCServerBase( IRCConfigStore config, params RCClientServiceBase[] services )
            : this( new NullAuth(), config, services )
        { }


        /// <summary>
        /// Uses a fresh RCServerInfo and the shared RCEventManager.EventManager, with an explicit
        /// devices object that takes precedence over any device service.
        /// </summary>
        public RCServerBase( IRCConfigStore config, IRCServerDevices devices, 
            params RCClientServiceBase[] services )
            : this( new RCServerInfo(), new NullAuth(), config, 
                    RCEventManager.EventManager, devices, services )
        { }


        /// <summary>
        /// Same chain with a caller-supplied authentication provider and a default RCServerInfo.
        /// </summary>
        public RCServerBase( IRCAuthentication auth, IRCConfigStore config, params RCClientServiceBase[] services )
            : this( new RCServerInfo(), auth, config, services )
        { }

        /// <summary>
        /// Passes null devices, so the device lookup comes from the first service implementing
        /// IRCServerDevices, if any.
        /// </summary>
        public RCServerBase( RCServerInfo info, IRCAuthentication auth, IRCConfigStore config, params RCClientServiceBase[] services )
            : this( info, auth, config, RCEventManager.EventManager, null, services )
        { }

        public RCServerBase( RCServerInfo info, IRCAuthentication auth, IRCConfigStore config,
                             IRCServerEventManager eventMgr, IRCServerDevices devices, params RCClientServiceBase[] services )
        {
            // Info, config, event manager and a non-empty service list are checked; auth alone may
            // be null and gets NullAuth below.
            ParamCheck.NotNull( info );
            ParamCheck.NotNull( config );
            ParamCheck.NotNull( eventMgr );
            ParamCheck.NotNullOrEmpty( services );

            if( auth == null ) {  auth = new NullAuth();  }

            m_devices = devices;

            RCServerLib.CheckInitialised();

            // The license is checked before any other field is set, so a missing license aborts
            // construction with no services hosted and no status thread started.
            LicObj obj = new LicObj();
            m_license = RAValidator.CheckLicense( obj );
            if( m_license == null ) {
                throw new LicenseException( this.GetType(), this, "No valid license found" );
            }

            m_serverInfo = info;
            m_auth = auth;
            m_config = config;
            m_eventMgr = eventMgr;

            //--------------------------------------------------
            // register events from class

            Object[] attrs = GetType().GetCustomAttributes( typeof( RCEventAttribute ), true );
            // GetType() is the runtime type and inheritance is requested, so attributes on a
            // derived server class and on this class are both registered; each attribute can carry
            // several event types.
            foreach( RCEventAttribute attr in attrs ) {
                foreach( string eventType in attr.EventTypes ) {

                    RCEventSpec spec = new RCEventSpec( eventType, attr.CanRaiseAlarm, attr.PropagateToClient );
                    RegisterEvents( spec );
                }
            }

            //--------------------------------------------------
            // register services

            foreach( RCClientServiceBase svc in services ) {
                // Services are typed as RCClientServiceBase but must also implement
                // IRCClientService, since GetService hands them out through that interface.
                ParamCheck.IsInstanceOf( svc, typeof( IRCClientService ) );

                // The service's friendly name becomes its config section, which limits the
                // GetParam and SetParam calls made through this context.
                ServiceContext context = new ServiceContext( this, svc.ServiceInfo.FriendlyName );
                svc.SetHost( context );

                // Services that also sink events are added to the event manager before any event
                // is raised, so they receive the ServerStarted event below.
                if( svc is IRCServerEventSink ) {
                    LOG.INFO( true, "Registering service '{0}' with event manager", svc.ServiceInfo.FriendlyName );
                    m_eventMgr.AddSink( svc as IRCServerEventSink );
                }


                attrs = svc.GetType().GetCustomAttributes( typeof( RCEventAttribute ), true );
                foreach( RCEventAttribute attr in attrs ) {
                    foreach( string eventType in attr.EventTypes ) {

                        RCEventSpec spec = new RCEventSpec( eventType, attr.CanRaiseAlarm, attr.PropagateToClient );
                        RegisterEvents( spec );
                    }
                }
                

                // Hashtable.Add throws on a duplicate key, so two services claiming the same
                // service type make the constructor fail.
                foreach( string svcType in svc.ServiceInfo.ServiceTypes ) {
                    m_services.Add( svcType, svc );
                }
                m_serviceList.Add( svc );

                // An explicitly supplied devices object is kept; otherwise the first device
                // service in the list is used.
                if( svc is IRCServerDevices && m_devices == null ) {
                    m_devices = svc as IRCServerDevices;
                }

                if( svc is IRCResContainer ) {
                    m_resContainers.Add( svc as IRCResContainer );
                }
            }

            // Raised only after every service is registered; CurrentUserName falls back to SYSTEM
            // when the auth has no current user.
            RaiseEvent( "PelviVel.Event.ServerStarted", "RapidCCTV", CurrentUserName, "UniversalResource" );

            //---------------------------------------------------
            m_statusThread = new Thread( new ThreadStart( StatusThreadEntry ) );
            // Marked as a background thread so it does not keep the process alive; the loop itself
            // stops once IsDisposed turns true.
            m_statusThread.Priority = ThreadPriority.BelowNormal;
            m_statusThread.IsBackground = true;
            m_statusThread.Name = "Status";
            m_statusThread.Start();
        }


        //---------------------------------------------------

        private IRCAuthUser CurrentUser
        {
            // Whatever the auth provider reports as the user for the current call; may be null,
            // which several members below treat as no user.
            get {  return m_auth.AuthUser;  }
        }


        private RCDevice GetDevice( string deviceID )
        {
            // Returns null for every ID when no devices source was found during construction.
            if( m_devices != null ) {
                return m_devices.GetDeviceInfo( deviceID );
            }
            return null;
        }

        #region --=== Authentication methods

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so GetPermsFromStack can skip a
        /// fixed number of frames to reach the calling server method.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        private IDisposable Authenticate( string token )
        {
            CheckDisposed();
            ParamCheck.NotNullOrEmpty( token );

            bool foundNoneRequired;
            // Permissions come from RCPermission attributes on methods up the call stack; for
            // example GetResourceLease yields CanLeaseResources, while Logout yields no
            // permissions but sets foundNoneRequired.
            string[] perms = GetPermsFromStack( out foundNoneRequired );
            // A call path with no permission attributes at all is treated as needing
            // Administration, whereas an explicit NoneRequired lets the empty list through.
            if( foundNoneRequired == false && perms.Length == 0 )
            {
                perms = new string[] { "PelviVel.Permission.Administration" };
            }

            // Returns a disposable scope that callers wrap in using for the length of the client
            // call.
            return m_auth.Authenticate( token, perms );
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        private string[] GetPermsFromStack( out bool foundNoneRequired )
        {
            foundNoneRequired = false;
            Hashtable h = new Hashtable();

            // Frame 0 is this method and frame 1 is Authenticate, so the walk starts at the method
            // that called Authenticate.
            int i = 2;
            while( true ) {
                StackFrame frame = new StackFrame( i++, false );
                MethodBase method = frame.GetMethod();
                // GetMethod returns null once the index runs past the top of the stack, which ends
                // the walk.
                if( method == null ) {  break;  }

                // Every frame up to the top is examined, so attributes on outer callers, such as a
                // service method calling back through ServiceContext, are also collected.
                Object[] attrs = method.GetCustomAttributes( typeof( RCPermissionAttribute ), true );
                foreach( RCPermissionAttribute attr in attrs ) {
                    if( attr.Permission == "PelviVel.Permission.NoneRequired" ) {
                        foundNoneRequired = true;
                        continue;
                    }
                    // Permissions are stored as hashtable keys to drop duplicates when several
                    // frames name the same one.
                    h[attr.Permission] = null;
                }
            }

            string[] perms = new string[h.Count];
            h.Keys.CopyTo( perms, 0 );
            return perms;
        }

        #endregion


        private void RaiseEvent( string eventType, string source, 
                                 string username, string resourceID, 
                                params RCParam[] eventParams )
        {
            // Unlike the public RaiseEvent, this overload lets the caller supply the username;
            // both stamp the event with this server's ID.
            CheckDisposed();
            m_eventMgr.RaiseEvent( eventType, source, 
                                   m_serverInfo.ServerID, username, 
                                   resourceID, eventParams );
        }


        private IRCResource FindResource( string resourceID )
        {
            // Returns the first non-null match in registration order, or null when no container
            // knows the ID.
            foreach( IRCResContainer container in m_resContainers ) {
                IRCResource res = container.GetResourceInfo( resourceID );
                if( res != null ) {  return res;  }
            }

            return null;
        }


        private void StatusThreadEntry()
        {
            LOG.INFO( true, "Status thread is starting" );
            try {
                while( !this.IsDisposed ) {
                    // The deadline is fixed before the check runs, so the sleep covers only what
                    // remains of the second; a check taking 200 ms leaves an 800 ms sleep.
                    DateTime nextItem = DateTime.UtcNow.AddSeconds( 1 );

                    int wt, ct;
                    ThreadPool.GetAvailableThreads( out wt, out ct );
                    // Warns when fewer than five worker or I/O pool threads are free; the warning
                    // repeats every second while the shortage lasts.
                    if( wt < 5 || ct < 5 ) {
                        LOG.WARN( true, "Available worker threads: w:{0} io:{1}", wt, ct );
                    }

                    TimeSpan waitTime = nextItem - DateTime.UtcNow;
                    if( waitTime > TimeSpan.Zero ) {
                        Thread.Sleep( waitTime );
                    }
                }
            }
            catch( Exception ex ) {
                LOG.ERROR( true, "Exception caught in status thread: {0}", ex );
            }
            finally {
                LOG.INFO( true, "Status thread is exiting" );
            }
        }


        /// <summary>
        /// Drives lease expiry callbacks for OnLeaseExpiry.
        /// </summary>
        private RCScheduler m_scheduler = new RCScheduler( 500 );

        private void OnLeaseExpiry( RCScheduleArgs schedule )
        {
            // The scheduled state is the lease ID passed when the lease was granted or renewed.
            string leaseID = schedule.State as string;
            if( leaseID == null ) {
                LOG.ERROR( true, "Failed to get lease ID from scheduled event state" );
                return;
            }

            LeaseInfo info = null;
            try {
                using( SyncRoot.Enter() ) {
                    // A lease already dropped or expired leaves info null, so nothing further
                    // happens.
                    if( m_leases.TryGetValue( leaseID, out info ) == false ) {
                        LOG.INFO( true, "Expired lease no longer exists" );
                    }
                }

                // Each renewal schedules another callback at the new ExpiryUtc, so an earlier
                // callback that finds ExpiryUtc still in the future does nothing and leaves the
                // lease in place.
                if( info != null && info.Lease.ExpiryUtc < DateTime.UtcNow ) {
                    using( SyncRoot.Enter() ) {
                        LOG.DEBUG( true, "Expiring lease '{0}' due to timeout", leaseID );

                        // LeaseLost carries the lease ID so clients can tell which lease ended.
                        RaiseEvent( "PelviVel.Event.LeaseLost", "RapidCCTV", CurrentUserName, "UniversalResource",
                                    new RCParam( "PelviVel.Event.Param.LeaseID.String", leaseID ) );

                        m_leases.Remove( leaseID );
                    }
                }
            }
            catch( SafeLockException ) {
                // When taking SyncRoot throws SafeLockException, the same lease is queued for
                // another expiry check rather than being dropped.
                m_scheduler.Schedule( new RCScheduleCallback( OnLeaseExpiry ), leaseID );
            }
        }


        private IRCClientService GetService( Type type )
        {
            CheckDisposed();
            // Looks the service up by the type's full name, so only services listing that exact
            // name in ServiceTypes are found; otherwise the as cast yields null.
            return m_services[type.FullName] as IRCClientService;
        }

        #region === protected members ===

        protected string ServerID
        {
            get {  return m_serverInfo.ServerID;  }
        }


        protected bool CanAccess( string resourceID )
        {
            // With no authenticated user, access is denied rather than raising an error.
            if( CurrentUser == null ) return false;
            return CurrentUser.CanAccess( resourceID );
        }


        protected RCParam GetUserParam( string paramName )
        {
            // Returns null when there is no current user, and SetUserParam below silently does
            // nothing in that case.
            if( CurrentUser == null ) return null;
            return CurrentUser.GetParam( paramName );
        }


        protected void SetUserParam( RCParam param )
        {
            if( CurrentUser != null ) {
                CurrentUser.SetParam( param );
            }
        }


        protected void CheckCanAccess( string resourceID )
        {
            ParamCheck.NotNullOrEmpty( resourceID );

            // Goes through CanAccess, so a missing user counts as no access and reaches
            // LOG.SecurityException.
            if( !CanAccess( resourceID ) ) {
                LOG.SecurityException(
                    "User '{0}' cannot access resource '{1}'", CurrentUser, resourceID );
            }
        }


        protected string CurrentUserName
        {
            get
            {
                // Calls made with no authenticated user, such as during construction, are
                // attributed to SYSTEM.
                if( CurrentUser == null ) {  return SystemUserName;  }
                return CurrentUser.User.Username;
            }
        }

        protected string CurrentUserID
        {
            // Unlike CurrentUserName there is no null fallback; the lease methods read it only
            // inside an Authenticate scope.
            get {  return CurrentUser.User.UserID;  }
        }

        protected string CurrentUserSessionID
        {
            // Combines user and session, for example user u17 in session s4 gives "u17@s4"; this
            // string marks which requester has reserved a bumped lease.
            get {  return String.Format( "{0}@{1}", CurrentUserID, CurrentSessionID );  }
        }


        protected string CurrentSessionID
        {
            get
            {
                // Returns null rather than throwing when either the user or its user record is
                // missing.
                if( CurrentUser == null || CurrentUser.User == null ) return null;
                return CurrentUser.User.SessionID;
            }
        }


        protected int CurrentPrivilege
        {
            // Compared against another user's privilege when deciding whether a lease can be
            // bumped; a larger value outranks a smaller one.
            get {  return CurrentUser.UserPrivilege;  }
        }

        #endregion=== protected members ===

        #region === ServiceContext ===
    
        /// <summary>
        /// Given to each service as its host; it forwards to the server's private members and
        /// restricts config reads and writes to the service's own section.
        /// </summary>
        private sealed class ServiceContext : IRCServiceHost
        {
            private RCServerBase m_host;
            private string m_confSection;

            public ServiceContext( RCServerBase server, string confSection )
            {
                ParamCheck.NotNull( server );
                ParamCheck.NotNullOrEmpty( confSection );

                m_host = server;
                m_confSection = confSection;
            }

            #region IRCServiceContext Members

            string IRCServiceHost.RootDirectory
            {
                get {  return m_host.m_currentDir;  }
            }

            IDisposable IRCServiceHost.Authenticate( string token )
            {
                return m_host.Authenticate( token );
            }

            

            RCDevice IRCServiceHost.GetDevice( string deviceID )
            {
                return m_host.GetDevice( deviceID );
            }


            RCParam[] IRCServiceHost.ListParams()
            {
                return m_host.m_config.ListParams( m_confSection );
            }

            void IRCServiceHost.SetParam( RCParam param )
            {
                ParamCheck.NotNull( param );

                // The name must start with the section name; with section "Recorder",
                // "Recorder.Path" is accepted and "Archive.Path" throws.
                if( !param.FullName.StartsWith( m_confSection ) ) {
                    LOG.ERROR( true, "Parameter '{0}' doesn't belong in '{1}'", param.FullName, m_confSection );
                    throw new ArgumentException( "Cannot set parameter in different config section" );
                }

                m_host.m_config.SetParam( param );
            }

            bool IRCServiceHost.IsValidParam( string name )
            {
                // A null name is reported as invalid instead of throwing.
                if( name == null ) return false;
                return name.StartsWith( m_confSection );
            }


            RCParam IRCServiceHost.GetParam( string name )
            {
                ParamCheck.NotNullOrEmpty( name );

                // Same section prefix rule as SetParam, so a service cannot read another service's
                // settings through GetParam.
                if( !name.StartsWith( m_confSection ) ) 
                {
                    LOG.ERROR( true, "Parameter '{0}' doesn't belong in '{1}'", name, m_confSection );
                    throw new ArgumentException( "Cannot get from different config section" );
                }

                return m_host.m_config.GetParam( name );
            }

            RCParam[] IRCServiceHost.QueryParams( string prefix )
            {
                // Unlike ListParams, the prefix comes from the caller, so this can list parameters
                // from any section.
                RCParam[] parms = m_host.m_config.ListParams( prefix );
                return parms;
            }


            void IRCServiceHost.RemoveParam( string paramName )
            {
                m_host.m_config.RemoveParam( paramName );
            }



            RCServerInfo IRCServiceHost.HostInfo
            {
                get {  return m_host.m_serverInfo;  }
            }


            /// <summary>
            /// Forwards the caller's username as given, unlike the server's public RaiseEvent,
            /// which always uses SYSTEM.
            /// </summary>
            void IRCServiceHost.RaiseEvent( string eventType, string source, 
                string username, string resourceID, RCParam[] eventParams )
            {
                m_host.RaiseEvent( eventType, source, username, resourceID, eventParams );
            }

            string[] IRCServiceHost.GetEventTypes( RCEventQuery query )
            {
                return m_host.m_eventMgr.GetEventTypes( query );
            }

            IRCAuthUser IRCServiceHost.CurrentUser
            {
                get { return m_host.CurrentUser; }
            }

            IRCClientService IRCServiceHost.GetService( Type type )
            {
                return m_host.GetService( type );
            }
            #endregion

        }

        #endregion ===

        #region IRCServer Members

        /// <summary>
        /// Public entry point for raising events from outside a client call; the username is always
        /// SYSTEM.
        /// </summary>
        public void RaiseEvent( string eventType, string source,
                                string resourceID, 
                               params RCParam[] eventParams )
        {
            CheckDisposed();
            m_eventMgr.RaiseEvent( eventType, source, m_serverInfo.ServerID,
                                   SystemUserName, resourceID, eventParams );
        }

        /// <summary>
        /// Wraps a single spec in an array and goes through RegisterEvents, so it takes the same
        /// lock and disposal check.
        /// </summary>
        public void RegisterEvent( string eventTypeName, bool canRaiseAlarm, bool propogateToClient )
        {
            RCEventSpec[] specs = new RCEventSpec[1];
            specs[0] = new RCEventSpec( eventTypeName, canRaiseAlarm, propogateToClient );

            RegisterEvents( specs );
        }

        public void RegisterEvents( params RCEventSpec[] specs )
        {
            // Registration happens under SyncRoot, and CheckDisposed runs inside the lock so it
            // cannot race a shutdown that is taking the same lock.
            using( SyncRoot.Enter() ) 
            {
                CheckDisposed();
                m_eventMgr.RegisterEvents( specs );
            }
        }


        public IRapidLicense License
        {
            get {  return m_license;  }
        }


        public DateTime LicenseExpiryUTC
        {
            get
            {
                // The constructor throws when no license is found, so a constructed server reaches
                // the return below.
                if( m_license == null ) {
                    throw new InvalidOperationException( "No valid license has been found" );
                }

                return m_license.ExpiryUTC;
            }
        }


        public void Shutdown()
        {
            BaseDispose();
        }


        protected override void OnCheckDisposedFailed()
        {
            // Called by the base class when a member's CheckDisposed finds the server already shut
            // down.
            throw new InvalidOperationException( "Server has been shutdown" );
        }


        protected override void Dispose( bool isDisposing )
        {
            try {
                if( isDisposing ) {
                    using( SyncRoot.Enter() ) {

                        // The shutdown event is raised first, while services and sinks are still
                        // running, so they can react to it.
                        RaiseEvent( "PelviVel.Event.ServerShutdown", "RapidCCTV", CurrentUserName, "UniversalResource" );

                        // Network devices are shut down before the services are stopped.
                        RCNetDevMgr.Shutdown();

                        // iterate through the services and close them down
                        for( int i = m_serviceList.Count - 1; i >= 0; i-- ) {
                            // Services are stopped in reverse registration order; one that throws
                            // is logged and the rest are still shut down.
                            RCClientServiceBase svc = m_serviceList[i] as RCClientServiceBase;
                            try {
                                svc.Shutdown();
                            }
                            catch( Exception ex ) {
                                LOG.WARN( true, "Failed to dispose of service '{0}': {1}",
                                          svc.ServiceInfo.FriendlyName, ex.Message );
                            }
                        }

                        // clear all collections
                        m_serviceList.Clear();
                        m_services.Clear();


                        // Only stores that report RequiresClose are closed.
                        if( m_config.RequiresClose ) {
                            m_config.Close();
                        }

                    }
                }
            }
            finally {
                // In a finally block so base disposal runs even if raising the event or shutting
                // down a service throws outside the per-service catch.
                base.Dispose( isDisposing );
            }
        }


        public override object InitializeLifetimeService()
        {
            // Returning null gives this remoted object an unlimited lifetime, so remoting never
            // disconnects it while the server runs.
            return null;
        }

        #endregion

        #region ===== IRCServer Members ===============================

        #region Login / Logout


        /// <summary>
        /// Needs no token, since it is what obtains one; the auth provider does the actual login.
        /// </summary>
        RCUserInfo IRCServer.Login( RCLogin login )
        {
            CheckDisposed();
            ParamCheck.NotNull( login );
            LOG.INFO( true, "Logging in user '{0}' from client session '{1}'", login.Username, login.SessionID );
            return m_auth.Login( login );
        }



        /// <summary>
        /// NoneRequired lets any authenticated token log out; without it Authenticate would demand
        /// Administration.
        /// </summary>
        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        void IRCServer.Logout( string token )
        {
            using( Authenticate( token ) ) {
                try {
                    CheckDisposed();
                    ParamCheck.NotNullOrEmpty( token );

                    LOG.DEBUG( true, "Logging out user" );
                    m_auth.Logout( token );
                }
                catch( Exception ex ) {
                    // Logout failures are logged and swallowed, so the client call does not fail.
                    LOG.WARN( true, "Failed to logout user: {0}", ex.Message );
                }
            }
        }

        #endregion

        /// <summary>
        /// Needs no token; takes a username and session ID and hands them to the auth provider.
        /// </summary>
        RCAuthInfo IRCServer.GetAuthInfo( string username, string sessionID )
        {
            ParamCheck.NotNullOrEmpty( username );
            ParamCheck.NotNullOrEmpty( sessionID );
            LOG.DEBUG( true, "Getting authentication info for {0}:{1}", username, sessionID );
            CheckDisposed();
            return m_auth.GetAuthInfo( username, sessionID );
        }

        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        string[] IRCServer.ListServices( string token )
        {
            using( Authenticate( token ) ) {
                LOG.DEBUG( true, "Listing services" );
                CheckDisposed();
                // Returns the registered service type names, not the service objects; the order
                // follows the hashtable and is not guaranteed.
                string[] svcs = new string[m_services.Count];
                m_services.Keys.CopyTo( svcs, 0 );
                return svcs;
            }
        }



        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        IRCClientService IRCServer.GetService( string token, string type )
        {
            ParamCheck.NotNullOrEmpty( type );

            using( Authenticate( token ) ) {
                LOG.DEBUG( true, "Getting service {0}", type );
                // An unknown type throws ArgumentException instead of returning null, unlike the
                // private GetService.
                if( m_services.Contains( type ) == false ) {
                    LOG.ERROR( true, "No such service" );
                    throw new ArgumentException( "No such service" );
                }

                return m_services[type] as IRCClientService;
            }
        }


        /// <summary>
        /// The attribute only matters when Authenticate walks the stack; this method takes no token
        /// and does not authenticate.
        /// </summary>
        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        RCServerInfo IRCServer.GetServerInfo()
        {
            CheckDisposed();
            return m_serverInfo;
        }


        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        RCEvent[] IRCServer.PollEvents( string token, ref string cookie, out RCTimestamp timestamp )
        {
            using( Authenticate( token ) ) {
                timestamp = new RCTimestamp();
                // The cookie is passed by reference so the event manager can update the client's
                // polling position.
                RCEvent[] events = m_eventMgr.ClientPoll( ref cookie );

                ArrayList list = new ArrayList();

                for( int i = 0; i < events.Length; i++ ) {
                    RCEvent evt = events[i];

                    // Events on resources the caller cannot access are dropped; the returned array
                    // is empty, not null, when nothing passes.
                    if( CanAccess( evt.ResourceID ) ) {
                        list.Add( evt );
                    }
                }

                if( list.Count > 0 ) {
                    LOG.DEBUG( true, "Polled for {0} events", list.Count );
                }

                return list.ToArray( typeof( RCEvent ) ) as RCEvent[];
            }
        }



        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        bool IRCServer.CanAccessResource( string token, string resourceID )
        {
            using( Authenticate( token ) ) {
                return CanAccess( resourceID );
            }
        }


        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        RCParam IRCServer.GetUserParam( string token, string paramName )
        {
            using( Authenticate( token ) ) {
                LOG.DEBUG( true, "Getting user parameter '{0}'", paramName );
                return GetUserParam( paramName );
            }
        }


        [RCPermissionAttribute( "PelviVel.Permission.NoneRequired" )]
        void IRCServer.SetUserParam( string token, RCParam param )
        {
            using( Authenticate( token ) ) {
                // The parameter's name is logged before it is applied, so a null param fails here.
                LOG.DEBUG( true, "Setting user parameter '{0}'", param.FullName );
                SetUserParam( param );
            }
        }



        //--- Lease management ------------------------------------------------
        [RCPermissionAttribute( "PelviVel.Permission.CanLeaseResources" )]
        RCLease IRCServer.GetResourceLease( string token, string resourceID )
        {
            using( Authenticate( token ) ) {
                LeaseInfo bumpInfo = null;

                // The resource ID is checked after Authenticate has already run, so authentication
                // problems surface first.
                ParamCheck.NotNullOrEmpty( resourceID );
                LOG.DEBUG( true, "Attempting to reserve resource '{0}'", resourceID );

                // No access and unknown resources both give null instead of an exception.
                if( CanAccess( resourceID ) == false ) {
                    LOG.WARN( true, "User cannot access this resource" );
                    return null;
                }


                IRCResource res = FindResource( resourceID );
                if( res == null ) {
                    LOG.WARN( true, "Unable to find resource '{0}'", resourceID );
                    return null;
                }


                RCLease lease = new RCLease( res );
                // A resource that needs no lease gets a lease object that is neither stored nor
                // scheduled for expiry.
                if( res.RequiresLease == false ) {
                    LOG.WARN( true, "Resource '{0}' doesn't require a lease", resourceID );
                    return lease;
                }


                using( SyncRoot.Enter() ) {
                    List<LeaseInfo> currentLeases = new List<LeaseInfo>();
                    foreach( LeaseInfo info in m_leases.Values ) {
                        // All leases are scanned each time; counting by resource ID under SyncRoot
                        // keeps the count consistent with grants and drops.
                        if( info.Lease.ResourceID == resourceID ) {
                            currentLeases.Add( info );
                        }
                    }

                    // With MaxLeaseCount 2 and one existing lease, one spare remains and a new
                    // lease is granted and recorded under its ID.
                    if( currentLeases.Count < res.MaxLeaseCount ) {
                        LOG.DEBUG( true, "Resource has {0} spare leases - claiming one",
                                   res.MaxLeaseCount - currentLeases.Count );

                        LeaseInfo info = new LeaseInfo( CurrentUserID, lease );
                        m_leases.Add( lease.LeaseID, info );

                        // Only expiring leases get an expiry callback; others stay until dropped.
                        if( lease.Expires ) {
                            m_scheduler.Schedule( lease.ExpiryUtc,
                                                  new RCScheduleCallback( OnLeaseExpiry ),
                                                  lease.LeaseID );
                        }

                        return lease;
                    }
                    else {
                        LOG.DEBUG( true, "No spare leases - trying to bump another user" );

                        // none left - attempt to find one that can be bumped 
                        foreach( LeaseInfo info in currentLeases ) {
                            // A holder is bumped only if the caller's privilege is strictly
                            // higher; caller 5 against holder 3 qualifies, equal privileges do
                            // not.
                            int perm = m_auth.GetUserPrivilege( info.UserID );

                            if( CurrentPrivilege > perm ) {
                                // A lease already reserved by another session is skipped, while
                                // one reserved by this same session can be claimed again on a
                                // retry.
                                if( String.IsNullOrEmpty( info.ReservedBy ) ||
                                    info.ReservedBy == CurrentUserSessionID ) {

                                    LOG.DEBUG( true, "Found user to bump for lease" );
                                    bumpInfo = info;
                                    // Only the first qualifying lease is reserved and notified, as
                                    // only one is awaited. A reserved lease can no longer be renewed
                                    // by its holder.
                                    bumpInfo.Request( CurrentUserSessionID );

                                    // The LeaseLost event names the bumped lease, so its holder
                                    // can drop it through DropResourceLease.
                                    RaiseEvent( "PelviVel.Event.LeaseLost", "RapidCCTV", CurrentUserName, "UniversalResource",
                                                new RCParam( "PelviVel.Event.Param.LeaseID.String", bumpInfo.Lease.LeaseID ) );
                                    break;
                                }
                            }
                        }
                    }
                }



                // Null means no lease qualified for bumping, so the request fails.
                if( bumpInfo == null ) {
                    LOG.WARN( true, "Unable to lease resource {0}", resourceID );
                    return null;
                }

                LOG.DEBUG( true, "Waiting for lease to be released by bumped user" );
                // The wait happens outside SyncRoot, since DropResourceLease needs that lock to
                // remove the lease and signal; it gives up after 5000 ms.
                if( bumpInfo.Wait( 5000 ) == false ) {
                    LOG.WARN( true, "Failed to take over lease within timeout period" );
                    return null;
                }

                // Once the holder has dropped, the request is retried from the start, which
                // recounts leases and normally finds the freed slot.
                return ((IRCServer)this).GetResourceLease( token, resourceID );

            } // using
        }



        [RCPermissionAttribute( "PelviVel.Permission.CanLeaseResources" )]
        RCLease IRCServer.RenewLease( string token, string leaseID )
        {
            using( Authenticate( token ) ) {
                ParamCheck.NotNullOrEmpty( leaseID );
                LOG.DEBUG( true, "Renewing lease '{0}'", leaseID );

                using( SyncRoot.Enter() ) {
                    LeaseInfo info = null;
                    // Renewal fails with null, not an exception, for unknown leases, other users'
                    // leases and leases reserved for bumping.
                    if( m_leases.TryGetValue( leaseID, out info ) == false ) {
                        LOG.WARN( true, "Failed to find lease" );
                        return null;
                    }

                    if( info.UserID != CurrentUserID ) {
                        LOG.WARN( true, "Lease '{0}' is not held by the current user", leaseID );
                        return null;
                    }

                    // A reserved lease is being handed over, so its holder cannot extend it.
                    if( !info.HasBeenReserved ) {

                        // RefreshExpiry swaps in a new RCLease built from the old one, and a new
                        // callback is scheduled at its ExpiryUtc.
                        info.RefreshExpiry();
                        m_scheduler.Schedule( info.Lease.ExpiryUtc, new RCScheduleCallback( OnLeaseExpiry ),
                                              leaseID );

                        return info.Lease;
                    }
                    else {
                        LOG.DEBUG( true, "Lease has been reserved, cannot renew" );
                        return null;
                    }
                }
            }
        }



        [RCPermissionAttribute( "PelviVel.Permission.CanLeaseResources" )]
        void IRCServer.DropResourceLease( string token, string leaseID )
        {
            using( Authenticate( token ) ) {
                ParamCheck.NotNullOrEmpty( leaseID );
                LOG.DEBUG( true, "Dropping lease with ID '{0}'", leaseID );


                using( SyncRoot.Enter() ) {
                    // Unknown leases and leases held by another user are logged and ignored.
                    if( m_leases.ContainsKey( leaseID ) == false ) {
                        LOG.WARN( true, "No lease found for lease id '{0}'", leaseID );
                        return;
                    }
                    LeaseInfo info = m_leases[leaseID];
                    if( info.UserID != CurrentUserID ) {
                        LOG.WARN( true, "Lease '{0}' is not held by the current user", leaseID );
                        return;
                    }
                    m_leases.Remove( leaseID );

                    // Signal wakes a higher-privileged requester waiting in GetResourceLease; the
                    // event is never reset, so a later wait on the same LeaseInfo returns at once.
                    info.Signal();
                    // Pauses for a millisecond while SyncRoot is still held.
                    Thread.Sleep( 1 );
                }
            }
        }

        /// <summary>
        /// Active leases keyed by lease ID; the shown code reads and changes it only under
        /// SyncRoot.
        /// </summary>
        Dictionary<string, LeaseInfo> m_leases = new Dictionary<string, LeaseInfo>();

        /// <summary>
        /// Tracks who holds a lease, which session has reserved it for bumping, and an event that
        /// is signalled when the holder drops it.
        /// </summary>
        private sealed class LeaseInfo
        {
            private string m_userID;
            private RCLease m_lease;
            /// <summary>
            /// Null or empty while the lease is unreserved; otherwise the user@session string of
            /// the requester waiting to take it over.
            /// </summary>
            private string m_reservedBy;

            /// <summary>
            /// Created unsignalled; Signal sets it and nothing resets it.
            /// </summary>
            private ManualResetEvent m_event = new ManualResetEvent( false );
            private bool m_leaseDropped;

            public LeaseInfo( string userID, RCLease lease )
            {
                ParamCheck.NotNullOrEmpty( userID );
                ParamCheck.NotNull( lease );

                m_userID = userID;
                m_lease = lease;
            }


            public void RefreshExpiry()
            {
                // Replaces the lease with a new RCLease built from the current one, which
                // RenewLease then schedules by its ExpiryUtc.
                m_lease = new RCLease( m_lease );
            }


            public bool Wait( int timeout )
            {
                // Returns false when the timeout in milliseconds passes without Signal being
                // called.
                return m_event.WaitOne( timeout, false );
            }

            public void Signal()
            {
                m_event.Set();
            }

            public string UserID
            {
                get {  return m_userID;  }
            }


            public RCLease Lease
            {
                get { return m_lease; }
            }


            public string ReservedBy
            {
                get {  return m_reservedBy;  }
            }


            public bool HasBeenReserved
            {
                // True once Request has stored a non-empty requester.
                get  {  return String.IsNullOrEmpty( m_reservedBy ) == false;  }
            }


            public void Request( string userSessionID )
            {
                ParamCheck.NotNullOrEmpty( userSessionID );

                // The same session may reserve again, but a second session trying to reserve an
                // already reserved lease gets InvalidOperationException.
                if( m_reservedBy != null && m_reservedBy != userSessionID ) {
                    throw new InvalidOperationException();
                }

                m_reservedBy = userSessionID;
            }


            public void DropLease()
            {
                // Only a lease that has been reserved by a requester can be marked as dropped.
                if( String.IsNullOrEmpty( m_reservedBy ) ) {
                    throw new InvalidOperationException( "Can only drop a lease being requested" );
                }

                m_leaseDropped = true;
            }


            public bool LeaseDropped
            {
                get {  return m_leaseDropped;  }
            }

        }


        #endregion ====================================================






        #region ==== License management ===============
        #region class LicObj

        /// <summary>
        /// Declares RAValidator as the license provider through the System.ComponentModel
        /// attribute; the constructor passes an instance to RAValidator.CheckLicense.
        /// </summary>
        [LicenseProvider( typeof( RAValidator ) )]
        private sealed class LicObj : IRapidLicensedObject
        {
            #region IRapidLicensedObject Members

            string IRapidLicensedObject.LicensePath
            {
                // Takes the license file location from RCServerLib.
                get {  return RCServerLib.LicensePath;  }
            }

            string IRapidLicensedObject.ProductName
            {
                // Product name reported to the license validator for this server.
                get {  return "RapidCCTV.Server";  }
            }

            #endregion
        }

        #endregion ===

        #endregion
    }
}
