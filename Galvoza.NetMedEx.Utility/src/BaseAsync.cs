namespace Galvoza.NetMedEx.Utility
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// The asynchronous invoke and named event pattern of BaseAsyncComponent for a plain
    /// synchronised object. Events are kept in the object's own EventHandlerList.
    /// </summary>
    public abstract class BaseAsync : BaseSynchronised
    {
        /// <summary>
        /// Used to complete the threadpool execution.
        /// </summary>
        /// <param name="state"></param>
        private void InvokeDelegate(object state) 
        {
            // The state is the pair { delegate, argument array } that OneWayInvoke packs.
            object[] array = state as object[];
            Delegate dlg = array[0] as Delegate;
            object[] args = array[1] as object[];
            dlg.DynamicInvoke(args);
        }

        /// <summary>
        /// Called when the threadpool finishes executing.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnDelegateInvoked(IAsyncResult asyncResult) 
        {
            try {
                WaitCallback callback = asyncResult.AsyncState as WaitCallback;
                callback.EndInvoke(asyncResult);
            }
            catch (Exception ex) {
                LOG.ERROR_PUB("Failed to fire event: {0}", ex.Message);
            }
        }

        private object Invoke(string methodName, object[] args)
        {
            // The key must match the one built in BeginInvoke.
            string name = this.GetType().FullName + methodName;
            MethodInfo invoker = null;
            lock (sm_invokes.SyncRoot) {
                invoker = sm_invokes[name] as MethodInfo;
            }

            if (invoker == null) 
                LOG.ArgumentException("Method '{0}' not found", methodName);

            // Runs on a thread-pool thread. Exceptions surface to the caller through EndInvoke.
            return invoker.Invoke(this, args);
        }

        /// <summary>
        /// Invoked when the one-way-invoke has completed asynchronously.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void EndOneWayInvoke(IAsyncResult asyncResult)
        {
            try {
                EndInvoke(asyncResult.AsyncState as string, asyncResult);
            }
            catch (Exception ex) {
                LOG.WARN_PUB("Exception during one-way-invoke for '{0}': {1}", asyncResult.AsyncState as string, ex.Message);
            }
        }

        /// <summary>
        /// The callback delegate for async-invokes.
        /// </summary>
        private delegate object AsyncHandler(string methodName, object[] args);

        /// <summary>
        /// Holds a cached hash table of all method invokes, keyed by type name and method name.
        /// </summary>
        private static Hashtable sm_invokes = new Hashtable();

        /// <summary>
        /// Maps each pending IAsyncResult to the method name and handler that started it.
        /// </summary>
        private Hashtable m_delegates = new Hashtable();

        /// <summary>
        /// Holds all the events.
        /// </summary>
        private EventHandlerList m_events = new EventHandlerList();

        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseAsync() 
            : base()
        {
        }

        /// <summary>
        /// Access the events; a disposed object reports through CheckDisposed.
        /// </summary>
        private EventHandlerList Events
        {
            get {
                CheckDisposed();
                return m_events;
            }
        }

        #region Async Invoke Members

        /// <summary>
        /// Enables asynchronous invoking of a method.
        /// </summary>
        /// <param name="methodName">The name of the method to invoke.</param>
        /// <param name="args">The arguments to the method.</param>
        /// <param name="callback">Optional callback for notification of completion.</param>
        /// <param name="asyncState">Optional state - passed to callback upon completion.</param>
        /// <returns>Returns an asynchronous interface that can be used with EndInvoke.</returns>
        protected IAsyncResult BeginInvoke(string methodName, 
                                           object[] args, 
                                           AsyncCallback callback, 
                                           object asyncState)
        {
            string name = this.GetType().FullName + methodName;
            lock (sm_invokes.SyncRoot) 
            {
                if (!sm_invokes.Contains(name)) 
                {
                    BindingFlags flags = BindingFlags.Instance | 
                                         BindingFlags.Public | 
                                         BindingFlags.NonPublic;

                    MethodInfo meth = this.GetType().GetMethod(methodName, flags);
                    if (meth == null) 
                        LOG.ArgumentException("Method '{0}' not found", methodName);

                    sm_invokes.Add(name, meth);
                }
            }

            AsyncHandler handler = new AsyncHandler(Invoke);
            // The lock covers BeginInvoke too, so a completion callback that calls EndInvoke
            // finds the entry.
            lock (m_delegates.SyncRoot) 
            {
                IAsyncResult result = handler.BeginInvoke(methodName, args, callback, asyncState);
                m_delegates.Add(result, new object[] { handler, methodName });
                return result;
            }
        }

        /// <summary>
        /// Allows a caller to get the result from an asynchronous call previously
        /// initiated using BeginInvoke.
        /// </summary>
        /// <param name="methodName">The name of the method being called asynchronously.</param>
        /// <param name="asyncResult">The result interface that was returned from BeginInvoke.</param>
        /// <returns></returns>
        protected object EndInvoke(string methodName, IAsyncResult asyncResult) 
        {
            object[] entry;
            lock (m_delegates.SyncRoot) 
            {
                entry = m_delegates[asyncResult] as object[];
                if (entry != null && (entry[1] as string) != methodName) {
                    LOG.ArgumentException("Not the correct method name");
                }
                m_delegates.Remove(asyncResult);
            }

            if (entry == null)
                throw new ArgumentException("Not a valid asynchronous result interface");

            return (entry[0] as AsyncHandler).EndInvoke(asyncResult);
        }

        /// <summary>
        /// Calls a method by name on a pool thread; nothing is returned and exceptions are only
        /// logged.
        /// </summary>
        protected void OneWayInvoke(string methodName, object[] args)
        {
            try {
                BeginInvoke(methodName, args, 
                    new AsyncCallback(EndOneWayInvoke), 
                    methodName);
            }
            catch (Exception) {
                LOG.WARN_PUB("Failed to do a one-way-invoke on {0}", methodName);
            }
        }

        /// <summary>
        /// Calls a method that takes no arguments by name, one-way.
        /// </summary>
        protected void OneWayInvoke(string methodName)
        {
            OneWayInvoke(methodName, null);
        }

        /// <summary>
        /// Perform a one-way-invoke of the given delegate
        /// </summary>
        private void OneWayInvoke(Delegate dlg, object[] args)
        {
            WaitCallback callback = new WaitCallback(InvokeDelegate);
            callback.BeginInvoke(new object[] { dlg, args}, new AsyncCallback(OnDelegateInvoked), callback);
        }

        #endregion

        #region Events

        /// <summary>
        /// Adds an event handler to the event handlers collection.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="dlg">The delegate to be called when the event fires.</param>
        protected void AddHandler(string name, Delegate dlg) 
        {
            using (SyncRoot.Enter()) {
                Events.AddHandler(name, dlg);
            }
        }

        /// <summary>
        /// Removes an event handler from the event handlers collection.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="dlg">The delegate to removed.</param>
        protected void RemoveHandler(string name, Delegate dlg) 
        {
            using (SyncRoot.Enter()) {
                Events.RemoveHandler(name, dlg);
            }
        }

        /// <summary>
        /// Indicates whether this entity is handling an event with the specified handler (delegate).
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="handler">The handler being checked.</param>
        protected bool IsHandlingEvent(string name, Delegate handler)
        {
            using (SyncRoot.Enter()) {
                Delegate dlg = Events[name];
                if (dlg == null)
                    return false;

                foreach (Delegate d in dlg.GetInvocationList()) {
                    if (d.Equals(handler))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Invokes the delegate attached to the event asynchronously.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        protected void CallEventAsync(string name) 
        {
            CallEventAsync(name, new EventArgs());
        }

        /// <summary>
        /// Invokes the delegate attached to the event on a pool thread.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="e">The event argument.</param>
        protected void CallEventAsync(string name, EventArgs e) 
        {
            Delegate dlg = null;
            using (SyncRoot.Enter()) {
                dlg = Events[name];
            }

            if (dlg != null)
                OneWayInvoke(dlg, new object[] { this, e });
        }

        /// <summary>
        /// Invokes the delegate attached to the event synchronously.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="e">The event argument.</param>
        protected void CallEvent(string name, EventArgs e) 
        {
            Delegate dlg = null;
            using (SyncRoot.Enter()) {
                dlg = Events[name];
            }

            if (dlg != null)
                dlg.DynamicInvoke(new object[] { this, e} );
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Reports any asynchronous calls that were never ended.
        /// </summary>
        /// <param name="isDisposing"></param>
        protected override void Dispose(bool isDisposing) 
        {
            try {
                if (isDisposing) {
                    Hashtable clone = m_delegates.Clone() as Hashtable;
                    foreach (object[] entry in clone.Values) {
                        LOG.WARN_PUB("Uncompleted asynchronous call for '{0}'", entry[1]);
                    }
                }
            }
            finally {
                base.Dispose (isDisposing);
            }
        }
        #endregion
    }
}
