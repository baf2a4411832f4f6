using System;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.NetMedEx.Utility {

/**
 * Handles all the underlying asynchronous calls in a convenient consistant and
 * well tested manner.
 */
public abstract class BaseAsyncMarshalByRef: MarshalByRefEx {
#region Internal state

// Holds an hashtable of methods we call which matches method names to actual methodinfo. This allows
// use to find methods more quickly when we need to.
private static readonly Hashtable sm_invokes = new Hashtable();

#endregion

#region One-way callbacks

// Called when a delegate has completed
private void OnDelegateInvoked(IAsyncResult asyncResult) {
  // AsyncState is the WaitCallback itself, so it can be ended here and any exception from the
  // handler is logged.
  try {
    WaitCallback callback = asyncResult.AsyncState as WaitCallback;
    callback.EndInvoke(asyncResult);
  } catch(Exception ex) {
    LOG.ERROR_PUB("Failed to fire event: {0}", ex.Message);
  }
}

// Invokes a delegate and passes the arguments
private void InvokeDelegate(Object state) {
  // The state layout is [0] the delegate and [1] its argument array, as packed by OneWayInvoke.
  Object[] list = state as Object[];
  Delegate dlg = list[0] as Delegate;
  Object[] param = list[1] as Object[];
  dlg.DynamicInvoke(param);
}

// Call an event in one-way through a thread pool
protected void OneWayInvoke(Delegate dlg, Object[] args) {
  WaitCallback wc = new WaitCallback(this.InvokeDelegate);
  // Calling EndInvoke in OnDelegateInvoked completes each pool call and brings its exception into
  // the log.
  wc.BeginInvoke(new Object[] { dlg, args }, new AsyncCallback(OnDelegateInvoked), wc);
}

/**
 * Call a method one-way. This method will not return any exceptions. It is best
 * to be used for status synchronization (which is not critical).
 * @param methodName the method name to invoke
 * @param args the arguments to pass
 */
protected void OneWayInvoke(String methodName, Object[] args) {
  try {
    // Exceptions while starting the call are logged, and EndOneWayInvoke logs the ones from the
    // call itself; nothing reaches the caller.
    BeginInvoke(methodName, args, new AsyncCallback(EndOneWayInvoke), methodName);
  } catch(Exception) {
    LOG.WARN_PUB("Failed to do a one-way-invoke on {0}", methodName);
  }
}

#endregion

/// <summary>
/// Same dynamic-dispatch signature as the control version; the method is found by name and run by
/// reflection.
/// </summary>
private delegate Object AsyncHandler(String methodName, Object[] args);

private sealed class CallEntry {
// Holds the method handler
private AsyncHandler m_handler;
// Holds the method name
private String m_methodName;
// Holds the stack trace
private String m_stackTrace = "No stack trace";

/**
 * Construct the object
 * @param handler the method handler
 * @param methodName the method name
 */
public CallEntry(AsyncHandler handler, String methodName) {
  m_methodName = methodName;
  m_handler = handler;
}

/**
 * Access the handler
 * @value the handler
 */
public AsyncHandler Handler { get { return m_handler; } }

/**
 * Access the stack trace
 * @param trace the stack trace to set
 */
public void SetStackTrace(StackTraceInfo trace) {
  m_stackTrace = trace.ToString();
}

/**
 * Access the method name
 * @value the method name
 */
public String MethodName { get { return m_methodName; } }

/**
 * Access the stack trace
 * @value the stack trace
 */
public String StackTrace { get { return m_stackTrace; } }

}

// holds all the method calls
private Hashtable m_delegates = new Hashtable();

/**
 * Method for doing one-way-invocations
 * @param asyncResult the result state of the invocation
 */
private void EndOneWayInvoke(IAsyncResult asyncResult) {
  try {
    EndInvoke(asyncResult.AsyncState as String, asyncResult);
  } catch(Exception e) {
    LOG.WARN_PUB("Exception during one-way-invoke for '{0}': {1}", asyncResult.AsyncState as String, e.Message);
  }
}

/**
 * Generic method for invoking.
 * @param methodName the method name
 * @param args the arguments
 * @returns the result of the method invocation
 */
private Object Invoke(String methodName, Object[] args) {
  MethodInfo method = null;
  // The key must match the one built in BeginInvoke.
  String name = GetType().FullName + methodName;

  lock (sm_invokes.SyncRoot)
    method = sm_invokes[name] as MethodInfo;
  if (method == null)
    LOG.ArgumentException("Method '{0}' not found", methodName);

  try {
    return method.Invoke(this, args);
  } catch(Exception) {
    throw;
  }
}

/**
 * Begin an asynchronous invocation cycle. This function simply
 * queues the method on a listing to be processed. When processed the results
 * are returned to the AsyncComplete for handling.
 * @param methodName the method to call
 * @param args the arguments
 * @param callback the user callback
 * @param asyncState the user state
 * @return an async handle
 */
protected IAsyncResult BeginInvoke(String methodName, Object[] args,
    AsyncCallback callback, Object asyncState) {

  // The key is the full type name followed by the method name, so subclasses using the same name
  // get separate cache entries.
  String name = GetType().FullName + methodName;

  // Cache the method for a faster response next time we want that method
  lock (sm_invokes.SyncRoot) {
    if (!sm_invokes.Contains(name)) {
      // What we are about to do is complicated, pay attention.
      // In order to pull method information in a quicker fashion a
      // hashtable is filled with types. This is done for performance
      // and will mainly benefit methods that are often called (such
      // as UpdateView).
      BindingFlags mask = BindingFlags.Instance|BindingFlags.Public|
        BindingFlags.NonPublic;
      // GetMethod by name alone throws AmbiguousMatchException for overloaded methods.
      MethodInfo method = this.GetType().GetMethod(methodName, mask);
      if (method == null)
        LOG.ArgumentException("Method '{0}' not found", methodName);
      sm_invokes.Add(name, method);
    }
  }

  // Use dynamic invocation for our method call. Ideally we would like to create
  // a delegate but that is far to painful. We need to match the user's function
  // with our call and this is variable at runtime.
  AsyncHandler handler = new AsyncHandler(this.Invoke);

  // The lock keeps EndInvoke from racing the Add when the call finishes very quickly.
  lock (m_delegates.SyncRoot) {
    // Start the asynchronous call
    IAsyncResult result = handler.BeginInvoke(methodName, args, callback, asyncState);
    // Create call entry
    CallEntry entry = new CallEntry(handler, methodName);
    // Make an entry into the hashtable
    m_delegates.Add(result, entry);
    // Return handler
    return result;
  }
}

/**
 * Complete the asynchronous call. When the asynchornous call started a result was returned
 * to the caller. Now that the asynchronous call has completed we call this function passing
 * in that result handler. The return value will be returned. Any exceptions which have been thrown
 * during the execution will be re-thrown here.
 * @param methodName the method name that originally called
 * @param asyncResult the passed in result
 * @return the value returned by the method initially called
 */
protected Object EndInvoke(String methodName, IAsyncResult asyncResult) {

  // Access our record
  CallEntry entry;
  lock (m_delegates.SyncRoot) {
    // Every result must go through EndInvoke exactly once; a second call finds no entry and throws
    // ArgumentException.
    entry = m_delegates[asyncResult] as CallEntry;
    // Check the validity of the record
    if (entry != null && entry.MethodName != methodName)
      LOG.ArgumentException("Not the correct method name");
    // Since this was a valid entry we can remove this entry now
    m_delegates.Remove(asyncResult);
  }

  // Check its not null
  if (entry == null)
    throw new ArgumentException("Not a valid asynchronous result interface");

  // Access the result of the user's request
  return entry.Handler.EndInvoke(asyncResult);
}

#region Events

/**
 * Add an event to this object
 * @param name the name of the event to call
 * @param dlg the handler to add
 */
protected void AddHandler(String name, System.Delegate dlg) {
  // Events reads through a check that throws once the object is disposed.
  using (SyncRoot.Enter())
    Events.AddHandler(name, dlg);
}

/**
 * Do we have a handler for a specific event
 * @param name the event name to check
 * @returns true if we have a handler, false otherwise
 */
protected bool HasHandler(String name) {
  bool result;
  using (SyncRoot.Enter())
    result = (Events[name] != null);
  return result;
}

/**
 * Checks if the specified event is being handled
 * @param name the event name to check
 * @param handler the handler to check
 * @returns true if so, false if not
 */
protected bool IsHandlingEvent(String name, Delegate handler) {
  using (SyncRoot.Enter()) {
    // SyncRoot.Enter is taken again by HasHandler, so the lock must allow the same thread to enter
    // it more than once.
    if (!HasHandler(name))
      return false;
    Delegate[] list = Events[name].GetInvocationList();
    foreach(Delegate d in list) {
      if (d.Equals(handler))
        return true;
    }
  }
  return false;
}

/**
 * Remove an event from this object
 * @param name the name of the event to call
 * @param dlg the handler to remove
 */
protected void RemoveHandler(String name, Delegate dlg) {
  using (SyncRoot.Enter())
    Events.RemoveHandler(name, dlg);
}

/**
 * Call an event handler without waiting for completion
 * @param name the name of the handler to call (ie. Connected)
 * @param e the arguments to send with the call
 */
protected void CallEventAsync(String name, EventArgs e) {
  Delegate dlg = null;
  // Only the lookup is locked; handlers run outside the lock so a handler that subscribes or
  // unsubscribes cannot deadlock.
  using (SyncRoot.Enter())
    dlg = Events[name];
  if (dlg != null)
    OneWayInvoke(dlg, new object[] { this, e });
}

/**
 * Call an event name but don't return anything
 * @param name the name of the event
 */
protected void CallEventAsync(String name) {
  CallEventAsync(name, new EventArgs());
}

/**
 * Call an event handler and wait for completion
 * @param name the name of the handler to call (ie. Connected)
 * @param e the arguments to send with the call
 */
protected void CallEvent(String name, EventArgs e) {
  Delegate dlg = null;
  // The handlers run on the caller's thread outside the lock, and their exceptions are wrapped in
  // TargetInvocationException.
  using (SyncRoot.Enter())
    dlg = Events[name];
  if (dlg != null)
    dlg.DynamicInvoke(new object[] { this, e });
}

/**
 * Call an event name but don't return anything but do wait for
 * it to complete
 * @param name the name of the event
 */
protected void CallEvent(String name) {
  CallEvent(name, new EventArgs());
}

#endregion

#region Object dispose

/**
 * Disposing ?
 * @param bDispose are we disposing
 */
protected override void Dispose(bool isDisposing) {
  try {
    if (isDisposing) {
      // If we are being disposed then we need to do a few cleanup operations. First
      // we need to check if someone hasn't called EndXXX after an asynchronous call
      // had complete. This is a common error and will result in the delegates hash table
      // to grow indefinately. So we dispose all delegates here.
      Hashtable clone = m_delegates.Clone() as Hashtable;
      // Pending calls are only logged; their entries are not removed.
      foreach (CallEntry entry in clone.Values)
      {
        LOG.WARN_PUB("Uncompleted asynchronous call for '{0}'", entry.MethodName);
      }
    }
  } finally {
    base.Dispose(isDisposing);
  }
}

#endregion

// holds all the events
private EventHandlerList m_events = new EventHandlerList();

/**
 * Access the events
 */
private EventHandlerList Events {
  get {
    // Any event access after dispose throws.
    CheckDisposed();
    return m_events;
  }
}

#region Lifetime services

/**
 * Construct the connection
 */
protected BaseAsyncMarshalByRef(): base() {}

#endregion
}
}
