/*
 * Keeps one process-wide table of event sources keyed by target name, counts a reference for each
 * connect, and turns events from the AccRouter singleton into typed .NET events. Connect and
 * BeginConnect both run DoConnect, which either adds a reference to an existing source or inserts
 * a new one and connects it. Each connect should be paired with one Disconnect(target), and the
 * last one disposes the source. SyncRoot guards m_sources and m_delLock guards the pending
 * asynchronous connects. OnEvent forwards an incoming event when its source starts with a
 * connected target name and picks the .NET event by event name.
 */
using System;
using System.Collections;
using Galvoza.Shared;
using Galvoza.Shared.Events;
using Galvoza.NetMedEx.Utility;
using Galvoza.Core;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Access;

namespace Galvoza.Core.Events
{
    /// <summary>
    /// Summary description for EventManager.
    /// </summary>
    public sealed class EventManager
    {
        #region Blob Varaibale
        /// <summary>
        /// Created lazily by GetInstance under sm_lock and never reset.
        /// </summary>
        private static EventManager sm_instance;
        #endregion

        #region Private Constructor
        private EventManager()
        {
            m_router = AccRouter.GetInstance();
            // The router handler is never removed, so every event the AccRouter raises reaches
            // OnEvent from here on.
            m_router.OnEvent += new AccEventHandler(OnEvent);
        }
        #endregion

        #region To Get Instance & Shutdown
        public static EventManager GetInstance()
        {
            // The lock makes concurrent first calls share one instance and one router
            // subscription.
            lock (sm_lock)
            {
                if (sm_instance == null )

                {
                    sm_instance = new EventManager();
                }
            }

            return sm_instance;
        }


        /// <summary>
        /// Waits for each outstanding asynchronous connect to finish, logs its failure instead of
        /// rethrowing it, then empties and discards the pending table.
        /// </summary>
        public void Shutdown()
        {
            using (m_delLock.Enter())
            {
                if (m_delegates != null)
                {
                    foreach (DictionaryEntry de in m_delegates)
                    {
                        ConnectHandler ch = de.Value as ConnectHandler;
                        try
                        {
                            // The table maps each IAsyncResult to the delegate that started it, so
                            // the key is what EndInvoke needs.
                            ch.EndInvoke(de.Key as IAsyncResult);
                        }
                        catch (Exception ex)
                        {
                            LOG.INFO_SDK("Pending connect ended with exception during Shutdown : " + ex.Message);
                        }
                    }
                    m_delegates.Clear();
                    m_delegates = null;
                }
            }
        }
        #endregion

        #region BeginConnect
        /// <summary>
        /// Begin an async connection to a server
        /// </summary>
        /// <param name="options">0 or more connection options</param>
        /// <param name="callback">AsyncCallback delegate for invoking when async connect has completed</param>
        /// <param name="asyncState">asyncState to be maintained between begin and end calls, and which will be returned in the AsyncResult.AsyncState property</param>
        public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState)
        {
            // Validation, starting the delegate and recording it happen under m_delLock, so
            // EndConnect on another thread cannot look the result up before it is stored.
            using (m_delLock.Enter())
            {
                CheckCanConnect(target);

                ConnectHandler ch = new ConnectHandler(DoConnect);
                // DoConnect runs on a thread-pool thread; the callback fires when it returns and
                // must call EndConnect to observe any exception.
                IAsyncResult ar = ch.BeginInvoke(target, options, callback, asyncState);
                m_delegates.Add(ar, ch);

                return ar;
            }
        }

        /// <summary>
        /// Ends an async connect call.
        /// </summary>
        public void EndConnect(IAsyncResult result)
        {
            if (result == null) throw new ArgumentNullException("result");
            using (m_delLock.Enter())
            {
                // The entry is removed before validation, so an unknown result throws
                // ArgumentException, and ending the same result a second time fails.
                ConnectHandler ch = m_delegates[result] as ConnectHandler;
                m_delegates.Remove(result);
                if (ch == null) throw new ArgumentException("Not a valid asynchronous result interface");
                // EndInvoke blocks until DoConnect finishes and rethrows its exception, and it
                // does so while m_delLock is held.
                ch.EndInvoke(result);
            }
        }

