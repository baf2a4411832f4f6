/*
 * Gives media controls one connect mechanism. Connect runs the subclass's DoConnect on the
 * caller's thread, and BeginConnect/EndConnect run it through a delegate's asynchronous invoke.
 * Both paths first call CheckCanConnect under SyncRoot. The in-progress state, m_syncConnect or
 * m_result, backs IsConnecting, which subclasses can check to refuse overlapping connects. Only
 * one asynchronous connect may be outstanding, and EndConnect must be called to clear it.
 */
namespace Galvoza.Core.SDK {
   using System;

   using Galvoza.Core.Utilities;
   using Galvoza.Core.Logging;
   using Galvoza.Core.Media;
   using Galvoza.Core.Data;

   public abstract class InternalControl : BaseDisposable, IMediaControl {
      #region internals

      private IAsyncResult m_result;
      private ConnectHandler m_handler;
      private bool m_syncConnect;

      protected abstract void DoConnect(string target, NamedValue[] options);

      protected abstract bool SubIsConnected { get ; }
      public abstract string Target { get; }

      public abstract void Disconnect();
      #endregion

      #region ctor/dtor

      public InternalControl(object syncRoot) : base(syncRoot) {}

      protected virtual void CheckCanConnect(string target) {
         CheckDisposed();
         if (target == null || target == String.Empty)
            throw new ArgumentNullException("target");
      }

      public void Dispose() {
         BaseDispose();
      }

      #endregion
      #region IMediaControl interface

      public IAsyncResult BeginConnect(string target, NamedValue[] options, AsyncCallback callback, object asyncState) {
         lock (SyncRoot) {
            CheckCanConnect(target);
            // m_result stays set until EndConnect, so a second BeginConnect before then throws
            // even if the first has finished.
            if (m_result != null)
               throw new Exception("Can not call BeginConnect more then once at a time!");
            m_handler = new ConnectHandler(DoConnect);
            m_result = m_handler.BeginInvoke(target, options, callback, asyncState);
            return m_result;
         }
      }

      /// <summary>
      /// A mismatched result is only logged, and EndInvoke on the stored handler then decides.
      /// Exceptions thrown by DoConnect surface here, and the finally block clears the pending
      /// state either way.
      /// </summary>
      public void EndConnect(IAsyncResult result) {
         if (result == null)
            throw new ArgumentNullException("result");
         ConnectHandler handler;
         lock (SyncRoot) {
            CheckDisposed();
            if (m_result != result)
               LOG.ERROR_SDK("Not the correct asynchronous result");
            handler = m_handler;
         }
         try {
            handler.EndInvoke(result);
         }
         finally {
            lock (SyncRoot) {
               m_result = null;
               m_handler = null;
            }
         }
      }

      public bool IsConnecting {
         get {
            lock (SyncRoot) {
               return !IsDisposed && (m_syncConnect || m_result != null);
            }
         }
      }

      public void Connect(string target) {
         Connect(target, null);
      }

      public void Connect(string target, params NamedValue[] options) {
         lock (SyncRoot) {
            CheckCanConnect(target);
            // Set after CheckCanConnect, so a subclass check of IsConnecting does not count this
            // call's own connect.
            m_syncConnect = true;
         }
         try {
            DoConnect(target, options);
         }
         finally {
            m_syncConnect = false;
         }
      }

      public bool IsConnected{
         get{
            lock (SyncRoot) {
               // Subclass state counts only while the object is neither disposed nor being
               // disposed.
               return !IsDisposed && !IsDisposing && SubIsConnected;
            }
         }
      }

      #endregion
      #region delegates

      private delegate void ConnectHandler(string target, NamedValue[] options);

      #endregion
   }
}
