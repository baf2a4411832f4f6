namespace Galvoza.NetMedEx.Utility
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using Galvoza.NetMedEx.Utility.Logging;

    /// <summary>
    /// Defines an event handler for an asynchronous method invoke.
    /// </summary>
    public delegate void BaseAsyncErrorHandler(object sender, BaseAsyncErrorEventArgs e);

    /// <summary>
    /// The base utility class.
    /// </summary>
    public class BaseAsyncComponent : ComponentEx 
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
                // EndInvoke rethrows any exception from the handler, so handler failures are
                // logged here and never reach the caller.
                callback.EndInvoke(asyncResult);
            }
            catch (Exception ex) {
                LOG.ERROR_PUB("Failed to fire event: {0}", ex.Message);
            }
        }

        private object Invoke(string methodName, object[] args)
        {
            // The key is the type name joined directly to the method name, with no separator.
            // Per-type keys stop subclasses from sharing a cached MethodInfo.
            string name = this.GetType().FullName + methodName;
            MethodInfo invoker = null;
            lock (sm_invokes.SyncRoot) {
                invoker = sm_invokes[name] as MethodInfo;
            }

            // A method that BeginInvoke found is always cached under this key, so a miss means the
            // cache was never filled for this type and name.
            if (invoker == null) 
                LOG.ArgumentException("Method '{0}' not found", methodName);

            object result = null;
            try {
                // Runs on a thread-pool thread. Exceptions surface to the caller through
                // EndInvoke.
                result = invoker.Invoke(this, args);
            }
            catch (Exception) {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Invoked when the one-way-invoke has completed asynchronously.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void EndOneWayInvoke(IAsyncResult asyncResult)
        {
            try {
                // AsyncState carries the method name, so EndInvoke can match the entry recorded by
                // BeginInvoke.
                EndInvoke(asyncResult.AsyncState as string, asyncResult);
            }
            catch (Exception ex) {
                // One-way callers never see results, so failures are only logged and the entry has
                // already been removed.
                LOG.WARN_PUB("Exception during one-way-invoke for '{0}': {1}", asyncResult.AsyncState as string, ex.Message);
            }
        }

        /// <summary>
        /// Splats aysnchronous invoke data.
        /// </summary>
        private sealed class CallEntry 
        {
            public CallEntry(AsyncHandler  handler, string methodName) 
            {
                m_handler           = handler;
                m_methodName        = methodName;
            }

            public AsyncHandler Handler {
                get { return m_handler; }
            }

            public void SetStackTrace(StackTraceInfo trace) 
            {
                m_stackTrace = trace.ToString();
            }

            public string MethodName {
                get { return m_methodName; }
            }

            public string StackTrace {
                get { return m_stackTrace; }
            }

            private AsyncHandler    m_handler;
            private string  m_methodName;
            private string  m_stackTrace = "No stack trace";
        }

        /// <summary>
        /// The callback delegate for async-invokes.
        /// </summary>
        private delegate object AsyncHandler(string methodName, object[] args);

        /// <summary>
        /// Holds a cached hash table of all method invokes.
        /// </summary>
        private static Hashtable sm_invokes = new Hashtable();

        /// <summary>
        /// Holds a hash table of all delegates.
        /// </summary>
        private Hashtable m_delegates = new Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseAsyncComponent() 
            : base()
        {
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
                // The MethodInfo is resolved once per type and method name and shared by all
                // instances. The static table needs the lock.
                if (!sm_invokes.Contains(name)) 
                {
                    BindingFlags flags = BindingFlags.Instance | 
                                         BindingFlags.Public | 
                                         BindingFlags.NonPublic;

                    // GetMethod throws AmbiguousMatchException for overloaded names, so only
                    // non-overloaded methods can be invoked by name.
                    MethodInfo meth = this.GetType().GetMethod(methodName, flags);
                    if (meth == null) 
                        LOG.ArgumentException("Method '{0}' not found", methodName);

                    // Reached only if the method was found, or if ArgumentException returns
                    // instead of throwing. In that case null is cached and Invoke later fails on
                    // it.
                    sm_invokes.Add(name, meth);
                }
            }

            AsyncHandler handler = new AsyncHandler(Invoke);
            // The lock covers BeginInvoke too. A completion callback that calls EndInvoke blocks
            // until the entry is added, so the callback cannot miss it.
            lock (m_delegates.SyncRoot) 
            {
                IAsyncResult result = handler.BeginInvoke(methodName, args, callback, asyncState);
                CallEntry entry = new CallEntry(handler, methodName);
                // Entries stay until EndInvoke removes them. Calls that are never ended are
                // reported on Dispose.
                m_delegates.Add(result, entry);

                return result;
            }
        }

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
        /// Determines whether an event has an associated delegate handler which can be used
        /// to determine whether to call a CallEvent method.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        protected bool HasHandler(string name) 
        {
            bool flag = false;
            using (SyncRoot.Enter()) {
                flag = (Events[name] != null);
            }

            return flag;
        }

        /// <summary>
        /// Indicates whether this entity is handling an event with the specified handler (delegate).
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="handler">The handler being checked.</param>
        /// <returns></returns>
        protected bool IsHandlingEvent(string name, Delegate handler)
        {
            using (SyncRoot.Enter()) {
                // HasHandler re-enters SyncRoot on the same thread, which relies on the lock being
                // reentrant.
                if (!HasHandler(name))
                    return false;

                // Compares against each single-cast delegate, so a handler inside a multicast
                // chain is still found.
                Delegate[] list = Events[name].GetInvocationList();
                foreach (Delegate dlg in list) {
                    if (dlg.Equals(handler))
                        return true;
                }

                return false;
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
        /// Invokes the delegate attached to the event asynchronously.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        protected void CallEventAsync(string name) 
        {
            CallEventAsync(name, new EventArgs());
        }

        /// <summary>
        /// Invokes the delegate attached to the event.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        protected void CallEvent(string name) 
        {
            CallEvent(name, new EventArgs());
        }

        /// <summary>
        /// Invokes the delegate attached to the event.
        /// </summary>
        /// <param name="name">Name of the event.</param>
        /// <param name="e">The event argument.</param>
        protected void CallEventAsync(string name, EventArgs e) 
        {
            Delegate dlg = null;
            using (SyncRoot.Enter()) {
                // A snapshot is taken under the lock and invoked outside it, so handlers can add
                // or remove handlers without deadlocking.
                dlg = Events[name];
            }

            // Get out if no dlg attached.
            if (dlg != null)
                OneWayInvoke(dlg, new object[] { this, e });
        }

        /// <summary>
        /// Perform a one-way-invoke of the given delegate
        /// </summary>
        /// <param name="dlg"></param>
        /// <param name="args"></param>
        protected void OneWayInvoke(Delegate dlg, object[] args)
        {
            WaitCallback callback = new WaitCallback(InvokeDelegate);
            // The callback itself is passed as the state so that OnDelegateInvoked can call
            // EndInvoke on the same delegate instance.
            callback.BeginInvoke(new object[] { dlg, args}, new AsyncCallback(OnDelegateInvoked), callback);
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

            // Get out if no dlg attached.
            if (dlg != null)
                dlg.DynamicInvoke(new object[] { this, e} );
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
            CallEntry entry;
            lock (m_delegates.SyncRoot) 
            {
                entry = m_delegates[asyncResult] as CallEntry;
                // A wrong name is rejected before removal, but only if ArgumentException throws.
                // Otherwise the entry is removed anyway.
                if (entry != null && entry.MethodName != methodName) {
                    LOG.ArgumentException("Not the correct method name");
                }
                m_delegates.Remove(asyncResult);
            }

            // Thrown after the lock is released. This also covers a second EndInvoke on the same
            // result.
            if (entry == null)
                throw new ArgumentException("Not a valid asynchronous result interface");

            return entry.Handler.EndInvoke(asyncResult);
        }

        protected void OneWayInvoke(string methodName, object[] args)
        {
            try {
                // The method name is passed as the async state, which EndOneWayInvoke reads back.
                BeginInvoke(methodName, args, 
                    new AsyncCallback(EndOneWayInvoke), 
                    methodName);
            }
            catch (Exception) {
                LOG.WARN_PUB("Failed to do a one-way-invoke on {0}", methodName);
            }
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Disposes any remaining asynchronous entries.
        /// </summary>
        /// <param name="isDisposing"></param>
        protected override void Dispose(bool isDisposing) 
        {
            try {
                if (isDisposing) {
                    // Entries are iterated on a copy, so a call completing during Dispose cannot
                    // change the collection mid-enumeration.
                    Hashtable clone = m_delegates.Clone() as Hashtable;
                    foreach (CallEntry entry in clone.Values) {
                        LOG.WARN_PUB("Uncompleted asynchronous call for '{0}'", entry.MethodName);
                    }
                }
            }
            finally {
                // The base is always disposed, even if logging throws.
                base.Dispose (isDisposing);
            }
        }
        #endregion
    }

}
