using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galvoza.NetMedEx.Utility {

/**
 * The named event pattern of BaseAsyncControl for a Form: events are raised on the GUI thread.
 */
public class BaseAsyncForm : Form
{

/**
 * Construct the form
 */
public BaseAsyncForm() : base()
{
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
protected void CallEvent(String eventName, EventArgs args) {
  // Synchronous dispatch is allowed only on the GUI thread.
  if (InvokeRequired)
    throw new InvalidOperationException("GUI function being called by non-GUI thread");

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

private delegate void CallEventAsyncHandler(String eventName, EventArgs args);
/**
 * Call an event at any time but without waiting for a response.
 * @param eventName the event name to call
 * @param args the arguments to be people with the call
 */
private void CallEventAsync(String eventName, EventArgs args) {
  // What we want to do is callback on the GUI thread if we need to.
  if (InvokeRequired) {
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

#endregion

#region Helper methods

/**
 * Are we in runtime mode
 */
protected bool IsInRuntime {
  // DesignMode alone is false inside a constructor, so the license usage mode is checked as well.
  get { return !(DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime); }
}

#endregion

}
}
