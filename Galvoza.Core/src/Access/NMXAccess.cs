/*
 * Routes commands, events and media lookups to pluggable access layers. Each layer is registered
 * under the upper-cased form of its name in one process-wide AccRouter. RegAccess runs
 * RegisterAccessLayer asynchronously for each assembly and collects the result in Complete; from
 * each assembly, the first IAccess type found is created and checked against an optional allow
 * list. A target is resolved to a layer by matching its path prefixes against the table, and the
 * layer receives the remaining local path. Events go to the thread pool: one work item for
 * subscribers and one for each registered layer. One lock object guards the layer table, the
 * assembly list and the event delegate.
 */
#region Using directives

using System;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using Galvoza.Core;
using Galvoza.Core.Media;
using System.Collections;
using Galvoza.Core.Logging;
using Galvoza.Core.Validate;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using System.Collections.Generic;

#endregion

namespace Galvoza.Core.Access
{
    /// <summary>
    /// Asynchronous registration of access layers
    /// </summary>
    internal class RegAccess
    {
        /// <summary>
        /// BeginInvoke starts the delegate on a thread-pool thread straight away. Complete must be
        /// called later to collect the result and end the asynchronous call.
        /// </summary>
        internal RegAccess(RegAccessDelegate del, Assembly asm, String[] allowed)
        {
            m_delegate = del;
            m_assembly = asm;
            m_result = m_delegate.BeginInvoke(asm, allowed, null, null);
        }

        internal Boolean Complete()
        {
            // EndInvoke blocks until the registration finishes and rethrows any exception it
            // raised, so a failure in one assembly surfaces here rather than on the worker thread.
            Boolean result = m_delegate.EndInvoke(m_result);

            return (result);
        }

        internal string Name {get{return(m_assembly.FullName);}}

        private RegAccessDelegate m_delegate;
        private IAsyncResult m_result;
        private Assembly m_assembly;
    }
    /// <summary>
    /// Singleton object responsible for interaction between access layers
    /// </summary>
    [LicenseProvider(typeof(GalvozaLicenseProvider))]
    public sealed class AccRouter : ICsLicInfo
    {
        /// <summary>
        /// LicenseManager.Validate throws a LicenseException when no valid license is granted. In
        /// that case sm_instance stays null, and the next GetInstance tries again.
        /// </summary>
        private AccRouter()
        {
            sm_license = (GalvozaLicense)LicenseManager.Validate(typeof (AccRouter), this);
        }

        /// <summary>
        /// Creates the instance lazily. Locking on the type object makes creation and Shutdown
        /// mutually exclusive, so two first callers cannot build two routers.
        /// </summary>
        public static AccRouter GetInstance()
        {
            lock (typeof(AccRouter))
            {
                if (sm_instance == null)
                {
                    sm_instance = new AccRouter();
                }

                return (sm_instance);
            }
        }

        /// <summary>
        /// After this, the next GetInstance builds a fresh router with an empty layer table and
        /// runs the license check again.
        /// </summary>
        public static void Shutdown()
        {
            lock (typeof(AccRouter))
            {
                if (sm_instance != null)
                {
                    sm_instance.InstanceShutdown();
                    sm_instance = null;
                }
            }
        }
#region Helpers

