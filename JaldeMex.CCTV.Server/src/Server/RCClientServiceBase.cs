/*
 * Gives hosted services a common base: a service is built with its RCServiceInfo, then SetHost
 * attaches an IRCServiceHost at most once, raising the hosted event and calling OnHosted. Most
 * protected helpers call CheckHosted, which fails on a disposed or unhosted service, and then
 * forward to the host for parameters, devices, events, other services and the current user. The
 * explicit IRCClientService methods are the remote entry points, and those taking a token wrap
 * their work in the IDisposable returned by Authenticate, so that scope is disposed when the call
 * ends. Progress entries live in a Hashtable guarded by SyncRoot and are read back by ID through
 * GetProgress.
 */
using System;
using System.Collections;
using System.Security;

using Galvoza.Core;
using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
    /// <summary>
    /// Declares the two event types that SetHost and Dispose raise, both with the
    /// "UniversalResource" resource ID.
    /// </summary>
    [RCEvent("PelviVel.Event.ServiceHosted")]
    [RCEvent("PelviVel.Event.ServiceShutdown")]
    public abstract class RCClientServiceBase : RCServerService, IRCClientService
    {
        /// <summary>
        /// A null info is rejected at once because ServiceName and ServiceInfo read m_info without
        /// checks; no host is set here, so hosted helpers fail until SetHost runs.
        /// </summary>
        public RCClientServiceBase(RCServiceInfo info)
        {
            ParamCheck.NotNull(info);
            m_info = info;
        }

        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing && IsHosted)
                {
                    // The shutdown event is raised only on explicit disposal of a hosted service,
                    // not from a finalizer, and base disposal runs even if raising it throws.
                    RaiseEvent("PelviVel.Event.ServiceShutdown", "UniversalResource");
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        protected string RootDirectory
        {
            get
            {
                CheckHosted();
                return m_host.RootDirectory;
            }
        }

        protected string[] GetEventTypes(RCEventQuery query)
        {
            // No need for any locks here
            return m_host.GetEventTypes(query);
        }

        /// <summary>
        /// Null or empty IDs are silently ignored, so callers can pass an optional ID.
        /// Hashtable.Add throws ArgumentException if the ID is already registered, so an ID must be
        /// removed before it is reused.
        /// </summary>
        protected void CreateProgress(string progressID, string message)
        {
            if (null == progressID || string.Empty == progressID)
            {
                return;
            }

            using (SyncRoot.Enter())
            {
                m_progs.Add(progressID, new ProgressEntry(progressID));
            }
        }

        /// <summary>
        /// Works like the other overload, but netDevSvc is also passed to the ProgressEntry
        /// constructor.
        /// </summary>
        protected void CreateProgress(string progressID, IRCNetDevService netDevSvc, string message)
        {
            if (null == progressID || string.Empty == progressID)
            {
                return;
            }

            using (SyncRoot.Enter())
            {
                m_progs.Add(progressID, new ProgressEntry(progressID,
                    netDevSvc));
            }
        }

        /// <summary>
        /// The Hashtable indexer yields null for an unknown ID, and that null becomes an
        /// ArgumentException; a null or empty ID is ignored rather than rejected.
        /// </summary>
        protected void UpdateProgressValue(string progressID, double value)
        {
            if (null == progressID || string.Empty == progressID)
            {
                return;
            }

            using (SyncRoot.Enter())
            {
                ProgressEntry ent = m_progs[progressID] as ProgressEntry;
                if (null == ent)
                {
                    throw new ArgumentException("Not a valid progress ID");
                }

                ent.UpdateValue(value);
            }
        }

        /// <summary>
        /// Removing an unknown ID does nothing, since Hashtable.Remove ignores a missing key.
        /// </summary>
        protected void RemoveProgress(string progressID)
        {
            if (null == progressID || string.Empty == progressID)
            {
                return;
            }

            using (SyncRoot.Enter())
            {
                m_progs.Remove(progressID);
            }
        }

        protected RCDevice GetDevice(string deviceID)
        {
            using (SyncRoot.Enter())
            {
                CheckHosted();
                return m_host.GetDevice(deviceID);
            }
        }

        /// <summary>
        /// Called by IRCClientService.SetParams for each accepted parameter before the host stores
        /// it; if an override throws, that value and the rest of the batch are not stored.
        /// </summary>
        protected virtual void OnSetParam(RCParam param)
        {
        }

        /// <summary>
        /// Returns the host's current value and stores value as the default only when the host has
        /// none. For example, DefVal("X", 5) on a host without X stores and returns X=5, and a
        /// later DefVal("X", 9) returns the stored 5. Names the host does not accept are logged and
        /// rejected.
        /// </summary>
        protected RCParam DefVal(string name, object value)
        {
            using (SyncRoot.Enter())
            {
                CheckHosted();

                if (!m_host.IsValidParam(name))
                {
                    LOG.ERROR(true, "'{0}' is not a valid parameter for this service", name);
                    throw new ArgumentException("Not a valid parameter for this service");
                }

                RCParam param = m_host.GetParam(name);
                if (null == param)
                {
                    param = new RCParam(name, value);
                    m_host.SetParam(param);
                }

                return param;
            }
        }

        /// <summary>
        /// Each event is tagged with this service's friendly name and with UserName, which is
        /// SYSTEM when no user is authenticated.
        /// </summary>
        protected void RaiseEvent(string eventType, string resourceID, params RCParam[] parameters)
        {
            CheckHosted();
            m_host.RaiseEvent(eventType, ServiceName, UserName, resourceID, parameters);
        }

        protected RCParam GetParam(string name)
        {
            CheckHosted();
            return m_host.GetParam(name);
        }

        protected RCParam[] QueryParams(string prefix)
        {
            // No need to lock here... host doesn't care about us
            return m_host.QueryParams(prefix);
        }

        protected void SetParam(string name, object value)
        {
            SetParam(new RCParam(name, value));
        }

        protected void SetParam(RCParam param)
        {
            CheckHosted();
            m_host.SetParam(param);
        }

        protected void RemoveParam(string name)
        {
            CheckHosted();
            m_host.RemoveParam(name);
        }

        protected IRCAuthUser CurrentUser
        {
            get
            {
                CheckHosted();
                return m_host.CurrentUser;
            }
        }

        /// <summary>
        /// Reads CurrentUser twice, and each read goes through CheckHosted; the result is null when
        /// no user is authenticated.
        /// </summary>
        protected string UserID
        {
            get
            {
                if (null == CurrentUser)
                {
                    return null;
                }

                return CurrentUser.User.UserID;
            }
        }

        protected RCParam GetUserParam(string name)
        {
            if (null == CurrentUser)
            {
                return null;
            }

            return CurrentUser.GetParam(name);
        }

        /// <summary>
        /// An empty resource ID is an argument error, while a missing user simply means no access.
        /// </summary>
        protected bool CanAccess(string resourceID)
        {
            ParamCheck.NotNullOrEmpty(resourceID);
            if (null == CurrentUser)
            {
                return false;
            }

            return CurrentUser.CanAccess(resourceID);
        }

        /// <summary>
        /// A denied resource is logged and turned into a SecurityException with no message.
        /// </summary>
        protected void CheckCanAccess(string resourceID)
        {
            ParamCheck.NotNullOrEmpty(resourceID);
            if (!CanAccess(resourceID))
            {
                LOG.ERROR(true, "Cannot access resource");
                throw new SecurityException();
            }
        }

        /// <summary>
        /// Returns false without a current user; otherwise the decision is left to the user object.
        /// </summary>
        protected bool HasPermission(string perm)
        {
            if (null == CurrentUser)
            {
                return false;
            }

            return CurrentUser.HasPermission(perm);
        }

        protected void CheckHasPermission(string perm)
        {
            ParamCheck.NotNullOrEmpty(perm);
            if (!HasPermission(perm))
            {
                LOG.ERROR(true, "User doesn't have '{0}' permission", perm);
                throw new SecurityException();
            }
        }

        /// <summary>
        /// Falls back to SystemUserName when the host has no current user, so events raised before
        /// authentication still carry a name.
        /// </summary>
        protected string UserName
        {
            get
            {
                CheckHosted();
                if (null == m_host.CurrentUser)
                {
                    return SystemUserName;
                }

                return m_host.CurrentUser.User.Username;
            }
        }

        protected bool IsAdmin
        {
            get
            {
                return HasPermission("PelviVel.Permission.Administration");
            }
        }

        protected string ServerID
        {
            get
            {
                CheckHosted();
                return m_host.HostInfo.ServerID;
            }
        }

        protected bool IsHosted
        {
            get
            {
                return null != m_host;
            }
        }

        /// <summary>
        /// Disposal is checked first, so a shut-down service reports through OnCheckDisposedFailed
        /// even if it had been hosted.
        /// </summary>
        protected void CheckHosted()
        {
            base.CheckDisposed();
            if (!IsHosted)
            {
                throw new InvalidOperationException("Service has not yet been hosted");
            }
        }

        protected override void OnCheckDisposedFailed()
        {
            // So derived classes don't leak internal ObjectDisposedExceptions
            throw new InvalidOperationException("Service has been shutdown");
        }

        /// <summary>
        /// Runs inside SetHost while SyncRoot is held, after m_host is set and the hosted event is
        /// raised, so overrides can already use the hosted helpers.
        /// </summary>
        protected virtual void OnHosted()
        {
        }

        /// <summary>
        /// The returned scope must be disposed; the explicit interface methods do this with using
        /// blocks.
        /// </summary>
        protected IDisposable Authenticate(string token)
        {
            CheckHosted();
            return m_host.Authenticate(token);
        }

        protected string ServiceName
        {
            get
            {
                return m_info.FriendlyName;
            }
        }

        protected IRCClientService GetService(Type type)
        {
            CheckHosted();
            return m_host.GetService(type);
        }

        /// <summary>
        /// A second call throws. m_host is assigned before RaiseEvent and OnHosted because both go
        /// through CheckHosted. If either of them throws, m_host stays set, so a retry also throws.
        /// </summary>
        internal void SetHost(IRCServiceHost host)
        {
            using (SyncRoot.Enter())
            {
                base.CheckDisposed();
                if (null != m_host)
                {
                    LOG.ERROR(true, "Host has already been set for this service");
                    throw new InvalidOperationException("Host has already been set for this service");
                }

                LOG.INFO(true, "Service '{0}' is being hosted by '{1}'", m_info.FriendlyName, host.GetType().FullName);

                m_host = host;

                RaiseEvent("PelviVel.Event.ServiceHosted", "UniversalResource");
                OnHosted();
            }
        }

        public RCServiceInfo ServiceInfo
        {
            get
            {
                return m_info;
            }
        }

        /// <summary>
        /// Returning null gives this remoted object an unlimited .NET Remoting lease, so lease
        /// expiry never disconnects it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        [RCPermission("PelviVel.Permission.CanGetServiceParams")]
        RCParam[] IRCClientService.ListParams(string token)
        {
            using (Authenticate(token))
            {
                return m_host.ListParams();
            }
        }

        /// <summary>
        /// Null entries and names the host rejects are logged and skipped rather than failing the
        /// whole batch; a null or empty array is rejected before authentication.
        /// </summary>
        [RCPermission("PelviVel.Permission.CanSetServiceParams")]
        void IRCClientService.SetParams(string token, RCParam[] values)
        {
            ParamCheck.NotNullOrEmpty(values);
            using (Authenticate(token))
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    RCParam val = values[i];

                    if (null == val)
                    {
                        LOG.WARN(true, "Cannot set a null parameter");
                        continue;
                    }
                    
                    if (!m_host.IsValidParam(val.FullName))
                    {
                        LOG.WARN(true, "Not a valid parameter for this service");
                        continue;
                    }
                    
                    OnSetParam(val);
                    m_host.SetParam(val);
                }
            }
        }

        /// <summary>
        /// Results keep the order of names but leave out invalid names and parameters the host has
        /// no value for, so the array may be shorter. For example, names {"A","bad","B"} with B
        /// unset return only A.
        /// </summary>
        [RCPermission("PelviVel.Permission.CanGetServiceParams")]
        RCParam[] IRCClientService.GetParams(string token, string[] names)
        {
            ParamCheck.NotNull(names);
            using (Authenticate(token))
            {
                ArrayList paramList = new ArrayList();
                for (int i = 0; i < names.Length; ++i)
                {
                    string name = names[i];

                    if (!m_host.IsValidParam(name))
                    {
                        LOG.WARN(true, "Not a valid parameter for this service");
                        continue;
                    }

                    RCParam param = m_host.GetParam(name);
                    if (null != param)
                    {
                        paramList.Add(param);
                    }
                }

                RCParam[] results = (RCParam[]) paramList.ToArray(typeof(RCParam));
                return results;
            }
        }

        /// <summary>
        /// Needs no token and no host, only a service that has not been disposed.
        /// </summary>
        [RCPermission("PelviVel.Permission.NoneRequired")]
        RCServiceInfo IRCClientService.GetServiceInfo()
        {
            base.CheckDisposed();  // No sync lock required here
            return m_info;
        }

        /// <summary>
        /// Any failure from GetPermsForMethod is logged and rethrown as InvalidOperationException,
        /// with the original exception kept as the inner one.
        /// </summary>
        [RCPermission("PelviVel.Permission.NoneRequired")]
        string[] IRCClientService.GetMinReqPerms(string token, string serviceType, string methodName)
        {
            using (Authenticate(token))
            {
                try
                {
                    return RCCoreUtils.GetPermsForMethod(GetType(), serviceType, methodName);
                }
                catch (Exception ex)
                {
                    LOG.ERROR(true, "Failed to get permissions for method '{0}.{1}': {2}", serviceType, methodName, ex.Message);
                    throw new InvalidOperationException("Invalid service / method combination", ex);
                }
            }
        }

        /// <summary>
        /// Needs no token, only the progress ID. A null ID makes the Hashtable indexer throw, and
        /// an unknown ID is logged and rejected with ArgumentException.
        /// </summary>
        [RCPermission("PelviVel.Permission.NoneRequired")]
        RCProgress IRCClientService.GetProgress(string progressID)
        {
            using (SyncRoot.Enter())
            {
                base.CheckDisposed();

                ProgressEntry ent = m_progs[progressID] as ProgressEntry;
                if (null == ent)
                {
                    LOG.ERROR(true, "Progress ID '{0}' doesn't exist", progressID);
                    throw new ArgumentException("No such progress ID");
                }

                return ent.GetProgress();
            }
        }

        /// <summary>
        /// Name reported by UserName, and so in raised events, when no user is authenticated.
        /// </summary>
        public const string SystemUserName = "SYSTEM";

        /// <summary>
        /// Null until SetHost assigns it; IsHosted and CheckHosted test it.
        /// </summary>
        IRCServiceHost m_host;
        RCServiceInfo m_info;

        /// <summary>
        /// Maps progress ID strings to ProgressEntry objects; every access happens under SyncRoot.
        /// </summary>
        Hashtable m_progs = new Hashtable();
    }
}
