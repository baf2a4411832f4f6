/*
 * Keeps one client session with a server. Login signs in, builds a handler client for each listed
 * service and starts a one-second event poll, and Logout undoes it. Polled events either drop a
 * resource lease or go to every handler client. A poll that fails or stalls ten seconds raises
 * AutoLogout, whose handlers may cancel the logout and keep polling until ServerFound. Leases in
 * m_leases are renewed by a scheduler before server expiry, shifted by the clock offset measured
 * each poll. Device stream and comms events from AccRouter are matched to devices by IP address
 * and logged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Security;


using Galvoza.Core.Access;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

using JaldeMex.CCTV.Scheduler;

namespace JaldeMex.CCTV.Client
{
    public sealed class RCServerClient : BaseAsync
    {
       
        /// <summary>
        /// Guards the poll itself. Acquire reports whether this caller got the mutex, and only that
        /// caller polls and later releases it, so overlapping timer ticks skip the poll.
        /// </summary>
        private SimpleMutex m_eventMutex = new SimpleMutex();
       
       
       /// <summary>
       /// Generates a fresh session ID of 32 hex digits with no hyphens, which is what Guid format
       /// "N" gives.
       /// </summary>
       public RCServerClient()
          : this(Guid.NewGuid().ToString("N"))
       {
       }
       
       
       /// <summary>
       /// Subscribes to AccRouter for the lifetime of the object. Dispose removes the subscription,
       /// so a client that is never disposed stays subscribed.
       /// </summary>
       public RCServerClient(string sessionID)
       {
          ParamCheck.NotNullOrEmpty(sessionID);
          m_sessionID = sessionID;
          AccRouter.GetInstance().OnEvent += new AccEventHandler(OnNetMediaEvent);
       }

       #region NetMedia Handler

       /// <summary>
       /// Only three AccRouter event names are handled, and the default case returns on anything
       /// else. Events that arrive while logged out are dropped. A log line needs a device whose
       /// Target equals the full event source, not just one that shares its address.
       /// </summary>
       void OnNetMediaEvent(AccEvent evt)
       {
           string evtType = "unknown";
           switch (evt.Name)
           {
               case "devstreamlost":
                   evtType = "PelviVel.Devices.Event.StreamLost";
                   break;
               case "devcommslost":
                   evtType = "PelviVel.Devices.Event.CommsLost";
                   break;
               case "devcommsrestored":
                   evtType = "PelviVel.Devices.Event.CommsRestored";
                   break;
               default:
                   return;
           }

           // If not logged in then ignore NetMed events
           if (IsLoggedIn)
           {
               RCDeviceClient client = (RCDeviceClient)GetServiceClient(typeof(IRCDeviceManager));
               // this is a bit messy, but will just extract an address from the path
               string[] parts = evt.Source.Split('/');
               string networkAddr = string.Empty;
               foreach (string part in parts)
               {
                   System.Net.IPAddress ipAddress;
                   if (System.Net.IPAddress.TryParse(part, out ipAddress))
                   {
                       networkAddr = part;
                       break;
                   }
               }
               // if we found an IP address then try to find a device assocaited with it
               if (!string.IsNullOrEmpty(networkAddr))
               {
                   RCDeviceQuery query = new RCDeviceQuery();
                   RCParam param = new RCParam("PelviVel.Devices.Param.NetworkAddress.String", networkAddr);
                   query.QueryParams = new[] {param};
                   RCDevice[] deviceQueryResult = client.QueryDevices(query);
                   foreach (RCDevice d in deviceQueryResult)
                   {
                       // make sure that the device is matched by more than just network address before logging
                       if (d.Target == evt.Source)
                       {
                           LOG.DEBUG(false, "DeviceID = {0}, EventType = {1}", d.DeviceID ,evtType);
                       }
                   }
               }

           }
       }

       #endregion

       #region State - Server Authentication
        /// <summary>
        /// Fixed for the life of the object and sent with both GetAuthInfo and RCLogin on every
        /// login.
        /// </summary>
        string m_sessionID;

        /// <summary>
        /// Non-null only while logged in. Together with m_server it decides IsLoggedIn, and its
        /// Token goes with every server call.
        /// </summary>
        RCUserInfo m_user;
        
        RCServer m_server;
        /// <summary>
        /// Throws InvalidOperationException unless logged in, even though SetServer can set
        /// m_server before any login.
        /// </summary>
        public RCServer ServerRef
        {
           get
           {
              using (SyncRoot.Enter())
              {
                 CheckLoggedIn();
                 return m_server;
              }
           }
        }
        
        /// <summary>
        /// Returns null when no server is set. Unlike ServerRef it does no login check.
        /// </summary>
        IRCServer Server
        {
           get
           {
              if(m_server != null)
                 return m_server.Server;
              return null;
           }
        }
        
       
        /// <summary>
        /// Created after the first poll in Login, and disposed in Logout or when Login fails.
        /// </summary>
        System.Threading.Timer m_pollTimer;
        /// <summary>
        /// Server timestamp returned by the last successful poll. It is exposed as ServerTime and
        /// is used to compute m_serverTimeOffset.
        /// </summary>
        RCTimestamp m_lastPing;
        RCServerInfo m_serverInfo;
        
        /// <summary>
        /// Fetched once per login, right after the user signs in, and it needs a login just as
        /// ServerRef does.
        /// </summary>
        public RCServerInfo ServerInfo
        {
           get
           {
              using (SyncRoot.Enter())
              {
                 CheckLoggedIn();
                 return m_serverInfo;
              }
           }
        }

        /// <summary>
        /// Client UTC time at poll start minus the server timestamp from that poll. For example,
        /// client 12:00:05 and server 12:00:02 give +3 s. It is added to lease expiry times to turn
        /// server time into client time for scheduling, and it stays zero until the first poll.
        /// </summary>
        System.TimeSpan m_serverTimeOffset = System.TimeSpan.Zero;
        #endregion

        #region Client Service Tables
        /// <summary>
        /// Keyed by the service name from ListServices. HasService looks up Type.FullName, so it
        /// only finds services whose name equals the given type's full name.
        /// </summary>
        ServiceClientTable m_clientsByServiceType;
        /// <summary>
        /// Keyed by handler type full name, with one instance per handler type even when several
        /// services map to it. HandleEvents and Logout walk this table. Both tables are null while
        /// logged out.
        /// </summary>
        ServiceClientTable m_clientsByClientType;
        #endregion

        #region Shared Application State
        /// <summary>
        /// Created once per object and not reset by Logout, so it outlives sessions.
        /// </summary>
        RCAppState m_appState = new RCAppState();
        public RCAppState AppState
        {
           get
           {
              return m_appState;
           }
        }
        #endregion

        #region Server Setup
        public void SetServer(IRCServer server)
        {
            SetServer(server, true);
        }
       
        /// <summary>
        /// Wraps the server in a new RCServer on every call. The reference check in the last
        /// overload therefore never matches, and a server that is already set is always replaced.
        /// </summary>
        public void SetServer(IRCServer server, bool logout)
        {
            SetServer(new RCServer(server), logout);
        }
       
        public void SetServer(RCServer serverRef)
        {
            SetServer(serverRef, true);
        }
       
        /// <summary>
        /// Passing the same reference does nothing. With logout true, a session on the old server
        /// is ended before the swap. With logout false, m_user is kept, so IsLoggedIn stays true
        /// and later calls send the old token to the new server.
        /// </summary>
        public void SetServer(RCServer serverRef,bool logout)
        {
            using (SyncRoot.Enter())
            {
                if (serverRef == m_server)
                    return;
               
                if (m_server != null)
                {
                    if (logout)
                        Logout();
                }
               
                m_server = serverRef;
            }
        }
       
        #endregion

        #region Events
        
        private const string PostLoginEvent = "PostLogin";
        
        private const string PostLogoutEvent = "PreLogout";
        private const string AutoLogoutEvent = "AutoLogout";
        
        private const string ServerLostEvent = "ServerLost";
        private const string ServerFoundEvent = "ServerFound";

        /// <summary>
        /// Raised synchronously from the poll failure path. Setting Cancel keeps the session and
        /// keeps polling instead of logging out.
        /// </summary>
        public event CancelEventHandler AutoLogout
        {
            add { AddHandler(AutoLogoutEvent, value); }
            remove { RemoveHandler(AutoLogoutEvent, value); }
        }

        /// <summary>
        /// Raised asynchronously each time a poll fails and AutoLogout is cancelled.
        /// </summary>
        public event EventHandler ServerLost
        {
            add { AddHandler(ServerLostEvent, value); }
            remove { RemoveHandler(ServerLostEvent, value); }
        }

        /// <summary>
        /// Raised asynchronously on the first successful poll after a cancelled AutoLogout.
        /// </summary>
        public event EventHandler ServerFound
        {
            add { AddHandler(ServerFoundEvent, value); }
            remove { RemoveHandler(ServerFoundEvent, value); }
        }

      
        /// <summary>
        /// Raised asynchronously at the end of Logout, even when the server logout call failed.
        /// </summary>
        public event EventHandler LoggedOut
        {
            add { AddHandler(PostLogoutEvent, value); }
            remove { RemoveHandler(PostLogoutEvent, value); }
        }

        /// <summary>
        /// Raised synchronously inside Login while SyncRoot is held and after polling has started.
        /// Handler exceptions are logged and do not fail the login.
        /// </summary>
        public event EventHandler LoggedIn
        {
            add { AddHandler(PostLoginEvent, value); }
            remove { RemoveHandler(PostLoginEvent, value); }
        }
        #endregion

        #region Service Accessors
        /// <summary>
        /// Returns false when logged out rather than throwing. See m_clientsByServiceType for how
        /// keys match.
        /// </summary>
        public bool HasService(Type serviceType)
        {
            using (SyncRoot.Enter())
            {
                if (!IsLoggedIn)
                    return false;

                return m_clientsByServiceType.ContainsKey(serviceType.FullName);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no device-service handler exists, which includes
        /// when logged out, or when the device has no service list. Matching is by substring of the
        /// proxy's service type text, so the first proxy whose type contains serviceType wins; for
        /// example "Ptz" matches "X.PtzService". Returns null when none match.
        /// </summary>
        public IRCNetServiceProxy GetService(String deviceID, String serviceType)
        {
            using (SyncRoot.Enter())
            {
                var deviceServicesClient = GetServiceClient(typeof(IRCDeviceServiceManager)) as RCDeviceServiceClient;
                if (deviceServicesClient == null)
                {
                    LOG.WARN(true, "DeviceServiceManager could not be found");
                    throw (new InvalidOperationException("DeviceServiceManager could not be found"));
                }

                var serviceProxy = deviceServicesClient.ListDeviceServices(deviceID);
                if (serviceProxy == null)
                {
                    LOG.WARN(true, "No services could not be found for device {0}", deviceID);
                    throw (new InvalidOperationException(
                        String.Format("No services could not be found for device {0}", deviceID)));
                }

                foreach (var proxy in serviceProxy)
                {
                    if (proxy.ServiceType.ToString().Contains(serviceType))
                        return proxy;
                }
                return null;
            }
        }

        /// <summary>
        /// Tries the service-name table first and then the handler-type table, so a type can be
        /// either a service type or a handler class. Returns null with a warning when neither
        /// matches or when logged out.
        /// </summary>
        public RCServiceClient GetServiceClient(Type type)
        {
            using (SyncRoot.Enter())
            {
                if (HasService(type))
                    return m_clientsByServiceType[type.FullName];

                if (HasServiceClient(type))
                    return m_clientsByClientType[type.FullName];

                LOG.WARN(true, "Service handler for {0} not found", type);
                return null;
            }
        }

        bool HasServiceClient(Type clientType)
        {
           using (SyncRoot.Enter())
           {
              if (!IsLoggedIn)
                 return false;
              
              return m_clientsByClientType.ContainsKey(clientType.FullName);
           }
        }
        #endregion

        #region Service Handling
        /// <summary>
        /// The signature a handler class must have: a constructor that takes this client and the
        /// service proxy, in that order. It may be public or non-public.
        /// </summary>
        static readonly Type[] ServiceClientConstrTypes = new[]
        {
            typeof (RCServerClient),
            typeof (IRCClientService)
        };

        /// <summary>
        /// Maps a service name to a handler type through RCClientLib and reuses any existing
        /// instance of that type, so all services that share a handler get one object. Returns null
        /// when no handler type is registered or the type lacks the required constructor, and Login
        /// then leaves that service out of the tables.
        /// </summary>
        RCServiceClient GetHandler(String serviceType, IRCClientService service)
        {
            ParamCheck.NotNullOrEmpty(serviceType);
            ParamCheck.NotNull(service);

            Type handlerType = RCClientLib.GetHandler(serviceType);
            if (handlerType == null)
                return null;

            using (SyncRoot.Enter())
            {
                if(m_clientsByClientType.ContainsKey(handlerType.FullName))
                    return m_clientsByClientType[handlerType.FullName];
                
                ConstructorInfo constr = handlerType.GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    ServiceClientConstrTypes, null);

                if (constr == null)
                {
                    LOG.WARN(true, "Unable to construct client '{0}' for service '{1}'", 
                        handlerType.FullName, serviceType);
                    return null;
                }

                // The 'as' cast yields null if the type is not an RCServiceClient. That null is
                // still stored and returned, and Logout skips null entries.
                RCServiceClient instance = constr.Invoke(new object[] { this, service }) as RCServiceClient;
                m_clientsByClientType[handlerType.FullName] = instance;
                return instance;
            }
        }
        #endregion

        #region Resource Leases
       
        #region lease resources
        /// <summary>
        /// Maps each lease ID to its holder info. GetResourceLease adds entries, DropLease removes
        /// them and Logout clears them. The renewal and lease-lost paths look leases up here, so a
        /// missing entry means the lease is already dropped.
        /// </summary>
        Dictionary<string, LeaseInfo> m_leases = new Dictionary<string, LeaseInfo>();

        /// <summary>
        /// Calls OnRenewRequired at each scheduled time, with the lease ID as state.
        /// </summary>
        RCScheduler m_scheduler = new RCScheduler(500);
       
        /// <summary>
        /// Holds the lock only for the lookup; the holder callback and the server call run outside
        /// it. The holder decides whether to keep the lease. A false answer, an exception, or a
        /// failed or null server renewal all drop the lease, which tells both the holder and the
        /// server. On success the renewed lease is scheduled again.
        /// </summary>
        void OnRenewRequired(RCScheduleArgs schedule)
        {
            LOG.DEBUG(true, "Lease renewal required");
            
            string leaseID = schedule.State as string;
            if(leaseID == null)
            {
               LOG.DEBUG(true, "Failed to get lease ID from scheduled event state");
               return;
            }

            LeaseInfo info = null; 
            using(SyncRoot.Enter())
            {
               if(!m_leases.TryGetValue(leaseID, out info))
               {
                  LOG.DEBUG(true, "Failed to find lease for renewal");
                  // We've already dropped this thing... do nothing    
                  return;
               }
            }
            

            bool reqRenew = false;
            try
            {
               // An exception from the holder counts as not wanting renewal.
               reqRenew = info.LeaseRenewal(leaseID, info.Resource);
            }
            catch(Exception e)
            {
               LOG.WARN(true, "Failed to query lease holder for renewal: {0}", e);
            }
            
   
            RCLease newLease = null;
            if (reqRenew)
            {
               LOG.DEBUG(true, "Attempting to renew lease with server");
               try
               {
                  newLease = this.Server.RenewLease(this.Token, leaseID);
               }
               catch(Exception e)
               {
                  LOG.ERROR(true, "Failed to renew lease with server: {0}", e);
               }
               
            }

            if(newLease == null)
            {
               LOG.DEBUG(true, "Renewal either failed or was not attempted");
               DropLease(info);
               return;
            }
            
            // Ok, we have a new last, so we need to handle it - by updating the info.
            ScheduleLeaseEvent(newLease);
        }

        /// <summary>
        /// Leases that do not expire are never scheduled. They stay until a DropLease call, a
        /// LeaseLost event or Logout removes them.
        /// </summary>
        void ScheduleLeaseEvent(RCLease lease)
        {
           if(lease.Expires)
           {
              // Aims two seconds before expiry, so the renewal reaches the server before the lease
              // ends. For example, expiry at 12:00:10 UTC with a 3 s offset gives a time of
              // 12:00:08 + 3 s = 12:00:11.
              DateTime schedTime = lease.ExpiryUtc.AddSeconds(-2);
              
              // Server time is not synchronous with the client ( by reason of
              // syncronisation ) and networking delays.  To temper that effect 
              // we adjust the schedule time by the difference in the last
              // polling known on the server and the client
              schedTime = schedTime.Add(this.m_serverTimeOffset);

              // Passes the lease ID as state, which OnRenewRequired reads back with 'as string'.
              m_scheduler.Schedule(schedTime, OnRenewRequired, lease.LeaseID);
           }
        }
      
        /// <summary>
        /// Removes the entry first, under the lock, so a renewal or timeout running at the same
        /// time finds nothing and returns. The holder is told next and the server last. A failure
        /// at either step is logged and does not stop the next one.
        /// </summary>
        void DropLease(LeaseInfo info)
        {
            ParamCheck.NotNull(info);
            using (SyncRoot.Enter())
                m_leases.Remove(info.LeaseID);
            
            try
            {
                info.LeaseLost(info.LeaseID, info.Resource);
            }
            catch (Exception e)
            {
                LOG.WARN(true, "Failed to handle lease timeout properly: {0}", e);
            }

            try
            {
                Server.DropResourceLease(Token, info.LeaseID);
            }
            catch(Exception e)
            {
                LOG.WARN(true, "Failed to drop lease: {0}", e);
            }
        }
        
        /// <summary>
        /// Reached through OneWayInvoke from HandleEvents when the server reports a lost lease. An
        /// unknown ID is ignored, such as one already dropped or a second event for the same lease.
        /// </summary>
        internal void PrivHandleLeaseTimeout(String leaseID)
        {
            LeaseInfo info = null;
            using (SyncRoot.Enter())
            {
                if(!m_leases.TryGetValue(leaseID, out info))
                    return;
            }
            
            DropLease(info);
        }

        #endregion

        /// <summary>
        /// Reading Token throws InvalidOperationException when not logged in.
        /// </summary>
        internal bool CanAccessResource(String resourceID)
        {
            return Server.CanAccessResource(Token, resourceID);
        }
        #endregion

       #region accesssible properties for resource/parameter values
        /// <summary>
        /// A poll position passed by ref to PollEvents, so each poll resumes from the value the
        /// server left in it. It is not reset on logout.
        /// </summary>
        string m_eventCookie;
        /// <summary>
        /// The hash algorithm named by the server's auth info. It is set only after a login's first
        /// poll succeeds and is cleared on logout.
        /// </summary>
        public string ServerHashType
        {
           get
           {
              CheckLoggedIn();
              return m_hashType;
           }
        }

        /// <summary>
        /// The union of every handler's ServicePermissions, used as a set of names with null
        /// values. It is rebuilt on each login and is null while logged out.
        /// </summary>
        StringTable m_knownPerms;
        /// <summary>
        /// Returns a copy of the names, so callers cannot change the table.
        /// </summary>
        internal String[] AllServicePermissions
        {get 
            {
                using(SyncRoot.Enter())
                {
                    String[] results = new string[m_knownPerms.Count];
                    m_knownPerms.Keys.CopyTo(results, 0);
                    return results;
                }

         }}
        #endregion


       #region Lease Resources
        /// <summary>
        /// Asks the server for a lease on the resource and returns its ID. If the server grants
        /// none, it returns null and records nothing. The holder's callbacks are stored with the
        /// lease: leaseRenew is asked before each renewal, and leaseLost is called when the lease
        /// ends. Dictionary.Add throws if the same lease ID is already held.
        /// </summary>
        public string GetResourceLease(IRCResource resource, RCLeaseLostHandler leaseLost, RCLeaseRenewHandler leaseRenew)
        {
            ParamCheck.NotNull(resource);
            ParamCheck.NotNull(leaseLost);
            ParamCheck.NotNull(leaseRenew);
            ParamCheck.NotNullOrEmpty(resource.ResourceID);
            
            var lease = Server.GetResourceLease(Token, resource.ResourceID);

            if (lease == null) return null;

            LeaseInfo info;
            using (SyncRoot.Enter())
            {
                info = new LeaseInfo(resource, lease.LeaseID, leaseLost, leaseRenew);
               
                m_leases.Add(lease.LeaseID, info);
                
                // Now we need to schedule the renewal of the lease, if required.
                ScheduleLeaseEvent(lease);
            }
            return lease.LeaseID;
        }

        /// <summary>
        /// Only asks the server to drop the lease. The m_leases entry and any scheduled renewal
        /// remain until a LeaseLost event or the next renewal removes them. Null or empty IDs are
        /// ignored.
        /// </summary>
        public void DropLease(string leaseID)
        {
            if (string.IsNullOrEmpty(leaseID)) return;

            Server.DropResourceLease(Token, leaseID);
        }
        #endregion


       #region Properties
       private string m_hashType;
       public RCUserInfo User
       {
          get
          {
             using (SyncRoot.Enter())
             {
                CheckLoggedIn();
                return m_user;
             }
          }
       }
       
       /// <summary>
       /// Throws if the object is disposed or not logged in. User and the getters that need a
       /// session, and so every Token read, go through it.
       /// </summary>
       internal void CheckLoggedIn()
       {
           using (SyncRoot.Enter())
           {
               CheckDisposed();
               if (!IsLoggedIn)
                   throw new InvalidOperationException("Client is not logged in to a server");
           }
       }

       /// <summary>
       /// Goes through User, so reading it throws InvalidOperationException when logged out. Every
       /// server call that passes Token gets that check.
       /// </summary>
       internal String Token
       {
           get
           {
               return User.Token;
           }
       }

       #endregion
        #region algo content location
        /// <summary>
        /// Timer period between polls, in seconds.
        /// </summary>
        private const double PollSeconds = 1.0;
        /// <summary>
        /// A last successful poll older than this, in seconds, counts as a lost connection. With
        /// polls every second, about ten missed or stalled ticks trigger the failure path.
        /// </summary>
        private const double PollTimeout = 10.0;

        /// <summary>
        /// UTC time of the last successful poll. Login sets it before the first poll, so the
        /// timeout check starts from there.
        /// </summary>
        private DateTime m_lastPollTime;
        /// <summary>
        /// The thread currently inside PollEvents, so a later tick can abort it when it stalls past
        /// PollTimeout. It is null between polls.
        /// </summary>
        private Thread m_pollThread;
        /// <summary>
        /// True while AutoLogout handlers run, so ticks during a slow handler do not trigger the
        /// timeout again.
        /// </summary>
        private bool m_waitingForEvent;
        /// <summary>
        /// Set when AutoLogout was cancelled. It turns off the timeout check and makes the next
        /// good poll raise ServerFound. That poll or Logout clears it.
        /// </summary>
        private bool m_logoutCancelled;

        /// <summary>
        /// Handles events in order. LeaseLost events are handed off asynchronously, so the poll
        /// does not wait on lease holders. Every other event goes to each handler client, and each
        /// client gets every such event.
        /// </summary>
        private void HandleEvents(RCEvent[] events)
        {
            for (int x = 0; x < events.Length; x++)
            {
                if (events[x].EventType == "PelviVel.Event.LeaseLost")
                {
                    LOG.DEBUG(true, "A resource lease has been lost");
                    String leaseID = events[x].GetStringValue("PelviVel.Event.Param.LeaseID.String", null);
                    if (leaseID == null)
                    {
                        LOG.WARN(true, "LeaseLost event has no leaseID");
                        continue;
                    }

                    // Names the target method by string, so this text must change if
                    // PrivHandleLeaseTimeout is renamed.
                    OneWayInvoke("PrivHandleLeaseTimeout", new object[] { leaseID });
                }
                else
                {
                    foreach (RCServiceClient client in m_clientsByClientType.Values)
                    {
                        client.InternalOnEvent(events[x]);
                    }
                }
            }
        }

        // Run on the worker thread
        private void OnPollTimer(Object state)
        {
            // Login also calls this directly for the first poll, before the timer exists.
            if (!IsLoggedIn)
            {
                LOG.WARN(true, "Cannot poll server if not logged in");
                return;
            }

            var releaseMutex = m_eventMutex.Acquire();
            
            try
            {
                Boolean doLogout = false;

                try
                {
                    // Timeout check, skipped after a cancelled logout and while AutoLogout
                    // handlers run. It runs before the mutex test, so a tick that finds a poll
                    // still in progress can detect the stall. With the last good poll at 12:00:00,
                    // a tick at 12:00:10.5 aborts the stuck thread and throws into the failure
                    // path.
                    if (!m_logoutCancelled && !doLogout && !m_waitingForEvent)
                    {
                        if (m_lastPollTime.AddSeconds(PollTimeout) < DateTime.UtcNow)
                        {
                            if (m_pollThread != null)
                            {
                                try { m_pollThread.Abort(); }
                                catch (Exception e) { LOG.WARN(false, "Failed to abort polling thread: {0}", e.Message); }
                            }
                            throw new SecurityException("Lost connection with the server");
                        }
                    }

                    // Another thread holds the mutex and is polling, so this tick leaves without
                    // releasing it.
                    if (!releaseMutex)
                    {
                        LOG.DEBUG(true, "Already polling for events");
                        return;
                    }

                    // Recorded so a later tick can abort this thread if PollEvents stalls.
                    m_pollThread = Thread.CurrentThread;
                    try
                    {
                        // Taken before the call, so the offset also includes the request's travel
                        // time.
                        DateTime serverStart = DateTime.UtcNow;
                        var events = Server.PollEvents(Token, ref m_eventCookie, out m_lastPing);
                        m_serverTimeOffset = serverStart - m_lastPing.UniversalTime;

                        m_lastPollTime = DateTime.UtcNow;

                        // This is the first good poll after a cancelled logout. The timeout check
                        // resumes, and listeners hear that the server is back.
                        if (m_logoutCancelled)
                        {
                            m_logoutCancelled = false;
                            CallEventAsync(ServerFoundEvent);
                        }

                        if (events == null || events.Length == 0)
                            //nothing to do;
                            return;

                        HandleEvents(events);
                    }
                    finally
                    {
                        m_pollThread = null;
                    }
                }
                catch (Exception e)
                {
                    LOG.WARN(true, "Failed to communicate with server or logged out", e.Message);
                    // Failure path for exceptions from the poll, from event handling or from the
                    // timeout check. AutoLogout handlers run synchronously and can set Cancel.
                    var wasCancelled = new CancelEventArgs(false);


                    m_waitingForEvent = true;
                    try { CallEvent(AutoLogoutEvent, wasCancelled); }
                    finally { m_waitingForEvent = false; }

                    // Cancelled: the session stays, ServerLost fires and timeout checks stop. Each
                    // later failing tick repeats AutoLogout and ServerLost until a poll succeeds.
                    if (wasCancelled.Cancel)
                    {
                        LOG.INFO(true, "Event handler has cancelled logout");
                        CallEventAsync(ServerLostEvent);
                        m_logoutCancelled = true;
                    }
                    else
                    {
                        // Not cancelled: log out, and set m_server and m_user to null even if
                        // Logout threw, so IsLoggedIn is false afterwards. Login relies on that to
                        // detect a failed first poll.
                        LOG.DEBUG(true, "Logging out from client");
                        try
                        {
                            Logout();
                        }
                        catch (Exception ex)
                        {
                            LOG.ERROR(true, "Failed to log out cleanly: {0}", ex.Message);
                        }
                        finally
                        {
                            m_server = null;
                            m_user = null;
                        }
                    }

                    LOG.ERROR(true, "Failed to poll for events: {0}", e.Message);
                }
            }
            finally
            {
                if(releaseMutex)
                    m_eventMutex.Release();   
            }
        }

        #region login/logout
        // Threading: (aa) async or thread safe
        public IAsyncResult BeginLogin(string username, string password, AsyncCallback callback, object asyncState)
        {
            // Runs Login through BaseAsync by method name; EndLogin completes it.
            return BeginInvoke("Login", new object[] { username, password }, callback, asyncState);
        }

        // Threading: (aa) async or thread safe
        public void Login(string username, string password)
        {
            ParamCheck.NotNullOrEmpty(username);
            ParamCheck.NotNullOrEmpty(password);

            // The whole login runs under SyncRoot, including the first poll and the LoggedIn
            // handlers.
            using (SyncRoot.Enter())
            {
               if (IsLoggedIn)
               {
                  LOG.ERROR(true, "Client is already logged into server: {0}@{1}",
                     m_serverInfo.ProductString, m_serverInfo.ServerID);

                  throw new InvalidOperationException("Client is already logged into a server");
               }

               if (m_server == null)
               {
                  LOG.ERROR(true, "Cannot login as no server has been specified");
                  throw new InvalidOperationException("Cannot log in, no server supplied");
               }

               LOG.INFO(true, "Logging into server: {0}", m_server.Address.ToString());

               try
               {
                   
                  LOG.INFO(true, "Requesting authentication info from the server");
                  // Auth info comes first. RCLogin combines it with the credentials and session
                  // ID, and its HashAlgorithm becomes ServerHashType once login completes.
                  var authInfo = m_server.Server.GetAuthInfo(username, m_sessionID);
                  
                  LOG.INFO(true, "Performing login now.");
                  var login = new RCLogin(authInfo, username, password, m_sessionID);
                  m_user = m_server.Server.Login(login);
                  m_serverInfo = m_server.Server.GetServerInfo();

                  String[] services = m_server.Server.ListServices(Token);

                  // Both tables are rebuilt on every login, so handler clients from a previous
                  // session are not reused.
                  m_clientsByServiceType = new ServiceClientTable();
                  m_clientsByClientType = new ServiceClientTable();

                  m_knownPerms = new StringTable();
                  // Services with no handler are skipped, so they do not appear in ListServices or
                  // HasService.
                  foreach (String service in services)
                  {
                      RCServiceClient client = GetHandler(service, Server.GetService(Token, service));
                      if (client != null)
                      {
                          m_clientsByServiceType[service] = client;
                          m_knownPerms.SetRange(client.ServicePermissions, null);
                      }
                  }

                  // Starts the timeout window for the first poll.
                  m_lastPollTime = DateTime.UtcNow;

                  // In order that no resources get missed we have to do an 
                  // initial event poll before we start the timer
                  OnPollTimer(null);

                  // A failed first poll whose logout was not cancelled runs Logout, which leaves
                  // IsLoggedIn false. If AutoLogout was cancelled, the login goes on with
                  // m_logoutCancelled set.
                  if (!IsLoggedIn)
                      throw new InvalidOperationException("Initial poll of the server failed");

                  // The first tick comes one second after the first poll, then one every second.
                  // Timer callbacks run on thread-pool threads and can overlap, and the poll mutex
                  // handles that.
                  m_pollTimer = new System.Threading.Timer(OnPollTimer, null, 
                      TimeSpan.FromSeconds(PollSeconds),
                      TimeSpan.FromSeconds(PollSeconds));

                  m_hashType = authInfo.HashAlgorithm;
                  
                  try { CallEvent(PostLoginEvent, new EventArgs()); }
                  catch (Exception e) { LOG.WARN(true, "Failed to fire PostLogin event: {0}", e.Message); }

                  LOG.INFO(true, "Logged into server: {0}@{1}",
                      m_serverInfo.ProductString, m_serverInfo.ServerID);
               }
               catch (Exception e)
               {
                   // Undoes the partial state so IsLoggedIn is false. m_server stays set, so Login
                   // can be retried without calling SetServer again.
                   m_user = null;
                   m_clientsByServiceType = null;
                   m_clientsByClientType = null;
                   m_knownPerms = null;
                   
                   if (m_pollTimer != null)
                   {
                       m_pollTimer.Dispose();
                       m_pollTimer = null;
                   }  
                   
                   LOG.ERROR(true, "Failed to log into server: {0}", e.Message);
                   
                   throw;
               }
            }
        }

        // Threading: (aa) async or thread safe
        public void EndLogin(IAsyncResult asyncResult)
        {
            EndInvoke("Login", asyncResult);
        }
        #endregion
        /// <summary>
        /// True when both a server and a user are set. The poll failure path and Logout clear both.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                using (SyncRoot.Enter())
                    return (m_server != null) && (m_user != null);
            }
        }
        /// <summary>
        /// Queues Logout by name and returns nothing to wait on.
        /// </summary>
        public void AsyncLogout()
        {
            OneWayInvoke("Logout", null);
        }

        public IAsyncResult BeginLogout(AsyncCallback callback, Object asyncState)
        {
            return BeginInvoke("Logout", new object[] { }, callback, asyncState);
        }

        /// <summary>
        /// Lease holders are told of loss, but the leases are not dropped on the server. m_leases
        /// is cleared, so any scheduled renewals find nothing. Shutdown is only called on clients
        /// held in the client-type table. The tables are cleared before the server logout, and the
        /// user state is cleared whether or not that logout succeeds.
        /// </summary>
        public void Logout()
        {
            LOG.INFO(true, "Logging out from server");

           using (SyncRoot.Enter())
            {
                if (!IsLoggedIn)
                {
                    LOG.WARN(true, "Client is not currently logged in");
                    return;
                }

                // Disposed first, so no further ticks are scheduled; a tick already running can
                // still finish.
                if (m_pollTimer != null)
                    m_pollTimer.Dispose();
                m_pollTimer = null;

                foreach (LeaseInfo i in m_leases.Values)
                {
                    try
                    {
                        i.LeaseLost(i.LeaseID, i.Resource);
                    }
                    catch (Exception e)
                    {
                        LOG.WARN(true, "Failed to drop lease: {0}", e);
                    }
                }
                m_leases.Clear();

                foreach (var service in m_clientsByClientType.Values)
                {
                    if (service != null)
                    {
                        try
                        {
                            service.Shutdown();
                        }
                        catch (Exception e)
                        {
                            LOG.WARN(true, "Failed to shutdown service client cleanly: {0}", e.Message);
                        }
                    }
                }

                m_clientsByServiceType = null;
                m_clientsByClientType = null;
                m_knownPerms = null;

                try
                {
                    try
                    {
                        Server.Logout(m_user.Token);
                    }
                    catch (Exception e)
                    {
                        LOG.WARN(true, "Failed to log out from server: {0}", e.Message);
                    }
                }
                finally
                {
                    m_user = null;
                    m_server = null;
                    m_lastPing = null;
                    m_hashType = null;
                    // A later login starts with the timeout check turned on.
                    m_logoutCancelled = false;

                    // Raised while SyncRoot is still held, but its handlers run asynchronously.
                    try { CallEventAsync(PostLogoutEvent, new EventArgs()); }
                    catch (Exception e) { LOG.WARN(true, "Failed to fire PostLogout event: {0}", e.Message); }
                }
            }

        }

        public void EndLogout(IAsyncResult asyncResult)
        {
            EndInvoke("Logout", asyncResult);
        }
        #endregion

        #region Server Information
       
        /// <summary>
        /// The server timestamp from the last successful poll, not a live clock.
        /// </summary>
        public RCTimestamp ServerTime
        {
           get
            {
                using (SyncRoot.Enter())
                {
                    CheckLoggedIn();
                    return m_lastPing;
                }
            }
        }

        public string SessionID
        {
            get { return m_sessionID; }
        }
        #endregion


        #region User Parameters (servicers)
        /// <summary>
        /// Names of the services that got a handler at login, returned as a copy.
        /// </summary>
        public string[] ListServices()
        {
            using (SyncRoot.Enter())
            {
                CheckLoggedIn();
               
                var services = new String[m_clientsByServiceType.Count];
                m_clientsByServiceType.Keys.CopyTo(services, 0);
                return services;
            }
        }

        public IAsyncResult BeginGetUserParam(string paramName, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("GetUserParam", new object[] { paramName }, callback, asyncState);
        }

        /// <summary>
        /// Passes the session token straight to the server. It throws InvalidOperationException
        /// when logged out, and the other user-parameter calls behave the same way.
        /// </summary>
        public RCParam GetUserParam(String paramName)
        {
            return Server.GetUserParam(Token, paramName);
        }

        public RCParam EndGetUserParam(IAsyncResult asyncResult)
        {
            return EndInvoke("GetUserParam", asyncResult) as RCParam;
        }

        public IAsyncResult BeginSetUserParam(RCParam param, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("SetUserParam", new object[] { param }, callback, asyncState);
        }
       
        public void SetUserParamAsync(RCParam param)
        {
            OneWayInvoke("SetUserParam", new object[] { param });
        }

        public void SetUserParam(RCParam param)
        {
            Server.SetUserParam(Token, param);
        }

        public void EndSetUserParam(IAsyncResult asyncResult)
        {
            EndInvoke("SetUserParam", asyncResult);
        }
        #endregion

        #region basesync additions
        public void Shutdown()
        {
            BaseDispose();
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates compare equal by target and
        /// method. Logs out if still logged in, and base disposal runs even if that logout throws.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    AccRouter.GetInstance().OnEvent -= new AccEventHandler(OnNetMediaEvent);

                    // "Logout" is the correct terminology - can't signal
                    // clean up anymore
                    if (IsLoggedIn)
                        Logout();
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }
        #endregion

        #region Lease Block
        /// <summary>
        /// Pairs a leased resource and its lease ID with the holder's lost and renewal callbacks.
        /// All four values are required, and none changes after construction.
        /// </summary>
        sealed class LeaseInfo
        {
            IRCResource m_resource;
            RCLeaseLostHandler m_leaseLost;
            RCLeaseRenewHandler m_leaseRenewal;
            string m_leaseID;

            public LeaseInfo(IRCResource resource, String leaseID, RCLeaseLostHandler leaseLost, RCLeaseRenewHandler leaseRenewal)
            {
                ParamCheck.NotNull(resource);
                ParamCheck.NotNull(leaseLost);
                ParamCheck.NotNull(leaseRenewal);
                ParamCheck.NotNullOrEmpty(leaseID);

                m_resource = resource;
                m_leaseID = leaseID;
                m_leaseLost = leaseLost;
                m_leaseRenewal = leaseRenewal;
            }

            public IRCResource Resource
            {
                get{ return m_resource; }
            }

            public string LeaseID
            {
                get{ return m_leaseID; }
            }

            public RCLeaseLostHandler LeaseLost
            {
                get{ return m_leaseLost; }
            }

            public RCLeaseRenewHandler LeaseRenewal
            {
                get{ return m_leaseRenewal; }
            }
        }
        #endregion

    }
}