        private void CheckDisposed()
        {
            lock (m_lock)
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException("AccRouter");
                }
            }
        }

        /// <summary>
        /// Disposes every registered layer and then drops the table, the event subscribers and the
        /// list of registered assembly names. The static license object is disposed too.
        /// </summary>
        private void InstanceShutdown()
        {
            lock (m_lock)
            {
                if (m_disposed)
                {
                    return;
                }

                m_event = null;

                foreach (IAccess layer in m_layers.Values)
                {
                    layer.Dispose();
                }

                m_layers.Clear();
                m_layers = null;
                m_assems.Clear();

                if (sm_license != null)
                {
                    sm_license.Dispose();
                }
            }
        }

        /// <summary>
        /// Get the access layer from a target
        /// </summary>
        private IAccess GetAccessLayer(String target, out String accessPath, out String localPath)
        {
            IAccess layer = null;
            ResPath rPath = new ResPath(target);
            String[] results = new String[2];

            // A relative target throws here instead of returning null. SendCommand turns this into
            // a failed response, while the media getters let it propagate.
            if (rPath.IsAbsolute == false)
            {
                throw new ArgumentException("Target must start with a '/'");
            }

            // Tries each split point from hop 1 up to HopCount - 1. Every later match overwrites
            // an earlier one, so the layer found at the highest split point wins. With no match,
            // the layer is null and both out values are null, because results keeps its two
            // default null elements.
            for (int i = 1; i < rPath.HopCount; i++)
            {
                String[] split = rPath.Split(i);

                // RegisterAccessLayer stores keys upper-cased, so this lookup ignores case.
                if (m_layers.Contains(split[0].ToUpper()))
                {
                    layer = m_layers[split[0].ToUpper()] as IAccess;
                    results = split;
                }
            }

            accessPath = results[0];
            localPath = results[1];

            return (layer);
        }

        /// <summary>
        /// Runs on a thread-pool thread. The state is the two-element array built in SendEvent,
        /// holding the layer and then the event. Exceptions are logged here because an unhandled
        /// exception in a thread-pool callback would end the process.
        /// </summary>
        private void SendEvent2AccLayer(object state)
        {
            try
            {
                if (m_disposed)
                {
                    return;
                }

                object[] arr = state as object[];
                IAccess accLayer = (IAccess)arr[0];
                AccEvent evt = (AccEvent)arr[1];

                accLayer.SendEvent(evt);
            }
            catch (Exception e)
            {
                LOG.WARN("Failed to send event to access layer", e);
            }
        }

        private Boolean IsAllowed(IAccess layer, String[] allowed)
        {
            // A null list allows every layer, but an empty array allows none.
            if (allowed == null)
            {
                return (true);
            }

            foreach (String name in allowed)
            {
                // Upper-cases both names, so the match ignores case.
                if (layer.AccName.ToUpper() == name.ToUpper())
                {
                    return (true);
                }
            }

            return (false);
        }

#endregion
        /// <summary>
        /// Register a set of assemblies in parallel
        /// </summary>
        public void RegisterAccessLayers(Assembly[] layers)
        {
            RegisterAccessLayers(layers, null);
        }

        /// <summary>
        /// Register a set of assemblies in parallel
        /// </summary>
        public void RegisterAccessLayers(Assembly[] layers, String[] allowed)
        {
            // layers must not be null, since its Length is read before anything else.
            LOG.INFO_SDK("Registering {0} access layers", layers.Length);

            List<RegAccess> regAccesses = new List<RegAccess>();
            
            // execute async
            foreach (Assembly asm in layers)
            {
                lock (m_lock)
                {
                    // check if we've already registered this assembly
                    if (m_assems.Contains(asm.FullName) == true)
                    {
                        continue;
                    }

                    // The name is recorded before registration runs. An assembly whose
                    // registration fails, or that has no IAccess type, is therefore still treated
                    // as done and is skipped by later calls.
                    m_assems.Add(asm.FullName);
                }

                // Each registration starts before the next assembly is examined, so all of them
                // run concurrently and only meet at m_lock inside RegisterAccessLayer.
                regAccesses.Add(new RegAccess(new RegAccessDelegate(RegisterAccessLayer), asm, allowed));
            }

            // collect results
            foreach (RegAccess obj in regAccesses)
            {
                // Waits for each registration in list order and discards the Boolean results. An
                // exception from one of them leaves this loop, so the entries after it are not
                // waited for.
                obj.Complete();
            }
        }

        /// <summary>
        /// Only the first type whose interfaces include IAccess is created, through its
        /// parameterless constructor; other IAccess types in the same assembly are ignored. Returns
        /// false when GetTypes fails or no such type exists. Exceptions from
        /// Activator.CreateInstance are not caught here and reach Complete.
        /// </summary>
        public Boolean RegisterAccessLayer(Assembly asm, String[] allowed)
        {
            Type[] types = null;

            try
            {
                // get the types
                types = asm.GetTypes();
            }
            catch (Exception)
            {
                // the types of the assembly could not be loaded
                return(false);
            }

            // look for the first IAccess interface
            if (types != null)
            {
                foreach (Type type in types)
                {
                    // get the interfaces
                    Type[] interfaces = type.GetInterfaces();

                    // search for the interface
                    foreach (Type iface in interfaces)
                    {
                        // found one--register it
                        if (iface == typeof (IAccess))
                        {
                            // create an instance
                            object obj = Activator.CreateInstance(type);

                            // attempt to register
                            return(RegisterAccessLayer((IAccess)obj, allowed));
                        }
                    }
                }
            }

            return (false);
        }

        public Boolean RegisterAccessLayer(IAccess layer)
        {
            return(RegisterAccessLayer(layer, null));
        }

        public Boolean RegisterAccessLayer(IAccess layer, String[] allowed)
        {
            if (layer == null)
            {
                LOG.WARN("Cannot register a null access layer");
                return (false);
            }

            LOG.INFO_SDK("Attempting to register access layer {0}", layer.AccName);

            // The name is read once and used both for validation and as the table key.
            String name = layer.AccName;

            if (name == null)
            {
                LOG.WARN("Cannot register access layer without name");
                return (false);
            }

            // make sure the access name is a root-level path
            if ((ResPath.IsRootPath(name) == false) || (ResPath.IsLeafPath(name) == false))
            {
                LOG.WARN_EX("Cannot register access layer with invalid name '{0}'", name);
                return (false);
            }

            if (false == this.IsAllowed(layer, allowed))
            {
                LOG.WARN_SDK("Access layer {0} not allowed by license", layer.AccName);
                LOG.WARN_EX("Access layer {0} is not allowed", layer.AccName);
                return (false);
            }

            // All validation above runs outside the lock; only the check-and-insert on the table
            // is locked.
            lock (m_lock)
            {
                // If a name is already present in any letter case, the existing layer stays and
                // the new one is dropped. The call still returns true, for example for a second
                // layer whose name differs from the first only in case.
                if (m_layers.Contains(name.ToUpper()) == false)
                {
                    m_layers.Add(name.ToUpper(), layer);

                    LOG.INFO_SDK("Access layer {0} registered", name);
                }
            }

            return (true);
        }