        /// <summary>
        /// Returns the true if a connection operation is pending.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                bool pending;
                using (m_delLock.Enter())
                {
                    // True while a synchronous Connect is inside DoConnect or any asynchronous
                    // connect has not yet been ended.
                    pending = m_syncConnect || m_delegates.Count > 0;
                }
                return pending;
            }
        }
        #endregion

        #region Connection & Disconnection
        /// <summary>
        /// Begin a synchronous connection to the server.
        /// </summary>
        public void Connect(string target)
        {
            Connect(target, null);
        }

        /// <summary>
        /// Connect to an EMS server with the specified options.
        /// </summary>
        /// <param name="options">0 or more connection options</param>
        public void Connect(string target, params NamedValue[] options)
        {
            // m_syncConnect is cleared in finally, so IsConnecting returns to false even when
            // DoConnect throws.
            CheckCanConnect(target);
            m_syncConnect = true;
            try
            {
                DoConnect(target, options);
            }
            finally
            {
                m_syncConnect = false;
            }
        }

        /// <summary>
        /// Returns true if currently connected the the EMS server.
        /// </summary>
        public bool IsConnected
        {
            get 
            {
                using (SyncRoot.Enter())
                {
                    // A target counts as soon as DoConnect inserts it, before its connection
                    // completes, so this can be true while a connect is still pending.
                    if (m_sources.Count > 0)
                        return true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the name of the server that the API is currently connected to.
        /// </summary>
        public string[] Targets
        {
            get 
            {
                using (SyncRoot.Enter())
                {
                    // Returns a snapshot copy of the target names; later connects or disconnects
                    // do not change the array.
                    string[] s = new string[m_sources.Keys.Count];
                    m_sources.Keys.CopyTo(s, 0);
                    return s;
                }
            }
        }

        /// <summary>
        /// Disconnect from EMS server.
        /// </summary>
        public void Disconnect()
        {
            // Works on a copy so DoDisconnect can change m_sources during the loop. Each target is
            // disconnected once per reference counted at loop start, e.g. a source with Count 3
            // gets three calls: two only drop references and the last disposes it.
            EventSource[] sources = null;


            using (SyncRoot.Enter())
            {
                sources = new EventSource[m_sources.Values.Count];
                m_sources.Values.CopyTo(sources, 0);
            }
            if ( sources != null )
            {
                foreach(EventSource source in sources )
                {
                    string target = source.Target;
                    for (int i = source.Count; i > 0; i--)
                    {
                        Disconnect(target);
                    }
                }
            }
        }

        /// <summary>
        /// Disconnect from the target
        /// </summary>
        public void Disconnect(string target)
        {
            DoDisconnect(target);
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Takes a snapshot of target names so handlers run without SyncRoot held.
        /// </summary>
        private void OnEvent(AccEvent evt)
        {
            try
            {
                string[] prefixes;

                using (SyncRoot.Enter())
                {
                    prefixes = new string[m_sources.Count];
                    m_sources.Keys.CopyTo(prefixes, 0);
                }
                foreach (string prefix in prefixes)
                {
                    // A target name is matched as a prefix of the event source, so an event
                    // matching several targets is raised once per match.
                    if (evt.Source.StartsWith(prefix))
                    {
                        EventListenerArgs arg = new EventListenerArgs(evt.Name, evt.Source, evt.TimeStamp);
                        // Each known name pair goes to its typed event and continue skips the
                        // generic event; any other name falls through to GenericEvent.
                        switch (evt.Name)
                        {
                            case "devvideoloss":
                            case "devvideodetect":
                                m_videoLoss?.Invoke(this, arg);
                                continue;
                            case "devmotiondetect":
                            case "devmotionstopped":
                                m_videoMotion?.Invoke(this, arg);
                                continue;
                            case "devalarmtrue":
                            case "devalarmfalse":
                                m_alarmEvent?.Invoke(this, arg);
                                continue;
                            case "devoutputtrue":
                            case "devoutputfalse":
                                m_outputEvent?.Invoke(this, arg);
                                continue;
                            case "devcommslost":
                            case "devcommsrestored":
                                m_commsEvent?.Invoke(this, arg);
                                continue;
                        }
                        m_genericEvent?.Invoke(this, arg);
                    }
                }
            }
            catch (Exception U_Exception)
            {
                // Exceptions, including those thrown by subscribers, are logged and swallowed so
                // they never reach the router; any remaining prefixes for that event are not
                // processed.
                LOG.INFO_SDK("Caught exception in OnEvent : " + U_Exception.ToString());
            }
        }

     
        #region Events
        /// <summary>
        /// Each public event forwards add and remove to a private backing event, which OnEvent and
        /// DoConnect invoke directly.
        /// </summary>
        public event EventListenerDelegate GenericEvent
        {
            add { m_genericEvent+=value; }
            remove { m_genericEvent-=value; }
        }

        private event EventListenerDelegate m_genericEvent;


        public event EventListenerDelegate VideoLossEvent
        {
            add { m_videoLoss+=value; }
            remove { m_videoLoss-=value; }
        }

        private event EventListenerDelegate m_videoLoss;


        public event EventListenerDelegate VideoMotionEvent
        {
            add { m_videoMotion+=value; }
            remove { m_videoMotion-=value; }
        }

        private event EventListenerDelegate m_videoMotion;


        public event EventListenerDelegate AlarmEvent
        {
            add { m_alarmEvent+=value; }
            remove { m_alarmEvent-=value; }
        }

        private event EventListenerDelegate m_alarmEvent;


        public event EventListenerDelegate OutputEvent
        {
            add { m_outputEvent+=value; }
            remove { m_outputEvent-=value; }
        }

        private event EventListenerDelegate m_outputEvent;


        public event EventListenerDelegate CommsEvent
        {
            add { m_commsEvent+=value; }
            remove { m_commsEvent-=value; }
        }

        private event EventListenerDelegate m_commsEvent;
        #endregion

        // should *only* be used to lock access to m_sources
        private SafeLock SyncRoot { get { return m_lock; } }
        private SafeLock m_lock = new SafeLock();
        /// <summary>
        /// Maps target name to EventSource; each entry's Count is the number of connects not yet
        /// matched by a Disconnect.
        /// </summary>
        private Hashtable m_sources = new Hashtable();
        private AccRouter m_router = null;
        /// <summary>
        /// Pending asynchronous connects, mapping IAsyncResult to the ConnectHandler that began it;
        /// entries leave in EndConnect or Shutdown.
        /// </summary>
        private Hashtable m_delegates = new Hashtable();
        private SafeLock m_delLock = new SafeLock();
        
        //object to ensure there is exactly 1 instance of this object
        private static object sm_lock = new object();

        /// <summary>
        /// Matches DoConnect's signature so it can be run asynchronously with BeginInvoke.
        /// </summary>
        private delegate void ConnectHandler(string target, NamedValue[] options);
        #endregion

        #region Connection & Validating connection 
        //Default value for synchronus connection
        private bool m_syncConnect = false;

        /// <summary>
        /// Connects to the target with the specified options.  
        /// </summary>
        private void DoConnect(string target, NamedValue[] options)
        {
            LOG.INFO_SDK("Connecting to {0} with {1} option(s)", target, options == null ? 0 : options.Length);
            //if we're already connected to the target, addref 
            //and return
            EventSource source = null;
            bool isNew = false;
            using (SyncRoot.Enter())
            {
                // Lookup, addref and insert share one lock scope, so concurrent connects to a new
                // target open only one source.
                source = (EventSource)m_sources[target];
                if (source != null)
                {
                    source.AddRef();
                }
                else
                {
                    //at this point we indicate that we're trying to connect by adding
                    //it to our list of services
                    // Added before connecting, so a concurrent connect to the same target addrefs this
                    // source instead of opening another.
                    source = new EventSource(target);
                    m_sources.Add(source.Target, source);
                    isNew = true;
                }
            }
            // A caller that found an existing source returns at once, even if that source is still
            // connecting, so returning here does not mean the source is connected.
            if (!isNew)
            {
                if (source.IsConnected)
                {
                    LOG.INFO_SDK("Using current connection - Command succeeded");
                }
                else
                {
                    LOG.INFO_SDK("Using current connection - Pending connection");
                }
                return;
            }
            if (source != null)
            {
                try
                {
                    // Connect runs outside SyncRoot, so a slow connect to one target does not
                    // block lookups for other targets.
                    source.Connect(options);
                }
                catch (Exception ex)
                {
                    // On failure the source is removed so a later connect starts afresh,
                    // subscribers see a devcommsinitfail CommsEvent, and the exception is rethrown
                    // to Connect or EndConnect.
                    using (SyncRoot.Enter())
                    {
                        m_sources.Remove(source.Target);
                    }
                    LOG.INFO_SDK("Connecting to {0} failed: {1}.", target, ex.Message);
                    EventListenerArgs arg = new EventListenerArgs("devcommsinitfail", source.Target, DateTime.UtcNow);
                    m_commsEvent?.Invoke(this, arg);
                    throw;
                }
            }
        }

        /// <summary>
        /// Drops one reference; only the last one removes the entry, and the source is disposed
        /// outside the lock.
        /// </summary>
        private void DoDisconnect(string target)
        {
            LOG.INFO_SDK("Disconnecting from {0}", target);
            EventSource source = null;
            bool refRemoved = false;
            using (SyncRoot.Enter())
            {
                source = (EventSource)m_sources[target];
                if (source != null)
                {
                    // A Count of 1 or less means this is the last reference, so the entry is
                    // removed instead of decremented.
                    if (source.Count > 1)
                    {
                        source.RemoveRef();
                        refRemoved = true;
                    }
                    else
                    {
                        m_sources.Remove(target);
                    }
                }
            }
            if (source == null)
            {
                // Throws when the target is unknown, including a disconnect made after the last
                // reference was released.
                throw new System.ApplicationException("No connection to disconnect!");
            }
            if (refRemoved)
            {
                LOG.INFO_SDK("Removing reference - Command succeeded");
                return;
            }

            if (source != null)
            {
                try
                {
                    // Dispose failures are swallowed; the entry is already removed, so the target
                    // is gone either way.
                    source.Dispose();
                }
                catch
                {
                    //catch all ok 
                }
            }
        }

        /// <summary>
        /// Validates that the connection may be made
        /// </summary>
        /// <param name="target"></param>
        private void CheckCanConnect(string target)
        {
            // Null and empty targets are both rejected with ArgumentNullException.
            if (target == null || target == String.Empty)
            {
                throw new ArgumentNullException("target");
            }
        }
        #endregion
    }
}
