using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galvoza.NetMedEx.Utility {

/**
 * Asynchronous coding is insanely difficult if done manually. This class
 * is an attempt to alleviate some of the issues encountered when dealing
 * with multi-threaded GUI code. This class uses the .NET asynchronous pattern
 * to make calling methods onto the GUI thread easy.
 */
public class BaseAsyncControl : UserControl
{

/// <summary>
/// Shared by every instance and subclass; keys are the type's full name followed by the method
/// name, so two types with the same method name get separate entries.
/// </summary>
private static readonly Hashtable sm_invokes = new Hashtable();

// -------------------------------------------------------------------------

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

// -------------------------------------------------------------------------

private Hashtable m_delegates = new Hashtable();

/// <summary>
/// Every queued call goes through this one signature; the real method is found by name and invoked
/// by reflection.
/// </summary>
private delegate Object AsyncHandler(String methodName, Object[] args);
private delegate void CallEventAsyncHandler(String eventName, EventArgs args);

/// <summary>
/// Wraps the delegate's own IAsyncResult so the user callback can be run on the GUI thread and the
/// call can be looked up again in m_delegates.
/// </summary>
private class GuiThreadHandler: IAsyncResult {

  // Stores the user callback
  private AsyncCallback m_callback;
  // Stores the user state
  private Object m_state;
  // Stores the result
  private IAsyncResult m_result = null;

  /**
   * Construct the result
   * @param state the state of the result
   * @param callback the user callback
   */
  public GuiThreadHandler(AsyncCallback callback, Object state) {
    m_callback = callback;
    m_state = state;
  }

  #region IAsyncResult implementation

  Object IAsyncResult.AsyncState { get { return m_state; } }

  /// <summary>
  /// These members read the wrapped result and throw if they are read before DelegateResult has
  /// been set.
  /// </summary>
  bool IAsyncResult.CompletedSynchronously { get { return m_result.CompletedSynchronously; } }

  WaitHandle IAsyncResult.AsyncWaitHandle { get { return m_result.AsyncWaitHandle; } }

  bool IAsyncResult.IsCompleted { get { return m_result.IsCompleted; } }

  #endregion

  /**
   * Set the result from the other thread
   * @param result the actual result
   */
  public IAsyncResult DelegateResult {
    get { return m_result; }
    set {
      ParamCheck.NotNull(value);
      // The result may be set only once; a second set throws so a handle cannot be rebound to a
      // different call.
      if (m_result != null)
        throw new InvalidOperationException("Result has already been set");
      m_result = value;
    }
  }

  /**
   * Access user callback
   * @value user callback callback
   */
  public AsyncCallback UserCallback { get { return m_callback; } }
}

/**
 * Handle a non-fatal exception and redirect it to the main thread as needed
 */
protected void HandleException(Exception ex) {
  HandleException(ex, false);
}

/**
 * Handle all exceptions and redirect them to the main thread as needed
 * @param fatal is the error considered fatal and unrecoverable.
 */
protected void HandleException(Exception ex, bool fatal) {
  OnError(new BaseAsyncErrorEventArgs(ex, fatal));
}

/// <summary>
/// Throws when the caller is not on the thread that owns the control's handle.
/// </summary>
protected void CheckOnGuiThread() {
  if (InvokeRequired)
    throw new InvalidOperationException("GUI function being called by non-GUI thread");
}

/**
 * Access the guithreadhandler and pass the result to it
 */
private void HandleCallback(IAsyncResult asyncResult) {

  // The delegate completes on a pool thread, so the callback is posted back to the GUI thread and
  // the same method runs again there.
  if (InvokeRequired) {

    try {
      //
      // What we are about to do is complicated so pay attention.
      // When a BeginInvoke was made, we wanted to catch the delegate result.
      // So we pass our original GuiThreadHandler to BeginInvoke. When it fires
      // we are no longer on our GUI thread! So we BeginInvoke once more and this
      // brings us back onto our GUI thread. So HandleCallback is now sitting here
      // running on our GUI thread with enough information to call the original callback.
      //

      BeginInvoke(new AsyncCallback(HandleCallback), new Object[] { asyncResult });
    } catch(Exception ex) {
      // Posting can fail, for instance when the control's handle is gone; the failure is only
      // logged, so the user callback is never run.
      LOG.WARN_PUB("Failed to callback onto GUI thread: {0}", ex.Message);
      LOG.WARN_PUB("Exception: {0}", ex.ToString());
    }
    return;

  } else {

    try {
      // AsyncState is the GuiThreadHandler passed to handler.BeginInvoke in DoBeginInvoke.
      GuiThreadHandler resultHandler = asyncResult.AsyncState as GuiThreadHandler;
      if (resultHandler.UserCallback != null)
        resultHandler.UserCallback(resultHandler);
    } catch(Exception ex) {
      LOG.WARN_PUB("Exception thrown when calling handler: {0}", ex.ToString());
    }
  }

}

/**
 * Complete the asynchronous one-way-invoke
 * @param asyncResult the result
 */
private void EndOneWayInvoke(IAsyncResult asyncResult) {
  // A one-way call has no caller waiting for the result, so an exception from completing it is
  // dropped here.
  try {
    DoEndInvoke(asyncResult.AsyncState as String, asyncResult);
  } catch(Exception) {}
}

/**
 * Invoke a method.
 * @param methodName the name of the method
 * @param args the arguments
 */
private Object Invoke(String methodName, Object[] args) {
  MethodInfo method = null;
  // The key must be built the same way as in DoBeginInvoke, or the lookup misses.
  String name = GetType().FullName + methodName;

  // Reads are locked as well because other instances may be adding entries at the same time.
  lock (sm_invokes.SyncRoot)
    method = sm_invokes[name] as MethodInfo;
  if (method == null)
    LOG.ArgumentException("Method '{0}' not found", methodName);

  try {
    // Runs on a pool thread. An exception here is handed back to the caller by DoEndInvoke.
    return method.Invoke(this, args);
  } catch(Exception) {
    throw;
  }
}

#region Asynchronous Invoke Patterns

/**
 * Queue a method to be called, a GuiThreadHandler will be returned. When EndInvoke is called with this
 * GuiThreadHandler the return value will be passed or an exception to the caller.
 * @param methodName the method to invoke
 * @param args the method arguments
 * @param callback a method called when method is done
 * @param asyncState user defined state
 * @returns an asynchronous handler
 */
protected IAsyncResult DoBeginInvoke(
    String methodName, Object[] args, AsyncCallback callback, Object asyncState) {

  // The full type name is part of the key, so subclasses that share a method name do not collide
  // in the shared cache.
  String name = GetType().FullName + methodName;

  // This function actually does not do much but pass parameters. This
  // process should probably only be last a few milliseconds so no reporting
  // will be done.
  //
  CheckOnGuiThread();

  // Cache the method for a faster response next time we want that method
  lock (sm_invokes.SyncRoot) {
    // The first call for a name does the reflection lookup; later calls for the same type and name
    // reuse the cached MethodInfo.
    if (!sm_invokes.Contains(name)) {
      // What we are about to do is complicated, pay attention.
      // In order to pull method information in a quicker fashion a
      // hashtable is filled with types. This is done for performance
      // and will mainly benefit methods that are often called (such
      // as UpdateView).
      BindingFlags mask = BindingFlags.Instance|BindingFlags.Public|
        BindingFlags.NonPublic;
      // GetMethod by name alone throws AmbiguousMatchException when the method is overloaded.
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

  // The callback, we will be signalled back on the handling thread when invocation has completed
  AsyncCallback ac = new AsyncCallback(HandleCallback);
  // Create a handler which will contain both the user's callback and the real delegate we are calling
  GuiThreadHandler result = new GuiThreadHandler(callback, asyncState);

  // The lock keeps EndInvoke from looking up this handle before its entry has been added.
  lock (m_delegates.SyncRoot) {
    // Start the asynchronous call
    IAsyncResult real = handler.BeginInvoke(methodName, args, ac, result);
    // Set the return value for our handling thread. This will allow it to check
    // the IAsyncResult status and determine if the invocation has completed.
    result.DelegateResult = real;
    // Create call entry
    CallEntry entry = new CallEntry(handler, methodName);
    // Make an entry into the hashtable
    m_delegates.Add(result, entry);
    // Return handler
    return result;
  }
}

/**
 * End the asynchronous waiting and pick up the result which was set when the
 * wrapped method was called
 * @param methodName the method name
 * @param asyncResult the result
 * @return the result of the operation
 */
protected Object DoEndInvoke(String methodName, IAsyncResult asyncResult) {

  // This function actually does not do much but pass parameters. This
  // process should probably only be last a few milliseconds so no reporting
  // will be done.
  //
  CheckOnGuiThread();

  // Access our selfless GUI handler
  GuiThreadHandler ourResult = asyncResult as GuiThreadHandler;
  // Access our record
  CallEntry entry;
  lock (m_delegates.SyncRoot) {
    entry = m_delegates[ourResult] as CallEntry;
    // Check the validity of the record
    if (entry != null && entry.MethodName != methodName)
      LOG.ArgumentException("Not the correct method name");
    // Since this was a valid entry we can remove this entry now
    m_delegates.Remove(ourResult);
  }
  // Check its not null
  if (entry == null)
    throw new ArgumentException("Not a valid asynchronous result interface");
  // Access the result of the user's request
  return entry.Handler.EndInvoke(ourResult.DelegateResult);
}

/**
 * Do a one shot invocation. Nothing is returned. Use this method with caution. If an exception is thrown
 * then it will be consumed.
 * @param methodName the method to invoke
 * @param args the method arguments
 */
protected void OneWayInvoke(String methodName, Object[] args) {
  // Both a lookup failure and the off-GUI-thread check are swallowed, so a one-way call that
  // cannot start vanishes silently.
  try {
    DoBeginInvoke(methodName, args, new AsyncCallback(EndOneWayInvoke),
        methodName);
  } catch(Exception) {}
}

#endregion

#region Scheduling calls (timeouts)

private void OnScheduleTimer(Object state) {

  // We don't want to do it on the handling thread. We never want to block
  // a handling thread as we may end up deadlocking the system.
  //
  if (InvokeRequired) {
    // The timer fires on a pool thread, so the callback is posted to the GUI thread and runs
    // there.
    BeginInvoke(new WaitCallback(OnScheduleTimer), state);
    return;
  }

  // Convert state to list
  System.Threading.Timer timer = null;
  Object[] list = state as Object[];
  // The lock matches the one in ScheduleCallback, so the timer reference is seen only after
  // ScheduleCallback has stored it.
  lock (list)
    timer = list[0] as System.Threading.Timer;

  try {
    (list[1] as WaitCallback)(list[2]);
  } catch(Exception e) {
    LOG.ERROR_PUB("Caught exception calling wait callback: {0}", e.Message);
  } finally
  {
    // Each timer fires only once, so it is disposed after its single callback whether or not the
    // callback threw.
    timer.Dispose();
  }

}

/**
 * Schedule a callback
 * @param delayMs time in milliseconds of delay
 * @param callback method to call
 * @param state user defined state
 */
protected void ScheduleCallback(long delayMs, WaitCallback callback, Object state) {
  ParamCheck.NotNull(callback);

  // A negative delay is treated as zero, which fires the timer at once.
  if (delayMs < 0)
    delayMs = 0;

  // Layout: [0] timer, [1] callback, [2] state. The array is the timer's state, and it also keeps
  // the timer referenced until the callback runs.
  Object[] list = new Object[3];
  Object[] param = list;

  // This one is a bit strange. The way this works is that we first want to
  // create a list and within that list will be the timer. The timer will be
  // used as a wrapper callback which allows us to call the user callback on the
  // right thread instead of the thread which just fired.
  //
  lock(param) {
    // The period is Infinite, so the timer fires once only. It can fire before slots 1 and 2 are
    // filled; OnScheduleTimer waits on this same lock.
    param[0] = new System.Threading.Timer(new TimerCallback(OnScheduleTimer), param, delayMs, Timeout.Infinite);
    param[1] = callback;
    param[2] = state;
  }
}

#endregion

/**
 * Dispose of the control
 * @param isDisposing are we disposing
 */
protected override void Dispose(bool isDisposing) {

  try {

    if (isDisposing) {
      if (components != null) {
        components.Dispose();
      }

      // If we are being disposed then we need to do a few cleanup operations. First
      // we need to check if someone hasn't called EndXXX after an asynchronous call
      // had complete. This is a common error and will result in the delegates hash table
      // to grow indefinately. So we dispose all delegates here.
      Hashtable clone = m_delegates.Clone() as Hashtable;
      // Calls that never reached EndInvoke are only logged; their entries are left as they are.
      foreach (CallEntry entry in clone.Values)
      {
        LOG.WARN_PUB("Uncompleted asynchronous call for '{0}'", entry.MethodName);
      }
    }
  } finally {
    // Runs in finally so the base control is disposed even if the logging throws.
    base.Dispose(isDisposing);
  }

}

#region Event loop (what GUI should listen to)

/**
 * Add an event
 * @param eventName the name of the event
 * @param dlg a delegate handler
 */
protected void AddHandler(String eventName, System.Delegate handler) {
  Events.AddHandler(eventName, handler);
}

/**
 * Do we have a handler for the specific event?
 * @param eventName the event name to check
 * @returns true if we have a handler, false otherwise
 */
protected bool HasHandler(String eventName) {
  return (Events[eventName] != null);
}

/**
 * Checks if the specified event is being handled
 * @param eventName the event name to check
 * @param handler the handler to check
 * @returns true if so, false if not
 */
protected bool IsHandlingEvent(String name, Delegate handler) {
  if (!HasHandler(name))
    return false;
  // Equals on a delegate compares its target and method, so a newly made delegate for the same
  // method still matches.
  Delegate[] list = Events[name].GetInvocationList();
  foreach(Delegate d in list) {
    if (d.Equals(handler))
      return true;
  }
  return false;
}

/**
 * Remove an event
 * @param eventName the name of the event
 * @param dlg the delegate to remove
 */
protected void RemoveHandler(String eventName, Delegate handler) {
  Events.RemoveHandler(eventName, handler);
}

/**
 * Call an event on the GUI thread. The event waits for completion.
 * @param eventName the event name to call
 * @param args the arguments to be people with the call
 */
protected void CallEventOnGui(String eventName, EventArgs args) {
  // What we want to do is callback on the GUI thread if we need to.
  if (InvokeRequired) {
    // Blocks the calling thread until the GUI thread has run the event. If the GUI thread is
    // itself waiting on this caller, neither can go on.
    EventDelegate ed = new EventDelegate(CallEventOnGui);
    IAsyncResult result = BeginInvoke(ed, new Object[] { eventName, args });
    result.AsyncWaitHandle.WaitOne();
    return;
  }

  CallEvent(eventName, args);
}

/**
 * Call an event on the GUI thread. The event waits for completion.
 * @param eventName the event name to call
 */
protected void CallEventOnGui(String eventName) {
  CallEventOnGui(eventName, new EventArgs());
}

/**
 * Call an event on the GUI thread. The event waits for completion.
 * @param eventName the event name to call
 */
protected void CallEvent(String eventName) {
  CallEvent(eventName, new EventArgs());
}

/**
 * Call an event on the GUI thread. The event waits for completion.
 * @param eventName the event name to call
 * @param args the arguments to be people with the call
 */
protected void CallEvent(String eventName, EventArgs args) {
  // Synchronous dispatch is allowed only on the GUI thread; other threads must use CallEventOnGui
  // or CallEventAsync.
  CheckOnGuiThread();

  Delegate dlg = Events[eventName];
  if (dlg != null)
    dlg.DynamicInvoke(new object[] { this, args });
}

/**
 * Call an event at any time but without waiting for a response.
 * @param eventName the event name to call
 */
protected void CallEventAsync(String eventName) {
  CallEventAsync(eventName, new EventArgs());
}

private delegate void EventDelegate(String name, EventArgs e);
/**
 * Call an event at any time but without waiting for a response.
 * @param eventName the event name to call
 * @param args the arguments to be people with the call
 */
protected void CallEventAsync(String eventName, EventArgs args) {
  // What we want to do is callback on the GUI thread if we need to.
  if (InvokeRequired) {
    // Fire-and-forget hop to the GUI thread; the caller does not wait.
    BeginInvoke(new CallEventAsyncHandler(CallEventAsync), new Object[] { eventName, args });
    return;
  }

  // In some cases we may get here because of bad timing of closing events
  if ((!Disposing) && (!IsDisposed) && IsHandleCreated) {
    Delegate dlg = Events[eventName];
    if (dlg != null)
      BeginInvoke(dlg, new object[] { this, args });
  }
}

/**
 * Access the method called when there is an error
 */
[Browsable(true)]
public event BaseAsyncErrorHandler Error {
  add { AddHandler(ErrorEvent, value); }
  remove { RemoveHandler(ErrorEvent, value); }
}

/**
 * Handle an error which needs to be thrown. If no-one is handling this error
 * then we throw it here.
 * @param args the arguments describing the error
 */
protected virtual void OnError(BaseAsyncErrorEventArgs args) {
    // With no Error subscriber the exception is thrown at once on the calling thread; with
    // subscribers it is delivered asynchronously.
    if (!HasHandler(ErrorEvent))
      throw args.Exception;
    CallEventAsync(ErrorEvent, args);
}

#endregion

#region Components

// Holds all the base components
private System.ComponentModel.Container components;

#endregion

/**
 * Construct the control object
 */
public BaseAsyncControl() : base()
{
  InitializeComponent();
}

/**
 * Initialize the component
 */
private void InitializeComponent() {
  components = new System.ComponentModel.Container();
}

#region Helper methods

/**
 * Are we in design mode
 */
protected bool IsInDesign {
  // DesignMode alone is false inside a constructor, so the license usage mode is checked as well.
  get { return (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime); }
}

/**
 * Are we in runtime mode
 */
protected bool IsInRuntime {
  get { return !IsInDesign; }
}

#endregion

/// <summary>
/// Events are keyed by these string instances; add and remove must use the same key.
/// </summary>
private const String ErrorEvent= "ErrorEvent";

}
}