#region Accessors

        public Boolean IsDisposed
        {
            get
            {
                lock (m_lock)
                {
                    return (m_disposed);
                }
            }
        }

#endregion

#region Event managment

        /// <summary>
        /// Subscribers change under m_lock, so SendEvent sees a consistent delegate when it decides
        /// whether to queue delivery.
        /// </summary>
        public event AccEventHandler OnEvent
        {
            add
            {
                lock (m_lock)
                {
                    m_event += value;
                }
            }

            remove
            {
                lock (m_lock)
                {
                    m_event -= value;
                }
            }
        }

        /// <summary>
        /// m_lock is held while queuing, so each call queues its whole batch at once, but
        /// thread-pool threads may still deliver events in any order. CheckDisposed takes the same
        /// lock again, which Monitor allows because it is reentrant.
        /// </summary>
        public void SendEvent(AccEvent evt, Object caller)
        {
            lock (m_lock)
            {
                CheckDisposed();

                // The source is overwritten with the caller's AccName only when the caller is an
                // IAccess. The sending layer is also in m_layers, so it receives its own event.
                if (caller is IAccess)
                {
                    evt.UpdateSource(((IAccess)caller).AccName);
                }

                // The layers are notified even when there are no event subscribers.
                if (m_event != null)
                {
                    // fire off to thread-pool
                    ThreadPool.QueueUserWorkItem(new WaitCallback(FireEventAsync), evt);
                }

                // Every layer gets its own work item carrying the same AccEvent instance, so
                // layers and subscribers may read one object concurrently.
                foreach (IAccess layer in m_layers.Values)
                {
                    // fire off to thread-pool
                    ThreadPool.QueueUserWorkItem(new WaitCallback(SendEvent2AccLayer), 
                        new object[] {layer, evt});
                }
            }
        }

        /// <summary>
        /// m_event is read when the work item runs, not when it was queued. All subscribers run in
        /// one invocation, so an exception in one handler skips the ones after it and is only
        /// logged.
        /// </summary>
        private void FireEventAsync(Object state)
        {
            try
            {
                m_event(state as AccEvent);
            }
            catch (Exception e)
            {
                LOG.ERROR("Failed to fire event", e);
            }
        }

        public void SendEvent(String name, String source, Object caller)
        {
            SendEvent(new AccEvent(name,  source), caller);
        }

#endregion

#region Commands/Responses

        /// <summary>
        /// Send a command and return a response
        /// </summary>
        /// <param name="cmd"></param>
        public AccResp SendCommand(AccCmd cmd)
        {
            // Only a null cmd and a disposed router, through CheckDisposed, throw here. Lookup and
            // layer failures come back as an unsuccessful AccResp carrying the exception message.
            if (cmd == null)
            {
                throw new ArgumentNullException("cmd");
            }

            IAccess layer;
            String access;
            String local;

            lock (m_lock)
            {
                CheckDisposed();

                try
                {
                    layer = GetAccessLayer(cmd.CommandTarget, out access, out local);
                }
                catch (Exception e)
                {
                    return (new AccResp(cmd, false, e.Message));
                }

                if (layer == null)
                {
                    return (new AccResp(cmd, false, "No suitable access layer found"));
                }
            }

            // update the target
            cmd.SetAccessTarget(access, local);

            // The layer is called outside m_lock, so a slow layer does not hold up registration,
            // events or other commands.
            try
            {
                AccResp resp = layer.SendCommand(cmd);

                return (resp);
            }
            catch (Exception e)
            {
                return (new AccResp(cmd, false, e.Message));
            }
        }

        /// <summary>
        /// Build a command and send it to the access layers
        /// </summary>
        /// <param name="name"></param>
        /// <param name="target"></param>
        public AccResp SendCommand(String name, String target)
        {
            AccCmd cmd = new AccCmd(name, target);

            return (SendCommand(cmd));
        }

#endregion

#region Helpers

        /// <summary>
        /// Unlike SendCommand, this makes no disposed check and lets a relative-target exception
        /// escape; it returns null when no layer matches. The access part of the split is ignored,
        /// and only the local part is passed to the layer.
        /// </summary>
        public IMediaSink GetMediaSink(String target)
        {
            String access;
            String local;
            IAccess layer = null;

            lock (m_lock)
            {
                layer = GetAccessLayer(target, out access, out local);
            }

            if (layer == null)
            {
                return (null);
            }

            return (layer.GetMediaSink(local));
        }

        /// <summary>
        /// Uses the same lookup and null rules as GetMediaSink, but asks the layer for a media
        /// source.
        /// </summary>
        public IMediaSource GetMediaSource(String target)
        {
            String access;
            String local;
            IAccess layer = null;

            lock (m_lock)
            {
                layer = GetAccessLayer(target, out access, out local);
            }

            if (layer == null)
            {
                return (null);
            }

            return (layer.GetMediaSource(local));
        }

        /// <summary>
        /// Uses the same lookup and null rules as GetMediaSink, but asks the layer for its device
        /// control.
        /// </summary>
        public ISessionControl GetDeviceController(String target)
        {
            String access;
            String local;
            IAccess layer = null;

            lock (m_lock)
            {
                layer = GetAccessLayer(target, out access, out local);
            }

            if (layer == null)
            {
                return (null);
            }

            return (layer.GetDeviceControl(local));
        }

#endregion

#region License

        public string LicenseString
        {
            get{return("root");}
        }

#endregion

#region Member variables

        /// <summary>
        /// Read and written only under lock(typeof(AccRouter)).
        /// </summary>
        private static AccRouter sm_instance;
        /// <summary>
        /// Maps upper-cased layer names to IAccess instances, guarded by m_lock.
        /// </summary>
        private Hashtable m_layers = new Hashtable();
        private event AccEventHandler m_event;
        private Boolean m_disposed = false;
        /// <summary>
        /// Holds the assembly full names already handed to RegisterAccessLayers; it is searched
        /// linearly.
        /// </summary>
        private List<String> m_assems = new List<String>();
        private readonly Object m_lock = new Object();
        /// <summary>
        /// Static, but assigned by each constructor, so a new instance after Shutdown replaces it.
        /// </summary>
        private static GalvozaLicense sm_license = null;

#endregion
    }
}
